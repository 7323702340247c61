/*
 * Connects the reader's annotation store to the annotation-manager interface. It lists highlights,
 * bookmarks and notes, reports and toggles the bookmark on the current page, and forwards changes
 * to an annotation update handler. Each bookmark toggle edits the local store, passes the change
 * to the handler, then fires needRefreshEvent. Position changes from the navigator, subscribed in
 * the constructor, send the last-read page export to the same handler. Nothing is forwarded for
 * sample books or when no handler was supplied.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.library.models;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.selvano.common.library.reader;
using com.selvano.common.log;

namespace com.amazon.kcp.reader.models.Internal
{
    public class CMBPBookAnnotationsManager : IBookAnnotationsManager
    {
        private IAnnotationUpdateHandler annotationCache;
        private ILocalBookInfo bookInfo;
        private BookViewManager bookViewManager;
        private EventProvider needRefreshEvent;
        private CMBPBookNavigator pNavigator;
        /// <summary>
        /// Kept so the callback registered on the navigator stays referenced by this manager.
        /// </summary>
        private ICallback positionChangedCallback;

        /// <summary>
        /// Small adapter that turns the navigator's parameterless callback into a call to
        /// positionChanged on the owning manager.
        /// </summary>
        private class PositionChangedCallback : ICallback
        {
            private CMBPBookAnnotationsManager manager;

            public PositionChangedCallback(CMBPBookAnnotationsManager manager)
            {
                this.manager = manager;
            }

            public void execute()
            {
                manager.positionChanged();
            }
        }

        public CMBPBookAnnotationsManager(BookViewManager bookViewManager, IAnnotationUpdateHandler annotationCache, ILocalBookInfo bookInfo, CMBPBookNavigator bookNavigator)
        {
            this.bookViewManager = bookViewManager;
            this.annotationCache = annotationCache;
            this.bookInfo = bookInfo;
            pNavigator = bookNavigator;
            needRefreshEvent = new EventProvider();

            // Register for position change events
            positionChangedCallback = new PositionChangedCallback(this);
            bookNavigator.getPositionChangedEvent().register(positionChangedCallback);
        }

        public IAnnotation[] getAnnotationsList()
        {
            AnnotationItem[] annotItems = bookViewManager.annotations.getAll();

            if (annotItems == null)
            {
                return null;
            }

            CMBPAnnotation[] annotations = new CMBPAnnotation[annotItems.Length];
            int count = 0;
            for (int i = 0; i < annotItems.Length; i++)
            {
                // Only highlight, bookmark and note items become CMBPAnnotation entries; last-read
                // history and any other type are not added.
                switch (annotItems[i].getType())
                {
                    case AnnotationItem.TYPE_HIGHLIGHT:
                    case AnnotationItem.TYPE_BOOKMARK:
                    case AnnotationItem.TYPE_NOTE:
                        annotations[count] = new CMBPAnnotation(this.pNavigator, annotItems[i]);
                        count++;
                        break;
                    case AnnotationItem.TYPE_BOOK_HISTORY_LASTREAD:
                        // nothing to include in list
                        break;
                }
            }

            return annotations;
        }

        public IEventProvider getNeedRefreshEvent()
        {
            return needRefreshEvent;
        }

        public bool hasBookmark()
        {
            AnnotationItem[] annot = bookViewManager.annotations.getCurrentPageAnnotations();
            if (annot != null)
            {
                for (int i = 0; i < annot.Length; i++)
                {
                    // Bookmarks that isIntendedForNextPage assigns to the next page do not count
                    // for this one.
                    if (annot[i].getType() == AnnotationItem.TYPE_BOOKMARK
                        && !isIntendedForNextPage(annot[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool isIntendedForNextPage(AnnotationItem annotation)
        {
            int annotationBeginPosition = annotation.getBeginPosition();
            BookViewManager.Position currentPosition = bookViewManager.position;

            // It's safer to use the "<=" and ">=" comparisons, but that leads to us ignoring at least one bookmark for single-spanning current pages
            if(annotationBeginPosition == currentPosition.getCurrentPosition() &&
               annotationBeginPosition != currentPosition.getMaxPosition())
            {
                Log.log(Log.LEVEL_INFORMATION, "Detected annotation at end of page position: "+annotationBeginPosition+". Assuming it is intended for next page.");
                return true;
            }

            return false;
        }

        public void positionChanged()
        {
            if (annotationCache != null && !this.bookInfo.isSample())
            {
                MBPBookData data = new MBPBookData(this.bookInfo.getAsin(), this.bookInfo.getAmzGuid());
                AnnotationExport anno = bookViewManager.annotations.getLastReadPageExport();

                if (anno != null)
                {
                    CMBPAnnotationData annoData = new CMBPAnnotationData(anno);
                    // Exports whose position is -1 are not sent to the handler.
                    if (annoData.getPos() != -1)
                    {
                        annotationCache.annotationChanged(data, annoData);
                    }
                }
            }
        }

        public void syncWithServer(AnnotationItem annotationItem, int action)
        {
            if (annotationCache != null && !this.bookInfo.isSample())
            {
                MBPBookData arBookData = new MBPBookData(this.bookInfo.getAsin(), this.bookInfo.getAmzGuid());
                CMBPAnnotationData arAnnoData = new CMBPAnnotationData(this.bookViewManager.annotations.getAnnotationExport(annotationItem));
                // The action tells the handler whether the annotation is new or deleted;
                // toggleBookmark passes ACTION_NEW or ACTION_DELETE.
                arAnnoData.setAction(action);
                if (arAnnoData.getPos() != -1)
                {
                    annotationCache.annotationChanged(arBookData, arAnnoData);
                }
            }
        }

        public void toggleBookmark()
        {
            AnnotationItem[] annot = bookViewManager.annotations.getCurrentPageAnnotations();
            if (annot != null)
            {
                for (int i = 0; i < annot.Length; i++)
                {
                    if (annot[i].getType() == AnnotationItem.TYPE_BOOKMARK
                        && !isIntendedForNextPage(annot[i]))
                    {
                        // Deletes only the first matching bookmark and syncs that deletion. It
                        // then returns, so no bookmark is added in the same call.
                        bookViewManager.annotations.delete(annot[i]);
                        this.syncWithServer(annot[i], CMBPAnnotationData.ACTION_DELETE);
                        needRefreshEvent.notifyListeners();
                        return;
                    }
                }
            }
            // Reached when no bookmark belongs to this page, including when the page has no
            // annotations at all.
            AnnotationItem annotation = bookViewManager.annotations.addBookmark();
            this.syncWithServer(annotation, CMBPAnnotationData.ACTION_NEW);
            needRefreshEvent.notifyListeners();
        }
    }
}
