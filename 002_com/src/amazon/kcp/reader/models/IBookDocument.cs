/*
 * Aggregates an opened book. It hands out the annotations manager, book info, display and
 * navigator, exposes events for closing and for showing buy or details views, accepts a
 * note-selection listener and application commands, and offers saving local state and closing.
 * Rendering and paging are reached through the objects it returns rather than on the document
 * itself.
 */
using com.amazon.foundation;
using com.amazon.kcp.library.models;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.reader.models
{
	public interface IBookDocument
	{		
		void closeDocument();
		
		IBookAnnotationsManager getAnnotationsManager();
		
		ILocalBookInfo getBookInfo();
		
		IBookDisplay getDisplay();
		
		IEventProvider getDocumentCloseEvent();
		
		IBookNavigator getNavigator();
		
		INoteSelectionListener getNoteSelectionListener();
		
		IEventProvider getShowBookBuyEvent();
		
		IEventProvider getShowBookDetailsEvent();
		
		void saveLocalBookState();
		
		void setApplicationCommands(com.selvano.common.library.reader.ApplicationCommands applicationCommands);
		
		void setNoteSelectionListener(INoteSelectionListener listener);
	}
}
