using System;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// Draws on a buffered image through System.Drawing. Colors are ints: setColor takes RGB (made
	/// opaque), setARGBColor takes alpha too. Angles of arcs are in degrees counter-clockwise from
	/// three o'clock, as in java.awt. Text is drawn with its top at y. invert and colorBlit work on the
	/// pixels of the area the rectangle covers once transformed.
	/// </summary>
	public class GdiGraphics : GraphicsExtended
	{
		private int argb = unchecked((int)0xFF000000);
		private int background = unchecked((int)0xFFFFFFFF);
		private GdiFont font;
		private readonly SD.Graphics g;
		private readonly GdiBufferedImage target;

		public GdiGraphics(GdiBufferedImage target)
		{
			this.target = target;
			g = SD.Graphics.FromImage(target.getBitmap());
			g.PixelOffsetMode = PixelOffsetMode.Half;
		}

		internal void dispose()
		{
			g.Dispose();
		}

		private SD.Color color()
		{
			return SD.Color.FromArgb(argb);
		}

		private static SD.Bitmap bitmapOf(object image)
		{
			if (image is GdiImage)
			{
				return ((GdiImage)image).getBitmap();
			}
			return ((GdiBufferedImage)image).getBitmap();
		}

		public void drawArc(int x, int y, int width, int height, int startAngle, int arcAngle)
		{
			using (SD.Pen pen = new SD.Pen(color()))
			{
				g.DrawArc(pen, x, y, width, height, -startAngle, -arcAngle);
			}
		}

		public void drawBufferedImage(BufferedImage bufferedImage, int x, int y)
		{
			SD.Bitmap bitmap = bitmapOf(bufferedImage);
			g.DrawImage(bitmap, x, y, bitmap.Width, bitmap.Height);
		}

		public void drawImage(Image image, int x, int y)
		{
			SD.Bitmap bitmap = bitmapOf(image);
			g.DrawImage(bitmap, x, y, bitmap.Width, bitmap.Height);
		}

		/// <summary>
		/// Both end points are drawn.
		/// </summary>
		public void drawLine(int x1, int y1, int x2, int y2)
		{
			using (SD.SolidBrush brush = new SD.SolidBrush(color()))
			{
				if (y1 == y2)
				{
					g.FillRectangle(brush, Math.Min(x1, x2), y1, Math.Abs(x2 - x1) + 1, 1);
					return;
				}
				if (x1 == x2)
				{
					g.FillRectangle(brush, x1, Math.Min(y1, y2), 1, Math.Abs(y2 - y1) + 1);
					return;
				}
			}
			using (SD.Pen pen = new SD.Pen(color()))
			{
				g.DrawLine(pen, x1, y1, x2, y2);
			}
		}

		public void drawRect(int x, int y, int width, int height)
		{
			using (SD.Pen pen = new SD.Pen(color()))
			{
				g.DrawRectangle(pen, x, y, width, height);
			}
		}

		public void drawText(char[] text, int offset, int length, int x, int y, int width)
		{
			GdiFont f = (GdiFont)getFont();
			using (SD.SolidBrush brush = new SD.SolidBrush(color()))
			using (SD.StringFormat format = GdiFont.textFormat())
			{
				lock (GdiFont.TEXT)
				{
					g.DrawString(new string(text, offset, length), f.getNativeFont(), brush, x, y, format);
				}
			}
		}

		public void fillArc(int x, int y, int width, int height, int startAngle, int arcAngle)
		{
			if (width > 0 && height > 0)
			{
				using (SD.SolidBrush brush = new SD.SolidBrush(color()))
				{
					g.FillPie(brush, x, y, width, height, -startAngle, -arcAngle);
				}
			}
		}

		public void fillRect(int x, int y, int width, int height)
		{
			if (width > 0 && height > 0)
			{
				using (SD.SolidBrush brush = new SD.SolidBrush(color()))
				{
					g.FillRectangle(brush, x, y, width, height);
				}
			}
		}

		public int getColor()
		{
			return argb & 0xFFFFFF;
		}

		public Font getFont()
		{
			if (font == null)
			{
				font = GdiFontFactory.defaultFont();
			}
			return font;
		}

		public void invert(int x, int y, int width, int height)
		{
			changePixels(new Rectangle(x, y, width, height), p => p ^ 0xFFFFFF);
		}

		public void setColor(int rgb)
		{
			argb = unchecked((int)0xFF000000) | rgb;
		}

		public void setFont(Font font)
		{
			this.font = (GdiFont)font;
		}

		public bool canRenderGlyphs()
		{
			return true;
		}

		public void clearRect(int x, int y, int width, int height)
		{
			if (width > 0 && height > 0)
			{
				CompositingMode mode = g.CompositingMode;
				g.CompositingMode = CompositingMode.SourceCopy;
				using (SD.SolidBrush brush = new SD.SolidBrush(SD.Color.FromArgb(background)))
				{
					g.FillRectangle(brush, x, y, width, height);
				}
				g.CompositingMode = mode;
			}
		}

		/// <summary>
		/// operation BLIT_OR (0) ORs the color into the red, green and blue of each pixel, BLIT_AND
		/// (2) ANDs it; alpha is kept.
		/// </summary>
		public void colorBlit(Rectangle rectangle, int color, int operation)
		{
			int rgb = color & 0xFFFFFF;
			if (operation == GraphicsExtendedConstants.BLIT_AND)
			{
				changePixels(rectangle, p => p & (rgb | unchecked((int)0xFF000000)));
			}
			else
			{
				changePixels(rectangle, p => p | rgb);
			}
		}

		public void drawImage(BufferedImageExtended bufferedImage, AffineTransform transform)
		{
			SD.Bitmap bitmap = bitmapOf(bufferedImage);
			GraphicsState state = g.Save();
			g.MultiplyTransform(((GdiAffineTransform)transform).getMatrix(), MatrixOrder.Prepend);
			g.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
			g.Restore(state);
		}

		/// <summary>
		/// Draws the width by height part of the image that starts at (left, top), unscaled, at (x, y).
		/// </summary>
		public void drawImage(BufferedImageExtended bufferedImage, int x, int y, int width, int height, int left, int top)
		{
			g.DrawImage(bitmapOf(bufferedImage), new SD.Rectangle(x, y, width, height), new SD.Rectangle(left, top, width, height), SD.GraphicsUnit.Pixel);
		}

		public void fill(GeneralPath path)
		{
			using (SD.SolidBrush brush = new SD.SolidBrush(color()))
			{
				g.FillPath(brush, ((GdiGeneralPath)path).getPath());
			}
		}

		public void fill(Polygon r)
		{
			SD.Point[] points = ((GdiPolygon)r).getPoints();
			if (points.Length > 2)
			{
				using (SD.SolidBrush brush = new SD.SolidBrush(color()))
				{
					g.FillPolygon(brush, points);
				}
			}
		}

		public void fill(Rectangle r)
		{
			fillRect(r.x, r.y, r.width, r.height);
		}

		public int getARGBColor()
		{
			return argb;
		}

		public AffineTransform getTransform()
		{
			return new GdiAffineTransform(g.Transform);
		}

		/// <summary>
		/// True: what is drawn here has to be drawn, nothing is kept from an earlier pass.
		/// </summary>
		public bool needsRendering()
		{
			return true;
		}

		public void scale(double x, double y)
		{
			g.ScaleTransform((float)x, (float)y);
		}

		public void setAntialias()
		{
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;
		}

		public void setARGBColor(int color)
		{
			argb = color;
		}

		public void setBackground(int RGB)
		{
			background = unchecked((int)0xFF000000) | RGB;
		}

		public void setTransform(AffineTransform aT)
		{
			g.Transform = ((GdiAffineTransform)aT).getMatrix();
		}

		public void translate(double x, double y)
		{
			g.TranslateTransform((float)x, (float)y);
		}

		public void translate(int x, int y)
		{
			g.TranslateTransform(x, y);
		}

		/// <summary>
		/// Applies change to each pixel of the bitmap area that the transformed rectangle covers.
		/// </summary>
		private void changePixels(Rectangle r, Func<int, int> change)
		{
			SD.PointF[] corners = new SD.PointF[] { new SD.PointF(r.x, r.y), new SD.PointF(r.x + r.width, r.y + r.height) };
			g.Transform.TransformPoints(corners);
			SD.Bitmap bitmap = target.getBitmap();
			int left = Math.Max(0, (int)Math.Round(Math.Min(corners[0].X, corners[1].X)));
			int top = Math.Max(0, (int)Math.Round(Math.Min(corners[0].Y, corners[1].Y)));
			int right = Math.Min(bitmap.Width, (int)Math.Round(Math.Max(corners[0].X, corners[1].X)));
			int bottom = Math.Min(bitmap.Height, (int)Math.Round(Math.Max(corners[0].Y, corners[1].Y)));
			if (right <= left || bottom <= top)
			{
				return;
			}
			g.Flush();
			GdiWritableRaster.change(bitmap, left, top, right - left, bottom - top, change);
		}
	}
}
