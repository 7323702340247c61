/*
 * Keeps a filtered view of the download manager's sync metadata result list that holds only
 * entries that are not in the downloaded state. It listens to the result list's added,
 * before-deleted and updated index events and keeps its own list in step with them. Each
 * result-list index is turned into a position in its own list, and the library fires its own add,
 * delete and count events with those positions. Download events do not change which entries are
 * held. Instead, they copy the error state, error substate and download state from the download
 * item onto the held metadata with the same ASIN. A license-count error resets the matching entry
 * to not downloaded and reports its position. All subscriptions and the first fill happen in the
 * two-argument constructor, and only if sync metadata exists at that moment.
 */
using System;
using System.Collections.Generic;
using com.amazon.device.utils;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.library.models.Internal;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.selvano.common.log;

namespace com.amazon.kcp.library.models
{
    public class CArchivedItemsLibrary : IArchivedItemsLibrary, IBookList
    {
        /// <summary>
        /// Entries are found again by reference identity, with object.ReferenceEquals, because
        /// their positions differ from those in the result list.
        /// </summary>
        private List<IMetadata> archivedBookList = new List<IMetadata>();
        private IntEventProvider addEvent = new IntEventProvider();
        private IntEventProvider deleteEvent = new IntEventProvider();
        private IntEventProvider onLicenseCountErrorEvent = new IntEventProvider();
        /// <summary>
        /// Despite being an int event, this carries the new size of archivedBookList rather than an
        /// index each time an entry is added or removed.
        /// </summary>
        private IntEventProvider archivedItemsCount = new IntEventProvider();
        private IDownloadManager downloadManager;
        private IFileConnectionFactory fileSystem;

        /// <summary>
        /// The callbacks are built once in the parameterless constructor and kept in fields, so the
        /// same instances registered below stay referenced by this library.
        /// </summary>
        private IIntCallback itemAddedCallback;

        private IIntCallback itemUpdatedCallback;

        private IIntCallback itemBeforeRemovedCallback;

        private IIntCallback downloadAddedCallback;

        private IIntCallback downloadUpdatedCallback;

        private IIntCallback downloadBeforeRemovedCallback;
     
        private IIntCallback replaceDownloadingItemCallback;

        public CArchivedItemsLibrary()
        {
            itemAddedCallback = new IntCallback(new EventProviderCallback<int>((int index) => { itemAdded(index); }));
            itemUpdatedCallback = new IntCallback(new EventProviderCallback<int>((int index) => { itemUpdated(index); }));
            itemBeforeRemovedCallback = new IntCallback(new EventProviderCallback<int>((int index) => { itemBeforeRemoved(index); }));
            downloadAddedCallback = new IntCallback(new EventProviderCallback<int>((int index) => { downloadAdded(index); }));
            downloadUpdatedCallback = new IntCallback(new EventProviderCallback<int>((int index) => { downloadUpdated(index); }));
            downloadBeforeRemovedCallback = new IntCallback(new EventProviderCallback<int>((int index) => { downloadBeforeRemoved(index); }));
            replaceDownloadingItemCallback = new IntCallback(new EventProviderCallback<int>((int index) => { replaceDownloadingItem(index); }));
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the callback fields are set before they
        /// are registered.
        /// </summary>
        public CArchivedItemsLibrary(IDownloadManager downloadManager, IFileConnectionFactory fileSystem) : this()
        {
            this.downloadManager = downloadManager;
            this.fileSystem = fileSystem;

            // The null checks below still guard the wiring, so a null download manager leaves an
            // empty library that is not subscribed to anything.
            Log.logAssert(this.downloadManager != null, "Download Manager is null !");
            Log.logAssert(this.fileSystem != null, "File connection factory is null !");

            if(this.downloadManager != null)
            {
                // Without sync metadata at construction time nothing is registered and the list
                // stays empty, because no later step in this class subscribes.
                if(downloadManager.getSyncMetadata() != null)
                {
                    downloadManager.getSyncMetadata().getResultList().getAddedEvent().register(this.itemAddedCallback);
                    downloadManager.getSyncMetadata().getResultList().getBeforeDeletedEvent().register(this.itemBeforeRemovedCallback);
                    downloadManager.getSyncMetadata().getResultList().getUpdatedEvent().register(this.itemUpdatedCallback);

                    downloadManager.getDownloadAddedEvent().register(this.downloadAddedCallback);
                    downloadManager.getDownloadBeforeRemovedEvent().register(this.downloadBeforeRemovedCallback);
                    downloadManager.getDownloadUpdatedEvent().register(this.downloadUpdatedCallback);

                    downloadManager.getOnLicenseCountErrorEvent().register(this.replaceDownloadingItemCallback);

                    // Fills the list only after registration, firing an add event for each kept
                    // entry and then one count event.
                    refreshArchivedBookList();
                }
            }
        }

        public bool cleanupCoverCache()
        {
            bool ret = false;
            if(fileSystem != null)
            {
                // Returns whatever emptyDirectory reports for the cover serialization folder, and
                // false when no file system was given.
                ret = FileSystemHelper.emptyDirectory(fileSystem, CCoverSerializer.getCoverSerializationPath(fileSystem));
            }
            return ret;
        }

        private void downloadAdded(int index)
        {
            // index is a position in the download manager's list, not in archivedBookList, so the
            // matching entry is found by ASIN.
            IDownloadBookItem bookDownloaded = downloadManager.getDownloadBookItemFromIndex(index);
            Log.logAssert(bookDownloaded.getDownloadState() == CoreVisibleConstants.DISK_STATE_DOWNLOAD_IN_PROGRESS, "The book should be in downloading state !");

            // Sample downloads leave archived entries untouched.
            if(!bookDownloaded.isSample())
            {
                if(downloadManager.getSyncMetadata() != null)
                {
                    // Linear search: only the first entry with the same ASIN is updated, then the
                    // loop stops; entries with a null ASIN never match.
                    for(int i = 0; i < archivedBookList.Count;i++)
                    {
                        IMetadata metadata = archivedBookList[i];
                        Log.logAssert(metadata != null, "Cannot find metadata !");
                        if(metadata != null)
                        {
                            if(metadata.getAsin() != null && metadata.getAsin().Equals(bookDownloaded.getAsin()))
                            {
                                metadata.setErrorState(bookDownloaded.getErrorState());
                                metadata.setErrorSubstate(bookDownloaded.getErrorSubstate());
                                metadata.setState(bookDownloaded.getDownloadState());
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void downloadBeforeRemoved(int index)
        {
            IDownloadBookItem bookRemoved = downloadManager.getDownloadBookItemFromIndex(index);
            Log.logAssert(bookRemoved.getDownloadState() == CoreVisibleConstants.DISK_STATE_DOWNLOADED || bookRemoved.getDownloadState() == CoreVisibleConstants.DISK_STATE_NOT_DOWNLOADED, "The book should be either in downloaded state or none state !");

            // State is copied only when the removed download finished in the downloaded state; a
            // removal in the not-downloaded state changes nothing here.
            if(!bookRemoved.isSample() && bookRemoved.getDownloadState() == CoreVisibleConstants.DISK_STATE_DOWNLOADED)
            {
                if(downloadManager.getSyncMetadata() != null)
                {
                    for(int i = 0 ; i < archivedBookList.Count ; i++)
                    {
                        IMetadata metadata = archivedBookList[i];
                        Log.logAssert(metadata != null,"Cannot fint metadata !");
                        if(metadata != null)
                        {
                            if(metadata.getAsin() != null && metadata.getAsin().Equals(bookRemoved.getAsin()))
                            {
                                metadata.setErrorState(bookRemoved.getErrorState());
                                metadata.setErrorSubstate(bookRemoved.getErrorSubstate());
                                metadata.setState(bookRemoved.getDownloadState());
                                break;
                            }
                        }
                    }
                }
            }
        }


        private void downloadUpdated(int index)
        {
            IDownloadBookItem bookUpdated = downloadManager.getDownloadBookItemFromIndex(index);
            Log.logAssert(bookUpdated != null, "Cannot find book in the downloadmanager fronm index "+index+" !");
            if(bookUpdated != null)
            {
                // Unlike downloadBeforeRemoved, every update of a non-sample download is copied,
                // whatever its download state.
                if(!bookUpdated.isSample())
                {
                    if(downloadManager.getSyncMetadata() != null)
                    {
                        for(int i = 0 ; i < archivedBookList.Count ; i++)
                        {
                            IMetadata metadata = archivedBookList[i];
                            Log.logAssert(metadata != null, "Cannot find metadata !");
                            if(metadata != null)
                            {
                                if(metadata.getAsin() != null && metadata.getAsin().Equals(bookUpdated.getAsin()))
                                {
                                    metadata.setErrorState(bookUpdated.getErrorState());
                                    metadata.setErrorSubstate(bookUpdated.getErrorSubstate());
                                    metadata.setState(bookUpdated.getDownloadState());
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public IIntEventProvider getAddEvent()
        {
            return addEvent;
        }

        public IMetadata getArchivedBookByAsin(string asin, bool isSample)
        {
            for(int i = 0;i < archivedBookList.Count;i++)
            {
                IMetadata metadata = archivedBookList[i];
                // Matches on both ASIN and sample flag, so a sample and a full book with the same
                // ASIN are separate entries; asin must not be null, since Equals is called on it.
                if(asin.Equals(metadata.getAsin()) && isSample == metadata.isSample())
                {
                    return metadata;
                }
            }
            return null;
        }

        public IMetadata getArchivedBookFromIndex(int index)
        {
            // An out-of-range index logs an error and returns null instead of throwing.
            if(index >= 0 && index < archivedBookList.Count)
            {
                return archivedBookList[index];
            }
            Log.log(Log.LEVEL_ERROR, "wrong call to getArchivedBookFromIndex, size is "+archivedBookList.Count+" index requested is "+index);
            return null;
        }

        public IIntEventProvider getArchivedItemsCountEvent()
        {
            return archivedItemsCount;
        }

        public int getBookCount()
        {
            return archivedBookList.Count;
        }

        public IListableBook getBookFromIndex(int index)
        {
            // No range check here, so an out-of-range index throws from List.
            return archivedBookList[index];
        }

        public IIntEventProvider getDeleteEvent()
        {
            return deleteEvent;
        }

        public IIntEventProvider getOnLicenseCountErrorEvent()
        {
            return onLicenseCountErrorEvent;
        }

        public ISyncMetadata getSyncMetadataModel()
        {
            // Needs a download manager, which the parameterless constructor leaves null.
            return downloadManager.getSyncMetadata();
        }

        private void itemAdded(int index)
        {
            ISyncMetadata syncMetadata = downloadManager.getSyncMetadata();
            if(syncMetadata != null)
            {
                // index refers to the result list. Entries that arrive already downloaded are not
                // archived, and kept entries are appended, so their position here is the last
                // index.
                IMetadata metadata = (IMetadata) syncMetadata.getResultList().get(index);
                Log.logAssert(metadata != null,"Metadata from index "+index+" is null !");
                if (metadata != null && metadata.getDownloadState()!=CoreVisibleConstants.DISK_STATE_DOWNLOADED)
                {
                    this.archivedBookList.Add(metadata);
                    // Add event before count event here; itemUpdated fires the same two in the
                    // opposite order.
                    addEvent.notifyListeners(archivedBookList.Count-1);
                    archivedItemsCount.notifyListeners(archivedBookList.Count);
                }
            }
        }

        private void itemBeforeRemoved(int index)
        {
            ISyncMetadata syncMetadata = downloadManager.getSyncMetadata();
            if(syncMetadata != null)
            {
                // Runs before the result list deletes the entry, so get(index) still returns it.
                // For result list [A downloaded, B, C] with C removed at index 2, archivedBookList
                // [B, C] drops position 1.
                IMetadata metadata = (IMetadata) syncMetadata.getResultList().get(index);
                Log.logAssert(metadata != null, "Cannot find metadata !");
                for(int i = 0 ; i < archivedBookList.Count ; i++)
                {
                    if (object.ReferenceEquals(this.archivedBookList[i],metadata))
                    {
                        this.archivedBookList.RemoveAt(i);
                        // The count event fires before the delete event, so listeners see the
                        // reduced size first.
                        archivedItemsCount.notifyListeners(archivedBookList.Count);
                        deleteEvent.notifyListeners(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Brings membership in line with the entry's new download state. An archived entry that
        /// became downloaded is removed, and an entry not held that is no longer downloaded is
        /// appended. Any other combination, such as a held entry that is still not downloaded,
        /// leaves the list unchanged.
        /// </summary>
        private void itemUpdated(int index)
        {
            int itemIndex = -1;
            ISyncMetadata syncMetadata = downloadManager.getSyncMetadata();
            if(syncMetadata != null)
            {
                IMetadata metadata = (IMetadata) syncMetadata.getResultList().get(index);
                Log.logAssert(metadata != null, "Metadata from index "+index+" is null !");
            
                for(int i = 0; i < this.archivedBookList.Count; i++)
                {
                    if (object.ReferenceEquals(this.archivedBookList[i],metadata))
                    {
                        itemIndex = i;
                        break;
                    }
                }

                if (metadata != null && metadata.getDownloadState() == CoreVisibleConstants.DISK_STATE_DOWNLOADED && itemIndex != -1)
                {
                    this.archivedBookList.RemoveAt(itemIndex);
                    archivedItemsCount.notifyListeners(archivedBookList.Count);
                    deleteEvent.notifyListeners(itemIndex);
                }
                else if (metadata != null && metadata.getDownloadState() != CoreVisibleConstants.DISK_STATE_DOWNLOADED && itemIndex == -1)
                {
                    this.archivedBookList.Add(metadata);
                    archivedItemsCount.notifyListeners(archivedBookList.Count);
                    addEvent.notifyListeners(this.archivedBookList.Count-1);
                }
            }
        }

        /// <summary>
        /// Rebuilds from scratch and skips entries that are downloaded or whose state is 0;
        /// itemAdded and itemUpdated check only the downloaded state.
        /// </summary>
        private void refreshArchivedBookList()
        {
            // Clearing sends no delete events, so listeners hear only about the entries added
            // back.
            archivedBookList.Clear();
            ISyncMetadata syncMetadata = downloadManager.getSyncMetadata();
            if (syncMetadata!=null)
            {
                for(int i = 0 ; i < syncMetadata.getResultList().getCount();i++)
                {
                    IMetadata metadata = (IMetadata) syncMetadata.getResultList().get(i);
                    Log.logAssert(metadata != null, "Cannot find metadata !");
                    if (metadata != null && metadata.getDownloadState()!=CoreVisibleConstants.DISK_STATE_DOWNLOADED && metadata.getDownloadState()!=0)
                    {
                        archivedBookList.Add(metadata);
                        addEvent.notifyListeners(archivedBookList.Count-1);
                    }
                }
                archivedItemsCount.notifyListeners(archivedBookList.Count); 
            }
        }

        /// <summary>
        /// downloadBookIndex is a position in the download manager's list. The archived entry with
        /// the same ASIN is set to not downloaded, and its position in archivedBookList is sent
        /// through onLicenseCountErrorEvent.
        /// </summary>
        private void replaceDownloadingItem(int downloadBookIndex)
        {
            IDownloadBookItem downloadBook = downloadManager.getDownloadBookItemFromIndex(downloadBookIndex);
            Log.logAssert(downloadBook != null, "Cannot find book in the downloadmanager from index "+downloadBookIndex+" !");
            if(downloadBook != null)
            {
                Log.logAssert(downloadBook.isSample() == false, "Replacing a wrong row on license count error. We are not suppposed to have a sample book here.");
                if(!downloadBook.isSample())
                {
                    if(downloadManager.getSyncMetadata() != null)
                    {
                        for(int i = 0 ; i < archivedBookList.Count;i++)
                        {
                            IMetadata metadata = archivedBookList[i];
                            Log.logAssert(metadata != null, "Cannot find metadata !");
                            if(metadata != null)
                            {
                                if(metadata.getAsin() == downloadBook.getAsin())
                                {
                                    metadata.setErrorState(downloadBook.getErrorState());
                                    metadata.setErrorSubstate(downloadBook.getErrorSubstate());
                                    // The state is forced to not downloaded rather than copied
                                    // from the download item, unlike the other download handlers.
                                    metadata.setState(CoreVisibleConstants.DISK_STATE_NOT_DOWNLOADED);
                                    onLicenseCountErrorEvent.notifyListeners(i);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public int[] sortByAuthor() 
        {
            return ListableBookSorter.sort(CanonicalSortOrder.BY_AUTHOR, this);
        }
        public int[] sortByTitle() 
        {
            return ListableBookSorter.sort(CanonicalSortOrder.BY_TITLE, this);
        }
    }
}
