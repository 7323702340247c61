/*
 * Declares a polygon grown by appending integer points.
 */
namespace com.amazon.system.drawing
{
	public interface Polygon
	{
		void addPoint(int x, int y);
	}
}
