/*
 * Moves through a book's pages in both directions as a list iterator, with the cursor sitting
 * between pages. pageNumAfterCursor is the page that next() would return, and previous() reads the
 * page just before it. Every query first skips, in its direction, the pages the book returns as
 * null. Read failures are logged rather than rethrown, so next() or previous() can still return
 * null. Adding, removing and setting always throw.
 */
namespace com.amazon.topaz.Internal.book
{
	using com.amazon.foundation.util;
	using TopazException = com.amazon.topaz.exception.TopazException;
	using Log = com.selvano.common.log.Log;

	public class PageIterator : ListIterator, Iterator
	{
	 	private readonly TPZBook book;
	    private readonly int lastPage;
	    private int pageNumAfterCursor;

	    public PageIterator(TPZBook book, int startPage)
		{
			this.book = book;

			// This is the fallback if lastPage() fails. With lastPage two below startPage,
			// hasNext() is false from the start: startPage 5 gives lastPage 3, and 5 <= 3 fails.
			int lp = startPage - 2;
			try
			{
				lp = book.lastPage();
			}
			catch (System.IO.IOException ex)
			{
				Log.log(Log.ERROR, "PageIterator construction bombed.", ex);
			}
			catch (TopazException ex)
			{
				Log.log(Log.ERROR, "PageIterator bombed due to Topaz", ex);
			}
			lastPage = lp;
			pageNumAfterCursor = startPage;
		}

		public virtual void add(object o)
		{
			throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
		}

		private Page getPage(int pageNum)
		{
			return this.book.getPage(pageNum);
		}

		public void gotoEnd()
		{
			// Puts the cursor one past the last page, so hasNext() is false and previous() returns
			// the last non-null page.
			pageNumAfterCursor = lastPage + 1;
		}

		public virtual bool hasNext()
		{
			skipNullPagesForward();
			return pageNumAfterCursor <= lastPage;
		}

		public virtual bool hasPrevious()
		{
			skipNullPagesBackward();
			// Page 0 is the lowest page, and the backward skip stops at 0 when every earlier page
			// is null.
			return 0 != pageNumAfterCursor;
		}

		public virtual object next()
		{
			if (!hasNext())
			{
				throw new com.amazon.foundation.util.Internal.NoSuchElementException();
			}
			skipNullPagesForward();

			Page p = null;
			try
			{
				p = getPage(pageNumAfterCursor);
			}
			catch (System.IO.IOException ex)
			{
				Log.log(Log.ERROR, "next bombed.", ex);
			}
			catch (TopazException ex)
			{
				Log.log(Log.ERROR, "next bombed.", ex);
			}
			// The cursor advances even if the read failed, so a failing page is passed over, not
			// retried.
			pageNumAfterCursor++;

			return p;
		}

		public virtual int nextIndex()
		{
			skipNullPagesForward();
			return pageNumAfterCursor;
		}

		public virtual object previous()
		{
			if (!hasPrevious())
			{
				throw new com.amazon.foundation.util.Internal.NoSuchElementException();
			}
			skipNullPagesBackward();

			Page p = null;
			try
			{
				p = getPage(pageNumAfterCursor - 1);
			}
			catch (System.IO.IOException e)
			{
				Log.log(Log.ERROR, "previous bombed.", e);
			}
			catch (TopazException te)
			{
				Log.log(Log.ERROR, "previous bombed.", te);
			}
			pageNumAfterCursor--;

			return p;
		}

		public virtual int previousIndex()
		{
			skipNullPagesBackward();
			return pageNumAfterCursor - 1;
		}

		public virtual void remove()
		{
			throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
		}

		public virtual void set(object o)
		{
			throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
		}

		public void setPageNum(int pageNum)
		{
			pageNumAfterCursor = pageNum;
		}

		private void skipNullPagesBackward()
		{
			try
			{
				// A read error ends the skip at once, leaving the cursor on the page whose read
				// failed.
				while (pageNumAfterCursor > 0 && getPage(pageNumAfterCursor - 1) == null)
				{
					pageNumAfterCursor--;
				}
			}
			catch (System.IO.IOException ex)
			{
				Log.log(Log.ERROR, "skipNullPagesBackward bombed.", ex);
			}
			catch (TopazException ex)
			{
				Log.log(Log.ERROR, "skipNullPagesBackward bombed.", ex);
			}
		}

		private void skipNullPagesForward()
		{
			try
			{
				while (pageNumAfterCursor <= lastPage && getPage(pageNumAfterCursor) == null)
				{
					pageNumAfterCursor++;
				}
			}
			catch (System.IO.IOException ex)
			{
				Log.log(Log.ERROR, "skipNullPagesForward bombed.", ex);
			}
			catch (TopazException ex)
			{
				Log.log(Log.ERROR, "skipNullPagesForward bombed.", ex);
			}
		}
	}

}
