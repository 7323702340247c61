/*
 * Keeps the list of books stored on the device and presents it, together with the download
 * manager's in-progress downloads, as one indexed book list: local books take indices 0 to L-1 and
 * downloads follow from L onward. The constructor wires the download manager's add, remove and
 * update events through small callback objects. These post onto the synchronization context and
 * re-raise each event on the library's own events, with the index shifted past the local books.
 * Add, delete and update each also fire the change event. addBookFiles and deleteBook change
 * localBookList and the files behind it, while onSyncMetadataAdded keeps sync metadata entries in
 * step with both lists. A cover is either passed in directly or fetched through a download
 * command, whose result comes back through SetCoverImageSetter.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.library.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.winphone.util;
using com.selvano.common.log;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;


namespace com.amazon.kcp.library.models
{
    public class CLibrary : com.amazon.kcp.library.models.ILibrary, com.amazon.kcp.library.models.IBookList
    {
        /// <summary>
        /// Receives a downloaded cover for one newly added book and hands it to the owning
        /// library's setCover together with the builder that streamed it, so the raw bytes can be
        /// saved as well as the image.
        /// </summary>
        public class SetCoverImageSetter : com.amazon.kcp.application.Internal.IImageSetter
        {
            private com.amazon.kcp.library.models.ILocalBookItem bookToBeAdded;
            private CLibrary clib;
            private com.amazon.kcp.application.Internal.IStreamedImageBuilder imageBuilder;

            public void setImage(com.amazon.kcp.application.Internal.IDownloadableImage image)
            {
                // A null image leaves the book without a cover. The builder is released only after
                // setCover has run, because setCover pulls the image bytes from it.
                if (image != null)
                {
                    com.amazon.system.drawing.Image image2 = image.getImage();
                    clib.setCover(bookToBeAdded, image2, imageBuilder);
                    imageBuilder.release();
                }
            }

            public SetCoverImageSetter(CLibrary clib, com.amazon.kcp.library.models.ILocalBookItem bookToBeAdded, com.amazon.kcp.application.Internal.IStreamedImageBuilder imageBuilder)
            {
                this.clib = clib;
                this.bookToBeAdded = bookToBeAdded;
                this.imageBuilder = imageBuilder;
            }
        }

        /// <summary>
        /// Re-raises a download manager add as the library's add event, using an index in the
        /// combined list.
        /// </summary>
        private class AddEventCallback : com.amazon.foundation.IIntCallback
        {
            private CLibrary clib;

            public void execute(int metadataIndex)
            {
                var index = metadataIndex;
                // Posted to the synchronization context so listeners run there. The download index
                // is shifted by the local book count read when the post runs: 3 local books and
                // download index 0 give combined index 3.
                com.amazon.winphone.util.SynchronizationContextUtilities.Instance.Post((o) => { clib.addEvent.notifyListeners(clib.localBookList.Count + index); });

            }

            public AddEventCallback(CLibrary clib)
            {
                this.clib = clib;
            }
        }

        private class ChangeEventCallback : IIntCallback
        {
            private CLibrary clib;

            public void execute(int value)
            {
                // The int argument is ignored. Any add, delete or update on the library's own int
                // events ends up here and fires the argument-less change event.
                clib.changeEvent.notifyListeners();
            }

            public ChangeEventCallback(CLibrary clib)
            {
                this.clib = clib;
            }
        }

        private class DeleteEventCallback : com.amazon.foundation.IIntCallback
        {
            private CLibrary clib;
            public void execute(int metadataIndex)
            {
                var index = metadataIndex;
                // Same posting and shift as the add case: a removed download at index 1 with 3
                // local books is reported as index 4.
                com.amazon.winphone.util.SynchronizationContextUtilities.Instance.Post((o) => { clib.deleteEvent.notifyListeners(clib.localBookList.Count + index); });

            }

            public DeleteEventCallback(CLibrary clib)
            {
                this.clib = clib;
            }
        }

        private class SyncMetadataAddedCallback : com.amazon.foundation.IIntCallback
        {
            private CLibrary clib;

            public void execute(int metadataIndex)
            {
                // Runs synchronously, unlike the three posting callbacks, so the metadata entry is
                // reconciled on the thread that raised the sync list's added event.
                clib.onSyncMetadataAdded(metadataIndex);
            }

            public SyncMetadataAddedCallback(CLibrary clib)
            {
                this.clib = clib;
            }
        }

        private class UpdateEventCallback : com.amazon.foundation.IIntCallback
        {
            private CLibrary clib;
            public void execute(int metadataIndex)
            {
                var index = metadataIndex;
                // Uses the same posting and index shift. Because bookUpdatedEvent is registered
                // with onModelChanged, an update also raises the change event.
                com.amazon.winphone.util.SynchronizationContextUtilities.Instance.Post((o) =>{ clib.bookUpdatedEvent.notifyListeners(clib.localBookList.Count + index);});

            }

            public UpdateEventCallback(CLibrary clib)
            {
                this.clib = clib;
            }
        }
        /// <summary>
        /// Raised with a combined index whenever a local book is appended or a download is added.
        /// </summary>
        private com.amazon.foundation.Internal.IntEventProvider addEvent;
        /// <summary>
        /// Builders are tried in list order, both when listing existing files and when turning a
        /// newly added file into a book item.
        /// </summary>
        private System.Collections.Generic.List<com.amazon.kcp.library.models.Internal.ILibraryCachedBookBuilder> cachedBookBuilderList;
        private IDelayedCallbackFactory delayedCallbackFactory;
        private IDownloadManager downloadManager;
        private IFileConnectionFactory fileSystem;
        private com.amazon.system.drawing.ImageFactory imageFactory;
        /// <summary>
        /// Kept as fields so the same callback instances stay registered with the download manager.
        /// </summary>
        private com.amazon.foundation.IIntCallback onDownloadBookAdded;
        private com.amazon.foundation.IIntCallback onDownloadBookRemoved;
        private com.amazon.foundation.IIntCallback onDownloadBookUpdated;
        private com.amazon.foundation.IIntCallback onModelChanged;
        private com.amazon.foundation.IIntCallback onSyncMetadataAddedCallback;
        private com.amazon.foundation.Internal.IntEventProvider bookUpdatedEvent;
        private Dimension preferredDimension;
        private com.amazon.foundation.Internal.EventProvider changeEvent;
        private com.amazon.foundation.Internal.IntEventProvider deleteEvent;
        private com.amazon.foundation.Internal.EventProvider invalidatedEvent;
        /// <summary>
        /// Holds local books only, in the order the builders produced them. Its count is the offset
        /// at which download indices start in the combined list.
        /// </summary>
        private System.Collections.Generic.List<com.amazon.kcp.library.models.ILocalBookItem> localBookList;
        /// <summary>
        /// Prefix put in front of temporary file names in addBookFiles. It is not used when listing
        /// books.
        /// </summary>
        private string targetLocation;
        private com.amazon.foundation.Internal.net.LightWebConnector webConnector;

        public CLibrary(IDownloadManager downloadManager, ImageFactory imageFactory, LightWebConnector webConnector, System.Collections.Generic.List<com.amazon.kcp.library.models.Internal.ILibraryCachedBookBuilder> cachedBookBuilderList,
            IDelayedCallbackFactory delayedCallbackFactory, IFileConnectionFactory fileSystem, string targetLocation, Dimension preferredDimension)
        {
            // The event providers are created before any registration below, because the callbacks
            // registered next dereference them.
            this.addEvent = new IntEventProvider();
            this.bookUpdatedEvent = new IntEventProvider();
            this.changeEvent = new EventProvider();
            this.deleteEvent = new IntEventProvider();
            this.invalidatedEvent = new EventProvider();
            this.localBookList = new System.Collections.Generic.List<com.amazon.kcp.library.models.ILocalBookItem>();
            this.delayedCallbackFactory = delayedCallbackFactory;
            this.fileSystem = fileSystem;
            this.imageFactory = imageFactory;
            this.cachedBookBuilderList = cachedBookBuilderList;
            this.downloadManager = downloadManager;
            this.targetLocation = targetLocation;
            this.preferredDimension = preferredDimension;
            this.webConnector = webConnector;
            this.onModelChanged = new ChangeEventCallback(this);
            this.onDownloadBookAdded = new AddEventCallback(this);
            this.onDownloadBookRemoved = new DeleteEventCallback(this);
            this.onDownloadBookUpdated = new UpdateEventCallback(this);
            this.onSyncMetadataAddedCallback = new SyncMetadataAddedCallback(this);
            // Routing add, delete and update through onModelChanged means change event listeners
            // hear about every kind of list edit.
            this.deleteEvent.register(this.onModelChanged);
            this.addEvent.register(this.onModelChanged);
            this.bookUpdatedEvent.register(this.onModelChanged);
            this.downloadManager.getDownloadAddedEvent().register(this.onDownloadBookAdded);
            this.downloadManager.getDownloadAfterRemovedEvent().register(this.onDownloadBookRemoved);
            this.downloadManager.getDownloadUpdatedEvent().register(this.onDownloadBookUpdated);
            // The local list must be filled before sync metadata is reconciled, because
            // onSyncMetadataAdded searches it.
            this.localBookList = this.listBooks();
            ISyncMetadata syncMetadata = this.downloadManager.getSyncMetadata();
            if (syncMetadata != null)
            {
                // Registering first and then walking the entries already present covers both
                // metadata that arrives later and metadata that existed before the library was
                // built.
                syncMetadata.getResultList().getAddedEvent().register(this.onSyncMetadataAddedCallback);
                for (int i = 0; (i < syncMetadata.getResultList().getCount()); i++)
                {
                    this.onSyncMetadataAdded(i);
                }
            }
        }

        /// <summary>
        /// Moves a finished temporary book file, plus an optional annotation file, under
        /// targetLocation into place, builds a book item for it, appends it and attaches a cover.
        /// Returns false if the file cannot be created or no builder yields a book. A true result
        /// means the append has been posted, not that it has already run.
        /// </summary>
        public bool addBookFiles(string temporaryBookFileName, string temporaryAnnotationFileName, com.amazon.system.drawing.Image coverImage, sbyte[] coverData)
        {
            System.Threading.SendOrPostCallback func = null;

            System.Threading.SendOrPostCallback eventAddingMethod = null;
            string bookFilename = null;
            // A book already stored under the final name is deleted first, so the new file
            // replaces it instead of appearing twice.
            string name = com.amazon.system.io.Internal.FileSystemHelper.removeTemporaryExtension(this.targetLocation + temporaryBookFileName);
            for (int i = 0; (i < this.localBookList.Count); i++)
            {
                ILocalBookItem item = this.localBookList[i];
                if ((item.getFileName().CompareTo(name) == 0))
                {
                    this.deleteBook(item);
                    break;
                }
            }
            bookFilename = com.amazon.system.io.Internal.FileSystemHelper.createFileFromTemporaryFile(this.fileSystem, this.targetLocation + temporaryBookFileName);
            if ((bookFilename == null))
            {
                return false;
            }
            // The annotation file's result is not checked; only the book file decides success.
            if ((temporaryAnnotationFileName != null))
            {
                com.amazon.system.io.Internal.FileSystemHelper.createFileFromTemporaryFile(this.fileSystem, this.targetLocation + temporaryAnnotationFileName);
            }
            com.amazon.kcp.library.models.ILocalBookItem newBook = null;
            // The first builder that returns non-null wins and the loop stops, so at most one
            // append is posted.
            for (int i = 0; (i < this.cachedBookBuilderList.Count); i++)
            {
                newBook = this.cachedBookBuilderList[i].buildCachedBook(bookFilename);
                if ((newBook != null))
                {
                    newBook.setNowAsLastReadDate();
                    if (eventAddingMethod == null)
                    {
                        {
                            if (func == null)
                            {
                                // The list append and the add event run together on the
                                // synchronization context, so Count-1 is the position of the book
                                // just appended. Until the post runs, newBook is not in
                                // localBookList.
                                func = (o) => {
                                    this.localBookList.Add(newBook);
                                    this.addEvent.notifyListeners((this.localBookList.Count - 1));
                                };
                            }
                            eventAddingMethod = func;
                        }
                        com.amazon.winphone.util.SynchronizationContextUtilities.Instance.Post(eventAddingMethod);
                    }
                    break;
                }
            }
            if ((newBook == null))
            {
                return false;
            }
            // With no cover supplied, the cover is fetched asynchronously by the book's ASIN and
            // applied by SetCoverImageSetter when it arrives. The method returns true without
            // waiting.
            if ((coverImage == null))
            {
                com.amazon.kcp.library.models.ILocalBookItem bookToBeAdded = newBook;
                IStreamedImageBuilder imageBuilder = new CImageBuilder(this.imageFactory);
                SetCoverImageSetter setter = new SetCoverImageSetter(this, bookToBeAdded, imageBuilder);
                CDownloadCoversCommand downloadCommand = new CDownloadCoversCommand(this.webConnector, imageBuilder, this.delayedCallbackFactory, this.preferredDimension);
                downloadCommand.addCoversToDownload(MetaData.getNonResizedCoverUrlFromAsin(newBook.getAsin()), setter);
                downloadCommand.execute();
                return true;
            }
            // A supplied cover is applied without an image builder, so only the in-memory cover is
            // set and no bytes are serialized.
            setCover(newBook, coverImage, null);
            return true;
        }

        /// <summary>
        /// Removes a local book's files and list entry, marks its sync metadata entry, and deletes
        /// its cover file unless another book uses the same cover. Returns true only when the book
        /// is found in the list by reference and its main file is deleted.
        /// </summary>
        public bool deleteBook(com.amazon.kcp.library.models.ILocalBookItem bookItemToDelete)
        {
            Log.logAssert((bookItemToDelete != null), "Book Item reference invalid !");
            if ((bookItemToDelete == null))
            {
                return false;
            }
            ISyncMetadata syncMetaData = this.downloadManager.getSyncMetadata();
            // Samples are skipped here, and only the first metadata entry with an equal ASIN gets
            // state 1.
            if (((syncMetaData != null) && !bookItemToDelete.isSample()))
            {
                int metaIndex;
                for (metaIndex = 0; (metaIndex < syncMetaData.getResultList().getCount()); metaIndex++)
                {
                    IMetadata metaData = ((IMetadata)syncMetaData.getResultList().get(metaIndex));
                    if (((bookItemToDelete.getAsin() != null)
                                && (bookItemToDelete.getAsin().CompareTo(metaData.getAsin()) == 0)))
                    {
                        metaData.setState(1);
                        break;
                    }
                }
            }
            string coverFileName = bookItemToDelete.getCoverPath();
            if ((coverFileName != null))
            {
                // Cover files can be shared: the file is deleted only when no other list item has
                // the same cover path. For example, if two items point at one cover path, deleting
                // the first keeps the file.
                bool isANewCoverFile = true;
                for (int i = 0; (i < this.localBookList.Count); i++)
                {
                    ILocalBookItem bookItem = this.localBookList[i];
                    string bookCovername = bookItem.getCoverPath();
                    if (((bookCovername != null) && (object.ReferenceEquals(bookItem, bookItemToDelete) != true) && (bookCovername.CompareTo(coverFileName) == 0)))
                    {
                        isANewCoverFile = false;
                        break;
                    }
                }
                if (isANewCoverFile)
                {
                    com.amazon.system.io.Internal.FileSystemHelper.deleteFile(this.fileSystem, coverFileName);
                }
            }
            bool deleted = false;
            for (int i = 0; (i < this.localBookList.Count); i++)
            {
                ILocalBookItem item = this.localBookList[i];
                if ((object.ReferenceEquals(item, bookItemToDelete)
                            == true))
                {
                    ((CLocalBookItem)item).isOpened();
                    bookItemToDelete.resetServerLastPageRead();
                    // The settings file is removed either way; only the deletion of the book file
                    // decides the result.
                    com.amazon.system.io.Internal.FileSystemHelper.deleteFile(this.fileSystem, bookItemToDelete.getSettingsFileName());
                    deleted = com.amazon.system.io.Internal.FileSystemHelper.deleteFile(this.fileSystem, bookItemToDelete.getFileName());
                    Log.logAssert(deleted, "Delete book file has failed !");
                    // If the book file could not be deleted, the item stays in the list, yet the
                    // delete event still fires with index i.
                    if (deleted)
                    {
                        this.localBookList.Remove(item);
                    }
                    // Because deleteEvent is registered with onModelChanged, this also raises the
                    // change event.
                    this.deleteEvent.notifyListeners(i);
                    break;
                }
            }
            Log.logAssert(deleted, "Delete book item has failed !");
            return deleted;
        }

        public void deleteEncryptedContent()
        {
            // Candidates are collected first because deleteBook removes entries from
            // localBookList, which would shift indices under a loop that deleted in place.
            System.Collections.Generic.List<ILocalBookItem> bookToDeleteList = new System.Collections.Generic.List<ILocalBookItem>();
            for (int bookIdx = 0; ((this.localBookList != null)
                        && (bookIdx < this.localBookList.Count)); bookIdx++)
            {
                ILocalBookItem bookItem = this.localBookList[bookIdx];
                if (((bookItem != null) && bookItem.isEncrypted()))
                {
                    bookToDeleteList.Add(bookItem);
                }
            }
            for (int deleteIdx = 0; (deleteIdx < bookToDeleteList.Count); deleteIdx++)
            {
                this.deleteBook(bookToDeleteList[deleteIdx]);
            }
        }

        public void deleteLicensedContent()
        {
            System.Collections.Generic.List<ILocalBookItem> bookToDeleteList = new System.Collections.Generic.List<ILocalBookItem>();
            for (int bookIdx = 0; ((this.localBookList != null)
                        && (bookIdx < this.localBookList.Count)); bookIdx++)
            {
                ILocalBookItem bookItem = this.localBookList[bookIdx];
                // Any local book with a non-empty ASIN is picked. Deletion follows in a second
                // pass for the same index-shifting reason as in deleteEncryptedContent.
                if (((bookItem != null) && ((bookItem.getAsin() != null) && (bookItem.getAsin().Length > 0))))
                {
                    bookToDeleteList.Add(bookItem);
                }
            }
            for (int deleteIdx = 0; (deleteIdx < bookToDeleteList.Count); deleteIdx++)
            {
                this.deleteBook(bookToDeleteList[deleteIdx]);
            }
        }

        public com.amazon.foundation.IIntEventProvider getAddEvent()
        {
            return this.addEvent;
        }

        /// <summary>
        /// Linear search for the first local book whose sample flag equals sample and whose ASIN
        /// equals asin. A null asin never matches, since a non-null string compares greater than
        /// null.
        /// </summary>
        public virtual com.amazon.kcp.library.models.ILocalBookItem getBook(string asin, bool sample)
        {
            int index = 0;
            for (; (index < this.localBookList.Count); index++)
            {
                ILocalBookItem book = this.localBookList[index];
                if (((book.isSample() == sample)
                            && ((book.getAsin() != null) && (book.getAsin().CompareTo(asin) == 0))))
                {
                    return book;
                }
            }
            return null;
        }

        /// <summary>
        /// Size of the combined list: 3 local books and 2 downloads give 5.
        /// </summary>
        public int getBookCount()
        {
            return (this.localBookList.Count + this.downloadManager.getDownloadBookCount());
        }

        public com.amazon.kcp.library.models.IListableBook getBookFromIndex(int index)
        {
            // Dispatches on the type code from getBookItemTypeFromIndex. An index past the end
            // throws there before this switch is reached.
            switch (this.getBookItemTypeFromIndex(index))
            {
                case 0:
                    return this.getLocalBookItemFromIndex(index);
                case 1:
                    return this.getDownloadBookItemFromIndex(index);
                default:
                    Log.logAssert(false, "unknown book type!");
                    return null;
            }
        }

        /// <summary>
        /// Returns 0 for a local index and 1 for a download index. With 3 local books and 2
        /// downloads, index 2 gives 0, index 4 gives 1 and index 5 throws. A negative index also
        /// yields 0.
        /// </summary>
        public int getBookItemTypeFromIndex(int index)
        {
            if ((index < this.localBookList.Count))
            {
                return 0;
            }
            if ((index < (this.localBookList.Count + this.downloadManager.getDownloadBookCount())))
            {
                return 1;
            }
            Log.logAssert(false, "unknown book !");
            throw new System.IndexOutOfRangeException((("Invalid index " + index) + ("; total size is " + (this.localBookList.Count + this.downloadManager.getDownloadBookCount()))));
        }

        public com.amazon.foundation.IEventProvider getChangeEvent()
        {
            return this.changeEvent;
        }

        public com.amazon.foundation.IIntEventProvider getDeleteEvent()
        {
            return this.deleteEvent;
        }

        public com.amazon.kcp.library.models.IDownloadBookItem getDownloadBookItemFromIndex(int index)
        {
            Log.logAssert((index >= this.localBookList.Count), "");
            Log.logAssert((index < (this.localBookList.Count + this.downloadManager.getDownloadBookCount())), "");
            // Translates the combined index into the download manager's own index: with 3 local
            // books, combined index 4 becomes download index 1.
            return this.downloadManager.getDownloadBookItemFromIndex((index - this.localBookList.Count));
        }

        public com.amazon.foundation.IEventProvider getInvalidatedEvent()
        {
            return this.invalidatedEvent;
        }

        public com.amazon.kcp.library.models.ILocalBookItem getLocalBookItemFromIndex(int index)
        {
            Log.logAssert((index >= 0), "");
            Log.logAssert((index < this.localBookList.Count), "");
            ILocalBookItem item = this.localBookList[index];
            Log.logAssert((item != null), "");
            return item;
        }

        public com.amazon.system.drawing.Dimension getPreferredDimension()
        {
            return this.preferredDimension;
        }

        /// <summary>
        /// Clears whichever lists are supplied and fills them from local books. A book with a
        /// non-empty watermark goes to watermarksList; otherwise a non-empty ASIN goes to
        /// asinsWithoutWatermarksList, so each book lands in at most one list. Either list may be
        /// null, but passing both as null is rejected.
        /// </summary>
        public void getWatermarkAndAsinData(System.Collections.Generic.List<string> watermarksList, System.Collections.Generic.List<string> asinsWithoutWatermarksList)
        {
            if (((watermarksList == null) && (asinsWithoutWatermarksList == null)))
            {
                Log.logAssert(false, "Watermarks and asins vectors must be allocated !");
                return;
            }
            if ((watermarksList != null))
            {
                watermarksList.Clear();
            }
            if ((asinsWithoutWatermarksList != null))
            {
                asinsWithoutWatermarksList.Clear();
            }
            for (int indx = 0; (indx < this.localBookList.Count); indx++)
            {
                ILocalBookItem item = this.localBookList[indx];
                if ((item != null))
                {
                    string watermark = item.getWatermark();
                    string asin = item.getAsin();
                    if (((watermark != null) && (watermark.Length > 0)))
                    {
                        if ((watermarksList != null))
                        {
                            watermarksList.Add(watermark);
                        }
                    }
                    else
                        if (((asin != null) && ((asin.Length > 0) && (asinsWithoutWatermarksList != null))))
                        {
                            asinsWithoutWatermarksList.Add(asin);
                        }
                }
            }
        }

        /// <summary>
        /// Local books always report a valid cover; only download entries are checked through
        /// CoverImageUtils. An out-of-range index returns false.
        /// </summary>
        public bool isCoverValid(int index)
        {
            Log.logAssert((((index >= 0) && (index < this.getBookCount()))),
                        ("Invalid cover index " + (index + " !")));
            if (((index < 0) || (index >= this.getBookCount())))
            {
                return false;
            }
            return ((index < this.localBookList.Count) || com.amazon.kcp.application.Internal.CoverImageUtils.isCoverValid(this.downloadManager.getDownloadBookItemFromIndex((index - this.localBookList.Count)).getCover()));
        }

        /// <summary>
        /// Enumerates e-book paths on the file system and lets each builder in turn add books into
        /// one shared result list. The same path list goes to every builder, so builder order
        /// decides which builder sees each path first. Leftover paths are reported through the
        /// warning log.
        /// </summary>
        private System.Collections.Generic.List<com.amazon.kcp.library.models.ILocalBookItem> listBooks()
        {
            System.Collections.Generic.List<com.amazon.kcp.library.models.ILocalBookItem> bookList = new System.Collections.Generic.List<com.amazon.kcp.library.models.ILocalBookItem>();
            System.Collections.Generic.List<string> ebookPaths = new com.amazon.system.io.Internal.FileConnectionPDBFactory(this.fileSystem).listEBooks();
            for (int i = 0; (i < this.cachedBookBuilderList.Count); i++)
            {
                this.cachedBookBuilderList[i].buildBooks(ebookPaths, bookList);
            }
            Log.log(Log.WARNING, (ebookPaths.Count > 0), "listBooks: not all paths have been consumed !");
            return bookList;
        }

        /// <summary>
        /// Brings one sync metadata entry in line with the device. A matching non-sample local book
        /// sets state 4 and stops. Otherwise a matching non-sample download copies its error state,
        /// error substate and download state. Entries matching neither are left unchanged.
        /// </summary>
        private void onSyncMetadataAdded(int metadataIndex)
        {
            ISyncMetadata syncMetadata = this.downloadManager.getSyncMetadata();
            Log.logAssert((syncMetadata != null), "");
            if ((syncMetadata != null))
            {
                int i;
                IMetadata metadata = ((IMetadata)syncMetadata.getResultList().get(metadataIndex));
                i = 0;
                for (; (i < this.localBookList.Count); i++)
                {
                    ILocalBookItem localBookItem = this.localBookList[i];
                    if (((localBookItem != null) && (localBookItem.isSample() == false) && metadata.getAsin().Equals(localBookItem.getAsin())))
                    {
                        metadata.setState(4);
                        return;
                    }
                }
                i = 0;
                for (; (i < this.downloadManager.getDownloadBookCount()); i++)
                {
                    IDownloadBookItem downloadBook = this.downloadManager.getDownloadBookItemFromIndex(i);
                    if ((downloadBook.isSample() == false) && metadata.getAsin().Equals(downloadBook.getAsin()))
                    {
                        metadata.setErrorState(downloadBook.getErrorState());
                        metadata.setErrorSubstate(downloadBook.getErrorSubstate());
                        metadata.setState(downloadBook.getDownloadState());
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the local list by rescanning storage. The change event fires before the
        /// invalidated event.
        /// </summary>
        public void refreshBookList()
        {
            this.localBookList = this.listBooks();
            this.changeEvent.notifyListeners();
            this.invalidatedEvent.notifyListeners();
        }

        /// <summary>
        /// Ignores a null cover and any cover 1 pixel or less in either dimension. When a builder
        /// is passed, its raw bytes are serialized to the book before the image itself is set. With
        /// no builder, or no bytes from it, only the image is set.
        /// </summary>
        protected void setCover(com.amazon.kcp.library.models.ILocalBookItem newBook, com.amazon.system.drawing.Image coverImage, com.amazon.kcp.application.Internal.IStreamedImageBuilder imageBuilder)
        {
            if (((coverImage != null) && ((coverImage.getWidth() > 1) && (coverImage.getHeight() > 1))))
            {
                if ((imageBuilder != null))
                {
                    sbyte[] imageArray = imageBuilder.getImageData();
                    if ((imageArray != null))
                    {
                        newBook.serializeCover(imageArray);
                    }
                }
                newBook.setCover(coverImage);
            }
        }

        /// <summary>
        /// Affects only later addBookFiles calls; the current list is not rescanned.
        /// </summary>
        public void setTargetLocation(string targetLocation)
        {
            this.targetLocation = targetLocation;
        }

        /// <summary>
        /// Each sort passes this library to ListableBookSorter with a different mode value, so the
        /// sorter reads books through the combined IBookList indices. The int array it returns is
        /// passed straight back.
        /// </summary>
        public int[] sortByAuthor()
        {
            return com.amazon.kcp.library.models.Internal.ListableBookSorter.sort(1, this);
        }

        public int[] sortByRecent()
        {
            return com.amazon.kcp.library.models.Internal.ListableBookSorter.sort(2, this);
        }

        public int[] sortByTitle()
        {
            return com.amazon.kcp.library.models.Internal.ListableBookSorter.sort(3, this);
        }
    }
}
