/*
 * Static helpers that build, compare, scale, shift and edit Rectangle values through their x, y,
 * width and height fields. X2 and Y2 give the right and bottom edges. setLeft and setTop move one
 * edge while keeping the opposite edge fixed. The set methods change the rectangle passed in; the
 * other builders return new rectangles.
 */
namespace com.amazon.topaz.Internal.drawing
{
	using Rectangle = com.amazon.@system.drawing.Rectangle;
	public class RectangleUtils
	{
		public static Rectangle divide(Rectangle r1, int k)
		{
			// Integer division truncates each field, so x 7 with k 2 gives 3; k 0 throws.
			return new Rectangle(r1.x / k, r1.y / k, r1.width / k, r1.height / k);
		}

		/// <summary>
		/// The same reference, including both being null, counts as equal. Otherwise a null r2 is
		/// unequal, and all four fields must match.
		/// </summary>
		public static bool Equals(Rectangle r1, Rectangle r2)
		{
			if (!ReferenceEquals(r1, r2))
			{
				if (r2 == null)
				{
					return false;
				}
				if (r1.height != r2.height)
				{
					return false;
				}
				if (r1.width != r2.width)
				{
					return false;
				}
				if (r1.x != r2.x)
				{
					return false;
				}
				if (r1.y != r2.y)
				{
					return false;
				}
			}
			return true;
		}

		public static Rectangle multiply(Rectangle r1, int k)
		{
			return new Rectangle(r1.x * k, r1.y * k, r1.width * k, r1.height * k);
		}

		public static Rectangle newMargin(int top)
		{
			return new Rectangle(top, top, 0, 0);
		}

		public static Rectangle newMargin(int top, int right)
		{
			return new Rectangle(top, right, 0, 0);
		}

		public static Rectangle newMargin(int top, int right, int bottom)
		{
			// int top, int right, int width, int height
			return new Rectangle(top, right, 0, bottom - top);
		}

		public static Rectangle newMargin(int top, int right, int bottom, int left)
		{
			// int top, int right, int width, int height
			return new Rectangle(top, right, right - left, bottom - top);
		}

		public static bool rectanglesIntersect(Rectangle r1, Rectangle r2)
		{
			// Spans are half-open, so edges that only touch do not intersect: x 0 width 10 against
			// x 10 gives false.
			bool intersectX = (r1.x <= r2.x && r2.x < r1.x + r1.width) || (r2.x <= r1.x && r1.x < r2.x + r2.width);
			bool intersectY = (r1.y <= r2.y && r2.y < r1.y + r1.height) || (r2.y <= r1.y && r1.y < r2.y + r2.height);

			return intersectX && intersectY;
		}

		public static Rectangle remap(Rectangle remappee, Rectangle from, Rectangle to)
		{
			// Equal sizes mean a pure translation. Otherwise positions and sizes are scaled by
			// to/from, multiplying before the integer division: from 0..100 to 0..50 maps x 40 to
			// 20.
			if (to.width == from.width && to.height == from.height)
			{
				return new Rectangle(remappee.x + to.x - from.x, remappee.y + to.y - from.y, remappee.width, remappee.height);
			}
			else
			{
				return new Rectangle(to.x + (remappee.x - from.x) * to.width / from.width, to.y + (remappee.y - from.y) * to.height / from.height, remappee.width * to.width / from.width, remappee.height * to.height / from.height);
			}
		}

		public static Rectangle reposition(Rectangle r, Rectangle from, Rectangle to)
		{
			// The free space around r inside from is mapped proportionally onto the free space in
			// to. If there is no free space, r is centred instead. Example: from width 100, r
			// width 20 at offset 40, to width 60 gives an x shift of 40*40/80 = 20.
			int remainderX = from.width - r.width;
			int remainderY = from.height - r.height;

			Rectangle result = new Rectangle(to.x, to.y, r.width, r.height);
			if (remainderX != 0)
			{
				result.x += (r.x - from.x) * (to.width - r.width) / remainderX;
			}
			else
			{
				result.x += (to.width - r.width) / 2;
			}

			if (remainderY != 0)
			{
				result.y += (r.y - from.y) * (to.height - r.height) / remainderY;
				return result;
			}
			else
			{
				result.y += (to.height - r.height) / 2;
				return result;
			}
		}

		public static void setBottom(Rectangle r, int bottom)
		{
			r.height = bottom - r.y;
		}

		public static void setLeft(Rectangle r, int left)
		{
			// The right edge is saved before x changes, so it stays put: x 10 width 20, then
			// setLeft 15, gives width 15.
			int right = X2(r);
			r.x = left;
			RectangleUtils.setRight(r, right);
		}

		public static void setRight(Rectangle r, int right)
		{
			r.width = right - r.x;
		}

		public static void setTop(Rectangle r, int top)
		{
			int bottom = Y2(r);
			r.y = top;
			RectangleUtils.setBottom(r, bottom);
		}

		public static Rectangle shiftLeft(Rectangle r1, int k)
		{
			return new Rectangle(r1.x << k, r1.y << k, r1.width << k, r1.height << k);
		}

		public static Rectangle shiftRight(Rectangle r1, int k)
		{
			return new Rectangle(r1.x >> k, r1.y >> k, r1.width >> k, r1.height >> k);
		}

		public static Rectangle sum(Rectangle r1, Rectangle r2)
		{
			return new Rectangle(r1.x + r2.x, r1.y + r2.y, r1.width + r2.width, r1.height + r2.height);
		}

		public static int X2(Rectangle r)
		{
			return r.x + r.width;
		}

		public static int Y2(Rectangle r)
		{
			return r.y + r.height;
		}
	}
}
