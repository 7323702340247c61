/*
 * Builds the web request for one page of editors' picks and the SAX describer tree that maps the
 * XML reply onto a CSearchModel. createEditorsPicksRequest builds the URL from the model's page
 * size and page number, then gets a handler from getNewEditorsPicksDescriber and wraps both in a
 * WebServiceRequest. The describer's nodes follow the element path Response, Items, Item,
 * ItemAttributes, OurPrice. Its leaf nodes hold small string-value mappings that write element
 * text either into the model's totals or into one scratch BookDetails. The callback on each Item
 * node copies that scratch book into the model's result list, and the callback on Items marks the
 * list loaded.
 */
using System;

using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.store;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.system.security;

namespace com.amazon.kcp.Internal.webservices
{
    /// <summary>
    /// The connector field wc and addClientID are inherited from KindleStoreWebServiceClient, since
    /// neither is declared here.
    /// </summary>
    public class EditorsPicksWebservice : KindleStoreWebServiceClient
    {
        /// <summary>
        /// Runs from the Item node's tag callback, after the item's child elements have been mapped
        /// into the shared scratch book.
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
                // A clone is added because the same BookDetails instance is reused for every Item;
                // adding the instance itself would put the same object in the list again and
                // again.
                model.getResultList().add(book.cloneModel());
                // Resets the scratch book before the next Item's elements are mapped into it.
                book.empty();
            }
        }
        /// <summary>
        /// Registered on the Items node, so the result list is flagged loaded through the callback
        /// on the element that wraps all items.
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
                model.getResultList().setLoaded();
            }
        }
        /// <summary>
        /// Each Set...SVM class binds one element's text to one BookDetails setter on the shared
        /// scratch book; the string setters pass the text through unchanged.
        /// </summary>
        private class SetAsinSVM : IStringValueMapping
        {
            private BookDetails book;
            public SetAsinSVM(BookDetails book)
            {
                this.book = book;
            }
            public void setValue(String value)
            {
                book.setAsin(value);
            }
        }
        private class SetAuthorSVM : IStringValueMapping
        {
            private BookDetails book;
            public SetAuthorSVM(BookDetails book)
            {
                this.book = book;
            }
            public void setValue(String value)
            {
                book.setAuthor(value);
            }
        }
        private class SetCoverUrlSVM : IStringValueMapping
        {
            private BookDetails book;
            public SetCoverUrlSVM(BookDetails book)
            {
                this.book = book;
            }
            public void setValue(String value)
            {
                book.setCoverUrl(value);
            }
        }
        private class SetCurrencyCodeSVM : IStringValueMapping
        {
            private BookDetails book;
            public SetCurrencyCodeSVM(BookDetails book)
            {
                this.book = book;
            }
            public void setValue(String value)
            {
                book.setCurrencyCode(value);
            }
        }
        /// <summary>
        /// The numeric mappings parse the text and swallow any conversion error, so a non-numeric
        /// or out-of-range value, such as "yes" or "99999999999", leaves the field as it was
        /// instead of aborting the parse.
        /// </summary>
        private class SetIsOrderableSVM : IStringValueMapping
        {
            private BookDetails book;
            public SetIsOrderableSVM(BookDetails book)
            {
                this.book = book;
            }
            public void setValue(String value)
            {
                try
                {
                    this.book.setIsOrderable(System.Convert.ToInt32(value));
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
            public void setValue(String value)
            {
                try
                {
                    this.book.setIsPreOrder(System.Convert.ToInt32(value));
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
            public void setValue(String value)
            {
                book.setPrice(value);
            }
        }
        /// <summary>
        /// InvariantCulture makes "4.99" parse as 4.99 on every device; under a locale that uses a
        /// comma as the decimal separator, culture-sensitive parsing would read it differently or
        /// fail.
        /// </summary>
        private class SetPriceValueSVM : IStringValueMapping
        {
            private BookDetails book;
            public SetPriceValueSVM(BookDetails book)
            {
                this.book = book;
            }
            public void setValue(String value)
            {
                try
                {
                    this.book.setPriceValue(System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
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
            public void setValue(String value)
            {
                try
                {
                    this.book.setRating(System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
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
            public void setValue(String value)
            {
                book.setTitle(value);
            }
        }
        /// <summary>
        /// Fed from TotalItems; for example, the text "37" gives setTotalItems(37), and unparsable
        /// text is ignored.
        /// </summary>
        private class TotalItemSVM : IStringValueMapping
        {
            private CSearchModel model;
            public TotalItemSVM(CSearchModel model)
            {
                this.model = model;
            }
            public void setValue(String value)
            {
                try
                {
                    this.model.setTotalItems(System.Convert.ToInt32(value));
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
            public void setValue(String value)
            {
                try
                {
                    this.model.setTotalPages(System.Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Fed from TotalItemsInThisRequest, the count of items in this page, as opposed to
        /// TotalItems for the whole result.
        /// </summary>
        private class TotalReceivedSVM : IStringValueMapping
        {
            private CSearchModel model;
            public TotalReceivedSVM(CSearchModel model)
            {
                this.model = model;
            }
            public void setValue(String value)
            {
                try
                {
                    this.model.setTotalReceived(System.Convert.ToInt32(value));
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// The connector is kept by the base class and later used as wc when the request is
        /// created.
        /// </summary>
        public EditorsPicksWebservice(LightWebConnector webConnector) : base(webConnector)
        {
        }
        /// <summary>
        /// Returns null when the describer cannot be built or the request cannot be created;
        /// otherwise it returns the configured request, which the caller runs asynchronously.
        /// </summary>
        public IAsynchronousCallback createEditorsPicksRequest(CSearchModel model, IStatusTracker statusTracker)
        {
            bool success = true;
            SAXDescriberHandler describer = null;
            WebServiceRequest request = null;
            WebserviceURL url = KindleWebServiceURLs.getEditorsPicksURL();
            // With a page size of 10 and page 2, the query string is "?pageSize=10&page=2",
            // appended to the endpoint's full URL.
            String request_url = url.getFullURL() + "?pageSize=" + model.getPageSize() + "&page=" + model.getPageNumber();
            request_url = addClientID(request_url);
            // The && short-circuit skips request creation once the describer fails, so request
            // stays null and null is returned.
            success = success && (describer = getNewEditorsPicksDescriber(model)) != null;
            success = success && (request = WebServiceRequest.createRequest(this.wc, request_url, describer, statusTracker)) != null;
            // The timeout and content type are applied only to a request that was created; the
            // timeout comes from the same URL entry as the address.
            if (request != null)
            {
                request.SetTimeout(url.getTimeout());
                // SetExpectedContentType takes a char array, hence the conversion from the string.
                request.SetExpectedContentType("text/xml".ToCharArray());
            }
            return request;
        }

        /// <summary>
        /// Builds the describer tree bound to model. It returns null if any node cannot be created,
        /// and it discards the handler if any name, mapping or callback setter reports false. Each
        /// call creates its own scratch BookDetails, so separate describers do not share item
        /// state.
        /// </summary>
        public static SAXDescriberHandler getNewEditorsPicksDescriber(CSearchModel model)
        {
            SAXDescriberNode Response = null;
            SAXDescriberNode TotalItems = null;
            SAXDescriberNode TotalPages = null;
            SAXDescriberNode TotalItemsInThisRequest = null;
            SAXDescriberNode Items = null;
            SAXDescriberNode CSheets_Item = null;
            SAXDescriberNode ASIN = null;
            SAXDescriberNode ItemAttributes = null;
            SAXDescriberNode CoverImage = null;
            SAXDescriberNode Title = null;
            SAXDescriberNode Authors = null;
            SAXDescriberNode Rating = null;
            SAXDescriberNode ShouldPreorder = null;
            SAXDescriberNode IsOrderable = null;
            SAXDescriberNode OurPrice = null;
            SAXDescriberNode Amount = null;
            SAXDescriberNode CurrencyCode = null;
            SAXDescriberNode FormattedString = null;
            SAXDescriberHandler retVal = null;

            // This single instance is shared by every item-level mapping and by the AddCallback
            // below; it holds one item at a time.
            BookDetails book = new BookDetails();

            bool success = true;

            retVal = new SAXDescriberHandler();
            // The root node's only child is the Response element; every other node hangs beneath
            // it.
            Response = retVal.getRootNode().getNewChild();
            if (Response == null)
            {
                return null;
            }

            // Each setter result is ANDed into success, and short-circuiting stops later setters
            // from being called once one has failed, though the nodes are still created.
            success = success && Response.setName("Response");

            TotalItems = Response.getNewChild();
            if (TotalItems == null)
            {
                return null;
            }

            success = success &&
                TotalItems.setName("TotalItems") &&
                TotalItems.setContentMapping(new EditorsPicksWebservice.TotalItemSVM(model));

            TotalPages = Response.getNewChild();
            if (TotalPages == null)
            {
                return null;
            }

            success = success &&
                TotalPages.setName("TotalPages") &&
                TotalPages.setContentMapping(new EditorsPicksWebservice.TotalPagesSVM(model));

            TotalItemsInThisRequest = Response.getNewChild();
            if (TotalItemsInThisRequest == null)
            {
                return null;
            }

            success = success &&
                TotalItemsInThisRequest.setName("TotalItemsInThisRequest") &&
                TotalItemsInThisRequest.setContentMapping(new EditorsPicksWebservice.TotalReceivedSVM(model));

            Items = Response.getNewChild();
            if (Items == null)
            {
                return null;
            }

            // Items carries no content mapping, only the callback that marks the result list
            // loaded.
            success = success &&
                Items.setName("Items") &&
                Items.setTagCallback(2, new EditorsPicksWebservice.LoadedCallback(model));

            CSheets_Item = Items.getNewChild();
            if (CSheets_Item == null)
            {
                return null;
            }

            // The Item node's callback commits the scratch book to the results, so one list entry
            // is produced per Item element.
            success = success &&
                CSheets_Item.setName("Item") &&
                CSheets_Item.setTagCallback(2, new EditorsPicksWebservice.AddCallback(model, book));

            ASIN = CSheets_Item.getNewChild();
            if (ASIN == null)
            {
                return null;
            }

            success = success &&
                ASIN.setName("ASIN") &&
                ASIN.setContentMapping(new EditorsPicksWebservice.SetAsinSVM(book));

            // ItemAttributes is only a grouping node with a name; its children carry the book
            // fields.
            ItemAttributes = CSheets_Item.getNewChild();
            if (ItemAttributes == null)
            {
                return null;
            }

            success = success &&
                ItemAttributes.setName("ItemAttributes");

            CoverImage = ItemAttributes.getNewChild();
            if (CoverImage == null)
            {
                return null;
            }

            success = success &&
                CoverImage.setName("CoverImage") &&
                CoverImage.setContentMapping(new EditorsPicksWebservice.SetCoverUrlSVM(book));

            Title = ItemAttributes.getNewChild();
            if (Title == null)
            {
                return null;
            }

            success = success &&
                Title.setName("Title") &&
                Title.setContentMapping(new EditorsPicksWebservice.SetTitleSVM(book));

            Authors = ItemAttributes.getNewChild();
            if (Authors == null)
            {
                return null;
            }

            success = success &&
                Authors.setName("Authors") &&
                Authors.setContentMapping(new EditorsPicksWebservice.SetAuthorSVM(book));

            Rating = ItemAttributes.getNewChild();
            if (Rating == null)
            {
                return null;
            }

            success = success &&
                Rating.setName("Rating") &&
                Rating.setContentMapping(new EditorsPicksWebservice.SetRatingSVM(book));

            ShouldPreorder = ItemAttributes.getNewChild();
            if (ShouldPreorder == null)
            {
                return null;
            }

            success = success &&
                ShouldPreorder.setName("ShouldPreorder") &&
                ShouldPreorder.setContentMapping(new EditorsPicksWebservice.SetIsPreOrderSVM(book));

            IsOrderable = ItemAttributes.getNewChild();
            if (IsOrderable == null)
            {
                return null;
            }

            success = success &&
                IsOrderable.setName("IsOrderable") &&
                IsOrderable.setContentMapping(new EditorsPicksWebservice.SetIsOrderableSVM(book));

            // OurPrice groups three children: Amount fills the numeric price value, CurrencyCode
            // the currency, and FormattedString the display price string.
            OurPrice = ItemAttributes.getNewChild();
            if (OurPrice == null)
            {
                return null;
            }

            success = success &&
                OurPrice.setName("OurPrice");

            Amount = OurPrice.getNewChild();
            if (Amount == null)
            {
                return null;
            }

            success = success &&
                Amount.setName("Amount") &&
                Amount.setContentMapping(new EditorsPicksWebservice.SetPriceValueSVM(book));

            CurrencyCode = OurPrice.getNewChild();
            if (CurrencyCode == null)
            {
                return null;
            }

            success = success &&
                CurrencyCode.setName("CurrencyCode") &&
                CurrencyCode.setContentMapping(new EditorsPicksWebservice.SetCurrencyCodeSVM(book));

            FormattedString = OurPrice.getNewChild();
            if (FormattedString == null)
            {
                return null;
            }

            success = success &&
                FormattedString.setName("FormattedString") &&
                FormattedString.setContentMapping(new EditorsPicksWebservice.SetPriceSVM(book));

            // A false success anywhere in the chain drops the whole handler, so callers never
            // receive a partly configured tree.
            if (!success)
            {
                retVal = null;
            }
            return retVal;
        }
    }
}
