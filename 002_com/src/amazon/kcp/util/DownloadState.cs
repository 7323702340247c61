using IDownloadBookItemConstants = com.amazon.kcp.library.models.IDownloadBookItemConstants;

namespace com.amazon.kcp.util
{
	/// <summary>
	/// States the download manager gives a book download, in the DBS_ codes the library reads: a
	/// cancelled download is back to not downloaded.
	/// </summary>
	public static class DownloadState
	{
		public const int DOWNLOADING = IDownloadBookItemConstants.DBS_DOWNLOADING;
		public const int COMPLETE = IDownloadBookItemConstants.DBS_DOWNLOADED;
		public const int ERROR = IDownloadBookItemConstants.DBS_ERROR;
		public const int CANCELLED = IDownloadBookItemConstants.DBS_NONE;
	}
}
