namespace com.amazon.device.utils
{
	/// <summary>
	/// Download states of a book on the device, the values of IDownloadBookItemConstants that the
	/// sync records carry.
	/// </summary>
	public static class CoreVisibleConstants
	{
		public const int DISK_STATE_NOT_DOWNLOADED = com.amazon.kcp.library.models.IDownloadBookItemConstants.DBS_NONE;

		public const int DISK_STATE_DOWNLOAD_IN_PROGRESS = com.amazon.kcp.library.models.IDownloadBookItemConstants.DBS_DOWNLOADING;

		public const int DISK_STATE_DOWNLOADED = com.amazon.kcp.library.models.IDownloadBookItemConstants.DBS_DOWNLOADED;
	}
}
