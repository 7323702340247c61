/*
 * Reads or writes a rectangle of pixels through a caller-supplied int array.
 */
namespace com.amazon.system.drawing
{
	public interface WritableRaster
	{
		void getPixels(int x, int y, int width, int height, int[] pixels);
		
		void setPixels(int x, int y, int width, int height, int[] pixels);
    }
}
