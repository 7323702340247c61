/*
 * Builds a web request that fetches one page of customer reviews for a book, together with a
 * describer tree that maps the XML reply onto a reviews model. createCustomerReviewsRequest forms
 * the URL from the model's ASIN, page size and page number, then passes the describer from
 * getNewCustomerReviewsDescriber to WebServiceRequest.createRequest. In the describer, each
 * element name is bound to a small mapping class. The paging totals are written straight into the
 * model. Each review's fields fill one shared ReviewInfo; at the end of each Item a callback
 * copies it into the result list and clears it, and the end of Items marks the list loaded. A
 * failure while building the tree gives null, and the request is then null too.
 */
namespace com.amazon.kcp.Internal.webservices
{
    using com.amazon.foundation;
    using com.amazon.foundation.Internal;
    using com.amazon.foundation.Internal.net;
    using com.amazon.foundation.Internal.parser.xml;
    using com.amazon.kcp.store.models.Internal;
    using System;

    public class CustomerReviewsWebservice : KindleStoreWebServiceClient
    {
        public CustomerReviewsWebservice(LightWebConnector webConnector) : base(webConnector)
        {
        }

        /// <summary>
        /// Returns the request as an IAsynchronousCallback, or null when either the describer or
        /// the request cannot be built. Callers must check for null before using it.
        /// </summary>
        public IAsynchronousCallback createCustomerReviewsRequest(CReviewsModel model, IStatusTracker statusTracker)
        {
            bool succeeded = true;
            SAXDescriberHandler newCustomerReviewsDescriber = null;
            WebServiceRequest request = null;
            WebserviceURL customerReviewsURL = KindleWebServiceURLs.getCustomerReviewsURL();
            // The model values are appended as they are. For example, ASIN B00X with page size 10
            // and page 2 gives the base URL plus "?asin=B00X&pageSize=10&page=2".
            string url = customerReviewsURL.getFullURL() + "?asin=" + model.getAsin() + "&pageSize=" +
                         model.getPageSize() + "&page=" + model.getPageNumber();
            // The client ID is added through the base client before the request is made.
            url = this.addClientID(url);
            // succeeded is still true at this point, so only the describer result decides which
            // branch runs.
            if (succeeded && ((newCustomerReviewsDescriber = getNewCustomerReviewsDescriber(model)) != null))
            {
                succeeded = (request = WebServiceRequest.createRequest(this.wc, url, newCustomerReviewsDescriber,
                    statusTracker)) != null;
            }
            else
            {
                succeeded = false;
            }
            // The timeout and expected content type are applied only to a request that was
            // actually created. The timeout comes from the same URL entry that supplied the
            // address.
            if (request != null)
            {
                request.SetTimeout(customerReviewsURL.getTimeout());
                request.SetExpectedContentType("text/xml".ToCharArray());
            }
            return request;
        }

        /// <summary>
        /// Builds this tree: Response, holding TotalItems, TotalPages, TotalItemsInThisRequest and
        /// Items; Items holds Item; Item holds Reviewer, Location, Rating, SubmissionDate, Body and
        /// Summary. If any getNewChild returns null, the method returns null at once. A false
        /// result from setName, setContentMapping or setTagCallback makes succeeded false, and the
        /// handler is dropped at the end.
        /// </summary>
        public static SAXDescriberHandler getNewCustomerReviewsDescriber(CReviewsModel model)
        {
            SAXDescriberNode responseNode = null;
            SAXDescriberNode totalItemsNode = null;
            SAXDescriberNode totalPagesNode = null;
            SAXDescriberNode totalItemsThisRequestNode = null;
            SAXDescriberNode itemsNode = null;
            SAXDescriberNode itemNode = null;
            SAXDescriberNode reviewerNode = null;
            SAXDescriberNode locationNode = null;
            SAXDescriberNode ratingNode = null;
            SAXDescriberNode submissionDateNode = null;
            SAXDescriberNode bodyNode = null;
            SAXDescriberNode summaryNode = null;
            SAXDescriberHandler handler = null;
            // This single ReviewInfo is shared by every field mapping under Item and by
            // AddCallback. Values from one Item collect in it until that Item's end tag.
            ReviewInfo book = new ReviewInfo();
            bool succeeded = true;
            handler = new SAXDescriberHandler();
            if ((responseNode = handler.getRootNode().getNewChild()) == null)
            {
                return null;
            }
            // Because && short-circuits, once succeeded is false the later setName and mapping
            // calls are skipped. Child nodes are still created, though.
            succeeded = (succeeded && responseNode.setName("Response"));
            if ((totalItemsNode = responseNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && totalItemsNode.setName("TotalItems")) && totalItemsNode.setContentMapping(new TotalItemsSVM(model)));
            if ((totalPagesNode = responseNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && totalPagesNode.setName("TotalPages")) && totalPagesNode.setContentMapping(new TotalPagesSVM(model)));
            if ((totalItemsThisRequestNode = responseNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && totalItemsThisRequestNode.setName("TotalItemsInThisRequest")) &&
                    totalItemsThisRequestNode.setContentMapping(new TotalReceivedSVM(model)));
            if ((itemsNode = responseNode.getNewChild()) == null)
            {
                return null;
            }
            // The end tag of Items comes after the end tags of all its Item children, so the list
            // is marked loaded only after the last review has been added.
            succeeded = (succeeded && itemsNode.setName("Items") && itemsNode.setTagCallback(TagCallbackType.TCT_END, new LoadedCallback(model)));
            if ((itemNode = itemsNode.getNewChild()) == null)
            {
                return null;
            }
            // At the end tag of each Item, the shared ReviewInfo is committed to the model's
            // result list.
            succeeded = ((succeeded && itemNode.setName("Item")) && itemNode.setTagCallback(TagCallbackType.TCT_END, new AddCallback(model, book)));
            if ((reviewerNode = itemNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && reviewerNode.setName("Reviewer")) && reviewerNode.setContentMapping(new ReviewerSVM(book)));
            if ((locationNode = itemNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && locationNode.setName("Location")) && locationNode.setContentMapping(new LocationSVM(book)));
            if ((ratingNode = itemNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && ratingNode.setName("Rating")) && ratingNode.setContentMapping(new RatingSVM(book)));
            if ((submissionDateNode = itemNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && submissionDateNode.setName("SubmissionDate")) && submissionDateNode.setContentMapping(new DateSVM(book)));
            if ((bodyNode = itemNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && bodyNode.setName("Body")) && bodyNode.setContentMapping(new BodySVM(book)));
            if ((summaryNode = itemNode.getNewChild()) == null)
            {
                return null;
            }
            // The last node is checked inline. Any earlier or final failure sets the handler to
            // null instead of returning a partly wired tree.
            if (((!succeeded || !summaryNode.setName("Summary")) || !summaryNode.setContentMapping(new SummarySVM(book))))
            {
                handler = null;
            }
            return handler;
        }

        /// <summary>
        /// Commits the review built up from one Item element into the model.
        /// </summary>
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
                // The ordinal is one more than the current list size. For example, if 3 reviews
                // are already in the list, this one gets ordinal 4. Reviews kept from earlier
                // pages push the numbering on.
                this.book.setOrdinalNumber(1 + this.model.getResultList().getCount());
                // A clone is stored, not the shared instance, because that instance is reused and
                // refilled for every Item.
                this.model.getResultList().add(this.book.cloneModel());
                // Resets the shared instance so the next Item's mappings can fill it again.
                this.book.empty();
            }
        }

        /// <summary>
        /// Copies the Body element text into the current review.
        /// </summary>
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

        /// <summary>
        /// Copies the SubmissionDate text into the current review as a string, without parsing it.
        /// </summary>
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

        /// <summary>
        /// Runs at the end of Items and marks the model's result list as loaded.
        /// </summary>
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

        /// <summary>
        /// Copies the Location element text into the current review.
        /// </summary>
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

        /// <summary>
        /// Parses the Rating element into a float on the current review.
        /// </summary>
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
                    // The invariant culture makes "4.5" read as 4.5 whatever the device locale.
                    // Text that is not a number throws; the exception is swallowed, so the rating
                    // keeps its previous value.
                    this.book.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Copies the Reviewer element text into the current review.
        /// </summary>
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

        /// <summary>
        /// Copies the Summary element text into the current review.
        /// </summary>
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

        /// <summary>
        /// Writes TotalItems into the model as an int.
        /// </summary>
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
                    // This uses the current culture. "12" becomes 12, but "12.5", text that is not
                    // a number, or a value outside the int range throws, and the model's total is
                    // then left unchanged.
                    this.model.setTotalItems(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes TotalPages into the model. Parse failures are ignored, in the same way as for
        /// TotalItems.
        /// </summary>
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

        /// <summary>
        /// Writes TotalItemsInThisRequest into the model as the count received. Text that cannot be
        /// parsed leaves the value unchanged.
        /// </summary>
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
