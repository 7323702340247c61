/*
 * Extends the base page with library actions on local books: opening, deleting with a bool
 * outcome, retrying a download item, and switching to archived items.
 */
using com.amazon.kcp.application;
using com.amazon.foundation;
using com.amazon.kcp.library.models;

namespace com.amazon.kcp.library.pages
{
	public interface ILibraryPage : IBasePage
	{
		bool deleteBook(ILocalBookItem bookItem);

		void gotoArchivedItems();

		void openBook(ILocalBookItem bookItem);

		void retryDownload(IDownloadBookItem book);
    }
}
