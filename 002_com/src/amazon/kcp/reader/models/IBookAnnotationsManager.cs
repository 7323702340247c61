/*
 * Declares a book's annotation access: the current annotations as an array, an event signalling a
 * needed refresh, and a bookmark check with a toggle.
 */
using com.amazon.foundation;

namespace com.amazon.kcp.reader.models
{
	public interface IBookAnnotationsManager
	{
		IAnnotation[] getAnnotationsList();
		
		IEventProvider getNeedRefreshEvent();
		
		bool hasBookmark();
		
		void toggleBookmark();
	}
}
