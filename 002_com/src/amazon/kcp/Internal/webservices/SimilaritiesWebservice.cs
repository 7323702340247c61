/*
 * Builds a web request that fetches items similar to a CSearchModel's search term, together with a
 * SAX describer tree that maps the XML reply into that model. createSimilaritiesRequest forms the
 * URL from the model's search term, page size and page number, and pairs it with the describer
 * from getNewSimilaritiesDescriber. The describer shares one BookDetails across every Item
 * element. Content mappings fill its fields, and the callback registered on Item adds
 * book.cloneModel() to the model's result list and then empties book. The callback on Items calls
 * setLoaded on that list. Numeric fields that fail to parse are ignored, so their setter is not
 * called.
 */
using System;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;

namespace com.amazon.kcp.Internal.webservices
{
	public class SimilaritiesWebservice : KindleStoreWebServiceClient
	{
		public SimilaritiesWebservice(LightWebConnector webConnector)
			: base(webConnector)
		{
		}

		/// <summary>
		/// Returns null if the describer cannot be built or WebServiceRequest.createRequest returns
		/// null. Otherwise the request carries the URL's timeout and expects text/xml.
		/// </summary>
		public IAsynchronousCallback createSimilaritiesRequest(CSearchModel model, IStatusTracker statusTracker)
		{
			// Attempt at creating the new webservice & all appropriate parts
			bool valid = true;
			SAXDescriberHandler factory = null;
			WebServiceRequest service = null;

			// Get the URL for reading stuff
			WebserviceURL url = KindleWebServiceURLs.getSimilaritiesURL();
			// Example: search term "B00X", page size 10 and page 2 give the full URL followed by
			// "?asin=B00X&pageSize=10&page=2".
			String _url = url.getFullURL() + "?asin=" + model.getSearchTerm() + "&pageSize=" + model.getPageSize() + "&page=" + model.getPageNumber();
			_url = addClientID(_url);

			// The describer is assigned inside the condition. When it is null, no request is
			// created and service stays null, which is what the method returns.
			if (valid && ((factory = getNewSimilaritiesDescriber(model)) != null))
			{
				valid = ((service = WebServiceRequest.createRequest(wc, _url, factory, statusTracker)) != null);

				if (service != null)
				{
					service.SetTimeout(url.getTimeout());
					service.SetExpectedContentType("text/xml".ToCharArray());
				}
			}

			return service;
		}

		/// <summary>
		/// Parses the TotalItems text with Convert.ToInt32. "42" sets 42, while "4.2" or
		/// "3000000000" throws and is swallowed, leaving the total unset.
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
					model.setTotalItems(Convert.ToInt32(value));
				}
				catch (Exception)
				{
					// Ignore it if it's invalid, received bad data, whatever.
				}
			}
		}

		/// <summary>
		/// Same parse-or-ignore rule as TotalItemSVM, applied to the TotalPages element.
		/// </summary>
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
					model.setTotalPages(Convert.ToInt32(value));
				}
				catch (Exception)
				{
					// Ignore it if it's invalid, received bad data, whatever.
				}
			}
		}

		/// <summary>
		/// Same parse-or-ignore rule, applied to TotalItemsInThisRequest, the count of items in
		/// this page of results.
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
					model.setTotalReceived(Convert.ToInt32(value));
				}
				catch (Exception)
				{
					// Ignore it if it's invalid, received bad data, whatever.
				}
			}
		}

		/// <summary>
		/// Stores the ASIN text as received, with no parsing, so it cannot fail here.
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

		private class SetCoverUrlSVM : IStringValueMapping
		{
			private BookDetails book;
			public SetCoverUrlSVM(BookDetails book) { this.book = book; }
			public void setValue(String value)
			{
				book.setCoverUrl(value);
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
		/// Parses the rating under the invariant culture, so "4.5" reads as 4.5 whatever the device
		/// culture is, even one whose decimal separator is a comma. Unparsable text is ignored.
		/// </summary>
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
					book.setRating(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
				}
				catch (Exception)
				{
					// Ignore it if it's invalid, received bad data, whatever.
				}
			}
		}

		/// <summary>
		/// Same invariant-culture parse as SetRatingSVM, applied to the numeric Amount under
		/// OurPrice.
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
					book.setPriceValue(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
				}
				catch (Exception)
				{
					// Ignore it if it's invalid, received bad data, whatever.
				}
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
		/// Keeps the server's FormattedString price text unchanged, alongside the numeric amount
		/// and currency code.
		/// </summary>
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
		/// Expects an integer flag, so "1" and "0" parse. Text such as "true" throws
		/// FormatException and is ignored.
		/// </summary>
		private class SetIsPreOrderSVM : IStringValueMapping
		{
			private BookDetails book;
			public SetIsPreOrderSVM(BookDetails book) { this.book = book; }
			public void setValue(String value)
			{
				try
				{
					book.setIsPreOrder(Convert.ToInt32(value));
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Same integer parse-or-ignore rule as SetIsPreOrderSVM, applied to IsOrderable.
		/// </summary>
		private class SetIsOrderableSVM : IStringValueMapping
		{
			private BookDetails book;
			public SetIsOrderableSVM(BookDetails book) { this.book = book; }
			public void setValue(String value)
			{
				try
				{
					book.setIsOrderable(Convert.ToInt32(value));
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Registered on every Item element and bound to the shared book. The order matters: the
		/// entry is taken from book before book is emptied, and only then can the next Item's
		/// mappings write into it.
		/// </summary>
		private class AddCallback : ICallback
		{
			BookDetails book;
			CSearchModel model;

			public AddCallback(CSearchModel model, BookDetails book)
			{
				this.model = model;
				this.book = book;
			}

			public void execute()
			{
				model.getResultList().add(book.cloneModel());
				book.empty();
			}
		}

		/// <summary>
		/// Registered on the Items element. It marks the model's result list as loaded through
		/// setLoaded.
		/// </summary>
		private class LoadedCallback : ICallback
		{
			CSearchModel model;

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
		/// Builds this tree: Response holds TotalItems, TotalPages, TotalItemsInThisRequest and
		/// Items. Items holds Item, and Item holds ASIN and ItemAttributes. ItemAttributes holds
		/// CoverImage, Title, Authors, Rating, ShouldPreorder, IsOrderable and OurPrice, and
		/// OurPrice holds Amount, CurrencyCode and FormattedString. A null child returns null at
		/// once.
		/// </summary>
		public static SAXDescriberHandler getNewSimilaritiesDescriber(CSearchModel model)
		{
			// Root node
			SAXDescriberNode node0 = null, node1 = null, node2 = null, node3 = null;
			SAXDescriberNode node4 = null, node5 = null, node6 = null, node7 = null, node8 = null;
			SAXDescriberNode node9 = null, node10 = null, node11 = null;
			SAXDescriberNode node12 = null, node12_0 = null, node12_1 = null, node12_1_0 = null;
            SAXDescriberHandler handler = null;

			// This single instance receives every item's fields, so items are only kept through
			// AddCallback.
			BookDetails book = new BookDetails();

			// Attempt at creating the new webservice & all appropriate parts
			bool success = true;

			// Setting up root node.
			handler = new SAXDescriberHandler();
			node0 = handler.getRootNode().getNewChild();
			if (node0 == null) {
				return null;
			}
			// Because && short-circuits, once any setName, mapping or callback returns false,
			// later setters are skipped, but the child nodes are still created.
			success = (success && node0.setName("Response"));

			// Response node's children
			node1 = node0.getNewChild();
			if (node1 == null) {
				return null;
			}
			success = (success
				&& node1.setName("TotalItems")
				&& node1.setContentMapping(new TotalItemSVM(model))
				);

			node2 = node0.getNewChild();
			if (node2 == null) {
				return null;
			}
			success = (success
				&& node2.setName("TotalPages")
				&& node2.setContentMapping(new TotalPagesSVM(model))
				);

			node3 = node0.getNewChild();
			if (node3 == null) {
				return null;
			}
			success = (success
				&& node3.setName("TotalItemsInThisRequest")
				&& node3.setContentMapping(new TotalReceivedSVM(model))
				);

			node4 = node0.getNewChild();
			if (node4 == null) {
				return null;
			}
			success = (success
				&& node4.setName("Items")
				&& node4.setTagCallback(2, new LoadedCallback(model))
				);

			node5 = node4.getNewChild();
			if (node5 == null) {
				return null;
			}
			success = (success
				&& node5.setName("Item")
				&& node5.setTagCallback(2, new AddCallback(model, book))
				);


			node6 = node5.getNewChild();
			if (node6 == null) {
				return null;
			}
			success = (success
				&& node6.setName("ASIN")
				&& node6.setContentMapping(new SetAsinSVM(book))
				);

			node7 = node5.getNewChild();
			if (node7 == null) {
				return null;
			}
			success = (success
				&& node7.setName("ItemAttributes"));
			node8 = node7.getNewChild();
			if (node8 == null) {
				return null;
			}
			success = (success
				&& node8.setName("CoverImage")
				&& node8.setContentMapping(new SetCoverUrlSVM(book))
				);

			node9 = node7.getNewChild();
			if (node9 == null) {
				return null;
			}
			success = (success
				&& node9.setName("Title")
				&& node9.setContentMapping(new SetTitleSVM(book))
				);

			node10 = node7.getNewChild();
			if (node10 == null) {
				return null;
			}
			success = (success
				&& node10.setName("Authors")
				&& node10.setContentMapping(new SetAuthorSVM(book))
				);

			node11 = node7.getNewChild();
			if (node11 == null) {
				return null;
			}
			success = (success
				&& node11.setName("Rating")
				&& node11.setContentMapping(new SetRatingSVM(book))
				);

			node12 = node7.getNewChild();
			if (node12 == null) {
				return null;
			}
			success = (success
				&& node12.setName("ShouldPreorder")
				&& node12.setContentMapping(
					new SetIsPreOrderSVM(book)
				));

			// node12 is reused for IsOrderable. The ShouldPreorder child was fully configured
			// before the local variable was overwritten.
			node12 = node7.getNewChild();
			if (node12 == null) {
				return null;
			}
			success = (success
				&& node12.setName("IsOrderable")
				&& node12.setContentMapping(
					new SetIsOrderableSVM(book)
				));

			node12_0 = node7.getNewChild();
			if (node12_0 == null) {
				return null;
			}
			success = (success
				&& node12_0.setName("OurPrice"));

			node12_1 = node12_0.getNewChild();
			if (node12_1 == null) {
				return null;
			}
			success = (success
				&& node12_1.setName("Amount")
				&& node12_1.setContentMapping(new SetPriceValueSVM(book))
				);

			node12_1_0 = node12_0.getNewChild();
			if (node12_1_0 == null) {
				return null;
			}
			success = (success
				&& node12_1_0.setName("CurrencyCode")
				&& node12_1_0.setContentMapping(new SetCurrencyCodeSVM(book))
				);

			// node12_1 is reused for FormattedString after Amount was configured; both are
			// children of OurPrice.
			node12_1 = node12_0.getNewChild();
			if (node12_1 == null) {
				return null;
			}
			success = (success
				&& node12_1.setName("FormattedString")
				&& node12_1.setContentMapping(new SetPriceSVM(book))
				);

            // Any failed step discards the whole handler, so callers get null rather than a partly
            // built describer.
            if (!success)
            {
                handler = null;
            }

            return handler;
		}
	}
}
