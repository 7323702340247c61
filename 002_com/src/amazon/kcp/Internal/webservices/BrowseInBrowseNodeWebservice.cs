/*
 * Builds a browse request for one page of a node's items and the SAX describer that turns the XML
 * reply into a CSearchModel. createBrowseInBrowseNodeRequest puts the model's search term, page
 * size and page number into the query, then attaches a handler from
 * getNewBrowseInBrowseNodeDescriber. That handler maps reply elements to small IStringValueMapping
 * and ICallback objects. Totals go straight to the model. Item fields fill one shared BookDetails,
 * which each Item end tag passes to the result list and then resets. The end of Items marks the
 * list loaded.
 */
using System;
using System.Globalization;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.foundation;
using com.amazon.kcp.store.models.Internal;

namespace com.amazon.kcp.Internal.webservices
{
    /// <summary>
    /// Adds only request building on top of KindleStoreWebServiceClient; every parsing object is a
    /// nested type created per request.
    /// </summary>
    public class BrowseInBrowseNodeWebservice : KindleStoreWebServiceClient
    {
        public BrowseInBrowseNodeWebservice(LightWebConnector webConnector)
            : base(webConnector)
        {
        }

        /// <summary>
        /// Returns null if the handler or the request can't be created. Otherwise it returns a
        /// request whose reply is parsed into this same model object, both totals and items.
        /// </summary>
        public IAsynchronousCallback createBrowseInBrowseNodeRequest(
            CSearchModel model, IStatusTracker statusTracker
        )
        {
            bool success = true;
            SAXDescriberHandler handler = null;
            WebServiceRequest request = null;

            WebserviceURL url = KindleWebServiceURLs.getBrowseInBrowseNodeURL();
            
            // The search term is sent as the node ID. For example, term 123, page size 10 and page
            // 2 give "?nodeID=123&pageSize=10&page=2" after the URL's full form.
            string requestString =
                url.getFullURL()
                + "?nodeID=" + model.getSearchTerm()
                + "&pageSize=" + model.getPageSize()
                + "&page=" + model.getPageNumber();

            // addClientID's result replaces the string, so it runs only after all browse
            // parameters are in place.
            requestString = addClientID(requestString);

            // A fresh handler is built for every request and bound to this model. If building it
            // fails, no request is created and null is returned.
            if (success && (handler = getNewBrowseInBrowseNodeDescriber(model)) != null)
                success = (request = WebServiceRequest.createRequest(
                    wc, requestString, handler, statusTracker))
                    != null;
            else
                success = false;

            // Timeout and expected content type are set only on a request that was created. The
            // timeout comes from the same URL entry that supplied the address.
            if (request != null)
            {
                request.SetTimeout(url.getTimeout());
                request.SetExpectedContentType("text/xml".ToCharArray());
            }
            return request;
        }


        /// <summary>
        /// Unlike the other count mappings, a value that isn't a valid int sets total items to 0,
        /// because TryParse writes 0 to temp on failure; "12a" gives 0.
        /// </summary>
        private class SetTotalItemsSVM : IStringValueMapping
        {
            private CSearchModel _model;

            public SetTotalItemsSVM(CSearchModel model)
            {
                _model = model;
            }

            public void setValue(string value)
            {
                try
                {
                    int temp;
                    Int32.TryParse(value, out temp);
                    _model.setTotalItems(temp);
                }
                catch (Exception)
                { 
                    // do nothing 
                }
            }
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 for a null string. A non-numeric or out-of-range value throws
        /// and is swallowed, which leaves the model's total pages unchanged.
        /// </summary>
        private class SetTotalPageSVM : IStringValueMapping
        {
            private CSearchModel _model;

            public SetTotalPageSVM(CSearchModel model)
            {
                _model = model;
            }

            public void setValue(string value)
            {
                try
                {
                    _model.setTotalPages(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                    // do nothing 
                }
            }
        }

        /// <summary>
        /// Same conversion rule as SetTotalPageSVM, applied to the count of items in this reply.
        /// </summary>
        private class SetTotalReceivedSVM : IStringValueMapping
        {
            private CSearchModel _model;

            public SetTotalReceivedSVM(CSearchModel model)
            {
                _model = model;
            }

            public void setValue(string value)
            {
                try
                {
                    _model.setTotalReceived(Convert.ToInt32(value));
                }
                catch (Exception)
                { 
                    // do nothing 
                }
            }
        }

        /// <summary>
        /// Registered for the end tag of Items, so it runs after every nested Item end callback on
        /// the page has added its book.
        /// </summary>
        private class SetLoadedCallback : ICallback
        {
            private CSearchModel _model;

            public SetLoadedCallback(CSearchModel model)
            {
                _model = model;
            }

            public void execute()
            {
                _model.getResultList().setLoaded();
            }
        }

        /// <summary>
        /// Text mappings like this one store the element text unchanged on the shared book; only
        /// the numeric mappings convert.
        /// </summary>
        private class SetAsinSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetAsinSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(string value)
            {
                _book.setAsin(value);
            }
        }

        /// <summary>
        /// Order matters: cloneModel runs before empty(), otherwise the list would get the book
        /// only after it has been reset.
        /// </summary>
        private class AddBookCallback : ICallback
        {
            private BookDetails _book;
            private CSearchModel _model;

            public AddBookCallback(CSearchModel model, BookDetails book)
            {
                _model = model;
                _book = book;
            }

            public void execute()
            {
                _model.getResultList().add(_book.cloneModel());
                _book.empty();
            }
        }

        private class SetCoverUrlSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetCoverUrlSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(string value)
            {
                _book.setCoverUrl(value);
            }
        }

        private class SetTitleSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetTitleSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(string value)
            {
                _book.setTitle(value);
            }
        }

        private class SetAuthorSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetAuthorSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(string value)
            {
                _book.setAuthor(value);
            }
        }

        /// <summary>
        /// A rating that can't be converted is ignored and the book keeps the default rating, since
        /// the reused book object is emptied after each item.
        /// </summary>
        private class SetRatingSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetRatingSVM(BookDetails book)
            {
                _book = book;
            }

            /// <summary>
            /// With the invariant culture, "4.5" becomes 4.5f even on locales whose decimal
            /// separator is a comma.
            /// </summary>
            public void setValue(string value)
            {
                try
                {
                    _book.setRating(Convert.ToSingle(value, CultureInfo.InvariantCulture));
                }
                catch (Exception)
                { 
                   // do nothing
                }
            }
        }

        /// <summary>
        /// Stores ShouldPreorder as an int: "1" gives 1, while text such as "true" throws
        /// FormatException and leaves the field unchanged.
        /// </summary>
        private class SetIsPreOrderSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetIsPreOrderSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(String value)
            {
                try
                {
                    _book.setIsPreOrder(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// Same int conversion and failure rule as SetIsPreOrderSVM, applied to IsOrderable.
        /// </summary>
        private class SetIsOrderableSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetIsOrderableSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(String value)
            {
                try
                {
                    _book.setIsOrderable(Convert.ToInt32(value));
                }
                catch (Exception)
                {
                    // do nothing
                }
            }
        }

        /// <summary>
        /// The amount is converted with the invariant culture, so the reply's dotted decimal format
        /// reads the same on every client locale; failures are swallowed.
        /// </summary>
        private class SetPriceValueSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetPriceValueSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(string value)
            {
                try
                {
                    _book.setPriceValue(Convert.ToSingle(value, CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                 // do nothing
                }
            }
        }

        /// <summary>
        /// The currency code is stored in its own field; nothing here combines it with the numeric
        /// amount.
        /// </summary>
        private class SetCurrencyCodeSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetCurrencyCodeSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(string value)
            {
                _book.setCurrencyCode(value);
            }
        }

        /// <summary>
        /// Keeps the FormattedString display text as received, alongside the numeric value taken
        /// from Amount.
        /// </summary>
        private class SetPriceSVM : IStringValueMapping
        {
            private BookDetails _book;

            public SetPriceSVM(BookDetails book)
            {
                _book = book;
            }

            public void setValue(string value)
            {
                _book.setPrice(value);
            }
        }

        /// <summary>
        /// Builds the tree Response → TotalItems, TotalPages, TotalItemsInThisRequest, Items → Item
        /// → ASIN, ItemAttributes → CoverImage, Title, Authors, Rating, ShouldPreorder,
        /// IsOrderable, OurPrice → Amount, CurrencyCode, FormattedString. All item mappings and the
        /// Item callback share the single book created below.
        /// </summary>
        public static SAXDescriberHandler getNewBrowseInBrowseNodeDescriber(CSearchModel model)
        {
            SAXDescriberNode responseNode = null;
            SAXDescriberNode totalItemsNode = null;
            SAXDescriberNode totalPagesNode = null;
            SAXDescriberNode totalItemsInRequestNode = null;
            SAXDescriberNode catalogNode = null;
            SAXDescriberNode itemNode = null;
            SAXDescriberNode asinNode = null;
            SAXDescriberNode itemAttributesNode = null;
            SAXDescriberNode coverImage = null;
            SAXDescriberNode titleNode = null;
            SAXDescriberNode authorsNode = null;
            SAXDescriberNode ratingNode = null;
            SAXDescriberNode shouldPreorderNode = null;
            SAXDescriberNode isOrderableNode = null;
            SAXDescriberNode ourPriceNode = null;
            SAXDescriberNode amountNode = null;
            SAXDescriberNode currencyNode = null;
            SAXDescriberNode priceFormattedStringNode = null;
            // This one book is filled field by field as each Item is parsed and then copied out and
            // emptied at the end of the Item, so fields missing from one Item keep their defaults.
            BookDetails book = new BookDetails();

            // success is chained with &&, so after the first failed setName or mapping the later
            // ones are skipped, though nodes are still created. A null child, by contrast, returns
            // null at once.
            bool success = true;
            SAXDescriberHandler handler = new SAXDescriberHandler();
            {
                // Response is created directly under the handler's root node as the top of the
                // described tree.
                responseNode = handler.getRootNode().getNewChild();
                if (responseNode == null) return null;
                success = success && responseNode.setName("Response");

                totalItemsNode = responseNode.getNewChild();
                if (totalItemsNode == null) return null;
                success = success && totalItemsNode.setName("TotalItems")
                    && totalItemsNode.setContentMapping(new SetTotalItemsSVM(model));

                totalPagesNode = responseNode.getNewChild();
                if (totalPagesNode == null) return null;
                success = success && totalPagesNode.setName("TotalPages")
                    && totalPagesNode.setContentMapping(new SetTotalPageSVM(model));

                totalItemsInRequestNode = responseNode.getNewChild();
                if (totalItemsInRequestNode == null) return null;
                success = success && totalItemsInRequestNode.setName("TotalItemsInThisRequest")
                    && totalItemsInRequestNode.setContentMapping(new SetTotalReceivedSVM(model));

                catalogNode = responseNode.getNewChild();
                if (catalogNode == null) return null;
                // Items has no content mapping; it only groups Item children and, at its end tag,
                // marks the result list loaded.
                success = success && catalogNode.setName("Items")
                    && catalogNode.setTagCallback(TagCallbackType.TCT_END, new SetLoadedCallback(model));

                itemNode = catalogNode.getNewChild();
                if (itemNode == null) return null;
                // The Item end tag is the point where the filled book is handed to the result
                // list.
                success = success && itemNode.setName("Item")
                    && itemNode.setTagCallback(TagCallbackType.TCT_END, new AddBookCallback(model, book));

                asinNode = itemNode.getNewChild();
                if (asinNode == null) return null;
                success = success && asinNode.setName("ASIN")
                    && asinNode.setContentMapping(new SetAsinSVM(book));

                itemAttributesNode = itemNode.getNewChild();
                if (itemAttributesNode == null) return null;
                // ItemAttributes, like OurPrice below, carries no mapping and only groups the
                // elements nested under it.
                success = success && itemAttributesNode.setName("ItemAttributes");
                
                coverImage = itemAttributesNode.getNewChild();
                if (coverImage == null) return null;
                success = success && coverImage.setName("CoverImage")
                    && coverImage.setContentMapping(new SetCoverUrlSVM(book));

                titleNode = itemAttributesNode.getNewChild();
                if (titleNode == null) return null;
                success = success && titleNode.setName("Title")
                    && titleNode.setContentMapping(new SetTitleSVM(book));

                authorsNode = itemAttributesNode.getNewChild();
                if (authorsNode == null) return null;
                success = success && authorsNode.setName("Authors")
                    && authorsNode.setContentMapping(new SetAuthorSVM(book));

                ratingNode = itemAttributesNode.getNewChild();
                if (ratingNode == null) return null;
                success = success && ratingNode.setName("Rating")
                    && ratingNode.setContentMapping(new SetRatingSVM(book));

                shouldPreorderNode = itemAttributesNode.getNewChild();
                if (shouldPreorderNode == null) return null;
                success = success && shouldPreorderNode.setName("ShouldPreorder")
                    && shouldPreorderNode.setContentMapping(new SetIsPreOrderSVM(book));

                isOrderableNode = itemAttributesNode.getNewChild();
                if (isOrderableNode == null) return null;
                success = success && isOrderableNode.setName("IsOrderable")
                    && isOrderableNode.setContentMapping(new SetIsOrderableSVM(book));

                ourPriceNode = itemAttributesNode.getNewChild();
                if (ourPriceNode == null) return null;
                success = success && ourPriceNode.setName("OurPrice");

                // Amount, CurrencyCode and FormattedString are three parts of one price, each
                // stored in a separate book field.
                amountNode = ourPriceNode.getNewChild();
                if (amountNode == null) return null;
                success = success && amountNode.setName("Amount")
                    && amountNode.setContentMapping(new SetPriceValueSVM(book));

                currencyNode = ourPriceNode.getNewChild();
                if (currencyNode == null) return null;
                success = success && currencyNode.setName("CurrencyCode")
                    && currencyNode.setContentMapping(new SetCurrencyCodeSVM(book));

                priceFormattedStringNode = ourPriceNode.getNewChild();
                if (priceFormattedStringNode == null) return null;
                success = success && priceFormattedStringNode.setName("FormattedString")
                    && priceFormattedStringNode.setContentMapping(new SetPriceSVM(book));

            }

            // Any failed naming or registration discards the whole handler, so callers get either
            // a complete tree or null.
            if (!success)
                handler = null;

            return handler;
        }
    }
}
