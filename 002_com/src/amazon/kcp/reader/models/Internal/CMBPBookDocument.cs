/*
 * Wraps one BookViewManager as a book document by building a navigator, a display and an
 * annotations manager around it. The navigator is built first because the display and the
 * annotations manager both take it. When the annotations manager raises its need-refresh event,
 * the display is redrawn. Closing, saving and setting application commands are passed straight to
 * the view manager, while the getters return the parts built in the constructor.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.kcp.application;
using com.amazon.kcp.library;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.selvano.common;
using com.selvano.common.library.reader;
using com.selvano.common.log;

namespace com.amazon.kcp.reader.models.Internal
{
    public class CMBPBookDocument : IBookDocument
    {
        private CMBPBookAnnotationsManager annotationsManager;
        private ILocalBookInfo bookInfo;
        private BookViewManager bookViewManager;
        private CMBPBookDisplay display;
        private EventProvider documentCloseEvent;
        private CMBPBookNavigator navigator;
        private INoteSelectionListener noteSelectionListener;
        private EventProvider showBookBuyDetailsEvent;
        private EventProvider showBookBuyEvent;

        public CMBPBookDocument(BookViewManager bookViewManager, ILocalBookInfo bookInfo, IAnnotationUpdateHandler annotations)
        {
            this.documentCloseEvent = new EventProvider();
            this.showBookBuyEvent = new EventProvider();
            this.showBookBuyDetailsEvent = new EventProvider();
            // The navigator has to exist before the two lines that use it, since the display and
            // the annotations manager both hold this same instance.
            this.navigator = new CMBPBookNavigator(bookViewManager);
            this.display = new CMBPBookDisplay(this.navigator, bookViewManager);
            this.bookInfo = bookInfo;
            this.bookViewManager = bookViewManager;
            this.annotationsManager = new CMBPBookAnnotationsManager(bookViewManager, annotations, bookInfo, this.navigator);
            // Registered once for the document's lifetime, so each need-refresh from the
            // annotations manager calls display.refresh(); nothing in this class unregisters it.
            ICallback callback = new GenericCallback(new EventProviderCallback(() => display.refresh()));

            annotationsManager.getNeedRefreshEvent().register(callback);
        }

        public void closeDocument()
        {
            // The book is closed before the close listeners run, so a listener already sees the
            // book as closed.
            this.bookViewManager.closeBook();
            this.documentCloseEvent.notifyListeners();
        }

        public IBookAnnotationsManager getAnnotationsManager()
        {
            return this.annotationsManager;
        }

        public ILocalBookInfo getBookInfo()
        {
            return this.bookInfo;
        }

        /// <summary>
        /// The view manager the document reads its book through.
        /// </summary>
        public BookViewManager getBookViewManager()
        {
            return this.bookViewManager;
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

        /// <summary>
        /// Returns whatever setNoteSelectionListener stored last, or null if it was never called;
        /// this class only stores the listener and never calls it.
        /// </summary>
        public com.amazon.foundation.Internal.INoteSelectionListener getNoteSelectionListener()
        {
            return this.noteSelectionListener;
        }

        public IEventProvider getShowBookBuyEvent()
        {
            return this.showBookBuyEvent;
        }

        /// <summary>
        /// Returns the same EventProvider that was created in the constructor; this class itself
        /// never notifies either of the buy events.
        /// </summary>
        public IEventProvider getShowBookDetailsEvent()
        {
            return this.showBookBuyDetailsEvent;
        }

        public void saveLocalBookState()
        {
            this.bookViewManager.saveBookState();
        }

        public void setApplicationCommands(ApplicationCommands applicationCommands)
        {
            this.bookViewManager.setApplicationCommands(applicationCommands);
        }

        public void setNoteSelectionListener(com.amazon.foundation.Internal.INoteSelectionListener listener)
        {
            this.noteSelectionListener = listener;
        }
    }
}
