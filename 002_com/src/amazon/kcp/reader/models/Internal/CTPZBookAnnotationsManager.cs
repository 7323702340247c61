/*
 * Keeps one book's annotations in memory as a single list that mixes bookmarks, notes, highlights
 * and the last-position-read record, which is the entry of type 3. readAnnotations loads the list
 * from the book's annotation file and remembers the book file name, which writeAnnotations later
 * uses to save the list in sorted order. Adds, deletes and last-position updates each pass the
 * changed annotation to syncWithServer. syncWithServer hands it to the annotation cache only for a
 * non-sample book, and only when both the book info and the cache were given. Adds and successful
 * deletes then raise the page bookmark event with the annotation's type, and the page queries read
 * the current page range from the navigator.
 */
using System;
using System.Collections;
using com.amazon.kcp.library.models;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.selvano.common.util;
using com.amazon.kcp.application;
using com.amazon.system.io;

namespace com.amazon.kcp.reader.models.Internal
{
    public class CTPZBookAnnotationsManager : IBookAnnotationsManager
    {
        private IAnnotationCache annotationsCache = null;
        private String bookFilename = null;
        // Used to talk to server, leave null if we don't want to sync the annotation with the server
        private ILocalBookInfo bookInfo = null;

        private IntEventProvider currentPageBookmarkUpdate = null;
        private IFileConnectionFactory fileSystem = null;
        private CTPZBookNavigator navigator = null;
        private EventProvider needRefresh = null;
        /// <summary>
        /// Every annotation of the book, whatever its type; the queries below filter by getType,
        /// where 3 is the last-position-read record and 0 is the kind toggleBookmark creates.
        /// </summary>
        private com.amazon.foundation.util.Internal.ArrayList /* <CTPZAnnotation> */ tpzAnnotations = null;

        public CTPZBookAnnotationsManager(IFileConnectionFactory fileSystem, IAnnotationCache annotationsCache, CTPZBookNavigator navigator, ILocalBookInfo bookInfo)
        {
            this.annotationsCache = annotationsCache;
            this.currentPageBookmarkUpdate = new IntEventProvider();
            this.needRefresh = new EventProvider();
            this.fileSystem = fileSystem;
            this.tpzAnnotations = new com.amazon.foundation.util.Internal.ArrayList();
            this.navigator = navigator;
            this.bookInfo = bookInfo;
        }

        public void addAnnotation(CTPZAnnotation annotation)
        {
            // Action 0 is set before the sync on add; deleteAnnotation sets 2, and
            // setLastPositionRead's in-place replacement sets 1.
            annotation.setAnnotationAction(0);
            // Recreates the list if it is null; duplicates are not checked, so adding the same
            // object twice keeps two entries.
            if (this.tpzAnnotations == null)
                this.tpzAnnotations = new com.amazon.foundation.util.Internal.ArrayList();
            this.tpzAnnotations.add(annotation);
            this.syncWithServer(annotation);
            this.currentPageBookmarkUpdate.notifyListeners(annotation.getType());
        }

        public void deleteAnnotation(CTPZAnnotation annotation)
        {
            if (this.tpzAnnotations != null && annotation != null)
            {
                annotation.setAnnotationAction(2);
                // Nothing is synced or announced when the annotation was not in the list.
                if (this.tpzAnnotations.remove(annotation))
                {
                    this.syncWithServer(annotation);
                    this.currentPageBookmarkUpdate.notifyListeners(annotation.getType());
                }
            }
        }

        private com.amazon.foundation.util.Internal.ArrayList getAnnotations(int annotationType)
        {
            // The current page runs from the navigator's position to the page's last position,
            // both inclusive.
            return this.getAnnotationsInRange(annotationType, this.navigator.getPosition(), this.navigator.getCurrentPageLastPosition());
        }

        public IAnnotationCache GetAnnotationsCache()
        {
            return this.annotationsCache;
        }

        /// <summary>
        /// Counts every non-null entry except the type-3 record; getAnnotationsList and
        /// getTpzAnnotations size their arrays with it, so their filters must match this one
        /// exactly.
        /// </summary>
        private int getAnnotationscount()
        {
            int count = 0;
            for (int i = 0; this.tpzAnnotations != null && i < this.tpzAnnotations.size(); i++)
            {
                IAnnotation annotation = (IAnnotation)this.tpzAnnotations.get(i);
                if (annotation != null && annotation.getType() != 3)
                {
                    count++;
                }
            }
            return count;
        }

        private com.amazon.foundation.util.Internal.ArrayList getAnnotationsInRange(int annotationType, int firstPosition, int lastPosition)
        {
            com.amazon.foundation.util.Internal.ArrayList annotationsInRange =
                new com.amazon.foundation.util.Internal.ArrayList(); // [CTPZAnnotation]
            for (int i = 0; this.tpzAnnotations != null && i < this.tpzAnnotations.size(); i++)
            {
                CTPZAnnotation annotation = (CTPZAnnotation)this.tpzAnnotations.get(i);
                // Overlap test with inclusive ends: an annotation spanning 50-60 is found for the
                // range 55-100 and for 60-100, but not for 61-100.
                if (annotation != null &&
                    annotation.getType() == annotationType &&
                    annotation.getEnd() >= firstPosition &&
                    annotation.getBegin() <= lastPosition)
                {
                    annotationsInRange.add(annotation);
                }
            }
            return annotationsInRange;
        }

        public virtual IAnnotation[] getAnnotationsList()
        {
            IAnnotation[] annotations = new IAnnotation[this.getAnnotationscount()];
            int count = 0;
            for (int i = 0; this.tpzAnnotations != null && i < this.tpzAnnotations.size(); i++)
            {
                IAnnotation annotation = (IAnnotation)this.tpzAnnotations.get(i);
                if (annotation != null && annotation.getType() != 3)
                {
                    annotations[count] = annotation;
                    count++;
                }
            }
            // Uses the annotation file's comparator, the same order writeAnnotations saves in.
            Arrays.sort(annotations, new CTPZAnnotationFile.AnnotationComparator());
            return annotations;
        }

        public IIntEventProvider getCurrentPageBookmarkUpdateEvent()
        {
            return this.currentPageBookmarkUpdate;
        }

        public int getLastPositionRead()
        {
            // -1 means there is no type-3 record; if several exist, the last one in list order
            // wins.
            int lastPositionRead = -1;
            for (int i = 0; this.tpzAnnotations != null && i < this.tpzAnnotations.size(); i++)
            {
                CTPZAnnotation annotation = (CTPZAnnotation)this.tpzAnnotations.get(i);
                if (annotation != null && annotation.getType() == 3)
                {
                    lastPositionRead = annotation.getBegin();
                }
            }
            return lastPositionRead;
        }

        public virtual IEventProvider getNeedRefreshEvent()
        {
            return this.needRefresh;
        }

        public CTPZAnnotation[] getTpzAnnotations()
        {
            CTPZAnnotation[] annotations = new CTPZAnnotation[this.getAnnotationscount()];
            int count = 0;
            for (int i = 0; this.tpzAnnotations != null && i < this.tpzAnnotations.size(); i++)
            {
                CTPZAnnotation annotation = (CTPZAnnotation)this.tpzAnnotations.get(i);
                if (annotation != null && annotation.getType() != 3)
                {
                    annotations[count] = annotation;
                    count++;
                }
            }
            Arrays.sort(annotations, new CTPZAnnotationFile.AnnotationComparator());
            return annotations;
        }

        public bool HasAnnotationInRange(int annotationTypeBookmark, int startPosID, int pageEndPosID)
        {
            return this.getAnnotationsInRange(annotationTypeBookmark, startPosID, pageEndPosID).size() > 0;
        }

        public virtual bool hasBookmark()
        {
            return this.getAnnotations(0).size() > 0;
        }

        public void lprUpdated()
        {
            this.setLastPositionRead(this.navigator.getPosition());
        }

        public void readAnnotations(String bookFilename)
        {
            this.bookFilename = bookFilename;
            this.tpzAnnotations = CTPZAnnotationFile.readAnnotations(
                this.fileSystem,
                CTPZAnnotationFile.computeAnnotationsFilename(this.fileSystem, bookFilename),
                this.navigator);
        }

        public void setLastPositionRead(int lpr)
        {
            // A zero-length record at lpr, with begin, end and the third position all equal to
            // lpr.
            CTPZAnnotation lprAnnotation = new CTPZAnnotation(null, 3, lpr, lpr, lpr, null, this.navigator);
            bool replaced = false;
            // Replaces the first type-3 record in place, with action 1; this path syncs but raises
            // no bookmark event, while the addAnnotation path below does both.
            for (int i = 0; this.tpzAnnotations != null && i < this.tpzAnnotations.size(); i++)
            {
                CTPZAnnotation annotation = (CTPZAnnotation)this.tpzAnnotations.get(i);
                if (annotation != null && annotation.getType() == 3)
                {
                    lprAnnotation.setAnnotationAction(1);
                    this.tpzAnnotations[i] = lprAnnotation;
                    replaced = true;
                    this.syncWithServer(lprAnnotation);
                    break;
                }
            }
            if (!replaced)
            {
                this.addAnnotation(lprAnnotation);
            }
        }

        private void syncWithServer(CTPZAnnotation annotation)
        {
            // Skips the sync when book info or the cache is missing, or when the book is a sample;
            // the cache gets the book's ASIN and GUID with the annotation.
            if (annotation != null && this.bookInfo != null && !this.bookInfo.isSample() && this.annotationsCache != null)
            {
                MBPBookData bookData = new MBPBookData(this.bookInfo.getAsin(), this.bookInfo.getAmzGuid());
                this.annotationsCache.annotationChanged(bookData, annotation);
            }
        }

        public virtual void toggleBookmark()
        {
            // Only bookmarks overlapping the current page count; if any exist, the first is
            // removed and nothing is added.
            com.amazon.foundation.util.Internal.ArrayList bookmarks = this.getAnnotations(0);
            if (bookmarks.size() > 0)
            {
                this.deleteAnnotation((CTPZAnnotation)bookmarks.get(0));
                return;
            }
            int begin = this.navigator.getPosition();
            int end = this.navigator.getFirstWordsLastPosition();
            // A first-words end before the position is clamped, so the bookmark covers at least
            // the single position.
            if (end < begin)
            {
                end = begin;
            }
            String text = null;
            // Without a loaded book the bookmark is created with null text.
            if (this.navigator.getBook() != null)
            {
                text = this.navigator.getBook().getText(begin, end);
            }
            CTPZAnnotation bookmark = new CTPZAnnotation(text, 0, begin, end, begin, null, this.navigator);
            this.addAnnotation(bookmark);
        }

        public void writeAnnotations()
        {
            if (this.tpzAnnotations != null)
            {
                // Unlike getTpzAnnotations, this array keeps the type-3 record, so it is saved
                // too.
                CTPZAnnotation[] annotations = new CTPZAnnotation[this.tpzAnnotations.size()];
                for (int i = 0; i < this.tpzAnnotations.size(); i++)
                {
                    annotations[i] = (CTPZAnnotation)this.tpzAnnotations.get(i);
                }
                Arrays.sort(annotations, new CTPZAnnotationFile.AnnotationComparator());
                // bookFilename is the name stored by readAnnotations; it is null until that call.
                CTPZAnnotationFile.writeAnnotations(this.fileSystem, this.bookFilename, annotations);
            }
        }
    }
}
