using System;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.application.models.Internal;
using com.amazon.winphone.util;

namespace com.amazon.kcp.Internal.webservices
{
	/// <summary>
	/// Client of the store's buy service: orders the book of the results model, with the
	/// customer's cookie, and reads the order back into that model.
	/// </summary>
	public class BuyWebservice : KindleStoreWebServiceClient
	{
		public BuyWebservice(LightWebConnector wc) : base(wc)
		{
		}

		/// <summary>
		/// GET "?asin=..." plus the client ID; null when the describer cannot be built.
		/// </summary>
		public IAsynchronousCallback createBuyRequest(AuthenticationManager authManager, BuyResultsModel model, IStatusTracker statusTracker)
		{
			WebserviceURL url = KindleWebServiceURLs.getBuyURL();
			SAXDescriberHandler describer = getNewBuyDescriber(model);
			if (describer == null)
			{
				return null;
			}
			string webServiceURL = addClientID(url.getFullURL() + "?asin=" + model.getBookDetails().getAsin());
			Hashtable<string, string> headers = generateCookieHeader(authManager);
			WebServiceRequest request = WebServiceRequest.createRequest(wc, webServiceURL, describer, statusTracker, headers);
			if (request != null)
			{
				request.SetTimeout(url.getTimeout());
				request.SetExpectedContentType("text/xml".ToCharArray());
			}
			return request;
		}

		/// <summary>
		/// Response/{Message, OrderID, DateAcquired}; a date means the book was already owned.
		/// </summary>
		public static SAXDescriberHandler getNewBuyDescriber(BuyResultsModel model)
		{
			SAXDescriberHandler describer = new SAXDescriberHandler();
			SAXDescriberNode responseNode = describer.getRootNode().getNewChild();
			if (responseNode == null || !responseNode.setName("Response"))
			{
				return null;
			}
			SAXDescriberNode messageNode = responseNode.getNewChild();
			SAXDescriberNode orderNode = responseNode.getNewChild();
			SAXDescriberNode dateNode = responseNode.getNewChild();
			if (messageNode == null || orderNode == null || dateNode == null
				|| !messageNode.setName("Message") || !messageNode.setContentMapping(new StringValueMapping(new EventProviderCallback<String>(model.setMessage)))
				|| !orderNode.setName("OrderID") || !orderNode.setContentMapping(new StringValueMapping(new EventProviderCallback<String>(model.setOrderID)))
				|| !dateNode.setName("DateAcquired") || !dateNode.setContentMapping(new StringValueMapping(new EventProviderCallback<String>(model.setDateAcquired))))
			{
				return null;
			}
			return describer;
		}
	}
}
