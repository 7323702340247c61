using System;
using System.Collections.Generic;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// A System.Drawing font sized in pixels. Widths are the sum of each character's advance, as the
	/// text is drawn (typographic layout, no kerning), so measuring and drawing agree.
	/// </summary>
	public class GdiFont : Font
	{
		private static readonly SD.Graphics measure = SD.Graphics.FromImage(new SD.Bitmap(1, 1));

		private readonly bool bold;
		private readonly GdiFontFactory factory;
		private readonly string family;
		private readonly bool italic;
		private readonly SD.Font font;
		private readonly int size;
		private readonly bool underlined;
		private readonly Dictionary<char, float> widths = new Dictionary<char, float>();

		public GdiFont(GdiFontFactory factory, string family, int size, bool bold, bool italic, bool underlined)
		{
			this.factory = factory;
			this.family = family;
			this.size = size;
			this.bold = bold;
			this.italic = italic;
			this.underlined = underlined;
			SD.FontStyle style = (bold ? SD.FontStyle.Bold : 0) | (italic ? SD.FontStyle.Italic : 0) | (underlined ? SD.FontStyle.Underline : 0);
			font = new SD.Font(family, size, style, SD.GraphicsUnit.Pixel);
		}

		internal SD.Font getNativeFont()
		{
			return font;
		}

		internal static SD.StringFormat textFormat()
		{
			SD.StringFormat format = (SD.StringFormat)SD.StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= SD.StringFormatFlags.MeasureTrailingSpaces | SD.StringFormatFlags.NoWrap | SD.StringFormatFlags.NoClip;
			return format;
		}

		public int charsWidth(char[] ch, int offset, int length)
		{
			float width = 0;
			lock (widths)
			{
				for (int i = offset; i < offset + length; i++)
				{
					float w;
					if (!widths.TryGetValue(ch[i], out w))
					{
						lock (measure)
						{
							using (SD.StringFormat format = textFormat())
							{
								w = measure.MeasureString(ch[i].ToString(), font, SD.PointF.Empty, format).Width;
							}
						}
						widths[ch[i]] = w;
					}
					width += w;
				}
			}
			return (int)Math.Ceiling(width);
		}

		public Font derive(int size)
		{
			return factory.getFont(family, size, bold, italic, underlined);
		}

		public Font derive(bool bold, bool italic, bool underlined)
		{
			return factory.getFont(family, size, bold, italic, underlined);
		}

		public int[] getAvailableSizes()
		{
			return GdiFontFactory.availableSizes();
		}

		/// <summary>
		/// Pixels from the top of a line to its baseline (the ascent).
		/// </summary>
		public int getBaselinePosition()
		{
			SD.FontFamily f = font.FontFamily;
			return (int)Math.Ceiling(size * f.GetCellAscent(font.Style) / (double)f.GetEmHeight(font.Style));
		}

		public int getDescent()
		{
			SD.FontFamily f = font.FontFamily;
			return (int)Math.Ceiling(size * f.GetCellDescent(font.Style) / (double)f.GetEmHeight(font.Style));
		}

		public string getFamilyName()
		{
			return family;
		}

		/// <summary>
		/// The line height: ascent plus descent, never less than the size.
		/// </summary>
		public int getHeight()
		{
			return Math.Max(size, getBaselinePosition() + getDescent());
		}

		public int getSize()
		{
			return size;
		}

		public int getWhitespaceWidth()
		{
			return charsWidth(new char[] { ' ' }, 0, 1);
		}

		public bool isBold()
		{
			return bold;
		}

		public bool isItalic()
		{
			return italic;
		}

		public bool isUnderlined()
		{
			return underlined;
		}
	}
}
