namespace com.amazon.kcp.library.models.Internal
{
	/// <summary>
	/// 
	/// @noimplements com.amazon.kcp.library.ILibraryCachedBookBuilder
	/// </summary>
	public interface ILibraryCachedBookBuilder
	{
		/// <summary>
		/// Builds all the books (including metadata) from a list of paths and adds them to the
		/// list of books to be built. Paths not specifying all of the books files will be ignored.
		/// </summary>
		/// <returns>Number of books successfully added</returns>
		int buildBooks(System.Collections.Generic.List<string> fileNamePaths, System.Collections.Generic.List<ILocalBookItem> builtBookList);
		/// <summary>
		/// Builds one local book from its file name.
		/// </summary>
		ILocalBookItem buildCachedBook(string fileName);
	}
}
