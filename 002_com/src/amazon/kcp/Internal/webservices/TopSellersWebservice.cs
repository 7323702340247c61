using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.store.models.Internal;

namespace com.amazon.kcp.Internal.webservices
{
	/// <summary>
	/// Client of the store's top sellers list; the answer has the same form as the best sellers
	/// list, so it is read by the same describer.
	/// </summary>
	public class TopSellersWebservice : KindleStoreWebServiceClient
	{
		public TopSellersWebservice(LightWebConnector webConnector) : base(webConnector)
		{
		}

		/// <summary>
		/// GET "?pageSize=..&amp;page=.." plus the client ID; null when the describer cannot be
		/// built.
		/// </summary>
		public IAsynchronousCallback createTopSellersRequest(CSearchModel model, IStatusTracker statusTracker)
		{
			WebserviceURL url = KindleWebServiceURLs.getTopSellersURL();
			SAXDescriberHandler describer = BestSellersWebservice.getNewBestSellersDescriber(model);
			if (describer == null)
			{
				return null;
			}
			string requestString = addClientID(url.getFullURL() + "?pageSize=" + model.getPageSize() + "&page=" + model.getPageNumber());
			WebServiceRequest request = WebServiceRequest.createRequest(wc, requestString, describer, statusTracker);
			if (request != null)
			{
				request.SetTimeout(url.getTimeout());
				request.SetExpectedContentType("text/xml".ToCharArray());
			}
			return request;
		}
	}
}
