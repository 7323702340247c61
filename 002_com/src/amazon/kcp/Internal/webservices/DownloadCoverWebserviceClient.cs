/*
 * Builds a cover download request by splicing a height limit into the cover URL and handing it to
 * the shared LightWebConnector, which writes into the caller's stream and reports to the caller's
 * status tracker.
 */
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.system.drawing;
namespace com.amazon.kcp.Internal.webservices
{
	public class DownloadCoverWebserviceClient
	{
		private LightWebConnector webConnector;

		public DownloadCoverWebserviceClient(LightWebConnector webConnector)
		{
			this.webConnector = webConnector;
		}

		public IAsynchronousCallback createDownloadCoverRequest(string nonResizedCoverUrl, Dimension maxDimension, IDataOutputStream resultStream, IStatusTracker statusTracker)
		{
			string url = insertDimensionsInUrl(nonResizedCoverUrl, maxDimension);
			return webConnector.createRequest(url, resultStream, statusTracker, 1);
		}

		private string insertDimensionsInUrl(string originalUrl, Dimension maxDimension)
		{
			// Only the height is used. For "a/b.jpg" with height 500 the result is
			// "a/b._SCLZZZZZZZ_SY500_.jpg". A null or UNLIMITED dimension, or a URL with no dot,
			// returns the URL unchanged.
			if (maxDimension != null && !maxDimension.Equals(Dimension.UNLIMITED))
			{
				int num = originalUrl.LastIndexOf('.');
				if (num >= 0)
				{
					string newInsert = "._SCLZZZZZZZ_SY" + maxDimension.height + "_";
					return originalUrl.Substring(0, num) + newInsert + originalUrl.Substring(num);
				}
			}
			return originalUrl;
		}
	}
}
