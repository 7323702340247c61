/*
 * Steps a scripted test run through library books, giving the current book, the reader-level
 * driver and a running flag.
 */
using com.amazon.kcp.library.models;

namespace com.amazon.kcp.testing
{
	public interface ILibraryTestDriver
	{
		ILocalBookItem getBook();
		
		IReaderTestDriver getReaderTestDriver();

		void next();

		bool runningTests();
    }
}
