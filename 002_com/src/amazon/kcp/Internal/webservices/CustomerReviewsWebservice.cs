namespace com.amazon.kcp.Internal.webservices
{
    using com.amazon.foundation;
    using com.amazon.foundation.Internal;
    using com.amazon.foundation.Internal.net;
    using com.amazon.foundation.Internal.parser.xml;
    using com.amazon.kcp.store.models.Internal;
    using System;

    /// <summary>
    /// Requests one page of customer reviews for a book and maps the XML reply into a
    /// CReviewsModel.
    /// </summary>
    public class CustomerReviewsWebservice : KindleStoreWebServiceClient
    {
        public CustomerReviewsWebservice(LightWebConnector webConnector) : base(webConnector)
        {
        }

        public IAsynchronousCallback createCustomerReviewsRequest(CReviewsModel model, IStatusTracker statusTracker)
        {
            bool flag = true;
            SAXDescriberHandler newCustomerReviewsDescriber = null;
            WebServiceRequest request = null;
            WebserviceURL customerReviewsURL = KindleWebServiceURLs.getCustomerReviewsURL();
            // The asin is concatenated unescaped into the query string along with page size and
            // number.
            string str = customerReviewsURL.getFullURL() + "?asin=" + model.getAsin() + "&pageSize=" +
                         model.getPageSize() + "&page=" + model.getPageNumber();
            str = this.addClientID(str);
            // A null describer means no request; null is returned.
            if (flag && ((newCustomerReviewsDescriber = getNewCustomerReviewsDescriber(model)) != null))
            {
                flag = (request = WebServiceRequest.createRequest(this.wc, str, newCustomerReviewsDescriber,
                    statusTracker)) != null;
            }
            else
            {
                flag = false;
            }
            if (request != null)
            {
                request.SetTimeout(customerReviewsURL.getTimeout());
                request.SetExpectedContentType("text/xml".ToCharArray());
            }
            return request;
        }

        /// <summary>
        /// Builds the parse tree Response/Items/Item with review fields directly under Item; null
        /// if any setup step fails.
        /// </summary>
        public static SAXDescriberHandler getNewCustomerReviewsDescriber(CReviewsModel model)
        {
            SAXDescriberNode newChild = null;
            SAXDescriberNode node2 = null;
            SAXDescriberNode node3 = null;
            SAXDescriberNode node4 = null;
            SAXDescriberNode node5 = null;
            SAXDescriberNode node6 = null;
            SAXDescriberNode node7 = null;
            SAXDescriberNode node8 = null;
            SAXDescriberNode node9 = null;
            SAXDescriberNode node10 = null;
            SAXDescriberNode node11 = null;
            SAXDescriberNode node12 = null;
            SAXDescriberHandler handler = null;
            // One ReviewInfo is reused for all Items and cloned into the list at each Item end.
            ReviewInfo book = new ReviewInfo();
            bool flag = true;
            handler = new SAXDescriberHandler();
            if ((newChild = handler.getRootNode().getNewChild()) == null)
            {
                return null;
            }
            flag = (flag && newChild.setName("Response"));
            if ((node2 = newChild.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node2.setName("TotalItems")) && node2.setContentMapping(new TotalItemsSVM(model)));
            if ((node3 = newChild.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node3.setName("TotalPages")) && node3.setContentMapping(new TotalPagesSVM(model)));
            if ((node4 = newChild.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node4.setName("TotalItemsInThisRequest")) &&
                    node4.setContentMapping(new TotalReceivedSVM(model)));
            if ((node5 = newChild.getNewChild()) == null)
            {
                return null;
            }
            flag = (flag && node5.setName("Items") && node5.setTagCallback(2, new LoadedCallback(model)));
            if ((node6 = node5.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node6.setName("Item")) && node6.setTagCallback(2, new AddCallback(model, book)));
            if ((node7 = node6.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node7.setName("Reviewer")) && node7.setContentMapping(new ReviewerSVM(book)));
            if ((node8 = node6.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node8.setName("Location")) && node8.setContentMapping(new LocationSVM(book)));
            if ((node9 = node6.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node9.setName("Rating")) && node9.setContentMapping(new RatingSVM(book)));
            if ((node10 = node6.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node10.setName("SubmissionDate")) && node10.setContentMapping(new DateSVM(book)));
            if ((node11 = node6.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node11.setName("Body")) && node11.setContentMapping(new BodySVM(book)));
            if ((node12 = node6.getNewChild()) == null)
            {
                return null;
            }
            // Failure of any earlier step, or of this one, discards the handler and returns null.
            if (((!flag || !node12.setName("Summary")) || !node12.setContentMapping(new SummarySVM(book))))
            {
                handler = null;
            }
            return handler;
        }

        private class AddCallback : ICallback
        {
            private ReviewInfo book;
            private CReviewsModel model;

            public AddCallback(CReviewsModel model, ReviewInfo book)
            {
                this.model = model;
                this.book = book;
            }

            public void execute()
            {
                // Ordinal is 1-based and counts across the whole result list, e.g. with 3 reviews
                // already held the next gets 4.
                this.book.setOrdinalNumber(1 + this.model.getResultList().getCount());
                // Clone taken after setting the ordinal so each stored review keeps its own
                // number.
                this.model.getResultList().add(this.book.cloneModel());
            }
        }

        private class BodySVM : IStringValueMapping
        {
            private ReviewInfo book;

            public BodySVM(ReviewInfo book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setBody(value);
            }
        }

        private class DateSVM : IStringValueMapping
        {
            private ReviewInfo book;

            public DateSVM(ReviewInfo book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setDate(value);
            }
        }

        private class LoadedCallback : ICallback
        {
            private CReviewsModel model;

            public LoadedCallback(CReviewsModel model)
            {
                this.model = model;
            }

            public void execute()
            {
                this.model.getResultList().setLoaded();
            }
        }

        private class LocationSVM : IStringValueMapping
        {
            private ReviewInfo book;

            public LocationSVM(ReviewInfo book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setLocation(value);
            }
        }

        private class RatingSVM : IStringValueMapping
        {
            private ReviewInfo book;

            public RatingSVM(ReviewInfo book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                try
                {
                    // Unparseable ratings are ignored and the previous review's rating remains on
                    // the reused object.
                    this.book.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
        }

        private class ReviewerSVM : IStringValueMapping
        {
            private ReviewInfo book;

            public ReviewerSVM(ReviewInfo book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setReviewer(value);
            }
        }

        private class SummarySVM : IStringValueMapping
        {
            private ReviewInfo book;

            public SummarySVM(ReviewInfo book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setSummary(value);
            }
        }

        private class TotalItemsSVM : IStringValueMapping
        {
            private CReviewsModel model;

            public TotalItemsSVM(CReviewsModel model)
            {
                this.model = model;
            }

            public void setValue(string value)
            {
                try
                {
                    // Totals that fail to parse leave the model unchanged.
                    this.model.setTotalItems(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }

        private class TotalPagesSVM : IStringValueMapping
        {
            private CReviewsModel model;

            public TotalPagesSVM(CReviewsModel model)
            {
                this.model = model;
            }

            public void setValue(string value)
            {
                try
                {
                    this.model.setTotalPages(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }

        private class TotalReceivedSVM : IStringValueMapping
        {
            private CReviewsModel model;

            public TotalReceivedSVM(CReviewsModel model)
            {
                this.model = model;
            }

            public void setValue(string value)
            {
                try
                {
                    this.model.setTotalReceived(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
