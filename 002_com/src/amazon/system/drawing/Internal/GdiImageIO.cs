using System.Drawing.Imaging;
using System.IO;
using com.amazon.system.io;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// Decodes a picture into a buffered image at its own size: TYPE_BYTE_GRAY when it is in shades
	/// of gray, TYPE_INT_ARGB when it has alpha, TYPE_INT_RGB otherwise.
	/// </summary>
	public class GdiImageIO : ImageIO
	{
		public BufferedImageExtended Read(sbyte[] data)
		{
			using (SD.Image source = SD.Image.FromStream(new MemoryStream((byte[])(object)data)))
			{
				int type = isGray(source) ? BufferedImageExtendedConstants.TYPE_BYTE_GRAY
					: (SD.Image.IsAlphaPixelFormat(source.PixelFormat) ? BufferedImageExtendedConstants.TYPE_INT_ARGB : BufferedImageExtendedConstants.TYPE_INT_RGB);
				GdiBufferedImage image = new GdiBufferedImage(source.Width, source.Height, type);
				using (SD.Graphics g = SD.Graphics.FromImage(image.getBitmap()))
				{
					g.DrawImage(source, 0, 0, source.Width, source.Height);
				}
				return image;
			}
		}

		private static bool isGray(SD.Image source)
		{
			if ((source.Flags & (int)ImageFlags.ColorSpaceGray) != 0)
			{
				return true;
			}
			if ((source.PixelFormat & PixelFormat.Indexed) == 0 || source.Palette.Entries.Length == 0)
			{
				return false;
			}
			foreach (SD.Color c in source.Palette.Entries)
			{
				if (c.R != c.G || c.G != c.B)
				{
					return false;
				}
			}
			return true;
		}
	}
}
