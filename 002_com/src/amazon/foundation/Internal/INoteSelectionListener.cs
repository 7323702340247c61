/*
 * Listener told which annotation was selected as a note.
 */
using com.amazon.kcp.reader.models;
namespace com.amazon.foundation.Internal
{
	/**
	 * @category EventCallback
	 */
	public interface INoteSelectionListener
	{
		void onNoteSelection(IAnnotation noteAnnotation);
	}
}
