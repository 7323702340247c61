/*
 * Tracks books that are downloading, raises integer events when downloads are added, updated or
 * removed and on license count errors, and throttles and caches sync metadata requests.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.store.models;
using com.amazon.kcp.library.models;

namespace com.amazon.kcp.library.models.Internal
{
    /**
     *  This class manages the downloading and optimal querying of books currently downloading.
     *   @hide
     */
	  
	  
    public interface IDownloadManager
		{
        void cancelMetadataSynchronization(IBooleanCallback callback);
		void deserializeSyncMetadataCache(string path);
		IIntEventProvider getDownloadAddedEvent();
		/// <summary>
		/// Removal is signalled twice, once before and once after the item leaves the download
		/// list.
		/// </summary>
		IIntEventProvider getDownloadAfterRemovedEvent();
		IIntEventProvider getDownloadBeforeRemovedEvent();
		int getDownloadBookCount();
		IDownloadBookItem getDownloadBookItemFromIndex(int index);
		IIntEventProvider getDownloadUpdatedEvent();
		/// <summary>
		/// The getter reports minutes; the setter below takes a plain int interval.
		/// </summary>
		int getMinSyncMetadataRequestIntervalMinutes();
		IIntEventProvider getOnLicenseCountErrorEvent();
       ISyncMetadata getSyncMetadata();
		void primeSyncMetadataRequest(bool throttled);
		void reuseBookDetailForDownload(IBookDetails bookDetail);
		/// <summary>
		/// Sync metadata can be saved to a path and later read back from one with
		/// deserializeSyncMetadataCache.
		/// </summary>
		void serializeSyncMetadataCache(string path);
		void setMinSyncMetadataRequestInterval(int interval);
		/// <summary>
		/// The result is delivered through a boolean callback while progress goes to the status
		/// tracker; throttled is passed through unchanged.
		/// </summary>
		void synchronizeMetadataIfNeeded(IBooleanCallback callback, IStatusTracker statusTracker, bool throttled);
    }
}
