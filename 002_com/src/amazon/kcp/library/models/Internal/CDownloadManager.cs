using System;
using System.Collections.Generic;

using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models;
using com.amazon.kcp.util;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.winphone.util;
using com.selvano.common.log;
using com.selvano.common.parser;
using com.selvano.common.util;


namespace com.amazon.kcp.library.models.Internal
{
    public class CDownloadManager : IDownloadManager
    {
        private IKindleApplicationController applicationController;

        /// <summary>
        /// Entries in progress; the index of an entry here is the value passed to every download
        /// event, so indices shift whenever an entry is removed.
        /// </summary>
        private List<CDownloadBookItem> downloadBooks = new List<CDownloadBookItem>();

        private IFileConnectionFactory fileConnection;

        private ImageFactory imageFactory;

        private SyncMetadataWebService webservicesClient;

        private const int DOWNLOAD_MANAGER_DEFAULT_SYNC_INTERVAL = 30;

        private const string FORCE_SYNC_METADATA_STATE = "force_sync_metadata";

        private const string LAST_SYNC_METADATA_DATE_STATE = "last_syncmetadata_date";

        private const int MILLISECONDS_PER_MINUTE = 60000;

        private const string MIN_SYNC_METADATA_INTERVAL_STATE = "min_sync_metadata_interval";

        /// <summary>
        /// Newest request at index 0, oldest at the end; notification and cancellation both treat
        /// the last element as the oldest.
        /// </summary>
        private List<PendingSynchronization> pendingCallbacks = new List<PendingSynchronization>();

        private CAsynchronousCallbackExecutor syncMetadataExecutor = new CAsynchronousCallbackExecutor();

        private IntEventProvider downloadAddedEvent = new IntEventProvider();

        private IntEventProvider downloadBeforeRemovedEvent = new IntEventProvider();

        private IntEventProvider downloadAfterRemovedEvent = new IntEventProvider();    

        private IntEventProvider downloadUpdatedEvent = new IntEventProvider();

        private IntEventProvider onLicenseCountErrorEvent = new IntEventProvider();

        private ISecureStorage secureStorage;

        /// <summary>
        /// Loaded from secure storage as Unix milliseconds; defaults to the Unix epoch, so a first
        /// run is never considered recent.
        /// </summary>
        private DateTime lastSyncMetadataDate;

        private bool forceSyncMetadata;

        /// <summary>
        /// Set only by the HTTP status callback below; it tells a failed run apart from one that
        /// got a response before failing.
        /// </summary>
        private bool startedSyncMetadataConnection;

        /// <summary>
        /// Holds one book's details, set by reuseBookDetailForDownload, so a download can be listed
        /// even when its ASIN is not in the sync metadata results.
        /// </summary>
        private CDownloadBookItem downloadBookCache;

        private ICallback logOutCallback;

        private string metadataCachePath;

        private ICallback metadataSynchronizedCallback;

        /// <summary>
        /// In minutes; defaults to 30 when nothing valid is stored.
        /// </summary>
        private int minSyncMetadataRequestInterval;

        private SyncMetadata syncMetadata;

        private IIntCallback syncMetadataReceivedStatusCallback;

        private IStatefulTodoItemCallback todoItemAddedCallback;

        private IStatefulTodoItemCallback todoItemErrorCallback;

        private IStatefulTodoItemCallback todoItemProcessedCallback;

        /// <summary>
        /// Restores the persisted sync state before any request can be made, wraps the private
        /// handlers as callback objects, and subscribes to log-out so cached metadata is emptied
        /// when the user signs out.
        /// </summary>
        public CDownloadManager(IKindleApplicationController applicationController, IFileConnectionFactory fileSystem, ImageFactory imageFactory, ISecureStorage secureStorage, string metadataCachePath) 
        {
            this.applicationController = applicationController;
            this.fileConnection = fileSystem;
            this.imageFactory = imageFactory;
            this.secureStorage = secureStorage;
            this.metadataCachePath = metadataCachePath;
            webservicesClient = new SyncMetadataWebService(this.applicationController.getWebConnector());
            lastSyncMetadataDate = getStoredDate(LAST_SYNC_METADATA_DATE_STATE, DateTimeUtilities.UnixEpochBeginUtc);
            forceSyncMetadata = getStoredBool(FORCE_SYNC_METADATA_STATE, false);
            minSyncMetadataRequestInterval = getStoredInt(MIN_SYNC_METADATA_INTERVAL_STATE, DOWNLOAD_MANAGER_DEFAULT_SYNC_INTERVAL);
            todoItemAddedCallback = new StatefulTodoItemCallback(delegate(StatefulTodoItemWrapper item)
            {
                this.onTodoItemAdded(item);
            });
            todoItemProcessedCallback = new StatefulTodoItemCallback(delegate(StatefulTodoItemWrapper item)
            {
                this.onTodoItemProcessed(item);
            });
            todoItemErrorCallback = new StatefulTodoItemCallback(delegate(StatefulTodoItemWrapper item)
            {
                this.onTodoItemError(item);
            });
            metadataSynchronizedCallback = new GenericCallback(delegate
            {
                this.onSynchronizeMetadataFinished();
            });
            logOutCallback = new GenericCallback(delegate
            {
                this.onLogOut();
            });
            // Any status from 1 to 399 counts as a response. For example, 200 sets the flag, while
            // 500, or 0 with no response, leaves it false.
            syncMetadataReceivedStatusCallback = new IntCallback(delegate(int value)
            {
                if (value < 400 && value > 0) {
                    this.startedSyncMetadataConnection = true;
                }
            });
            this.applicationController.getAuthenticationManager().getLogOutEvent().register(logOutCallback);
        }

        /// <summary>
        /// Finds the callback by reference. A match that is not the oldest pending entry is simply
        /// dropped. The oldest entry is left in the list and the running executor is stopped
        /// instead. Null or unknown callbacks are ignored.
        /// </summary>
        public void cancelMetadataSynchronization(IBooleanCallback callback)
        {
            if (callback != null)
            {
                for (int i = 0; i < pendingCallbacks.Count; i++)
                {
                    if (pendingCallbacks[i].callback == callback)
                    {
                        if (i == pendingCallbacks.Count - 1)
                        {
                            Log.logAssert(syncMetadataExecutor.isRunning());
                            syncMetadataExecutor.stop();
                            return;
                        }
                        pendingCallbacks.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Cached metadata is loaded only for an authenticated user; otherwise the cache file is
        /// deleted so it cannot be read by a later session.
        /// </summary>
        public void deserializeSyncMetadataCache(string path)
        {
            if (applicationController.getAuthenticationManager().isAuthenticated())
            {
                getSyncMetadata().deSerializeMetaData(path, imageFactory);
                return;
            }

            FileSystemHelper.deleteFile(fileConnection, path);
        }

        public IIntEventProvider getDownloadAddedEvent()
        {
            return downloadAddedEvent;
        }

        public IIntEventProvider getDownloadAfterRemovedEvent()
        {
            return downloadAfterRemovedEvent;
        }

        public IIntEventProvider getDownloadBeforeRemovedEvent()
        {
            return downloadBeforeRemovedEvent;
        }

        public int getDownloadBookCount()
        {
            return downloadBooks.Count;
        }

        /// <summary>
        /// Matches on both ASIN and sample flag, so a book and its sample can be listed side by
        /// side. Returns -1 when neither matches.
        /// </summary>
        private int getDownloadBookIndex(TodoItem item)
        {
            Log.logAssert(shouldHandleTodoItem(item));
            for (int i = 0; i < downloadBooks.Count; i++)
            {
                IDownloadBookItem downloadBook = downloadBooks[i];
                if (((downloadBook.getAsin() == item.getKey())) && downloadBook.isSample() == isSample(item))
                {
                    return i;
                }
            }
            return -1;
        }

        public IDownloadBookItem getDownloadBookItemFromIndex(int index)
        {
            return downloadBooks[index];
        }

        public IIntEventProvider getDownloadUpdatedEvent()
        {
            return downloadUpdatedEvent;
        }

        public int getMinSyncMetadataRequestIntervalMinutes()
        {
            return this.minSyncMetadataRequestInterval;
        }

        public IIntEventProvider getOnLicenseCountErrorEvent()
        {
            return onLicenseCountErrorEvent;
        }

        /// <summary>
        /// Only "1" and "0" are recognised, matching storeBool; any other stored text falls back to
        /// the default.
        /// </summary>
        private bool getStoredBool(string key, bool defaultValue)
        {
            string value = secureStorage.getValue(key);
            if (!Utils.isNullOrEmpty(value))
            {
                if (value.Equals("1"))
                {
                    return true;
                }
                if (value.Equals("0"))
                {
                    return false;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// The stored form is a decimal count of Unix milliseconds, written by storeDate;
        /// unparsable text gives the default.
        /// </summary>
        private DateTime getStoredDate(string key, DateTime defaultValue)
        {
            long outDate;
            string value = secureStorage.getValue(key);
            if (!Utils.isNullOrEmpty(value) && long.TryParse(value, out outDate))
            {
                return DateTimeUtilities.ConvertUnixMillisecondsToDateTime(outDate);
            }
            return defaultValue;
        }

        /// <summary>
        /// Convert.ToInt32 throws on non-numeric or out-of-range text, and the catch turns that
        /// into the default, so a corrupt value cannot stop construction.
        /// </summary>
        private int getStoredInt(string key, int defaultValue)
        {
            string value = secureStorage.getValue(key);
            int outValue;
            if (!Utils.isNullOrEmpty(value))
            {
                try
                {
                    outValue = System.Convert.ToInt32(value);
                }
                catch
                {
                    outValue = defaultValue;
                }
            }
            else
            {
                return defaultValue;
            }
            return outValue;
        }

        public ISyncMetadata getSyncMetadata()
        {
            if (this.syncMetadata == null)
            {
                this.syncMetadata = new SyncMetadata(fileConnection);
                applicationController.getTodoManager().getItemAddedEvent().register(todoItemAddedCallback);
                applicationController.getTodoManager().getItemProcessedEvent().register(todoItemProcessedCallback);
                applicationController.getTodoManager().getItemErrorEvent().register(todoItemErrorCallback);
            }
            return syncMetadata;
        }

        private bool isSample(TodoItem item)
        {
            Log.logAssert(shouldHandleTodoItem(item));
            return item.getType() == TodoItem.Type.BOOK_SAMPLE;
        }

        /// <summary>
        /// Pops from the end, so callers are answered oldest first. Each one receives the
        /// executor's error flag from the most recent run. A null callback keeps its place in the
        /// queue but is skipped when answered.
        /// </summary>
        private void notifyPendingCallbacks()
        {
            while (pendingCallbacks.Count != 0)
            {
                IBooleanCallback callback = pendingCallbacks[pendingCallbacks.Count - 1].callback;
                pendingCallbacks.RemoveAt(pendingCallbacks.Count - 1);

                if (callback != null)
                {
                    callback.execute(syncMetadataExecutor.hasError());
                }
            }
        }

        private void onLogOut()
        {
            if (syncMetadata != null)
            {
                syncMetadata.empty(metadataCachePath);
            }
        }

        /// <summary>
        /// On success, the sync time and the cleared force flag are persisted, and the
        /// server-supplied intervals and annotation status are passed on. The interval goes through
        /// the controller's download manager and is stored. The result is then written to the cache
        /// path. After a failed run that had received a response, the partial metadata is emptied.
        /// Waiting callers are answered in both cases.
        /// </summary>
        private void onSynchronizeMetadataFinished()
        {
            Log.logAssert(!syncMetadataExecutor.isRunning());
            Log.logAssert(pendingCallbacks.Count != 0);

            if (!syncMetadataExecutor.hasError())
            {
                setLastSyncMetadataDate(DateTime.UtcNow);
                setForceSyncMetadata(false);
                applicationController.getTodoManager().setMinTodoItemRequestInterval(syncMetadata.getMinTodoItemRequestIntervalMinutes());
                applicationController.getDownloadManager().setMinSyncMetadataRequestInterval(syncMetadata.getMinSyncMetadataRequestIntervalMinutes());
                applicationController.getAnnotationCache().setAnnotationSyncStatus(syncMetadata.getAnnotationSyncStatus());
                getSyncMetadata().serializeMetaData(metadataCachePath);
            }
            else if (startedSyncMetadataConnection && syncMetadata != null)
            {
                syncMetadata.empty(null);
            }

            notifyPendingCallbacks();
        }

        private void onTodoItemAdded(StatefulTodoItemWrapper itemWrapper)
        {
            TodoItem item = itemWrapper.getTodoItem();

            if (shouldSyncAfterTodoItem(itemWrapper))
            {
                setForceSyncMetadata(true);
            }

            // Non-delete items go through the download filter; deletions skip it and cancel by
            // ASIN alone.
            if (item.getAction() != TodoItem.Action.DELETE)
            {
                if (shouldHandleTodoItem(item))
                {
                    // An unknown item is listed only when book details can be found. For example,
                    // an ASIN in neither the metadata results nor the cached detail adds nothing.
                    // A known item is set back to downloading.
                    int itemIndex = getDownloadBookIndex(item);
                    if (itemIndex == -1)
                    {
                        IDownloadBookItem book = getBookInfo(item.getKey());
                        if (book != null)
                        {
                            CDownloadBookItem dbi = new CDownloadBookItem();
                            dbi.setAsin(item.getKey());
                            dbi.setTitle(book.getTitle());
                            dbi.setAuthor(book.getAuthor());
                            dbi.setCoverUrl(book.getCoverUrl());
                            dbi.setCover(book.getCover());
                            dbi.setSample(isSample(item));
                            dbi.setDate(DateTimeUtilities.millisecondsSinceEpoch());
                            dbi.setCoverState(book.getCoverState());
                            downloadBooks.Add(dbi);
                            // The new entry was appended, so its index is Count - 1.
                            downloadAddedEvent.notifyListeners(downloadBooks.Count - 1);
                        }
                    }
                    else
                    {
                        downloadBooks[itemIndex].setDownloadState(DownloadState.DOWNLOADING);
                        downloadUpdatedEvent.notifyListeners(itemIndex);
                    }
                }
            }
            else
            {
                // This match ignores case and the sample flag, so the first entry with that ASIN
                // is cancelled.
                int matchIndex = -1;
                for (int i = 0; i < downloadBooks.Count; i++)
                {
                    IDownloadBookItem candidate = downloadBooks[i];
                    if (candidate.getAsin().Equals(item.getKey(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        matchIndex = i;
                        break;
                    }
                }
                if (matchIndex >= 0)
                {
                    downloadBooks[matchIndex].setDownloadState(DownloadState.CANCELLED);
                    // The before-removed event fires while the entry is still at matchIndex, so
                    // listeners can read it; the after-removed event repeats the same index once
                    // the entry is gone.
                    downloadBeforeRemovedEvent.notifyListeners(matchIndex);
                    downloadBooks.RemoveAt(matchIndex);
                    downloadAfterRemovedEvent.notifyListeners(matchIndex);
                }
            }
        }

        /// <summary>
        /// Reports a failure metric, carrying the server's failure code when there is one, then
        /// removes the entry from the list.
        /// </summary>
        private void onTodoItemError(StatefulTodoItemWrapper item)
        {
            if (shouldHandleTodoItem(item.getTodoItem()))
            {
                int itemIndex = getDownloadBookIndex(item.getTodoItem());
                if (itemIndex != -1)
                {
                    StatefulTodoItemWrapper.Error error = item.getError();
                    string errorCode = item.getTodoItem().getServerFailureCode();

                    if (!Utils.isNullOrEmpty(errorCode))
                    {
                        Map eventMap = new HashMap();
                        eventMap.put("ErrorCode", errorCode);

                        MetricsManager.getInstance().reportMetric("DownloadManager", "BookDownloadFailure", MetricType.ERROR, eventMap, 
                                                                  (string)null);
                    }
                    else
                    {
                        MetricsManager.getInstance().reportMetric("DownloadManager", "BookDownloadFailure", 
                                                                  MetricType.ERROR);
                    }

                    // A CDE error raises only the license-count event. Any other error first
                    // records the error and its substate on the entry and raises an update, so
                    // listeners see the error before the entry is removed.
                    if (error == StatefulTodoItemWrapper.Error.CDE_ERROR)
                    {
                        onLicenseCountErrorEvent.notifyListeners(itemIndex);
                    }
                    else
                    {
                        CDownloadBookItem downloadBook = this.downloadBooks[itemIndex];
                        downloadBook.setErrorState(item.getError().ToString(), item.getSubstate());
                        downloadBook.setDownloadState(DownloadState.ERROR);
                        downloadUpdatedEvent.notifyListeners(itemIndex);
                    }
                    
                    downloadBooks.RemoveAt(itemIndex);
                    downloadAfterRemovedEvent.notifyListeners(itemIndex);
                }
            }
        }

        /// <summary>
        /// A finished download is marked complete and removed with the same before-removed and
        /// after-removed event pair used for cancellation.
        /// </summary>
        private void onTodoItemProcessed(StatefulTodoItemWrapper item)
        {
            if (shouldHandleTodoItem(item.getTodoItem()))
            {
                int itemIndex = getDownloadBookIndex(item.getTodoItem());
                if (itemIndex != -1)
                {
                    downloadBooks[itemIndex].setDownloadState(DownloadState.COMPLETE);
                    downloadBeforeRemovedEvent.notifyListeners(itemIndex);
                    downloadBooks.RemoveAt(itemIndex);
                    downloadAfterRemovedEvent.notifyListeners(itemIndex);
                }
            }
        }

        /// <summary>
        /// Uses the same due-or-not decision as synchronizeMetadataIfNeeded, but only prepares the
        /// request and never runs it.
        /// </summary>
        public void primeSyncMetadataRequest(bool throttled)
        {
            if (shouldSyncMetadata(throttled))
            {
                webservicesClient.primeSyncMetadataRequest(getSyncMetadata());
            }
        }

        /// <summary>
        /// Reuses one cached item, so each call replaces the previous book's details. The cover
        /// image is cleared and only its URL is kept.
        /// </summary>
        public void reuseBookDetailForDownload(IBookDetails bookDetail)
        {
            if (downloadBookCache == null)
            {
                downloadBookCache = new CDownloadBookItem();
            }
            else
            {
                downloadBookCache.empty();
            }

            downloadBookCache.setAsin(bookDetail.getAsin());
            downloadBookCache.setTitle(bookDetail.getTitle());
            downloadBookCache.setAuthor(bookDetail.getAuthor());
            downloadBookCache.setCoverUrl(bookDetail.getCoverUrl());
            downloadBookCache.setCover(null);
        }

        /// <summary>
        /// The cache is written only when metadata has been loaded and the user is authenticated;
        /// in every other case any existing file at the path is deleted.
        /// </summary>
        public void serializeSyncMetadataCache(string path)
        {
            if (syncMetadata == null || !syncMetadata.isLoaded() || !applicationController.getAuthenticationManager().isAuthenticated())
            {
                FileSystemHelper.deleteFile(fileConnection, path);
                return;
            }

            syncMetadata.serializeMetaData(path);
        }

        /// <summary>
        /// The flag is persisted at once, so a pending forced sync survives a restart.
        /// </summary>
        private void setForceSyncMetadata(bool force)
        {
            forceSyncMetadata = force;
            storeBool(FORCE_SYNC_METADATA_STATE, forceSyncMetadata);
        }

        /// <summary>
        /// Storage is written before the field is updated.
        /// </summary>
        private void setLastSyncMetadataDate(DateTime newDate)
        {
            storeDate(LAST_SYNC_METADATA_DATE_STATE, newDate);
            lastSyncMetadataDate = newDate;
        }

        public void setMinSyncMetadataRequestInterval(int interval)
        {
            storeInt(MIN_SYNC_METADATA_INTERVAL_STATE, interval);
            minSyncMetadataRequestInterval = interval;
        }

        private bool shouldHandleTodoItem(TodoItem item)
        {
            if (item.getAction() != TodoItem.Action.DOWNLOAD)
            {
                return false;
            }
            if (item.getType() != TodoItem.Type.BOOK_SAMPLE && item.getType() != TodoItem.Type.BOOK)
            {
                return false;
            }
            return !(item.getKey() == null);
        }

        /// <summary>
        /// True only for a full book (not a sample) whose download or delete needs removal on the
        /// server, which forces the next metadata sync.
        /// </summary>
        private bool shouldSyncAfterTodoItem(StatefulTodoItemWrapper itemWrapper)
        {
            if (((itemWrapper.getTodoItem().getType() != TodoItem.Type.BOOK || !itemWrapper.needsRemoteRemoval()) || ((itemWrapper.getTodoItem().getAction() != TodoItem.Action.DOWNLOAD && itemWrapper.getTodoItem().getAction() != TodoItem.Action.DELETE))))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A sync is due when it is forced, when the call is unthrottled, or when the metadata has
        /// no sync time yet. Otherwise, elapsed whole minutes are compared with the interval. For
        /// example, with an interval of 30, 1,799,999 ms gives 29 and no sync, while 1,800,000 ms
        /// gives 30 and a sync.
        /// </summary>
        private bool shouldSyncMetadata(bool throttled)
        {
            if (forceSyncMetadata || !throttled || Utils.isNullOrEmpty(getSyncMetadata().getSyncTime()))
            {
                return true;
            }
            long elapsedTime = DateTimeUtilities.millisecondsSinceEpoch() - DateTimeUtilities.ConvertToUnixMilliseconds(lastSyncMetadataDate);
            return elapsedTime / MILLISECONDS_PER_MINUTE >= minSyncMetadataRequestInterval;
        }

        private void storeBool(string key, bool value)
        {
            secureStorage.setValue(key, value ? "1" : "0");
        }

        private void storeDate(string key, DateTime value)
        {
            secureStorage.setValue(key, System.Convert.ToString(DateTimeUtilities.ConvertToUnixMilliseconds(value)));
        }

        private void storeInt(string key, int value)
        {
            secureStorage.setValue(key, System.Convert.ToString(value));
        }

        /// <summary>
        /// Every call queues its callback first, so a caller that arrives during a running sync is
        /// answered when that run finishes.
        /// </summary>
        public void synchronizeMetadataIfNeeded(IBooleanCallback callback, IStatusTracker statusTracker, bool throttled)
        {
            PendingSynchronization pendingSynchronization = new PendingSynchronization();
            pendingSynchronization.callback = callback;
            pendingCallbacks.Insert(0, pendingSynchronization);

            if (shouldSyncMetadata(throttled))
            {
                if (!syncMetadataExecutor.isRunning())
                {
                    // The flag is reset for each new run, so the status callback reflects only
                    // this request.
                    startedSyncMetadataConnection = false;
                    WebServiceRequest command = this.webservicesClient.createSyncMetadataRequest(
                        applicationController.getAuthenticationManager(), getSyncMetadata(), statusTracker);
                    command.registerHttpStatusCallback(syncMetadataReceivedStatusCallback);
                    syncMetadataExecutor.execute(command, metadataSynchronizedCallback);
                }
            }
            else if (!syncMetadataExecutor.isRunning())
            {
                // When no sync is due and none is running, every waiting caller is answered at
                // once with the last run's error flag.
                notifyPendingCallbacks();
            }
        }


        /// <summary>
        /// Sync metadata results are searched first, in list order, and the first matching ASIN
        /// wins; the detail cached by reuseBookDetailForDownload is the fallback.
        /// </summary>
        private IDownloadBookItem getBookInfo(string asin)
        {
            if (syncMetadata != null)
            {
                for (int i = 0; i < syncMetadata.getResultList().getCount(); i++)
                {
                    IMetadata data = (IMetadata)syncMetadata.getResultList().get(i);
                    if (asin == data.getAsin())
                    {
                        return data;
                   }
                }
            }
            if (downloadBookCache != null && Utils.areEqual(downloadBookCache.getAsin(), asin))
            {
                return downloadBookCache;
            }
            return null;
        }

        /// <summary>
        /// Wraps the callback so the same callback object can be queued more than once as separate
        /// entries.
        /// </summary>
        private class PendingSynchronization
        {
            public IBooleanCallback callback;
        }

    }

    /// <summary>
    /// Sort type 0 orders by lower-cased title, 1 by lower-cased author, and 3 by a normalised
    /// title. Every other value, including 2, orders by date with the newest first. For example,
    /// dates 200 and 100 give -1, so 200 comes first.
    /// </summary>
    public class BookComparator : com.amazon.foundation.util.Comparator
    {

        private int sortingType;

        /// <summary>
        /// The cache is static, so it is shared by all comparators and keyed by the raw title.
        /// </summary>
        private static Hashtable<string, string> titleCache = new Hashtable<string,string>();

        public BookComparator(int sortingType)
        {
            this.sortingType = sortingType;
        }

        private int compare(SortableBook o1, SortableBook o2)
        {
            switch (sortingType) 
            {
                case 0:
                    return String.CompareOrdinal(o1.book.getTitle().ToLower(), o2.book.getTitle().ToLower());
                case 1:
                    return String.CompareOrdinal(o1.book.getAuthor().ToLower(), o2.book.getAuthor().ToLower());
                case 3:
                        return String.CompareOrdinal(getCachedTitle(o1), getCachedTitle(o2));


               default:
                    long date1 = o1.book.getDate();
                    long date2 = o2.book.getDate();
                    if (date1 == date2) 
                    {
                        return 0;
                    } 
                    else if (date1 > date2) 
                    {
                        return -1;
                    } 
                    else 
                    {
                        return 1;
                    }
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException for anything other than a SortableBook.
        /// </summary>
        public int compare(object o1, object o2)
        {
            return compare((SortableBook) o1, (SortableBook) o2);
        }

        /// <summary>
        /// Each distinct raw title is normalised once, and later comparisons read the cached
        /// result.
        /// </summary>
        private string getCachedTitle(SortableBook sortableBook) 
        {
            string origTitle = sortableBook.book.getTitle();
            string title = titleCache.ContainsKey(origTitle) ? titleCache[origTitle] : null;
            if (title == null) {
                title = getSortableString(origTitle);
                titleCache.Add(origTitle, title);
            }
            return title;
        }

        /// <summary>
        /// Maps each character through UnicodeUtils.sortOrder. It then skips leading characters
        /// that are not a digit or a to z. A leading article followed by a space is also removed.
        /// For example, if the mapped title is "the hobbit", idx moves to 3 and then 4,
        /// Substring(3) gives " hobbit", and trimming leaves "hobbit".
        /// </summary>
        public static string getSortableString(string s) 
        {
            String[] articles = {"the", "an", "a"};

            char[] chars = s.ToCharArray();
            for (int i = 0; i < s.Length; i++) 
            {
                chars[i] = UnicodeUtils.sortOrder(chars[i]);
            }

            string title = new string(chars);

            int idx = 0;
            while (idx < title.Length && !isDigitOrLowerCaseLetter(title[idx])) {
                idx++;
            }

            for (int i = 0; i < articles.Length; i++) {
                // StartsWith tests from position 0 of the mapped title, not from idx.
                if (title.StartsWith(articles[i] + " ")) {
                    idx += articles[i].Length;
                    while (idx < title.Length && title[idx] == ' ') {
                        idx++;
                    }
                    string newTitle = title.Substring(idx - 1);

                    return newTitle.Length > 0 ? newTitle.Trim() : title.Trim();
                }
            }
            return title.Trim();
        }

        private static bool isDigitOrLowerCaseLetter(char c) 
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'z');
        }

        /// <summary>
        /// Pairs a book with an index; only the book is read by the comparator.
        /// </summary>
        public class SortableBook
        {
            public IListableBook book;

            public int index;
        }
    }
}
