using System;
using System.Threading;
using com.selvano.common.library.reader;
using com.selvano.common.library.reader.bookreader;
using com.selvano.common.log;

namespace com.selvano.common.parser
{
	/// <summary>
	/// Runs a search of a book in a thread of its own and reports to SearchEvents: the progress,
	/// each occurrence found, and the end. When a BookViewManager is set, the view is moved to
	/// the occurrence a search ends on.
	/// </summary>
	public class SearchManager
	{
		private readonly EBook book;
		private BookViewManager bookViewManager;
		private bool closed;
		private SearchEvents events;
		private bool searchAll;

		public SearchManager(EBook book)
		{
			this.book = book;
		}

		/// <summary>
		/// An occurrence found while all occurrences are collected; extractBegin is where the
		/// text around it starts.
		/// </summary>
		public void occurenceFound(int extractBegin, int beginPosition, int endPosition, string text)
		{
			events.found(new FoundItem(book.getIdentifier(), book.pageFromPosition(beginPosition), book.pageFromPosition(book.fileHeader.getTextLength()),
				extractBegin, beginPosition, endPosition, text));
		}

		/// <summary>
		/// Starts the search of expression in the given mode (see BookViewManager.Search) from
		/// startPosition. With searchAll every occurrence is reported, up to maxResults (all when
		/// negative); otherwise the search stops at the first one.
		/// </summary>
		public Thread search(SearchEvents searchEvents, string expression, int searchMode, bool searchAll, int maxResults, int startPosition, int endPosition)
		{
			events = searchEvents;
			this.searchAll = searchAll;
			closed = false;
			Log.log(Log.LOG_INFORMATION, "search of '" + expression + "' from " + startPosition + " to " + endPosition);
			EBookSearcher searcher = new EBookSearcher(book, this);
			searcher.setSearch(expression, searchMode, searchAll, maxResults < 0 ? int.MaxValue : maxResults, startPosition);
			Thread thread = new Thread(() => run(searcher));
			thread.IsBackground = true;
			thread.Start();
			return thread;
		}

		/// <summary>
		/// The search is over: beginPosition is the occurrence found (the last one when all are
		/// collected, and then already reported), or negative when there is none.
		/// </summary>
		public void searchEnded(int beginPosition, int endPosition)
		{
			bool found = beginPosition >= 0;
			if (found && !searchAll)
			{
				events.found(new FoundItem(book.getIdentifier(), book.pageFromPosition(beginPosition), book.pageFromPosition(book.fileHeader.getTextLength()),
					beginPosition, beginPosition, endPosition, null));
				if (bookViewManager != null)
				{
					bookViewManager.search.searchEnded(beginPosition, beginPosition, endPosition, true, true);
				}
			}
			close(found);
		}

		public void setBookViewManager(BookViewManager bookViewManager)
		{
			this.bookViewManager = bookViewManager;
		}

		/// <summary>
		/// Reports the progress; true asks the search to stop.
		/// </summary>
		public bool setCurrentPosition(int position)
		{
			events.setPogression(position);
			return events.mustStop();
		}

		private void close(bool found)
		{
			if (!closed)
			{
				closed = true;
				events.close(found);
			}
		}

		private void run(EBookSearcher searcher)
		{
			try
			{
				searcher.run();
			}
			catch (Exception e)
			{
				Log.log(Log.LOG_EXCEPTION, "search failed", e);
			}
			close(false);
		}
	}
}
