/*
 * Opens a TPZ book file and connects it to a navigator, a display and an annotations manager that
 * share one BookBackgroundWorker. The constructor only wires the parts together, and the display
 * and the navigator point at each other. openBook opens the file stream, builds the TPZBook, picks
 * a start position and creates the worker. It then hands the worker to the display and the
 * navigator, reads the annotations and hooks position changes up to the annotations manager. Any
 * member that uses the worker needs an openBook call that got far enough to create it.
 * closeDocument undoes the event hookups, writes the annotations and closes the stream.
 */
using System;
using com.amazon.foundation;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.testing;
using com.amazon.kcp.library;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.topaz;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal;
using com.amazon.topaz.Internal.binxml;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.library.Internal;
using com.amazon.system;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.system.security;
using com.amazon.system.xml;
using com.selvano.common.library.reader;
using com.selvano.common.log;
using Com.Amazon.System.Io;

namespace com.amazon.kcp.reader.models.Internal
{
    public class CTPZBookDocument : IBookDocument
    {
        private CTPZBookAnnotationsManager annotationsManager;
        private ApplicationCommands applicationCommands;
        private ILocalBookInfo bookInfo;
        private IIntCallback currentPageBookmarkUpdateCallback;
        private Security deviceInfo;
        private CTPZBookDisplay display;
        private EventProvider documentCloseEvent;
        private IFileInputStream file;
        private IFileConnectionFactory fileSystem;
        private InflaterFactory inflaterFactory;
        private long memorySize;
        private CTPZBookNavigator navigator;
        private ICallback positionChangedCallback;
        private SAXParserFactory saxFactory;
        private BookBackgroundWorker worker;

        public CTPZBookDocument(ILocalBookInfo bookInfo, IAnnotationCache annotationsCache, Security deviceInfo, InflaterFactory inflaterFactory, ImageFactoryExtended imageFactory, IFileConnectionFactory fileSystem, SAXParserFactory saxFactory, long memorySize)
        {
            this.bookInfo = bookInfo;
            this.deviceInfo = deviceInfo;
            this.inflaterFactory = inflaterFactory;
            this.navigator = new CTPZBookNavigator();
            this.annotationsManager = new CTPZBookAnnotationsManager(fileSystem, annotationsCache, this.navigator, this.bookInfo);
            this.display = new CTPZBookDisplay(this.navigator, this.annotationsManager, imageFactory, saxFactory);
            // Closes the cycle between the two parts, because the display could only be built
            // after the navigator that it takes.
            this.navigator.setDisplay(this.display);

            this.fileSystem = fileSystem;
            // Stays null until openBookInternal opens the stream, and resetTopazCoreData sets it
            // back to null.
            this.file = null;
            this.documentCloseEvent = new EventProvider();

            this.saxFactory = saxFactory;
            this.memorySize = memorySize;

            // Pushes each value from the current-page bookmark update event into the display. The
            // callback is kept in a field so that closeDocument can unregister this same instance.
            this.currentPageBookmarkUpdateCallback = new IntCallback(new EventProviderCallback<int>((value) => display.updateCurrentPageAnnotation(value)));

            this.annotationsManager.getCurrentPageBookmarkUpdateEvent().register(currentPageBookmarkUpdateCallback);
        }

        public void closeDocument()
        {
            // The worker is disposed first, and this throws NullReferenceException if no openBook
            // call ever created one. After that the callbacks are detached, the annotations are
            // saved, the listeners are told, and finally the stream is closed.
            this.worker.dispose();
            annotationsManager.getCurrentPageBookmarkUpdateEvent().unregister(currentPageBookmarkUpdateCallback);
            currentPageBookmarkUpdateCallback = null;
            navigator.getPositionChangedEvent().unregister(positionChangedCallback);
            positionChangedCallback = null;
            this.annotationsManager.writeAnnotations();
            this.documentCloseEvent.notifyListeners();
            resetTopazCoreData();
        }

        public IBookAnnotationsManager getAnnotationsManager()
        {
            return this.annotationsManager;
        }

        public ILocalBookInfo getBookInfo()
        {
            return this.bookInfo;
        }

        public IBookDisplay getDisplay()
        {
            return this.display;
        }

        public IEventProvider getDocumentCloseEvent()
        {
            return this.documentCloseEvent;
        }

        public IBookNavigator getNavigator()
        {
            return this.navigator;
        }

        public INoteSelectionListener getNoteSelectionListener()
        {
            // Forwards to the navigator rather than keeping its own field, so the listener lives
            // wherever the navigator keeps it.
            if (this.navigator != null)
            {
                return this.navigator.getNoteSelectionListener();
            }

            return null;
        }

        public IEventProvider getShowBookBuyEvent()
        {
            // Both book-buy events come from the worker, so they are only available after
            // openBookInternal has created it.
            return this.worker.getShowBookBuyEvent();
        }

        public IEventProvider getShowBookDetailsEvent()
        {
            return this.worker.getShowBookDetailsEvent();
        }

        public bool openBook(string filename)
        {
            // The first reset closes a stream left over from an earlier open. The second reset
            // closes a stream that a failed attempt opened and then left behind, for example when
            // build returned null.
            resetTopazCoreData();
            bool bookIsOpen = openBookInternal(filename);
            if (!bookIsOpen)
            {
                resetTopazCoreData();
            }

            return bookIsOpen;
        }

        private bool openBookInternal(string filename)
        {
            try
            {
                this.file = FileSystemHelper.openFileInputStream(this.fileSystem, filename);

                TPZBook book = CTPZBookBuilder.build(this.file, this.inflaterFactory, this.deviceInfo, this.memorySize);
                if (book == null)
                {
                    // The stream stays open here, and openBook closes it through its second reset.
                    return false;
                }

                int lastReadPosition;
                // The test override picks the start position: 1 starts at position 0, and 2 starts
                // halfway through the book, for example lastID 1000 gives 500. Any other value
                // uses the last position saved in the annotation file.
                switch (BookTesting.getLPROverride())
                {
                    case 1:
                        lastReadPosition = 0;
                        break;

                    case 2:
                        lastReadPosition = book.lastID() / 2;
                        break;

                    default:
                        lastReadPosition = CTPZAnnotationFile.getLastPositionRead(this.fileSystem, filename);
                        break;
                }

                this.worker = new BookBackgroundWorker(new TPZBookBehavior(book, this.saxFactory), SynchronizationUtilities.getUtilities());
                // A negative position falls back to the book's start reading location. In both
                // branches the false argument is passed on to the worker unchanged.
                if (lastReadPosition >= 0)
                {
                    this.worker.gotoPosition(lastReadPosition, false);
                }
                else
                {
                    this.worker.gotoStartReadingLocation(false);
                }

                // Links out of the book go to the application's commands, once they are given.
                this.worker.getFollowExternalLinkEvent().register(new StringCallback(new EventProviderCallback<string>(url =>
                {
                    if (applicationCommands != null)
                    {
                        applicationCommands.openExternalLink(url);
                    }
                })));
                // The display and the navigator get the worker before the annotations are read, so
                // the annotations manager works on a navigator that is already bound to the book.
                this.display.setBookWorker(this.worker);
                this.navigator.setBookAndWorker(book, this.worker);
                this.annotationsManager.readAnnotations(filename);

                // Each position change in the navigator tells the annotations manager that the
                // last read position moved, and closeDocument unregisters this callback.
                positionChangedCallback = new GenericCallback(new EventProviderCallback(() => annotationsManager.lprUpdated()));

                this.navigator.getPositionChangedEvent().register(positionChangedCallback);                
            }
            catch (DRMException e)
            {
                resetTopazCoreData();
                throw e;
            }
            catch (TopazException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private void resetTopazCoreData()
        {
            // Closing errors are logged and not thrown. The field is set to null in either case,
            // so calling this again does nothing.
            if (this.file != null)
            {
                try
                {
                    file.Close();
                }
                catch (System.IO.IOException e)
                {
                    Log.log(Log.TAG_CRITICALERROR, "error in closing TPZ inputstream", e);
                }

                this.file = null;
            }
        }

        public void saveLocalBookState()
        {
            // Saving writes the annotations, which is the only state this document persists.
            annotationsManager.writeAnnotations();
        }

        /// <summary>
        /// The commands that open the links out of the book.
        /// </summary>
        public void setApplicationCommands(ApplicationCommands applicationCommands)
        {
            this.applicationCommands = applicationCommands;
        }

        public void setNoteSelectionListener(INoteSelectionListener listener)
        {
            if (this.navigator != null)
            {
                this.navigator.setNoteSelectionListener(listener);
            }
        }
    }
}
