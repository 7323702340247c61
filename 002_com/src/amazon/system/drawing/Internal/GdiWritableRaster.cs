using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// The pixels of a buffered image, a rectangle at a time, row by row: one gray value (0-255)
	/// per pixel for TYPE_BYTE_GRAY, one packed ARGB int per pixel otherwise. Writing to a type
	/// without alpha makes the pixels opaque.
	/// </summary>
	public class GdiWritableRaster : WritableRaster
	{
		private readonly GdiBufferedImage image;

		public GdiWritableRaster(GdiBufferedImage image)
		{
			this.image = image;
		}

		public void getPixels(int x, int y, int width, int height, int[] pixels)
		{
			bool gray = image.getType() == BufferedImageExtendedConstants.TYPE_BYTE_GRAY;
			int i = 0;
			change(image.getBitmap(), x, y, width, height, p =>
			{
				pixels[i++] = gray ? (((p >> 16) & 0xFF) * 299 + ((p >> 8) & 0xFF) * 587 + (p & 0xFF) * 114 + 500) / 1000 : p;
				return p;
			});
		}

		public void setPixels(int x, int y, int width, int height, int[] pixels)
		{
			bool gray = image.getType() == BufferedImageExtendedConstants.TYPE_BYTE_GRAY;
			bool alpha = GdiBufferedImage.hasAlpha(image.getType());
			int i = 0;
			change(image.getBitmap(), x, y, width, height, old =>
			{
				int p = pixels[i++];
				if (gray)
				{
					int v = p < 0 ? 0 : (p > 255 ? 255 : p);
					return unchecked((int)0xFF000000) | (v << 16) | (v << 8) | v;
				}
				return alpha ? p : (p | unchecked((int)0xFF000000));
			});
		}

		/// <summary>
		/// Replaces each ARGB pixel of the rectangle, row by row, by what change makes of it. The
		/// whole bitmap is locked, since libgdiplus writes a locked part back to the wrong place.
		/// </summary>
		internal static void change(SD.Bitmap bitmap, int x, int y, int width, int height, Func<int, int> change)
		{
			BitmapData data = bitmap.LockBits(new SD.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			try
			{
				int[] row = new int[width];
				for (int r = 0; r < height; r++)
				{
					IntPtr line = new IntPtr(data.Scan0.ToInt64() + (long)(y + r) * data.Stride + 4L * x);
					Marshal.Copy(line, row, 0, width);
					for (int c = 0; c < width; c++)
					{
						row[c] = change(row[c]);
					}
					Marshal.Copy(row, 0, line, width);
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
		}
	}
}
