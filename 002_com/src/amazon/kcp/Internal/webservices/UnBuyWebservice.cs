/*
 * Builds a request that reverses a purchase. The URL carries the ASIN and order ID from the
 * request model, and the text of the reply's Response/Message element is written into the results
 * model through a StringValueMapping delegate. The describer is built first, and the request also
 * carries a cookie header from the authentication manager.
 */
using System;
using com.amazon.kcp.store.models;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.application.models.Internal;
using com.amazon.winphone.util;

namespace com.amazon.kcp.Internal.webservices
{
	public class UnBuyWebservice : KindleStoreWebServiceClient
	{
		public UnBuyWebservice(LightWebConnector wc)
			: base(wc)
		{
		}

		public IAsynchronousCallback createUnBuyRequest(IBuyResultsModel requestBuyModel, BuyResultsModel unBuyResults, AuthenticationManager authManager, IStatusTracker statusTracker)
		{
			// Request URL
			WebserviceURL url = KindleWebServiceURLs.getUnBuyURL();
			String urlString = url.getFullURL();
            
			// Create the describer for parsing the response
			SAXDescriberHandler describer = getNewUnBuyDescriber(unBuyResults);
			// Returns null before the URL or headers are built if the describer cannot be created.
			if (describer == null) { return null; }

			// Fill out URL
			urlString += "?asin=" + requestBuyModel.getBookDetails().getAsin() + "&orderID=" + requestBuyModel.getOrderID();
			urlString = addClientID(urlString);

			// Construct and return the web service object
			Hashtable<String, String> extraHeaders = generateCookieHeader(authManager);
			WebServiceRequest ret = WebServiceRequest.createRequest(wc, urlString, describer, statusTracker, extraHeaders);
			if (ret != null) {
				ret.SetTimeout(url.getTimeout());
				ret.SetExpectedContentType("text/xml".ToCharArray());
			}

			return ret;
		}

		/// <summary>
		/// Returns null if a child node cannot be created or if naming or mapping fails.
		/// </summary>
		public static SAXDescriberHandler getNewUnBuyDescriber(BuyResultsModel model)
		{
		    bool success = true;
			SAXDescriberHandler describer = new SAXDescriberHandler();

			SAXDescriberNode node0 = describer.getRootNode().getNewChild();
			if (node0 == null) { return null; }
			success = success && node0.setName("Response");
			SAXDescriberNode node1 = node0.getNewChild();
			if (node1 == null) { return null; }
			success = success && node1.setName("Message") && node1.setContentMapping(new StringValueMapping(delegate(String value)
			{
				model.setMessage(value);
			}));
			
            if (!success)
            {
                describer = null;
            }

			return describer;
		}
	}
}
