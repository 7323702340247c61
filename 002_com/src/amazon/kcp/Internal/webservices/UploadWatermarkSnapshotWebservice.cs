using System;
using System.Collections.Generic;
using System.Text;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.winphone.util;
using URLEncoder = com.selvano.common.util.URLEncoder;

namespace com.amazon.kcp.Internal.webservices
{
	/// <summary>
	/// Uploads the watermarks of the books on the device, and the ASINs of those without one, to
	/// the address a to-do item gives.
	/// </summary>
	public class UploadWatermarkSnapshotWebservice : KindleStoreWebServiceClient
	{
		private const string FORM_CONTENT_TYPE = "application/x-www-form-urlencoded";

		public UploadWatermarkSnapshotWebservice(LightWebConnector wc) : base(wc)
		{
		}

		/// <summary>
		/// POST of "watermark=w1&amp;watermark=w2&amp;asin=a1", each value URL-encoded, signed
		/// over the path and body. Null when the upload URL is not an absolute URL.
		/// </summary>
		public IAsynchronousCallback createUploadWatermarkSnapshotRequest(string uploadURL, List<string> watermarks, List<string> asins, IDataOutputStream stream, AuthenticationManager authenticationManager, IStatusTracker statusTracker)
		{
			Uri uri;
			if (!Uri.TryCreate(uploadURL, UriKind.Absolute, out uri))
			{
				return null;
			}
			StringBuilder body = new StringBuilder();
			foreach (string watermark in watermarks)
			{
				body.Append(body.Length > 0 ? "&" : "").Append("watermark=").Append(URLEncoder.encode(watermark));
			}
			foreach (string asin in asins)
			{
				body.Append(body.Length > 0 ? "&" : "").Append("asin=").Append(URLEncoder.encode(asin));
			}
			Hashtable<string, string> headers = generateSignedHeaders(authenticationManager, "POST", uri.PathAndQuery, body.ToString());
			WebServiceRequest request = WebServiceRequest.createRequest(wc, uploadURL, stream, statusTracker, headers, DEFAULT_NUM_RETRY);
			if (request != null)
			{
				request.setPostData(FORM_CONTENT_TYPE, body.ToString());
				request.SetTimeout(KindleWebServiceURLs.getUploadWatermarkSnapshotURL().getTimeout());
			}
			return request;
		}
	}
}
