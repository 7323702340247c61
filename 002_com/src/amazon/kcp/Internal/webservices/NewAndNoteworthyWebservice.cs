/*
 * Builds a web request for one page of new-and-noteworthy store titles, together with a describer
 * tree that parses the XML reply into a search model. createNewAndNoteworthyRequest forms the URL
 * from the page size and page number only, then passes the describer from
 * getNewNewAndNoteworthyDescriber to WebServiceRequest.createRequest. The paging totals are
 * written into the model. Each Item's ASIN, item attributes and OurPrice fields fill one shared
 * BookDetails; at each Item's end tag a clone of it is added to the result list and it is reset.
 * The end of Items marks the list loaded. If building the tree fails, both methods return null.
 */
namespace com.amazon.kcp.Internal.webservices
{
    using com.amazon.foundation;
    using com.amazon.foundation.Internal;
    using com.amazon.foundation.Internal.net;
    using com.amazon.foundation.Internal.parser.xml;
    using com.amazon.kcp.store.models.Internal;
    using System;

    public class NewAndNoteworthyWebservice : KindleStoreWebServiceClient
    {
        public NewAndNoteworthyWebservice(LightWebConnector webConnector) : base(webConnector)
        {
        }

        /// <summary>
        /// Returns the request, or null when the describer or the request could not be created.
        /// </summary>
        public IAsynchronousCallback createNewAndNoteworthyRequest(CSearchModel model, IStatusTracker statusTracker)
        {
            bool succeeded = true;
            SAXDescriberHandler newNewAndNoteworthyDescriber = null;
            WebServiceRequest request = null;
            WebserviceURL newAndNoteworthyURL = KindleWebServiceURLs.getNewAndNoteworthyURL();
            // For example, page size 20 and page 1 give the base URL plus "?pageSize=20&page=1".
            // Unlike the reviews request, no ASIN is sent.
            string url = newAndNoteworthyURL.getFullURL() + "?pageSize=" + model.getPageSize() + "&page=" +
                        model.getPageNumber();
            url = this.addClientID(url);
            // succeeded is still true here, so only the describer result chooses the branch.
            if (succeeded && ((newNewAndNoteworthyDescriber = getNewNewAndNoteworthyDescriber(model)) != null))
            {
                succeeded = (request = WebServiceRequest.createRequest(this.wc, url, newNewAndNoteworthyDescriber,
                    statusTracker)) != null;
            }
            else
            {
                succeeded = false;
            }
            // The timeout from this URL entry and the expected XML content type are set only when
            // a request exists.
            if (request != null)
            {
                request.SetTimeout(newAndNoteworthyURL.getTimeout());
                request.SetExpectedContentType("text/xml".ToCharArray());
            }
            return request;
        }

        /// <summary>
        /// Builds this tree: Response, holding TotalItems, TotalPages, TotalItemsInThisRequest and
        /// Items. Items holds Item, and Item holds ASIN and ItemAttributes. ItemAttributes holds
        /// CoverImage, Title, Authors, Rating, ShouldPreorder, IsOrderable and OurPrice, and
        /// OurPrice holds Amount, CurrencyCode and FormattedString. If a child node cannot be
        /// created, the method returns null immediately.
        /// </summary>
        public static SAXDescriberHandler getNewNewAndNoteworthyDescriber(CSearchModel model)
        {
            SAXDescriberNode responseNode = null;
            SAXDescriberNode totalItemsNode = null;
            SAXDescriberNode totalPagesNode = null;
            SAXDescriberNode totalItemsThisRequestNode = null;
            SAXDescriberNode itemsNode = null;
            SAXDescriberNode itemNode = null;
            SAXDescriberNode asinNode = null;
            SAXDescriberNode itemAttributesNode = null;
            SAXDescriberNode coverUrlNode = null;
            SAXDescriberNode titleNode = null;
            SAXDescriberNode authorNode = null;
            SAXDescriberNode ratingNode = null;
            SAXDescriberNode shouldPreorderNode = null;
            SAXDescriberNode isOrderableNode = null;
            SAXDescriberNode priceNode = null;
            SAXDescriberNode priceValueNode = null;
            SAXDescriberNode currencyCodeNode = null;
            SAXDescriberNode priceStringNode = null;
            SAXDescriberHandler handler = null;
            // One BookDetails is shared by every field mapping and by AddCallback. It holds the
            // fields of the Item currently being parsed.
            BookDetails book = new BookDetails();
            bool succeeded = true;
            handler = new SAXDescriberHandler();
            if ((responseNode = handler.getRootNode().getNewChild()) == null)
            {
                return null;
            }
            // succeeded chains all setup results, so a failure anywhere leaves it false and the
            // handler is dropped at the end.
            succeeded = (succeeded && responseNode.setName("Response"));
            if ((totalItemsNode = responseNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && totalItemsNode.setName("TotalItems")) && totalItemsNode.setContentMapping(new TotalItemSVM(model)));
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
            // The end-tag callback on Items marks the result list loaded; on Item it adds the
            // current book.
            succeeded = (succeeded && itemsNode.setName("Items") && itemsNode.setTagCallback(TagCallbackType.TCT_END, new LoadedCallback(model)));
            if ((itemNode = itemsNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && itemNode.setName("Item")) && itemNode.setTagCallback(TagCallbackType.TCT_END, new AddCallback(model, book)));
            if ((asinNode = itemNode.getNewChild()) == null)
            {
                return null;
            }
            // ASIN sits directly under Item; the other book fields are nested under
            // ItemAttributes.
            succeeded = ((succeeded && asinNode.setName("ASIN")) && asinNode.setContentMapping(new SetAsinSVM(book)));
            if ((itemAttributesNode = itemNode.getNewChild()) == null)
            {
                return null;
            }
            // ItemAttributes has no mapping or callback of its own. It only groups the child
            // elements that follow.
            succeeded = (succeeded && itemAttributesNode.setName("ItemAttributes"));
            if ((coverUrlNode = itemAttributesNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && coverUrlNode.setName("CoverImage")) && coverUrlNode.setContentMapping(new SetCoverUrlSVM(book)));
            if ((titleNode = itemAttributesNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && titleNode.setName("Title")) && titleNode.setContentMapping(new SetTitleSVM(book)));
            if ((authorNode = itemAttributesNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && authorNode.setName("Authors")) && authorNode.setContentMapping(new SetAuthorSVM(book)));
            if ((ratingNode = itemAttributesNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && ratingNode.setName("Rating")) && ratingNode.setContentMapping(new SetRatingSVM(book)));
            if ((shouldPreorderNode = itemAttributesNode.getNewChild()) == null)
            {
                return null;
            }
            // ShouldPreorder and IsOrderable are parsed as integers, not booleans.
            succeeded = ((succeeded && shouldPreorderNode.setName("ShouldPreorder")) && shouldPreorderNode.setContentMapping(new SetIsPreOrderSVM(book)));
            if ((isOrderableNode = itemAttributesNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && isOrderableNode.setName("IsOrderable")) && isOrderableNode.setContentMapping(new SetIsOrderableSVM(book)));
            if ((priceNode = itemAttributesNode.getNewChild()) == null)
            {
                return null;
            }
            // OurPrice, like ItemAttributes, is only a container. Its three children carry the
            // data.
            succeeded = (succeeded && priceNode.setName("OurPrice"));
            if ((priceValueNode = priceNode.getNewChild()) == null)
            {
                return null;
            }
            // Amount is stored as a number through SetPriceValueSVM, and FormattedString is kept
            // as display text through SetPriceSVM. The book therefore ends up with both forms of
            // the price.
            succeeded = ((succeeded && priceValueNode.setName("Amount")) && priceValueNode.setContentMapping(new SetPriceValueSVM(book)));
            if ((currencyCodeNode = priceNode.getNewChild()) == null)
            {
                return null;
            }
            succeeded = ((succeeded && currencyCodeNode.setName("CurrencyCode")) && currencyCodeNode.setContentMapping(new SetCurrencyCodeSVM(book)));
            if ((priceStringNode = priceNode.getNewChild()) == null)
            {
                return null;
            }
            // The last node is checked inline. Any failure in the chain makes the method return
            // null instead of a partly wired handler.
            if (((!succeeded || !priceStringNode.setName("FormattedString")) || !priceStringNode.setContentMapping(new SetPriceSVM(book))))
            {
                handler = null;
            }
            return handler;
        }

        /// <summary>
        /// Commits the book parsed from one Item. Unlike the reviews callback, it gives the book no
        /// ordinal number.
        /// </summary>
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
                // A clone is added because the shared BookDetails is reused for the next Item.
                // empty then resets it before that Item's fields arrive.
                this.model.getResultList().add(this.book.cloneModel());
                this.book.empty();
            }
        }

        /// <summary>
        /// Runs at the end of Items, after every Item has been added, and marks the result list
        /// loaded.
        /// </summary>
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

        /// <summary>
        /// Stores the ASIN text unchanged on the current book.
        /// </summary>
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

        /// <summary>
        /// Passes the Authors element text to setAuthor as a single string.
        /// </summary>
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

        /// <summary>
        /// Stores the CoverImage element text as the book's cover URL.
        /// </summary>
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

        /// <summary>
        /// Stores the CurrencyCode text next to the numeric Amount.
        /// </summary>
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

        /// <summary>
        /// Parses IsOrderable as an int on the current book.
        /// </summary>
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
                    // This uses the current culture. "1" becomes 1, while "true" or an empty
                    // string throws FormatException, which is swallowed, leaving the flag
                    // unchanged.
                    this.book.setIsOrderable(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Parses ShouldPreorder as an int. Text that cannot be parsed leaves the pre-order value
        /// unchanged.
        /// </summary>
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

        /// <summary>
        /// Stores the FormattedString text, ready to display, as the book's price.
        /// </summary>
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

        /// <summary>
        /// Parses the Amount element into a float price value.
        /// </summary>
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
                    // The invariant culture reads "9.99" as 9.99 on any locale. Text with a
                    // symbol, such as "$9.99", throws, and the value stays unchanged.
                    this.book.setPriceValue(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Parses the Rating element under ItemAttributes into a float.
        /// </summary>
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
                    // A rating that fails to parse is silently ignored and stays at the default.
                    this.book.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Stores the Title element text on the current book.
        /// </summary>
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

        /// <summary>
        /// Writes TotalItems into the search model. This uses the current culture; "25" becomes 25,
        /// and text that cannot be parsed is ignored.
        /// </summary>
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
                    this.model.setTotalItems(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes TotalPages into the search model. Parse failures leave the previous value in
        /// place.
        /// </summary>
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

        /// <summary>
        /// Writes TotalItemsInThisRequest into the search model as the count received. Parse
        /// failures are ignored.
        /// </summary>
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
