using com.amazon.foundation.util;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.drawing;
using ArrayList = com.amazon.foundation.util.Internal.ArrayList;

namespace com.amazon.topaz.Internal.layout
{
	/// <summary>
	/// One drawable placed on a laid-out line, in book coordinates. A hidden item has no position
	/// and is kept only for its location ID and callbacks.
	/// </summary>
	internal sealed class LayoutItem
	{
		private int baseline;
		private readonly ArrayList callbacks;
		public readonly Drawable item;
		private bool openMultilineLink;
		public readonly Rectangle pos;
		private readonly bool underline;

		public LayoutItem(Drawable item, Rectangle pos, int baseline, bool underline, bool multiLineLink, ArrayList callbacks)
		{
			this.item = item;
			this.pos = pos == null ? null : new Rectangle(pos);
			this.baseline = baseline;
			this.underline = underline;
			openMultilineLink = multiLineLink;
			this.callbacks = new ArrayList(callbacks);
		}

		/// <summary>
		/// Ends the multi-line link this item belongs to: its terminal callbacks are added to the
		/// item once.
		/// </summary>
		public void closeLink(Collection terminalCallbacks)
		{
			if (openMultilineLink)
			{
				callbacks.addAll(terminalCallbacks);
				openMultilineLink = false;
			}
		}

		/// <summary>
		/// Draws the item if it meets the clip region; an underline is one unit high, 20 units
		/// below the line's baseline, as the line's own underline is.
		/// </summary>
		public void draw(Rectangle clipRegion, Canvas c)
		{
			if (pos != null && RectangleUtils.rectanglesIntersect(clipRegion, pos))
			{
				item.draw(c, pos);
				if (underline)
				{
					c.draw(c.getColor(), new Rectangle(pos.x, baseline + 20, pos.width, 1));
				}
			}
		}

		public List getCallbacks()
		{
			return callbacks;
		}

		public bool isOpenMultilineLink()
		{
			return openMultilineLink;
		}

		public void shiftCoordinates(int deltaY)
		{
			baseline += deltaY;
			if (pos != null)
			{
				pos.y += deltaY;
			}
		}

		public override string ToString()
		{
			return item.ToString();
		}
	}
}
