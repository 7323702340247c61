/*
 * Builds the store search request for a CSearchModel and the SAX describer that fills that model
 * from the XML reply. createSearchRequest puts the encoded search term, page size and page number
 * into the URL, passes the URL through addClientID, and hands the describer to WebServiceRequest.
 * The describer sends the three Response counts to the model and each Item's fields into one
 * shared BookDetails. At the end of each Item, AddCallback adds that book to the model's result
 * list; LoadedCallback marks the list loaded at the end of Items. The numeric mappings swallow
 * parse errors and leave their target unchanged.
 */
using System;
using System.Diagnostics;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.store.models.Internal;
using com.selvano.common.util;
namespace com.amazon.kcp.Internal.webservices
{
	public class SearchWebservice : KindleStoreWebServiceClient
	{
		public SearchWebservice(LightWebConnector webConnector):base(webConnector)
		{
		}
		/// <summary>
		/// Returns null when the describer cannot be built or createRequest fails. For example, the
		/// term "dune" with pageSize 10 and page 2 gives the search URL followed by
		/// "?query=dune&amp;pageSize=10&amp;page=2", before addClientID is applied.
		/// </summary>
		public IAsynchronousCallback createSearchRequest(CSearchModel model, IStatusTracker statusTracker)
		{
			bool success = true;
			SAXDescriberHandler newSearchDescriber = null;
			WebServiceRequest webServiceRequest = null;
			WebserviceURL searchURL = KindleWebServiceURLs.getSearchURL();
			// Concat calls ToString on the integer page size and page number.
			string url = string.Concat(new object[]
			{
				searchURL.getFullURL(),
				"?query=",
				com.selvano.common.util.URLEncoder.encode(model.getSearchTerm()),
				"&pageSize=",
				model.getPageSize(),
				"&page=",
				model.getPageNumber()
			});
			url = addClientID(url);
			// The describer is built before the request because the request needs it. If it is
			// null, no request is created and the method returns null.
			if (success && (newSearchDescriber = SearchWebservice.getNewSearchDescriber(model)) != null)
			{
				webServiceRequest = WebServiceRequest.createRequest(this.wc, url, newSearchDescriber, statusTracker);
				success = (webServiceRequest != null);
			}
			else
			{
				success = false;
			}
			// The timeout and expected content type come from the same WebserviceURL as the
			// address.
			if (webServiceRequest != null)
			{
				webServiceRequest.SetTimeout(searchURL.getTimeout());
				webServiceRequest.SetExpectedContentType("text/xml".ToCharArray());
			}
			return webServiceRequest;
		}
		/// <summary>
		/// Builds Response → {TotalItems, TotalPages, TotalItemsInThisRequest, Items → Item →
		/// {ASIN, ItemAttributes → {CoverImage, Title, Authors, Rating, ShouldPreorder,
		/// IsOrderable, OurPrice → {Amount, CurrencyCode, FormattedString}}}}. The handler is
		/// returned only when every getNewChild, setName and mapping call succeeds; otherwise the
		/// result is null.
		/// </summary>
		public static SAXDescriberHandler getNewSearchDescriber(CSearchModel model)
		{
			SAXDescriberHandler result = null;
			// One BookDetails instance is shared by all item nodes and filled field by field;
			// AddCallback clones it at each closing Item tag and then empties it, so a field that a
			// later item omits keeps its default.
			BookDetails book = new BookDetails();
			bool success = true;
			SAXDescriberHandler handler = new SAXDescriberHandler();
			SAXDescriberNode responseNode = handler.getRootNode().getNewChild();
			if (responseNode == null)
			{
				return null;
			}
			success = (success && responseNode.setName("Response"));
			SAXDescriberNode totalItemsNode = responseNode.getNewChild();
			if (totalItemsNode == null)
			{
				return null;
			}
			// The three count elements write directly to the model, not to the book.
			success = (success && totalItemsNode.setName("TotalItems") && totalItemsNode.setContentMapping(new SearchWebservice.SetTotalItemsSVM(model)));

			SAXDescriberNode totalPagesNode = responseNode.getNewChild();
			if (totalPagesNode == null)
			{
				return null;
			}
			success = (success && totalPagesNode.setName("TotalPages") && totalPagesNode.setContentMapping(new SearchWebservice.SetTotalPagesSVM(model)));
			SAXDescriberNode totalReceivedNode = responseNode.getNewChild();
			if (totalReceivedNode == null)
			{
				return null;
			}
			success = (success && totalReceivedNode.setName("TotalItemsInThisRequest") && totalReceivedNode.setContentMapping(new SearchWebservice.SetTotalReceivedSVM(model)));
			SAXDescriberNode itemsNode = responseNode.getNewChild();
			if (itemsNode == null)
			{
				return null;
			}
			// Tag callback 2 on Items runs once, after every Item, and marks the list loaded.
			success = (success && itemsNode.setName("Items") && itemsNode.setTagCallback(2, new SearchWebservice.LoadedCallback(model)));

			SAXDescriberNode itemNode = itemsNode.getNewChild();
			if (itemNode == null)
			{
				return null;
			}
			// Tag callback 2 on Item adds the filled-in book to the list; every field mapping
			// below writes into the same book instance.
			success = (success && itemNode.setName("Item") && itemNode.setTagCallback(2, new SearchWebservice.AddCallback(model, book)));
			SAXDescriberNode asinNode = itemNode.getNewChild();
			if (asinNode == null)
			{
				return null;
			}
			success = (success && asinNode.setName("ASIN") && asinNode.setContentMapping(new SearchWebservice.SetAsinSVM(book)));
			SAXDescriberNode attributesNode = itemNode.getNewChild();
			if (attributesNode == null)
			{
				return null;
			}
			// ItemAttributes only groups its children and has no mapping of its own.
			success = (success && attributesNode.setName("ItemAttributes"));
			SAXDescriberNode coverNode = attributesNode.getNewChild();
			if (coverNode == null)
			{
				return null;
			}
			success = (success && coverNode.setName("CoverImage") && coverNode.setContentMapping(new SearchWebservice.SetCoverUrlSVM(book)));
			SAXDescriberNode titleNode = attributesNode.getNewChild();
			if (titleNode == null)
			{
				return null;
			}
			success = (success && titleNode.setName("Title") && titleNode.setContentMapping(new SearchWebservice.SetTitleSVM(book)));
			SAXDescriberNode authorsNode = attributesNode.getNewChild();
			if (authorsNode == null)
			{
				return null;
			}
			success = (success && authorsNode.setName("Authors") && authorsNode.setContentMapping(new SearchWebservice.SetAuthorSVM(book)));
			SAXDescriberNode ratingNode = attributesNode.getNewChild();
			if (ratingNode == null)
			{
				return null;
			}
			success = (success && ratingNode.setName("Rating") && ratingNode.setContentMapping(new SearchWebservice.SetRatingSVM(book)));
			SAXDescriberNode preorderNode = attributesNode.getNewChild();
			if (preorderNode == null)
			{
				return null;
			}
			success = (success && preorderNode.setName("ShouldPreorder") && preorderNode.setContentMapping(new SearchWebservice.SetIsPreOrderSVM(book)));
			SAXDescriberNode orderableNode = attributesNode.getNewChild();
			if (orderableNode == null)
			{
				return null;
			}
			success = (success && orderableNode.setName("IsOrderable") && orderableNode.setContentMapping(new SearchWebservice.SetIsOrderableSVM(book)));
			SAXDescriberNode priceNode = attributesNode.getNewChild();
			if (priceNode == null)
			{
				return null;
			}
			// OurPrice carries the price twice: Amount becomes a float through SetPriceValueSVM,
			// and FormattedString is kept as display text through SetPriceSVM.
			success = (success && priceNode.setName("OurPrice"));
			SAXDescriberNode amountNode = priceNode.getNewChild();
			if (amountNode == null)
			{
				return null;
			}
			success = (success && amountNode.setName("Amount") && amountNode.setContentMapping(new SearchWebservice.SetPriceValueSVM(book)));
			SAXDescriberNode currencyNode = priceNode.getNewChild();
			if (currencyNode == null)
			{
				return null;
			}
			success = (success && currencyNode.setName("CurrencyCode") && currencyNode.setContentMapping(new SearchWebservice.SetCurrencyCodeSVM(book)));
			SAXDescriberNode formattedPriceNode = priceNode.getNewChild();
			if (formattedPriceNode == null)
			{
				return null;
			}
			// Only this final step decides whether result is set, so one earlier failed call
			// leaves result null.
			if (success && formattedPriceNode.setName("FormattedString") && formattedPriceNode.setContentMapping(new SearchWebservice.SetPriceSVM(book)))
			{
				result = handler;
			}
			return result;
		}
        /// <summary>
        /// Adds the result of cloneModel and only then empties the shared book. Emptying first
        /// would add the cleared state of the book instead of the item's fields.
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
				this.model.getResultList().add(this.book.cloneModel());
				this.book.empty();
			}
		}
        /// <summary>
        /// Marks the model's result list as loaded when the Items element reaches tag callback 2.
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
        /// Plain string mappings such as this one pass the element text to the setter unchanged.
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
        /// <summary>
        /// "1" sets 1 and a null text sets 0. Any conversion error is written to the debug output
        /// and the flag keeps its previous value.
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
                    this.book.setIsOrderable(System.Convert.ToInt32(value));
                }
                catch (Exception exception)
                {
                    Debug.WriteLine("SetIsOrderableSVM - Failed Setting Value - " + exception.ToString());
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
                    this.book.setIsPreOrder(System.Convert.ToInt32(value));
                }
                catch (Exception exception)
                {
                    Debug.WriteLine("SetIsPreOrderSVM - Failed Setting Value - " + exception.ToString());
                }
            }
        }

        /// <summary>
        /// Stores the server's formatted price text as it is, separate from the numeric Amount.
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
        private class SetPriceValueSVM : IStringValueMapping
        {
            private BookDetails book;
            public SetPriceValueSVM(BookDetails book)
            {
                this.book = book;
            }
            /// <summary>
            /// Convert.ToSingle uses the invariant culture, so the amount is read with a dot as the
            /// decimal separator whatever the device's culture.
            /// </summary>
            public void setValue(string value)
            {
                try
                {
                    this.book.setPriceValue(System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception exception)
                {
                    Debug.WriteLine("SetPriceValueSVM - Failed Setting Value - " + exception.ToString());
                }
            }
        }

        /// <summary>
        /// Read with the invariant culture, "4.5" gives 4.5. A comma is taken as a thousands
        /// separator, so "4,5" gives 45. Text that is not a number leaves the rating as it was.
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
                    this.book.setRating(System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception exception)
                {
                    Debug.WriteLine("SetRatingSVM - Failed Setting Value - " + exception.ToString());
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
        /// <summary>
        /// Parse errors are swallowed without any log, so the model keeps its earlier total. A null
        /// text sets 0.
        /// </summary>
        private class SetTotalItemsSVM : IStringValueMapping
		{
			private CSearchModel model;
			public SetTotalItemsSVM(CSearchModel model)
			{
				this.model = model;
			}
			public void setValue(string value)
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
        /// <summary>
        /// Same rule as the total items mapping: bad text is ignored and null gives 0.
        /// </summary>
        private class SetTotalPagesSVM : IStringValueMapping
        {
            private CSearchModel model;
            public SetTotalPagesSVM(CSearchModel model)
            {
                this.model = model;
            }
            public void setValue(string value)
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
        /// Same rule again: bad text is ignored and null gives 0.
        /// </summary>
        private class SetTotalReceivedSVM : IStringValueMapping
        {
            private CSearchModel model;
            public SetTotalReceivedSVM(CSearchModel model)
            {
                this.model = model;
            }
            public void setValue(string value)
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
    }
}
