using System;
using System.Globalization;

using com.amazon.winphone.util;


using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.library;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.util;
using com.selvano.common.log;

namespace com.amazon.kcp.Internal.webservices
{


	/// <summary>
	/// This class calls an HTTP server to request the list of recommended for
	/// you of a user.
	/// </summary>
	public class RecommendedForYouWebservice : KindleStoreWebServiceClient
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="webConnector"> </param>
		public RecommendedForYouWebservice(LightWebConnector webConnector) : base(webConnector)
		{
		}

		/// <summary>
		/// Call the recommended-for-you service
		/// </summary>
		/// <param name="authenticationManager"> the authenticationManager to use to sign the document. </param>
		/// <param name="model"> the CSearch model to fill in. </param>
		/// <return> the IAsynchronousCallback to track the status of the call. </return>
		public IAsynchronousCallback createRecommendedForYouRequest(AuthenticationManager authenticationManager, CSearchModel model, IStatusTracker statusTracker)
		{
			// The flag chains with && so that once one step fails the later steps are skipped and
			// the overall result stays false.
			bool succeeded = true;

			SAXDescriberHandler handler = null;
			WebServiceRequest request = null;
			WebserviceURL url = KindleWebServiceURLs.getRecommendedForYouURL();

			// Page size and page number come from the model, so a caller turns to the next page by
			// updating the model and building a new request.
			string realURL = url.getFullURL() + "?pageSize="+ model.getPageSize() + "&page="+ model.getPageNumber();
			// The client ID is appended before the nonce, so the nonce is added to the URL that
			// already carries the client ID.
			realURL = Utils.addNonceToURL(addClientID(realURL));

			// Without a describer the response cannot be parsed, so request creation is skipped
			// and null is returned.
			succeeded = succeeded && ((handler = getNewRecommendedForYouDescriber(model)) != null);
			var headers = generateCookieHeader(authenticationManager);
			succeeded = succeeded && ((request = WebServiceRequest.createRequest(wc, realURL, handler, statusTracker, headers)) != null);

			// Timeout and content type are only set when a request object exists; a null request
			// is returned to the caller unchanged.
			if (request != null)
			{
				request.SetTimeout(url.getTimeout());
				request.SetExpectedContentType("text/xml".ToCharArray());
			}
			return request;
		}

		/// <summary>
		/// Fills the model with the information found in the stream.
		/// </summary>
		/// <param name="model"> the model to fill. </param>
		/// <return> the describer to use to fill the model using the document. </return>
		public static SAXDescriberHandler getNewRecommendedForYouDescriber(CSearchModel model)
		{
			SAXDescriberNode responseNode = null, totalItemsNode = null, totalPagesNode = null, totalItemsThisRequestNode = null;
			SAXDescriberNode itemsNode = null,  itemNode = null, asinNode = null, itemAttributesNode = null, coverUrlNode = null;
			SAXDescriberNode titleNode = null, authorNode = null, ratingNode = null, shouldPreorderNode = null;
			SAXDescriberNode isOrderableNode = null, priceNode = null, priceValueNode = null, currencyCodeNode = null, priceStringNode = null;
			SAXDescriberHandler result = null;
			// One BookDetails instance is shared by every item mapping and is refilled for each
			// Item element; AddCallback stores a clone, so the list never holds this shared
			// instance.
			BookDetails book = new BookDetails();
			bool succeeded = true;

			result = new SAXDescriberHandler();

			// The describer tree mirrors the expected document: Response holds the totals and
			// Items, Items holds Item, and Item holds ASIN and ItemAttributes with the price
			// fields under OurPrice.
			responseNode = result.getRootNode().getNewChild();
			if (responseNode == null)
			{
				return null;
			}

			succeeded = succeeded && responseNode.setName("Response");

			totalItemsNode = responseNode.getNewChild();
			if (totalItemsNode == null)
			{
				return null;
			}

			succeeded = succeeded && totalItemsNode.setName("TotalItems") && totalItemsNode.setContentMapping(new TotalItemsValueStringValueMapping(model));

			totalPagesNode = responseNode.getNewChild();
			if (totalPagesNode == null)
			{
				return null;
			}
			succeeded = succeeded && totalPagesNode.setName("TotalPages") && totalPagesNode.setContentMapping(new TotalPageStringValueMapping(model));

			totalItemsThisRequestNode = responseNode.getNewChild();
			if (totalItemsThisRequestNode == null)
			{
				return null;
			}
			succeeded = succeeded && totalItemsThisRequestNode.setName("TotalItemsInThisRequest") && totalItemsThisRequestNode.setContentMapping(new TotalReceivedSVM(model));

			itemsNode = responseNode.getNewChild();
			if (itemsNode == null)
			{
				return null;
			}
			// The Items tag callback sets the result list's loaded flag, so it is loaded only when
			// the response reaches the Items element.
			succeeded = succeeded && itemsNode.setName("Items") && itemsNode.setTagCallback(TagCallbackType.TCT_END, new LoadedCallback(model));

			itemNode = itemsNode.getNewChild();
			if (itemNode == null)
			{
				return null;
			}
			// Each Item end adds a clone of the shared book, so every field must already be mapped
			// in by then. Fields missing from an item keep their defaults, as the book is emptied.
			succeeded = succeeded && itemNode.setName("Item") && itemNode.setTagCallback(TagCallbackType.TCT_END, new AddCallback(model, book));

			asinNode = itemNode.getNewChild();
			if (asinNode == null)
			{
				return null;
			}
			succeeded = succeeded && asinNode.setName("ASIN") && asinNode.setContentMapping(new SetAsinSVM(book));

			itemAttributesNode = itemNode.getNewChild();
			if (itemAttributesNode == null)
			{
				return null;
			}
			succeeded = succeeded && itemAttributesNode.setName("ItemAttributes");

			coverUrlNode = itemAttributesNode.getNewChild();
			if (coverUrlNode == null)
			{
				return null;
			}
			succeeded = succeeded && coverUrlNode.setName("CoverImage") && coverUrlNode.setContentMapping(new SetCoverUrlSVM(book));

			titleNode = itemAttributesNode.getNewChild();
			if (titleNode == null)
			{
				return null;
			}
			succeeded = succeeded && titleNode.setName("Title") && titleNode.setContentMapping(new SetTitleSVM(book));

			authorNode = itemAttributesNode.getNewChild();
			if (authorNode == null)
			{
				return null;
			}
			succeeded = succeeded && authorNode.setName("Authors") && authorNode.setContentMapping(new SetAuthorSVM(book));

			ratingNode = itemAttributesNode.getNewChild();
			if (ratingNode == null)
			{
				return null;
			}
			succeeded = succeeded && ratingNode.setName("Rating") && ratingNode.setContentMapping(new SetRatingSVM(book));

			shouldPreorderNode = itemAttributesNode.getNewChild();
			if (shouldPreorderNode == null)
			{
				return null;
			}
			succeeded = succeeded && shouldPreorderNode.setName("ShouldPreorder") && shouldPreorderNode.setContentMapping(new SetIsPreOrderSVM(book));
			
			isOrderableNode = itemAttributesNode.getNewChild();
			if (isOrderableNode == null)
			{
				return null;
			}
			succeeded = succeeded && isOrderableNode.setName("IsOrderable") && isOrderableNode.setContentMapping(new SetIsOrderableSVM(book));

			priceNode = itemAttributesNode.getNewChild();
			if (priceNode == null)
			{
				return null;
			}
			succeeded = succeeded && priceNode.setName("OurPrice");

			priceValueNode = priceNode.getNewChild();
			if (priceValueNode == null)
			{
				return null;
			}
			succeeded = succeeded && priceValueNode.setName("Amount") && priceValueNode.setContentMapping(new SetPriceValueSVM(book));

			currencyCodeNode = priceNode.getNewChild();
			if (currencyCodeNode == null)
			{
				return null;
			}
			succeeded = succeeded && currencyCodeNode.setName("CurrencyCode") && currencyCodeNode.setContentMapping(new SetCurrencyCodeSVM(book));

			priceStringNode = priceNode.getNewChild();
			if (priceStringNode == null)
			{
				return null;
			}
			succeeded = succeeded && priceStringNode.setName("FormattedString") && priceStringNode.setContentMapping(new SetPriceSVM(book));
			// Any failed setName or mapping call discards the whole handler, so a partly built
			// describer is never returned.
			if (!succeeded)
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// This class sets the total numbers of elements present in the cloud.
		/// </summary>
		private class TotalItemsValueStringValueMapping : IStringValueMapping
		{
			CSearchModel model;

			public TotalItemsValueStringValueMapping(CSearchModel model)
			{
				this.model = model;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				try
				{
					// Non-numeric or out-of-range text is ignored and leaves the model's earlier
					// value; "42" sets 42, "abc" leaves it unchanged.
					model.setTotalItems(Convert.ToInt32(value));
				}
				catch (Exception e)
				{
					// Nothing to do, value stays at 0.
				}
			}
		}

		/// <summary>
		/// This class sets the total numbers of pages of the recommended for you result.
		/// </summary>
		private class TotalPageStringValueMapping : IStringValueMapping
		{
			CSearchModel model;

			public TotalPageStringValueMapping(CSearchModel model)
			{
				this.model = model;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				try
				{
					model.setTotalPages(Convert.ToInt32(value));
				}
				catch (Exception)
				{
					// Nothing to do, value stays at 0.
				}
			}
		}

		private class TotalReceivedSVM  : IStringValueMapping
		{
			CSearchModel model;

			public TotalReceivedSVM(CSearchModel model)
			{
				this.model = model;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				try
				{
					model.setTotalReceived(Convert.ToInt32(value));
				}
				catch (Exception)
				{
					// SWALLOW
					// Nothing to do, value stays at 0.
				}
			}
		}

		/// <summary>
		/// This class stacks a book in the result list.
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

			/// <seealso cref= com.amazon.foundation.Internal.ICallback#execute() </seealso>
			public void execute()
			{
				// A clone is added because the shared book is overwritten by the next Item.
				model.getResultList().add(book.cloneModel());
				book.empty();
			}
		}

		/// <summary>
		/// This class sets the loaded flag.
		/// </summary>
		private class LoadedCallback : ICallback
		{
			CSearchModel model;

			public LoadedCallback(CSearchModel model)
			{
				this.model = model;
			}

			/// <seealso cref= com.amazon.foundation.Internal.ICallback#execute() </seealso>
			public void execute()
			{
				model.getResultList().setLoaded();
			}
		}

		/// <summary>
		/// This StringValueMapping sets the Asin.
		/// </summary>
		private class SetAsinSVM : IStringValueMapping
		{
			BookDetails book;

			public SetAsinSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				book.setAsin(value);
			}
		}

		/// <summary>
		/// This StringValueMapping sets the author.
		/// </summary>
		private class SetAuthorSVM : IStringValueMapping
		{
			BookDetails book;

			public SetAuthorSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				book.setAuthor(value);
			}
		}

		/// <summary>
		/// This StringValueMapping sets the cover URL.
		/// </summary>
		private class SetCoverUrlSVM : IStringValueMapping
		{
			BookDetails book;
			public SetCoverUrlSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				book.setCoverUrl(value);
			}
		}

		/// <summary>
		/// This StringValueMapping sets the currency code.
		/// </summary>
		private class SetCurrencyCodeSVM : IStringValueMapping
		{
			BookDetails book;

			public SetCurrencyCodeSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				book.setCurrencyCode(value);
			}
		}

		/// <summary>
		/// This StringValueMapping sets the orderable flag.
		/// </summary>
		private class SetIsOrderableSVM : IStringValueMapping
		{
			BookDetails book;

			public SetIsOrderableSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				try
				{
					// Expects an integer flag; text such as "true" fails to convert and leaves the
					// previous value.
					book.setIsOrderable(Convert.ToInt32(value));
				}
				catch (Exception)
				{
					// nothing to do
				}
			}
		}

		/// <summary>
		/// This StringValueMapping sets the preorder.
		/// </summary>
		private class SetIsPreOrderSVM : IStringValueMapping
		{
			BookDetails book;

			public SetIsPreOrderSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				try
				{
					book.setIsPreOrder(Convert.ToInt32(value));
				}
				catch (Exception)
				{
					// nothing to do
				}
			}
		}

		/// <summary>
		/// This StringValueMapping sets the price.
		/// </summary>
		private class SetPriceSVM : IStringValueMapping
		{
			BookDetails book;

			public SetPriceSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				book.setPrice(value);
			}
		}

		/// <summary>
		/// This StringValueMapping sets the price value.
		/// </summary>
		private class SetPriceValueSVM : IStringValueMapping
		{
			BookDetails book;

			public SetPriceValueSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				try
				{
					// The amount is parsed with the invariant culture, so "4.99" reads the same
					// on every device regardless of its number format; a failure leaves the
					// previous value.
					book.setPriceValue(Convert.ToSingle(value, CultureInfo.InvariantCulture));
				}
				catch (Exception e)
				{
					// nothing to do
				}
			}
		}

		/// <summary>
		/// This StringValueMapping sets the rating.
		/// </summary>
		private class SetRatingSVM : IStringValueMapping
		{
			BookDetails book;

			public SetRatingSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				try
				{
					// A rating that is not numeric keeps the default, as the shared book is emptied
					// after each item.
					book.setRating(Convert.ToSingle(value, CultureInfo.InvariantCulture));
				}
				catch (Exception e)
				{
					// nothing to do
				}
			}
		}

		/// <summary>
		/// This StringValueMapping sets the title.
		/// 
		/// </summary>
		private class SetTitleSVM : IStringValueMapping
		{
			BookDetails book;

			public SetTitleSVM(BookDetails book)
			{
				this.book = book;
			}

			/// <seealso cref= com.amazon.foundation.Internal.IStringValueMapping#setValue(java.lang.string) </seealso>
			public void setValue(string value)
			{
				book.setTitle(value);
			}
		}
	}

}
