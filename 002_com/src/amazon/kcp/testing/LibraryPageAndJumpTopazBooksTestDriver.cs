/*
 * Test driver that walks the library's Topaz books, opening each one twice and handing out a
 * reader test driver for each opening. curBook is the book under test, nextBook is the next Topaz
 * index found ahead of it, and curBookTimesOpened counts openings of curBook. Callers call next
 * before getBook or getReaderTestDriver, and they stop once runningTests returns false.
 */
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
namespace com.amazon.kcp.testing
{
    /**
* Test page and jump in all topaz books in the library.
*/


    public class LibraryPageAndJumpTopazBooksTestDriver : ILibraryTestDriver
    {
        private int curBook;

        private int curBookTimesOpened;

        private readonly ILibrary library;

        private int nextBook;

        private readonly bool simulateUserPaging;

        private readonly int timesPerBook;

        public LibraryPageAndJumpTopazBooksTestDriver(ILibrary library, bool simulateUserPaging)
        {
            this.library = library;
            this.simulateUserPaging = simulateUserPaging;
            // Starting at -1 with the count already at timesPerBook (2) makes the first next()
            // jump straight to the first Topaz book.
            this.curBook = -1;
            this.nextBook = findNextTopazBook(this.curBook + 1);
            this.timesPerBook = 2;
            this.curBookTimesOpened = 2;
        }

        /// <summary>
        /// Linear scan from startIndex that returns the first CBookItemTopaz index, or -1 when none
        /// remains.
        /// </summary>
        private int findNextTopazBook(int startIndex)
        {
            var bookCount = this.library.getBookCount();
            for (int i = startIndex; i < bookCount; i++)
            {
                ILocalBookItem item = (ILocalBookItem)this.library.getBookFromIndex(i);
                if (item is CBookItemTopaz)
                {
                    return i;
                }
            }
            return -1;
        }

        public virtual ILocalBookItem getBook()
        {
            return (ILocalBookItem)this.library.getBookFromIndex(this.curBook);
        }

        public virtual IReaderTestDriver getReaderTestDriver()
        {
            // Case 1 is a book's first opening and case 2 its second. simulateUserPaging only
            // changes the first constructor argument.
            switch (this.curBookTimesOpened)
            {
                case 1:
                    if (!this.simulateUserPaging)
                    {
                        return new ReaderPageAndJumpTestDriver(0, true, 0);
                    }
                    return new ReaderPageAndJumpTestDriver(12, true, 0);
                case 2:
                    if (!this.simulateUserPaging)
                    {
                        return new ReaderPageAndJumpTestDriver(0, true, 5);
                    }
                    return new ReaderPageAndJumpTestDriver(5, true, 5);
                default:
                    throw new UnsupportedOperationException();
            }
        }

        public virtual void next()
        {
            if (!runningTests())
            {
                throw new IllegalStateException();
            }
            // Trace: after construction the count is 2, so the first call moves to the first Topaz
            // book with count 1. The second call raises the count to 2, and the third moves on to
            // nextBook.
            if (this.curBookTimesOpened == this.timesPerBook)
            {
                this.curBook = this.nextBook;
                this.curBookTimesOpened = 1;
                this.nextBook = findNextTopazBook(this.curBook + 1);
                return;
            }
            this.curBookTimesOpened++;
        }

        public virtual bool runningTests()
        {
            // Running while the current book has an opening left or another Topaz book lies ahead.
            // With no Topaz books, nextBook is -1 and the count is 2, so this is false at once.
            return this.curBookTimesOpened < this.timesPerBook || !(nextBook == -1);
        }
    }
}
