/*
 * Page object that keeps the book document it was built with and returns it through a virtual
 * getter; everything else it does is inherited from CBasePage.
 */
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.reader.pages.Internal {
    public class CReaderPage : CBasePage, IReaderPage, IBasePage {
        private IBookDocument bookDocument;
        public CReaderPage(IBookDocument bookDocument, IKindleApplicationController kindleApplicationController) : base(kindleApplicationController) {
            this.bookDocument = null;
            this.bookDocument = bookDocument;
        }

        public virtual IBookDocument getBookDocument() {
            return bookDocument;
        }
    }
}
