using com.amazon.system.drawing;
using com.selvano.common.parser;
using com.selvano.common.parser.styles;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// One element of the laid-out flow of a page: its box (x, y, width, height), baseline and
	/// descent, the style it is drawn with and the book position it ends at. The kinds of element
	/// answer the isXxxElement tests.
	/// </summary>
	public abstract class FlowElement
	{
		/// <summary>
		/// Font last set on the graphics while drawing the current page; drawNewPage forgets it.
		/// </summary>
		protected static Font lastFont;

		private int baseLineHeight;
		private int descentHeight;
		private int height;
		private int lastSubElementBookPosition = -1;
		private StyleDescriptor styleDescriptor;
		private int width;
		private int x;
		private int y;

		/// <summary>
		/// Called before a page is drawn, so the first element sets its font and colour again.
		/// </summary>
		internal static void drawNewPage()
		{
			lastFont = null;
		}

		/// <summary>
		/// Turns a dimension as AttributeStack encodes it into pixels: a percentage of maxSize, a
		/// number of font heights, or pixels. For example 50% of 400 gives 200, 2em at height 12
		/// gives 24.
		/// </summary>
		internal static int getRealSize(int value, int maxSize, int fontHeight)
		{
			bool percent = (value & StyleDescriptor.PERCENT_VALUE) != 0;
			bool em = (value & StyleDescriptor.FONTHEIGHT_VALUE) != 0;
			// The flag bits of a negative value were cleared by the encoder, so they are set back.
			int number = value < 0 ? value | 0x70000000 : value & ~0x70000000;
			if (percent)
			{
				return number * maxSize / 100;
			}
			if (em)
			{
				return number * fontHeight;
			}
			return number;
		}

		public virtual void draw(Graphics graphics, int offsetX, int offsetY)
		{
		}

		/// <summary>
		/// The vertical alignment of the element in its line, one of the TableLayout.LINE_ values.
		/// </summary>
		public virtual int getAlignment()
		{
			return TableLayout.LINE_BASELINE;
		}

		public int getBaseLineHeight()
		{
			return baseLineHeight;
		}

		public int getDescentHeight()
		{
			return descentHeight;
		}

		public virtual int getFirstSubElementBookPosition()
		{
			return lastSubElementBookPosition;
		}

		public int getHeight()
		{
			return height;
		}

		public int getLastSubElementBookPosition()
		{
			return lastSubElementBookPosition;
		}

		public StyleDescriptor getStyleDescriptor()
		{
			return styleDescriptor;
		}

		public TextProperties getTextProperties()
		{
			return styleDescriptor.getTextProperties();
		}

		public int getWidth()
		{
			return width;
		}

		public int getX()
		{
			return x;
		}

		public int getY()
		{
			return y;
		}

		public virtual bool isActiveAreaElement()
		{
			return false;
		}

		public virtual bool isBreakElement()
		{
			return false;
		}

		public virtual bool isHyphenElement()
		{
			return false;
		}

		public virtual bool isImageElement()
		{
			return false;
		}

		public virtual bool isSelectable()
		{
			return false;
		}

		public virtual bool isTableElement()
		{
			return false;
		}

		public virtual bool isTextElement()
		{
			return false;
		}

		public virtual bool isWordElement()
		{
			return false;
		}

		/// <summary>
		/// Places the element vertically once its line is complete: by default its baseline goes
		/// on the line's baseline.
		/// </summary>
		public virtual void reposition(int currentBaselineHeight, int currentDescentHeight, int currentLineHeight)
		{
			setY(getY() + currentBaselineHeight - getBaseLineHeight());
		}

		public void setBaseLineHeight(int baseLineHeight)
		{
			this.baseLineHeight = baseLineHeight;
		}

		public void setDescentHeight(int descentHeight)
		{
			this.descentHeight = descentHeight;
		}

		public void setHeight(int height)
		{
			this.height = height;
		}

		public void setLastSubElementBookPosition(int position)
		{
			lastSubElementBookPosition = position;
		}

		public void setStyleDescriptor(StyleDescriptor styleDescriptor)
		{
			this.styleDescriptor = styleDescriptor;
		}

		/// <summary>
		/// Sets the font and the text colour of the element on the graphics; the font is set only
		/// when it differs from the one the graphics has.
		/// </summary>
		protected void setTextStyle(Graphics graphics)
		{
			TextProperties properties = getTextProperties();
			Font font = properties.getFont();
			if (graphics.getFont() != font)
			{
				graphics.setFont(font);
			}
			lastFont = font;
			graphics.setColor(properties.getTextColor());
		}

		public void setWidth(int width)
		{
			this.width = width;
		}

		public virtual void setX(int x)
		{
			this.x = x;
		}

		public virtual void setY(int y)
		{
			this.y = y;
		}
	}
}
