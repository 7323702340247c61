/*
 * Declares an image with width, height, a fetch step with a bool result, a fetched check and a
 * selectable flag.
 */
namespace com.amazon.system.drawing
{
	public interface Image
	{
		bool fetch();
		
		int getHeight();

		int getWidth();
		
		bool isFetched();

		bool isSelectable();
    }
}
