/*
 * Callback contract that receives the IDownloadBookItem affected by an event.
 */
using com.amazon.kcp.library.models;

namespace com.amazon.foundation.Internal
{
	/**
	 * @category EventCallback
	 */
	public interface IDownloadBookItemCallback
	{
		void execute(IDownloadBookItem book);
	}
}
