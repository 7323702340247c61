/*
 * Resolves one element's layout styles from its Style and its parent's resolved CommonStyles, with
 * the parameterless constructor supplying defaults. Display, line-space size, maximum margin
 * percentage, icon image, horizontal position and iconified state are inherited when the style
 * omits them, while margins and both colours come from the element alone. Layout code then asks
 * for an effective display mode, a capped margin and a horizontal offset, and isCompatible
 * compares two resolved styles.
 */
using System;
using com.amazon.system.drawing;
using com.amazon.topaz;
using com.amazon.topaz.Internal.drawing;
using com.amazon.topaz.styles;
using com.selvano.common.log;

namespace com.amazon.topaz.Internal.layout
{

	public class CommonStyles
	{
		public class Display
		{
			public const int D_BLOCK = 0;
			public const int D_ICONIFY = 4;
			public const int D_IF_RELATIVE = 2;
			public const int D_INLINE = 1;
			public const int D_NONE = 3;
			public const int D_POPUP = 5;
		}

		private static readonly Color TRANSPARENT = new Color(0, 0, 0, 0);

		public readonly Color bgColor;
		private readonly int display;
		public readonly bool iconified;
		public readonly string iconImage;
		public readonly Color invertColor;
		private readonly Rectangle margin;
		private readonly int maxMarginPct;
		private readonly int mSize;
		public readonly bool newPage;
		private readonly int pos;

		/// <summary>
		/// Defaults: block display, transparent colours, centred position, margins capped at 100
		/// percent and zero line-space size.
		/// </summary>
		protected internal CommonStyles()
		{
			margin = new Rectangle();
			bgColor = TRANSPARENT;
			invertColor = TRANSPARENT;
			display = 0;
			pos = 50;
			maxMarginPct = 100;
			newPage = false;
			iconified = false;
			iconImage = null;
			mSize = 0;
		}

		protected internal CommonStyles(Style style, CommonStyles parent)
		{
			// A parent resolved to none (3) forces none on every descendant, whatever the child's
			// own attribute.
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_DISPLAY, TopazStrings.STYLE_DISPLAY_NONE) ||
			    parent.display == 3)
			{
				display = 3;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_DISPLAY, TopazStrings.STYLE_DISPLAY_BLOCK))
			{
				display = 0;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_DISPLAY, TopazStrings.STYLE_DISPLAY_INLINE))
			{
				display = 1;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_DISPLAY, TopazStrings.STYLE_DISPLAY_IFRELATIVE))
			{
				display = 2;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_DISPLAY, TopazStrings.STYLE_DISPLAY_ICONIFY))
			{
				display = 4;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_DISPLAY, TopazStrings.STYLE_DISPLAY_POPUP))
			{
				display = 5;
			}
			else
			{
				display = parent.display;
			}
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_LINESPACE))
			{
				// Must come before any margin, because parseMetric resolves relative units against
				// mSize; the line-space value itself is resolved against the parent's size.
				mSize = StyleHelpers.parseMetric((string)
					style.get(TopazStrings.STYLEATTRIB_LINESPACE),
					parent.mSize);
			}
			else
			{
				mSize = parent.mSize;
			}
			// Starts from the shorthand margin, then each side attribute present overrides its
			// side; margins are not inherited.
			margin =
				RectangleUtils.newMargin(
					parseMetric((string)style.get(TopazStrings.STYLEATTRIB_MARGIN)));
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_MARGINTOP))
			{
				int top = parseMetric((string)style.get(TopazStrings.STYLEATTRIB_MARGINTOP));
				RectangleUtils.setTop(margin, top);
			}
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_MARGINRIGHT))
			{
				int right = parseMetric((string)style.get(TopazStrings.STYLEATTRIB_MARGINRIGHT));
				RectangleUtils.setRight(margin, right);
			}
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_MARGINBOTTOM))
			{
				int bottom = parseMetric((string)style.get(TopazStrings.STYLEATTRIB_MARGINBOTTOM));
				RectangleUtils.setBottom(margin, bottom);
			}
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_MARGINLEFT))
			{
				int left = parseMetric((string)style.get(TopazStrings.STYLEATTRIB_MARGINLEFT));
				RectangleUtils.setLeft(margin, left);
			}
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_MAXMARGIN))
			{
				maxMarginPct = parseMetric((string)style.get(TopazStrings.STYLEATTRIB_MAXMARGIN));
			}
			else
			{
				maxMarginPct = parent.maxMarginPct;
			}
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_ICONIMAGE))
			{
				iconImage = (string)style.get(TopazStrings.STYLEATTRIB_ICONIMAGE);
			}
			else
			{
				iconImage = parent.iconImage;
			}
			// Set only when the style asks for a page break and the parent did not, so nested
			// elements do not repeat it.
			newPage = !parent.newPage &&
			          StyleHelpers.StringToBool((string)style.get(TopazStrings.STYLEATTRIB_NEWPAGE), false);
			// Only the outermost element with a background keeps it: a transparent or missing
			// attribute, or a parent colour with non-zero alpha, all give transparent.
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_BACKGROUND,
			                       TopazStrings.STYLE_BACKGROUND_TRANSPARENT) ||
			    !style.hasAttribute(TopazStrings.STYLEATTRIB_BACKGROUND) ||
			    parent.bgColor.getAlpha() != 0)
			{
				bgColor = TRANSPARENT;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_BACKGROUND))
			{
				bgColor = StyleHelpers.ParseColor((string)style.get(TopazStrings.STYLEATTRIB_BACKGROUND));
			}
			else
			{
				bgColor = Color.white;
			}
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_INVERT, TopazStrings.STYLE_INVERT_NONE) ||
			    !style.hasAttribute(TopazStrings.STYLEATTRIB_INVERT))
			{
				invertColor = TRANSPARENT;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_INVERT))
			{
				invertColor = StyleHelpers.ParseColor((string)style.get(TopazStrings.STYLEATTRIB_INVERT));
			}
			else
			{
				invertColor = Color.white;
			}
			// Percentage of the available width: left 0, right 100, center 50, otherwise a parsed
			// metric or the parent's value.
			if (style.hasAttribute(TopazStrings.STYLEATTRIB_POS, TopazStrings.STYLE_POS_LEFT))
			{
				pos = 0;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_POS, TopazStrings.STYLE_POS_RIGHT))
			{
				pos = 100;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_POS, TopazStrings.STYLE_POS_CENTER))
			{
				pos = 50;
			}
			else if (style.hasAttribute(TopazStrings.STYLEATTRIB_POS))
			{
				pos = parseMetric((string)style.get(TopazStrings.STYLEATTRIB_POS));
			}
			else
			{
				pos = parent.pos;
			}
			// Becomes true at the first iconify element and then stays true for its descendants.
			if (display == 4 && !parent.iconified)
			{
				iconified = true;
			}
			else
			{
				iconified = parent.iconified;
			}
		}

		/// <summary>
		/// Example: leftMargin 10, widthAvailable 200, pos 50 gives 10 + 200*50/100 = 110.
		/// </summary>
		internal int computeHorizontalPosition(int leftMargin, int widthAvailable)
		{
			return leftMargin + widthAvailable * pos / 100;
		}

		/// <summary>
		/// Popup gives block only in popup mode, iconify survives only in popup mode, and
		/// if-relative gives block only for relative content; each of these otherwise becomes none,
		/// and all other codes pass through.
		/// </summary>
		internal int getDisplay(bool popupMode, bool isRelative)
		{
			if (display == 5)
			{
				if (popupMode)
				{
					return 0;
				}
				return 3;
			}
			if (display == 4)
			{
				if (popupMode)
				{
					return display;
				}
				return 3;
			}
			if (display != 2)
			{
				return display;
			}
			if (isRelative)
			{
				return 0;
			}
			return 3;
		}

		/// <summary>
		/// Returns a copy whose left plus right is scaled down to at most maxMarginPct of width,
		/// keeping their ratio: width 200 at 10 percent gives 20, so left 30 and right 10 become 15
		/// and 5.
		/// </summary>
		internal Rectangle getMargin(int width)
		{
			Rectangle r = new Rectangle(margin);
			int maxMargin = width * maxMarginPct / 100;
			if (r.getX() + RectangleUtils.X2(r) > maxMargin)
			{
				int mleft = r.x;
				int mright = RectangleUtils.X2(r);
				int sum = mleft + mright;
				if (sum == 0)
				{
					sum = 1;
				}
				RectangleUtils.setLeft(r, mleft * maxMargin / sum);
				RectangleUtils.setRight(r, mright * maxMargin / sum);
			}
			return r;
		}
		
		/// <summary>
		/// Checks every resolved field except iconified, logging the first mismatch and returning
		/// false; colours and the icon image match when they are the same reference or Equals
		/// holds.
		/// </summary>
		public bool isCompatible(CommonStyles other)
		{
			if (bgColor != other.bgColor &&
			    (bgColor == null || other.bgColor == null || !bgColor.Equals(other.bgColor)))
			{
				Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Background color mismatch.");
				return false;
			}
			if (maxMarginPct != other.maxMarginPct)
			{
				Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Max margin mismatch.");
				return false;
			}
			if (!RectangleUtils.Equals(margin, other.margin))
			{
				Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Margin mismatch.");
				return false;
			}
			if (display != other.display)
			{
				Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Display mismatch.");
				return false;
			}
			if (pos != other.pos)
			{
				Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Horizontal position mismatch.");
				return false;
			}
			if (newPage != other.newPage)
			{
				Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Page break mismatch.");
				return false;
			}
			if (iconImage != other.iconImage &&
			    (iconImage == null || other.iconImage == null || !iconImage.Equals(other.iconImage)))
			{
				Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Icon image mismatch.");
				return false;
			}
			if (mSize != other.mSize)
			{
				Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Em size mismatch.");
				return false;
			}
			if (invertColor == other.invertColor ||
			    (invertColor != null && other.invertColor != null && invertColor.Equals(other.invertColor)))
			{
				return true;
			}
			Log.log(Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Invert color mismatch.");
			return false;
		}

		/// <summary>
		/// Resolves against this object's mSize, so within the constructor it must run after mSize
		/// is assigned.
		/// </summary>
		internal int parseMetric(string spec)
		{
			return StyleHelpers.parseMetric(spec, mSize);
		}
	}
}
