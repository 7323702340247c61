namespace com.amazon.kcp.library
{
	/**
	 * This is the overall controller for the Library sub app. It manages
	 * which library page is being shown, as well as accessing various models
	 * owned by the library.
	 * 
	 * @noimplements com.amazon.kcp.library.ILibraryController
	 */
	public interface ILibraryController : com.amazon.kcp.application.ISubAppController
	{
		/**
		 * Gets the library arachived items model.
		 */
		com.amazon.kcp.library.models.IArchivedItemsLibrary getArchivedItems();

		/**
		 * Gets a pointer a local book item based off a given ASIN
		 * @param asin The ASIN of the book to retrieve
		 * @param sample true if the book is a sample book, false otherwise
		 * @returns a pointer to a local book if it exists.
		 */
		com.amazon.kcp.library.models.ILocalBookItem getBookFromAsin(string asin, bool sample);

		/// <summary>
		/// Returns the local library model.
		/// </summary>
		com.amazon.kcp.library.models.CLibrary getLocalLibrary();

		/**
	    * Shows the library's archvied items page
		*/
		void showArchivedItemsPage();

		/**
		 * Shows the library's archvied items page.  Returns pointers to the
		 * command and model for maintaining a reference to the page.
		 */
		com.amazon.kcp.library.pages.IArchivedItemsPage showArchivedItemsPage(com.amazon.kcp.application.Internal.ICommand command, com.amazon.kcp.library.models.IArchivedItemsLibrary model);

		/**
		 * Shows the library page.  Returns a pointer to the page.
		 */
		com.amazon.kcp.library.pages.ILibraryPage showLibraryPage();

	}
}
