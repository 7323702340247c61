/*
 * Represents one Topaz book file in the library. The constructor opens the file once to read its
 * metadata and encryption flag and then closes it; the cover art and watermark are read later by
 * reopening the file through CTPZBookBuilder. Reading state lives in a companion settings file
 * with the same base name and an .mbp extension. That file's modification time serves as the
 * item's date and is refreshed after a document closes, after annotations are replaced, and by
 * setNowAsLastReadDate. createDocument records the open document in openedBook, and
 * setAnnotationFile does nothing while that is set. Covers are cached in coverCache, and every
 * setCover call notifies coverChangeEvent listeners.
 */
using System;

using Com.Amazon.System.Io;

using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.system.xml;
using com.amazon.topaz;
using com.amazon.topaz.exception;
using com.selvano.common.log;

namespace com.amazon.kcp.library.models.Internal
{
    public class CBookItemTopaz : CLocalBookItem
    {
        private IAnnotationCache annotationCache;
        private string asin;
        private String author;
        private ICallback bookCloseCallback;
        private String bookLength;
        private Image coverCache;
        private LocalBookItemEventProvider coverChangeEvent;
        private com.amazon.system.security.Security deviceInfo;
        private String fileName;
        private String guid;
        private ImageFactoryExtended imageFactoryExtended;
        private InflaterFactory inflaterFactory;
        private bool isPidEncrypted;
        private long lastModificationDate;
        /// <summary>
        /// Passed to every TPZBook and document this item creates.
        /// </summary>
        private readonly long memorySize;
        private bool sample;
        private SAXParserFactory saxFactory;
        private String title;

        /// <param name="fileName">The file name of the AZW book.</param>
        /// <param name="fileSystem">The file system to use.</param>
        public CBookItemTopaz(String fileName, IFileConnectionFactory fileSystem, IAnnotationCache annotationCache,
            com.amazon.system.security.Security deviceInfo, InflaterFactory inflaterFactory,
            ImageFactoryExtended imageFactory, SAXParserFactory saxFactory, long memorySize)
            : base(fileSystem, imageFactory)
        {
            title = "";
            asin = "";
            author = "";
            guid = "";
            bookLength = "";
            this.annotationCache = annotationCache;
            this.deviceInfo = deviceInfo;
            this.inflaterFactory = inflaterFactory;
            this.imageFactoryExtended = imageFactory;
            this.memorySize = memorySize;

            this.fileName = fileName;

            // Registered on each created document's close event, so closing a document re-reads
            // the settings file's date.
            this.bookCloseCallback = new GenericCallback(new EventProviderCallback(this.onBookClose));

            // A file that cannot be opened makes construction fail with an IOException.
            IFileInputStream book = FileSystemHelper.openFileInputStream(this.fileSystem, fileName);
            if (book == null)
            {
                throw new System.IO.IOException("Unable to open " + fileName + " book.");
            }
            TPZBook tpzBook = null;
            try
            {
                tpzBook = new TPZBook(book, this.inflaterFactory, this.memorySize);
                title = tpzBook.getMetadata("Title");
                asin = tpzBook.getMetadata("ASIN");
                author = tpzBook.getMetadata("Authors");
                // The item is marked as a sample only when the Sample metadata is exactly "1".
                this.sample = tpzBook.getMetadata("Sample").Equals("1");
                guid = tpzBook.getMetadata("GUID");
                bookLength = tpzBook.getMetadata("bookLength");
                isPidEncrypted = tpzBook.isPIDEncrypted();
            }
            finally
            {
                // The stream is closed even when TPZBook throws; the exception still propagates
                // out of the constructor.
                book.Close();
            }

            this.saxFactory = saxFactory;

            this.coverChangeEvent = new LocalBookItemEventProvider();
            // The date comes from the .mbp settings file, not from the book file itself.
            this.lastModificationDate = FileSystemHelper.getLastModifiedDate(this.fileSystem, this.getSettingsFileName());
        }

        /// <summary>
        /// Both close callbacks are registered before the book is opened. On a DRM failure a metric
        /// is reported and null is returned, and openedBook is set to null as well; so is it when
        /// the book cannot be read.
        /// </summary>
        public override IBookDocument createDocument()
        {
            CTPZBookDocument document = new CTPZBookDocument(this, annotationCache, deviceInfo, inflaterFactory, imageFactoryExtended, fileSystem, this.saxFactory, memorySize);
            document.getDocumentCloseEvent().register(closeDocumentCallback);
            document.getDocumentCloseEvent().register(bookCloseCallback);
            try
            {
                if (!document.openBook(this.fileName))
                {
                    document = null;
                }
                else
                {
                    // Laid out at 480 by 800, as the MOBI items are, until the reader gives a size.
                    document.getDisplay().setSize(480, 800);
                }
            }
            catch (DRMException)
            {
                MetricsManager mgr = MetricsManager.getInstance();
                if (mgr != null)
                {
                    Map data = new HashMap();
                    data.put("reason", "InvalidPID");
                    mgr.reportMetric("BookItemTopaz", "DocumentOpenFailed", MetricType.ERROR, data);
                }
                document = null;
            }
            this.openedBook = document;
            return document;
        }

        public override String getAmzGuid()
        {
            return this.guid;
        }

        /// <summary>
        /// Converts a book position to a user location through CTPZUserLocation.
        /// </summary>
        protected override int getAmznUserLocationFromPosition(int position)
        {
            return CTPZUserLocation.getPeldatraUserLocationFromPosition(position);
        }

        public override String getAsin()
        {
            return asin;
        }

        public override String getAuthor()
        {
            return this.author;
        }

        /// <summary>
        /// The furthest location is the user location of the position bookLength, minus one. Text
        /// that does not parse as an int, such as the empty string, throws and is caught, giving 0.
        /// </summary>
        public override int getBookFurthestLocation()
        {
            try
            {
                return getAmznUserLocationFromPosition(Convert.ToInt32(this.bookLength)) - 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns only the cached cover, which is null until loadCover or setCover stores one.
        /// </summary>
        public override Image getCover()
        {
            return this.coverCache;
        }

        public override String getCoverUrl()
        {
            Log.log(Log.ERROR, "getCoverUrl is not implemented for local book items.");
            throw new UnsupportedOperationException();
        }

        public override long getDate()
        {
            return this.lastModificationDate;
        }

        /// <summary>
        /// The art is decoded by the image factory given at construction and bounded by
        /// maxDimensions; the result is null when the book yields no art.
        /// </summary>
        public override Image getEmbeddedCover(ImageFactoryExtended imageFactory, Dimension maxDimensions)
        {
            Image cover = null;
            sbyte[] art = getEmbeddedCoverArt();
            if (art != null)
            {
                cover = this.imageFactoryExtended.getImage(art, maxDimensions, 2);
            }
            return cover;
        }

        /// <summary>
        /// Opens a fresh stream and builds the book with deviceInfo. DRM, Topaz and IO failures are
        /// logged and give null, and the stream is closed in every case.
        /// </summary>
        private sbyte[] getEmbeddedCoverArt()
        {
            sbyte[] art = null;
            IFileInputStream book = FileSystemHelper.openFileInputStream(this.fileSystem, this.getFileName());
            try
            {
                TPZBook tpzBook = CTPZBookBuilder.build(book, this.inflaterFactory, deviceInfo, memorySize);
                if (tpzBook != null)
                {
                    art = tpzBook.getCoverArt();
                }
            }
            catch (DRMException e)
            {
                Log.log(Log.WARNING, "Unable to open " + this.getFileName() + " book due to DRM issue.", e);
            }
            catch (TopazException e)
            {
                Log.log(Log.WARNING, "Unable to open " + this.getFileName() + " book.", e);
            }
            catch (System.IO.IOException e)
            {
                Log.log(Log.WARNING, "Unable to open " + this.getFileName() + " book.", e);
            }
            finally
            {
                try
                {
                    if (book != null)
                    {
                        book.Close();
                    }
                }
                catch (System.IO.IOException e)
                {
                    Log.log(Log.WARNING, "Unable to close " + this.getFileName() + " book.", e);
                }
            }
            return art;
        }

        public override string getFileName()
        {
            return this.fileName;
        }

        public override ILocalBookItemEventProvider getLocalBookItemCoverChangeEvent()
        {
            return this.coverChangeEvent;
        }

        /// <summary>
        /// Swaps the extension after the last dot, so "books/abc.tpz" becomes "books/abc.mbp"; the
        /// file name must contain a dot, because LastIndexOf returns -1 otherwise and Substring
        /// then throws.
        /// </summary>
        public override String getSettingsFileName()
        {
            return this.fileName.Substring(0, this.fileName.LastIndexOf('.')) + ".mbp";
        }

        public override String getTitle()
        {
            return this.title;
        }

        /// <summary>
        /// Has the same open, build and log pattern as getEmbeddedCoverArt, but returns the whole
        /// book, or null on failure.
        /// </summary>
        private TPZBook getTopazBookInstance()
        {
            TPZBook tpzBook = null;
            IFileInputStream book = FileSystemHelper.openFileInputStream(this.fileSystem, this.getFileName());
            try
            {
                tpzBook = CTPZBookBuilder.build(book, this.inflaterFactory, deviceInfo, memorySize);
            }
            catch (DRMException e)
            {
                Log.log(Log.WARNING, "Unable to open " + this.getFileName() + " book due to DRM issue.", e);
            }
            catch (TopazException e)
            {
                Log.log(Log.WARNING, "Unable to open " + this.getFileName() + " book.", e);
            }
            catch (System.IO.IOException e)
            {
                Log.log(Log.WARNING, "Unable to open " + this.getFileName() + " book.", e);
            }
            finally
            {
                try
                {
                    if (book != null)
                    {
                        book.Close();
                    }
                }
                catch (System.IO.IOException e)
                {
                    Log.log(Log.WARNING, "Unable to close " + this.getFileName() + " book.", e);
                }
            }
            return tpzBook;
        }

        /// <summary>
        /// Reads the "thumbnail" metadata key, reopening the file on every call; the result is null
        /// when the book cannot be built.
        /// </summary>
        public override String getWatermark()
        {
            String watermark = null;
            TPZBook tpzBook = getTopazBookInstance();
            if (tpzBook != null)
            {
                watermark = tpzBook.getMetadata("thumbnail");
            }
            return watermark;
        }

        public override bool isEncrypted()
        {
            return isPidEncrypted;
        }

        public override bool isSample()
        {
            return this.sample;
        }

        /// <summary>
        /// Reloads when there is no cached cover or the cached size differs from the requested one;
        /// for example, a cached 100x150 cover and a 200x300 request trigger a reload. The
        /// deserialized cover is tried first, and only if that fails is the embedded art extracted
        /// and stored through setCover.
        /// </summary>
        public override Image loadCover(ImageFactoryExtended imageFactory, Dimension dimensionMax)
        {
            if (this.coverCache == null || dimensionMax.height != this.coverCache.getHeight() || dimensionMax.width != this.coverCache.getWidth())
            {
                if (!this.deSerializeCover())
                {
                    Image coverTemp = this.getEmbeddedCover(imageFactory, dimensionMax);
                    if (coverTemp != null)
                    {
                        this.setCover(coverTemp);
                    }
                }
            }
            return this.coverCache;
        }

        /// <summary>
        /// A reading session may write the settings file, so its timestamp is re-read when the
        /// document closes.
        /// </summary>
        private void onBookClose()
        {
            String pathname = this.getSettingsFileName();
            this.lastModificationDate = FileSystemHelper.getLastModifiedDate(this.fileSystem, pathname);
        }

        /// <summary>
        /// Moves the synced file over the settings file. Only when the rename succeeds is the
        /// settings file stamped with the current time, and that result becomes the return value.
        /// </summary>
        protected override bool replaceAnnotationFile(String sourceFileName)
        {
            String dstFileName = this.getSettingsFileName();
            dstFileName = FileSystemHelper.selectFileNameWithExtension(this.fileSystem, dstFileName);
            bool retVal = FileSystemHelper.rename(fileSystem, sourceFileName, dstFileName, true);
            if (retVal)
            {
                retVal = this.setNowAsLastReadDate();
            }
            return retVal;
        }

        /// <summary>
        /// Builds one type-3 annotation whose three positions all equal lprPosition. It replaces
        /// only the first existing type-3 entry, after setting its action to 1; if there is no such
        /// entry, it appends the annotation with no action set. A null list is left untouched.
        /// </summary>
        private void replaceLPRinAnnotations(int lprPosition, ArrayList tpzAnnotation)
        {
            if (tpzAnnotation != null)
            {
                CTPZAnnotation annotation = new CTPZAnnotation(null, 3, lprPosition, lprPosition, lprPosition, null, null);
                for (int index = 0; index < tpzAnnotation.count; ++index)
                {
                    CTPZAnnotation element = (CTPZAnnotation)tpzAnnotation.get(index);
                    if (element != null && element.getType() == 3)
                    {
                        annotation.setAnnotationAction(1);
                        tpzAnnotation[index] = annotation;
                        return;
                    }
                }
                tpzAnnotation.add(annotation);
            }
        }

        /// <summary>
        /// While a document is open, this returns false and leaves the source file in place. With
        /// keepLastReadPage, the local last-read position is merged into the incoming annotations,
        /// the result is written to this book, and the source is deleted; the return value is the
        /// outcome of that delete.
        /// </summary>
        public override bool setAnnotationFile(String sourceFileNamePath, bool keepLastReadPage)
        {
            bool retVal = false;
            if (this.openedBook != null)
            {
                Log.log(Log.ERROR, "SetAnnotationFile ERROR: the book is currently opened, so the synchronized annation file is lost (work in progress in order to fix this issue)");
            }
            else
            {
                if (keepLastReadPage)
                {
                    try
                    {
                        int lastPosition = CTPZAnnotationFile.getLastPositionRead(this.fileSystem, this.fileName);
                        ArrayList annotation = CTPZAnnotationFile.readAnnotations(this.fileSystem, sourceFileNamePath, null);
                        this.replaceLPRinAnnotations(lastPosition, annotation);
                        // writeAnnotations needs a CTPZAnnotation[]. Array.Copy downcasts each
                        // element and throws InvalidCastException, which is a SystemException, if
                        // any element is of another type.
                        CTPZAnnotation[] temp = new CTPZAnnotation[annotation.count];
                        object[] array = annotation.toArray();
                        Array.Copy(array, temp, array.Length);
                        CTPZAnnotationFile.writeAnnotations(this.fileSystem, this.fileName, temp);
                        retVal = FileSystemHelper.deleteFile(this.fileSystem, sourceFileNamePath);
                    }
                    catch (SystemException e)
                    {
                        Log.log(Log.ERROR, "CBookItemTopaz:setAnnotationFile: Problem saving current lpr with new annotations ", e);
                        retVal = this.replaceAnnotationFile(sourceFileNamePath);
                    }
                }
                else
                {
                    return this.replaceAnnotationFile(sourceFileNamePath);
                }
            }
            return retVal;
        }

        public override void setCover(Image cover)
        {
            this.coverCache = cover;
            // Listeners are notified on every call, even when the new cover is null.
            this.coverChangeEvent.notifyListeners(this);
        }

        public override bool setNowAsLastReadDate()
        {
            String pathname = this.getSettingsFileName();
            bool retVal = FileSystemHelper.setLastModifiedDateAsNow(this.fileSystem, pathname);
            if (retVal)
            {
                // The timestamp is read back from the file system rather than taken from the
                // clock, so the cached date matches the file exactly.
                this.lastModificationDate = FileSystemHelper.getLastModifiedDate(this.fileSystem, pathname);
            }
            return retVal;
        }
    }
}
