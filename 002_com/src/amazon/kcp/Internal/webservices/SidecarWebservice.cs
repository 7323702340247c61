using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.util;
using com.amazon.winphone.util;

namespace com.amazon.kcp.Internal.webservices
{
	/// <summary>
	/// Client of the sidecar service: downloads a book's sidecar (its annotation file) and uploads
	/// the annotation journal. Both requests are signed.
	/// </summary>
	public class SidecarWebservice : KindleStoreWebServiceClient
	{
		private const string JOURNAL_CONTENT_TYPE = "text/xml";

		public SidecarWebservice(LightWebConnector wc) : base(wc)
		{
		}

		/// <summary>
		/// GET of the sidecar of one book, e.g. "?type=EBOK&amp;key=B1" plus a nonce; the body is
		/// written raw into the given stream.
		/// </summary>
		public WebServiceRequest createSidecarRequest(AuthenticationManager authenticationManager, string asin, string type, IDataOutputStream stream, IStatusTracker statusTracker)
		{
			WebserviceURL url = KindleWebServiceURLs.getSidecarURL();
			// The nonce is added before signing, so the signature covers the path that is sent.
			string path = Utils.addNonceToURL(url.getPath() + "?type=" + type + "&key=" + asin);
			Hashtable<string, string> headers = generateSignedHeaders(authenticationManager, "GET", path, "");
			WebServiceRequest request = WebServiceRequest.createRequest(wc, url.getBaseURL() + path, stream, statusTracker, headers, DEFAULT_NUM_RETRY);
			if (request != null)
			{
				request.SetTimeout(url.getTimeout());
			}
			return request;
		}

		/// <summary>
		/// POST of the journal XML, signed over the body; the answer goes to the given stream.
		/// </summary>
		public WebServiceRequest createUploadJournalRequest(AuthenticationManager authenticationManager, string journal, IDataOutputStream stream, IStatusTracker statusTracker)
		{
			WebserviceURL url = KindleWebServiceURLs.getSidecarURL();
			string path = url.getPath();
			Hashtable<string, string> headers = generateSignedHeaders(authenticationManager, "POST", path, journal);
			WebServiceRequest request = WebServiceRequest.createRequest(wc, url.getBaseURL() + path, stream, statusTracker, headers, DEFAULT_NUM_RETRY);
			if (request != null)
			{
				request.setPostData(JOURNAL_CONTENT_TYPE, journal);
				request.SetTimeout(url.getTimeout());
			}
			return request;
		}
	}
}
