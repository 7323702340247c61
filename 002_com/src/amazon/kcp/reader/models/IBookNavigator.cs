/*
 * Declares paging and positioning over a book: moving by page or line, each with a matching
 * availability check, and jumping to the cover, table of contents, first page, start-reading
 * location, a raw position or a Peldatra user location. It reports page numbers, progress and the
 * current page's first and last locations, keeps a back step with its own check, and
 * proposeFurthestReadLocation weighs a server last-page-read record and returns a bool.
 */
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.reader.models
{
	public interface IBookNavigator
	{
		bool back();
		
		int getBookLastPeldatraUserLocation();
		
		int getCurrentPageFirstLocation();
		
		int getCurrentPageLastLocation();
		
		int getLastPageNumber();
		
		IObjectSelector getObjectSelector();
		
		int getPageNumber();
		
		int getProgress();
		
		void gotoPeldatraUserLocation(int location);
		
		void gotoCover();
		
		void gotoFirstPage();
		
		void gotoPosition(int position);
		
		void gotoStartReadingLocation();
		
		void gotoTOC();
		
		bool hasCoverPage();
		
		bool hasTOC();
		
		bool isBackAvailable();
		
		bool isNextLineAvailable();
		
		bool isNextPageAvailable();
		
		bool isPreviousLineAvailable();
		
		bool isPreviousPageAvailable();
		
		void nextLine();
		
		void nextPage();
		
		void previousLine();
		
		void previousPage();
		
		bool proposeFurthestReadLocation(ServerLastPageReadDesc lastPageRead);
    }
}
