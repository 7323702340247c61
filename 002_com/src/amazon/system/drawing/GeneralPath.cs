/*
 * Declares a path started with moveTo and extended by cubic curve segments, with integer bounds.
 */
namespace com.amazon.system.drawing
{
	public interface GeneralPath
	{
		void curveTo(float x1, float y1, float x2, float y2, float x3, float y3);

		Rectangle getBounds();
		
		void moveTo(float x, float y);
	}
}
