/*
 * Builds the signed POST request that uploads device metrics. It takes the endpoint URL, timeout
 * and base address from KindleWebServiceURLs and delegates construction to WebServiceRequest.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.Internal.webservices;
using com.amazon.winphone.util;

namespace com.amazon.kcp.Internal.webservices
{
	public class SendMetricsWebservice : KindleStoreWebServiceClient
	{
		private const string contentType = "KindleDeviceLogs-1.0";

		public SendMetricsWebservice(LightWebConnector wc) : base(wc)
		{
		}

		public IAsynchronousCallback createUploadMetricsRequest(AuthenticationManager authenticationManager, string data, string keyValue, IDataOutputStream dataStream, IStatusTracker statusTracker)
		{
			WebserviceURL sendMetricsURL = KindleWebServiceURLs.getSendMetricsURL();
			// The key is added to the path before signing, so the signature covers the query
			// string as well.
			string path = sendMetricsURL.getPath() + "?key=" + keyValue;
			// The signed headers cover the method, the path with its query and the body, so data
			// must be exactly the string later passed to setPostData.
			Hashtable<string, string> headers = generateSignedHeaders(authenticationManager, "POST", path, data);
			// This is the stream overload with a retry count of 1. It attaches no SAX handler, so
			// XML error elements in the response are not parsed into tracker state. Response bytes
			// go to dataStream.
			WebServiceRequest webServiceRequest = WebServiceRequest.createRequest(wc, sendMetricsURL.getBaseURL() + path, dataStream, statusTracker, headers, 1);
			if (webServiceRequest != null)
			{
				webServiceRequest.setPostData(contentType, data);
				webServiceRequest.SetTimeout(sendMetricsURL.getTimeout());
				webServiceRequest.SetExpectedContentType("text/xml".ToCharArray());
			}
			return webServiceRequest;
		}
	}
}
