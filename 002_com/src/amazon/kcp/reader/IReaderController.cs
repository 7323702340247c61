/*
 * Extends the sub-app controller with the reader's current-book lifecycle: reading or closing the
 * open book, showing a reader page for an opened book, and syncing book updates.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.reader.pages;

namespace com.amazon.kcp.reader
{
	public interface IReaderController : ISubAppController
	{
		void closeCurrentBook();
		
		IBookDocument getCurrentBook();
		
		IReaderPage showReaderPage(IBookDocument openedBook);
        
		void syncBookUpdates();
	}
}
