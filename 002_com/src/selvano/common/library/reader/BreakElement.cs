using com.selvano.common.parser.styles;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// A break in the flow: a space, a line or paragraph break (with its spacing and first-line
	/// indentation), a forced line or page break, or the page start that opens every page.
	/// </summary>
	public class BreakElement : FlowElement
	{
		public const int SPACE = 0;
		public const int BREAK = 1;
		public const int PARAGRAPH_BREAK = 2;
		public const int INDENT_BREAK = 3;
		public const int LINE_BREAK = 4;
		public const int PAGE_BREAK = 5;
		public const int PAGE_BEGIN = 6;

		/// <summary>
		/// The element a page or a re-laid page begins with.
		/// </summary>
		public const int PAGEBREAK = PAGE_BEGIN;

		/// <summary>
		/// First-line indentation of the paragraph an INDENT_BREAK opens, in pixels.
		/// </summary>
		internal int pParagraphIndentation;

		internal readonly int type;

		private bool defaultParagraphSpacing;

		/// <summary>
		/// A space gets the width of a blank of its font; other breaks have no width.
		/// </summary>
		public BreakElement(int type, StyleDescriptor styleDescriptor, int bookPosition)
		{
			this.type = type;
			setStyleDescriptor(styleDescriptor);
			setLastSubElementBookPosition(bookPosition);
			if (type == SPACE && styleDescriptor != null)
			{
				setWidth(styleDescriptor.getFont().getWhitespaceWidth());
			}
		}

		/// <summary>
		/// size is the width of a space (0 gives a break opportunity that takes no room) or the
		/// first-line indentation of a paragraph break.
		/// </summary>
		public BreakElement(int type, StyleDescriptor styleDescriptor, int bookPosition, int size)
		{
			this.type = type;
			setStyleDescriptor(styleDescriptor);
			setLastSubElementBookPosition(bookPosition);
			if (type == SPACE)
			{
				setWidth(size);
			}
			else
			{
				pParagraphIndentation = size;
			}
		}

		/// <summary>
		/// True when the height of this break is the default paragraph spacing and not a height the
		/// book asked for.
		/// </summary>
		internal bool containsDefaultParagraphSpacing()
		{
			return defaultParagraphSpacing;
		}

		public override bool isBreakElement()
		{
			return true;
		}

		/// <summary>
		/// Paragraph breaks give spacing and indentation that depend on what precedes them, so a
		/// page cut just after one must lay it out again.
		/// </summary>
		internal bool isLineBreakContextDependant()
		{
			return type == BREAK || type == PARAGRAPH_BREAK || type == INDENT_BREAK;
		}

		/// <summary>
		/// Sets the vertical spacing of the break from an encoded height attribute; -1 (no
		/// attribute) gives none.
		/// </summary>
		internal void setHeight(int heightAttr, int maxHeight, bool isDefaultSpacing)
		{
			defaultParagraphSpacing = isDefaultSpacing;
			if (heightAttr == -1)
			{
				setHeight(0);
				return;
			}
			setHeight(getRealSize(heightAttr, maxHeight, getFontHeight()));
		}

		/// <summary>
		/// Sets the first-line indentation from an encoded width attribute; a negative width gives
		/// a hanging indentation and -1 (no attribute) keeps the indentation given at creation.
		/// </summary>
		internal void setWidth(int widthAttr, int maxWidth)
		{
			if (widthAttr == -1)
			{
				return;
			}
			pParagraphIndentation = getRealSize(widthAttr, maxWidth, getFontHeight());
		}

		private int getFontHeight()
		{
			return getStyleDescriptor() == null ? 0 : getStyleDescriptor().getFont().getHeight();
		}
	}
}
