/*
 * Declares selection over a page's selectable objects: selecting at a point within a margin,
 * stepping forward and back with bool results, clearing, and performing the selected action with
 * an int result.
 */
namespace com.amazon.kcp.reader.models
{
	public interface IObjectSelector
	{        
		bool hasSelectableObjects();
		
		int performAction();
		
		int selectAt(int x, int y, int margin);
		
		bool selectNext();
		
		void selectNone();
		
		bool selectPrevious();
	}
}
