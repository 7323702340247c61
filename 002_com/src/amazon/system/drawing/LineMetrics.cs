/*
 * Holds a line's y coordinate and height as two public, mutable fields set by the constructor.
 */
namespace com.amazon.system.drawing
{
	public class LineMetrics
    {
        public LineMetrics(int y, int height)
        {
            this.y = y;
            this.height = height;
        }

		public int height;
		public int y;		
    }
}
