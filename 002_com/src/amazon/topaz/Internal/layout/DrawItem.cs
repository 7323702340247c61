/*
 * Places one Drawable at a horizontal position, with an optional rectangle, an underline flag and
 * a list of callbacks. Both constructors build a new Rectangle when one is given and a new list.
 * The Drawable itself is shared, not rebuilt.
 */
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.book;

namespace com.amazon.topaz.Internal.layout
{
	internal sealed class DrawItem
	{
		public readonly ArrayList callbacks;
		public readonly Drawable item;
		public readonly Rectangle sz;
		public bool underline;
		public int xpos;

		public DrawItem(DrawItem di)
		{
			item = di.item;
			if (di.sz != null)
				sz = new Rectangle(di.sz);
			else
				sz = null;
			xpos = di.xpos;
			underline = di.underline;
			callbacks = new ArrayList(di.callbacks);
		}

		public DrawItem(Drawable i, Rectangle ss, int x)
		{
			item = i;
			if (ss != null)
				sz = new Rectangle(ss);
			else
				sz = null;
			xpos = x;
			underline = false;
			callbacks = new ArrayList();
		}
	}
}
