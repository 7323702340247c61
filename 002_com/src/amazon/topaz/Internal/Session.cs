using com.amazon.system.drawing;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.drawing;

namespace com.amazon.topaz.Internal
{
	/// <summary>
	/// The settings one viewer renders with: screen size in pixels, text and background colours,
	/// whether links are underlined, whether lines with callbacks get a marker icon, and whether
	/// justified text may be stretched. A session never changes; a Builder makes a changed copy.
	/// </summary>
	public sealed class Session
	{
		private const int ICON_WIDTH = 16;

		public readonly bool allowJustify;
		public readonly Color backgroundColor;
		public readonly int height;
		public readonly bool showMarkers;
		public readonly Color textColor;
		public readonly bool underlineLinks;
		public readonly int width;

		private Session(Builder b)
		{
			width = b.width;
			height = b.height;
			textColor = b.textColor;
			backgroundColor = b.backgroundColor;
			underlineLinks = b.underlineLinks;
			showMarkers = b.showMarkers;
			allowJustify = b.allowJustify;
		}

		/// <summary>
		/// An icon drawable, square, sized for a layout of the given width in book units, at the
		/// given page and location.
		/// </summary>
		public Drawable getIcon(string name, int bookWidth, int pageNum, int id)
		{
			int size = pixelsToTwips(getIconWidth(name), bookWidth);
			return new Icon(pageNum, id, new Rectangle(0, 0, size, size), textColor);
		}

		/// <summary>
		/// Icon widths in pixels; every icon is the same size.
		/// </summary>
		public static int getIconWidth(string name)
		{
			return ICON_WIDTH;
		}

		/// <summary>
		/// The marker drawn at the right edge of lines that carry callbacks, or null when markers
		/// are off.
		/// </summary>
		public Drawable getMarkerIcon(int bookWidth)
		{
			if (!showMarkers)
			{
				return null;
			}
			return getIcon(TopazStrings.ICONNAME_MENU, bookWidth, 0, 0);
		}

		/// <summary>
		/// Converts screen pixels to book units for a layout the given number of book units wide,
		/// which is the width of the screen. For example, 16 pixels on a 400-pixel screen laid out
		/// 5760 units wide give 230.
		/// </summary>
		public int pixelsToTwips(int pixels, int bookWidth)
		{
			if (width <= 0)
			{
				return 0;
			}
			return pixels * bookWidth / width;
		}

		/// <summary>
		/// Starts from the defaults (no size, black on white, no underlines or markers, justify
		/// allowed) or from a copy of another session.
		/// </summary>
		public sealed class Builder
		{
			internal bool allowJustify = true;
			internal Color backgroundColor = Color.WHITE;
			internal int height;
			internal bool showMarkers;
			internal Color textColor = Color.BLACK;
			internal bool underlineLinks;
			internal int width;

			public Builder()
			{
			}

			public Builder(Session s)
			{
				width = s.width;
				height = s.height;
				textColor = s.textColor;
				backgroundColor = s.backgroundColor;
				underlineLinks = s.underlineLinks;
				showMarkers = s.showMarkers;
				allowJustify = s.allowJustify;
			}

			public Session build()
			{
				return new Session(this);
			}

			public void setBackgroundColor(Color color)
			{
				backgroundColor = color;
			}

			public void setScreenSize(int width, int height)
			{
				this.width = width;
				this.height = height;
			}

			public void setShowMarkers(bool showMarkers)
			{
				this.showMarkers = showMarkers;
			}

			public void setTextColor(Color color)
			{
				textColor = color;
			}

			public void setUnderlineLinks(bool underlineLinks)
			{
				this.underlineLinks = underlineLinks;
			}
		}

		/// <summary>
		/// An icon drawn as a filled square in the text colour, inset by a sixth of its size.
		/// </summary>
		private sealed class Icon : Drawable
		{
			private readonly Color color;

			public Icon(int pageNum, int id, Rectangle bounds, Color color) : base(pageNum, id, bounds, bounds.height, -1)
			{
				this.color = color;
			}

			public override void draw(Canvas c, Rectangle target)
			{
				int inset = target.width / 6;
				c.draw(color, new Rectangle(target.x + inset, target.y + inset, target.width - 2 * inset, target.height - 2 * inset));
			}
		}
	}
}
