using System.Collections.Generic;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// An image in memory to draw on, over a 32-bit ARGB bitmap whatever its type. Types without
	/// alpha start opaque black, the others transparent. The raster reads and writes gray values for
	/// TYPE_BYTE_GRAY and packed ARGB ints for the other types.
	/// </summary>
	public class GdiBufferedImage : BufferedImage, BufferedImageExtended, Image
	{
		private SD.Bitmap bitmap;
		private GdiGraphics graphics;
		private readonly List<GdiGraphics> handedOut = new List<GdiGraphics>();
		private readonly int type;

		public GdiBufferedImage(int width, int height, int type) : this(new SD.Bitmap(width, height, SD.Imaging.PixelFormat.Format32bppArgb), type)
		{
			if (!hasAlpha(type))
			{
				using (SD.Graphics g = SD.Graphics.FromImage(bitmap))
				{
					g.Clear(SD.Color.Black);
				}
			}
		}

		/// <summary>
		/// Takes over a bitmap that is already 32-bit ARGB.
		/// </summary>
		public GdiBufferedImage(SD.Bitmap bitmap, int type)
		{
			this.bitmap = bitmap;
			this.type = type;
		}

		internal static bool hasAlpha(int type)
		{
			return type == BufferedImageExtendedConstants.TYPE_INT_ARGB || type == BufferedImageExtendedConstants.TYPE_INT_ARGB_PRE
				|| type == BufferedImageExtendedConstants.TYPE_4BYTE_ABGR || type == BufferedImageExtendedConstants.TYPE_4BYTE_ABGR_PRE;
		}

		internal SD.Bitmap getBitmap()
		{
			return bitmap;
		}

		public AffineTransform createAffineTransform()
		{
			return new GdiAffineTransform();
		}

		/// <summary>
		/// A new drawing surface with its own color, font and transform.
		/// </summary>
		public GraphicsExtended createGraphics()
		{
			GdiGraphics g = new GdiGraphics(this);
			lock (handedOut)
			{
				handedOut.Add(g);
			}
			return g;
		}

		public void dispose()
		{
			onRecycled();
			disposeGraphics();
			bitmap.Dispose();
		}

		public void disposeGraphics()
		{
			if (graphics != null)
			{
				graphics.dispose();
				graphics = null;
			}
		}

		public bool fetch()
		{
			return true;
		}

		/// <summary>
		/// The one surface of this image that disposeGraphics ends.
		/// </summary>
		public Graphics getGraphics()
		{
			if (graphics == null)
			{
				graphics = new GdiGraphics(this);
			}
			return graphics;
		}

		public int getHeight()
		{
			return bitmap.Height;
		}

		public WritableRaster getRaster()
		{
			return new GdiWritableRaster(this);
		}

		public int getType()
		{
			return type;
		}

		public int getWidth()
		{
			return bitmap.Width;
		}

		public bool isFetched()
		{
			return true;
		}

		public bool isSelectable()
		{
			return false;
		}

		/// <summary>
		/// The image goes back to a pool for reuse: the surfaces made for its last use are ended.
		/// </summary>
		public void onRecycled()
		{
			lock (handedOut)
			{
				foreach (GdiGraphics g in handedOut)
				{
					g.dispose();
				}
				handedOut.Clear();
			}
		}
	}
}
