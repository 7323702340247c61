using System;
using System.Collections.Generic;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// A System.Drawing font sized in pixels. Widths are the sum of each character's advance, as the
	/// text is drawn (typographic layout, no kerning), so measuring and drawing agree. libgdiplus
	/// handles text on one thread at a time, so every text call takes the lock TEXT.
	/// </summary>
	public class GdiFont : Font
	{
		internal static readonly object TEXT = new object();
		private static readonly SD.Graphics measure = SD.Graphics.FromImage(new SD.Bitmap(1, 1));

		private readonly int ascent;
		private readonly bool bold;
		private readonly int descent;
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
			lock (TEXT)
			{
				font = new SD.Font(family, size, style, SD.GraphicsUnit.Pixel);
				SD.FontFamily f = font.FontFamily;
				double em = f.GetEmHeight(style);
				ascent = (int)Math.Ceiling(size * f.GetCellAscent(style) / em);
				descent = (int)Math.Ceiling(size * f.GetCellDescent(style) / em);
			}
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
						lock (TEXT)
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
			return ascent;
		}

		public int getDescent()
		{
			return descent;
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
