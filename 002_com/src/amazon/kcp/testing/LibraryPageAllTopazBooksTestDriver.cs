/*
 * Walks the library's CBookItemTopaz books in index order, opening each one twice. next() either
 * adds to the open count or jumps to the next found book. getReaderTestDriver picks page settings
 * from the open count and from whether user paging is simulated. getBook only points at a found
 * book once next() has run, because curBook starts at -1.
 */
namespace com.amazon.kcp.testing
{
	using com.amazon.kcp.library.models;
	using CBookItemTopaz = com.amazon.kcp.library.models.Internal.CBookItemTopaz;
	public class LibraryPageAllTopazBooksTestDriver : ILibraryTestDriver
	{
		private int curBook;
		private int curBookTimesOpened;
		private readonly ILibrary library;
		private int nextBook;
		private readonly bool simulateUserPaging;
		private readonly int timesPerBook;

		public LibraryPageAllTopazBooksTestDriver(ILibrary library, bool simulateUserPaging)
		{
			this.library = library;
			this.simulateUserPaging = simulateUserPaging;
			// The open count starts at its limit, so the first next() call jumps straight to the
			// first found book.
			curBook = -1;
			nextBook = findNextTopazBook(curBook + 1);
			timesPerBook = 2;
			curBookTimesOpened = timesPerBook;
		}


		/// <summary>
		/// Scans forward from startIndex and returns -1 when no later book matches; runningTests
		/// then stays true only until the last book's second opening.
		/// </summary>
		private int findNextTopazBook(int startIndex)
		{
			int bookCount = library.getBookCount();
			for (int i = startIndex; i < bookCount; i++)
			{
				ILocalBookItem bi = (ILocalBookItem)library.getBookFromIndex(i);
				if (bi is CBookItemTopaz)
				{
					return i;
				}
			}
			return -1;
		}


		public virtual ILocalBookItem getBook()
		{
			return (ILocalBookItem)library.getBookFromIndex(curBook);
		}

		public virtual IReaderTestDriver getReaderTestDriver()
		{
			switch (curBookTimesOpened)
			{
			case 1:
				if (!simulateUserPaging)
				{
					return new ReaderPagingTestDriver(0, true, 0);
				}
				else
				{
					return new ReaderPagingTestDriver(12, true, 0);
				}
			case 2:
				if (!simulateUserPaging)
				{
					return new ReaderPagingTestDriver(0, true, 5);
				}
				else
				{
					return new ReaderPagingTestDriver(5, true, 5);
				}
			default:
				throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
			}
		}

		public virtual void next()
		{
			if (!runningTests())
			{
				throw new com.amazon.foundation.util.Internal.IllegalStateException();
			}
			if (curBookTimesOpened == timesPerBook)
			{
				curBook = nextBook;
				curBookTimesOpened = 1;
				nextBook = findNextTopazBook(curBook + 1);
			}
			else
			{
				curBookTimesOpened++;
			}
		}

		public virtual bool runningTests()
		{
			return (curBookTimesOpened < timesPerBook) || (nextBook != -1);
		}

	}
}
