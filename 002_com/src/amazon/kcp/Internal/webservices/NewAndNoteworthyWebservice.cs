namespace com.amazon.kcp.Internal.webservices
{
    using com.amazon.foundation;
    using com.amazon.foundation.Internal;
    using com.amazon.foundation.Internal.net;
    using com.amazon.foundation.Internal.parser.xml;
    using com.amazon.kcp.store.models.Internal;
    using System;

    /// <summary>
    /// Requests a page of new-release listings and maps the XML reply into a CSearchModel.
    /// </summary>
    public class NewAndNoteworthyWebservice : KindleStoreWebServiceClient
    {
        public NewAndNoteworthyWebservice(LightWebConnector webConnector) : base(webConnector)
        {
        }

        public IAsynchronousCallback createNewAndNoteworthyRequest(CSearchModel model, IStatusTracker statusTracker)
        {
            bool flag = true;
            SAXDescriberHandler newNewAndNoteworthyDescriber = null;
            WebServiceRequest request = null;
            WebserviceURL newAndNoteworthyURL = KindleWebServiceURLs.getNewAndNoteworthyURL();
            // Page size and number come from the model, so the reply fills that model's paging
            // fields.
            string str = newAndNoteworthyURL.getFullURL() + "?pageSize=" + model.getPageSize() + "&page=" +
                        model.getPageNumber();
            str = this.addClientID(str);
            // If the describer cannot be built, no request is created and null is returned.
            if (flag && ((newNewAndNoteworthyDescriber = getNewNewAndNoteworthyDescriber(model)) != null))
            {
                flag = (request = WebServiceRequest.createRequest(this.wc, str, newNewAndNoteworthyDescriber,
                    statusTracker)) != null;
            }
            else
            {
                flag = false;
            }
            if (request != null)
            {
                // Timeout and content type are set only on a created request; the caller must
                // handle a null return.
                request.SetTimeout(newAndNoteworthyURL.getTimeout());
                request.SetExpectedContentType("text/xml".ToCharArray());
            }
            return request;
        }

        /// <summary>
        /// Builds the parse tree Response/Items/Item/ItemAttributes/OurPrice; returns null if any
        /// node cannot be created or named or mapped.
        /// </summary>
        public static SAXDescriberHandler getNewNewAndNoteworthyDescriber(CSearchModel model)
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
            SAXDescriberNode node13 = null;
            SAXDescriberNode node14 = null;
            SAXDescriberNode node15 = null;
            SAXDescriberNode node16 = null;
            SAXDescriberNode node17 = null;
            SAXDescriberNode node18 = null;
            SAXDescriberHandler handler = null;
            // A single BookDetails is reused for every Item: fields are written into it as tags
            // are read, and AddCallback stores a clone at each Item end.
            BookDetails book = new BookDetails();
            bool flag = true;
            handler = new SAXDescriberHandler();
            if ((newChild = handler.getRootNode().getNewChild()) == null)
            {
                return null;
            }
            // flag chains all setup results, so a failure anywhere leaves it false and the handler
            // is dropped at the end.
            flag = (flag && newChild.setName("Response"));
            if ((node2 = newChild.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node2.setName("TotalItems")) && node2.setContentMapping(new TotalItemSVM(model)));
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
            // Tag callback 2 on Items marks the result list loaded; on Item it adds the current
            // book.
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
            flag = ((flag && node7.setName("ASIN")) && node7.setContentMapping(new SetAsinSVM(book)));
            // ItemAttributes is a sibling of ASIN under Item, not nested inside it.
            if ((node8 = node6.getNewChild()) == null)
            {
                return null;
            }
            flag = (flag && node8.setName("ItemAttributes"));
            if ((node9 = node8.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node9.setName("CoverImage")) && node9.setContentMapping(new SetCoverUrlSVM(book)));
            if ((node10 = node8.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node10.setName("Title")) && node10.setContentMapping(new SetTitleSVM(book)));
            if ((node11 = node8.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node11.setName("Authors")) && node11.setContentMapping(new SetAuthorSVM(book)));
            if ((node12 = node8.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node12.setName("Rating")) && node12.setContentMapping(new SetRatingSVM(book)));
            if ((node13 = node8.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node13.setName("ShouldPreorder")) && node13.setContentMapping(new SetIsPreOrderSVM(book)));
            if ((node14 = node8.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node14.setName("IsOrderable")) && node14.setContentMapping(new SetIsOrderableSVM(book)));
            if ((node15 = node8.getNewChild()) == null)
            {
                return null;
            }
            flag = (flag && node15.setName("OurPrice"));
            // Amount, CurrencyCode and FormattedString all hang under OurPrice.
            if ((node16 = node15.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node16.setName("Amount")) && node16.setContentMapping(new SetPriceValueSVM(book)));
            if ((node17 = node15.getNewChild()) == null)
            {
                return null;
            }
            flag = ((flag && node17.setName("CurrencyCode")) && node17.setContentMapping(new SetCurrencyCodeSVM(book)));
            if ((node18 = node15.getNewChild()) == null)
            {
                return null;
            }
            // Last step also decides the result: any earlier false flag or a failure here returns
            // null instead of the handler.
            if (((!flag || !node18.setName("FormattedString")) || !node18.setContentMapping(new SetPriceSVM(book))))
            {
                handler = null;
            }
            return handler;
        }

        private class AddCallback : ICallback
        {
            private BookDetails book;
            private CSearchModel model;

            public AddCallback(CSearchModel model, BookDetails book)
            {
                this.model = model;
                this.book = book;
            }

            public void execute()
            {
                // Cloning is required because the same BookDetails keeps being overwritten by the
                // next Item; adding it directly would make every entry the same object.
                this.model.getResultList().add(this.book.cloneModel());
            }
        }

        private class LoadedCallback : ICallback
        {
            private CSearchModel model;

            public LoadedCallback(CSearchModel model)
            {
                this.model = model;
            }

            public void execute()
            {
                this.model.getResultList().setLoaded();
            }
        }

        private class SetAsinSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetAsinSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setAsin(value);
            }
        }

        private class SetAuthorSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetAuthorSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setAuthor(value);
            }
        }

        private class SetCoverUrlSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetCoverUrlSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setCoverUrl(value);
            }
        }

        private class SetCurrencyCodeSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetCurrencyCodeSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setCurrencyCode(value);
            }
        }

        private class SetIsOrderableSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetIsOrderableSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                try
                {
                    // Non-numeric or empty text leaves the previous value in place, which may be
                    // the value from an earlier Item since the object is reused.
                    this.book.setIsOrderable(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }

        private class SetIsPreOrderSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetIsPreOrderSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                try
                {
                    this.book.setIsPreOrder(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }

        private class SetPriceSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetPriceSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setPrice(value);
            }
        }

        private class SetPriceValueSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetPriceValueSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                try
                {
                    this.book.setPriceValue(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
        }

        private class SetRatingSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetRatingSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                try
                {
                    // A rating that fails to parse is silently ignored and carries over from the
                    // previous Item.
                    this.book.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
        }

        private class SetTitleSVM : IStringValueMapping
        {
            private BookDetails book;

            public SetTitleSVM(BookDetails book)
            {
                this.book = book;
            }

            public void setValue(string value)
            {
                this.book.setTitle(value);
            }
        }

        private class TotalItemSVM : IStringValueMapping
        {
            private CSearchModel model;

            public TotalItemSVM(CSearchModel model)
            {
                this.model = model;
            }

            public void setValue(string value)
            {
                try
                {
                    // Unparseable totals are ignored, leaving the model's earlier value.
                    this.model.setTotalItems(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }

        private class TotalPagesSVM : IStringValueMapping
        {
            private CSearchModel model;

            public TotalPagesSVM(CSearchModel model)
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
            private CSearchModel model;

            public TotalReceivedSVM(CSearchModel model)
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
