using System.Runtime.InteropServices;
using com.amazon.topaz.Internal.caching;
using Rectangle = com.amazon.system.drawing.Rectangle;
using SD = System.Drawing;

namespace com.amazon.topaz.Internal.drawing
{
	/// <summary>
	/// The glyph rasteriser. A glyph outline (closed contours of cubic Bezier segments) is scaled
	/// into pixels, filled with anti-aliasing, and handed to a span renderer row by row as runs of
	/// equal coverage. The filling itself is done by System.Drawing (GDI+, libgdiplus under Mono).
	/// </summary>
	public static class FreeType
	{
		/// <summary>
		/// Outline flag: fill by the even-odd rule instead of the non-zero winding rule.
		/// </summary>
		public const int FT_OUTLINE_EVEN_ODD_FILL = 2;

		/// <summary>
		/// Raster flags: anti-aliased coverage, spans handed straight to the renderer, clipped to
		/// the target.
		/// </summary>
		public const int FT_RASTER_FLAG_AA = 1;
		public const int FT_RASTER_FLAG_CLIP = 8;
		public const int FT_RASTER_FLAG_DIRECT = 2;

		/// <summary>
		/// Receives the spans of one pixel row: span i starts at spans_x[i], is spans_len[i]
		/// pixels long and has coverage spans_cover[i], from 1 to 255.
		/// </summary>
		public interface IRenderSpans
		{
			void gray_spans(int y, int count, int[] spans_x, int[] spans_len, int[] spans_cover);
		}

		/// <summary>
		/// A glyph outline in pixel coordinates. Each contour is made of groups of three points,
		/// two control points and an end point, and starts from its own last point, so a contour
		/// of n segments has 3n points. (ImageFactoryExtended.createGeneralPath reads the same
		/// points.)
		/// </summary>
		public sealed class FT_Outline
		{
			internal int[] ends = new int[0];
			internal int flags;
			internal int numContours;
			internal float[] xs = new float[0];
			internal float[] ys = new float[0];

			internal void clear()
			{
				numContours = 0;
				flags = 0;
			}

			/// <summary>
			/// Takes numCoords points from coordOffset and numContours contour ends (indexes of
			/// each contour's last point, counted from coordOffset) from contourOffset. The points
			/// are in glyph units, bounds gives the glyph's size in those units, and pos the pixel
			/// rectangle the glyph is drawn into.
			/// </summary>
			public void setOutline(int[] xCoords, int[] yCoords, int coordOffset, int numCoords, int[] contourEnds, int contourOffset, int numContours, Rectangle bounds, ScaledRectangle pos, int flags)
			{
				if (xs.Length < numCoords)
				{
					xs = new float[numCoords];
					ys = new float[numCoords];
				}
				if (ends.Length < numContours)
				{
					ends = new int[numContours];
				}
				double scaleX = pos.getScaledWidth() / bounds.width;
				double scaleY = pos.getScaledHeight() / bounds.height;
				for (int i = 0; i < numCoords; i++)
				{
					xs[i] = (float)(pos.getScaledX() + xCoords[coordOffset + i] * scaleX);
					ys[i] = (float)(pos.getScaledY() + yCoords[coordOffset + i] * scaleY);
				}
				System.Array.Copy(contourEnds, contourOffset, ends, 0, numContours);
				this.numContours = numContours;
				this.flags = flags;
			}
		}

		/// <summary>
		/// Renders outlines through a span renderer. The coverage of each glyph is kept in the
		/// edge cache under the glyph's cache ID and reused while the glyph is drawn at the same
		/// size and sub-pixel offset.
		/// </summary>
		public sealed class TRaster
		{
			private const int MAX_SIZE = 2048;

			private readonly Params blankParams = new Params();
			private readonly Cache edgeCache;
			private readonly FT_Outline outline = new FT_Outline();

			public TRaster(Cache edgeCache)
			{
				this.edgeCache = edgeCache;
			}

			public Params getBlankParams()
			{
				blankParams.source = null;
				blankParams.flags = 0;
				blankParams.renderer = null;
				blankParams.cacheID = -1;
				return blankParams;
			}

			public FT_Outline getOutline()
			{
				return outline;
			}

			public void reset()
			{
				outline.clear();
			}

			/// <summary>
			/// Returns 0 when the outline was rendered (an empty outline renders nothing), 1 when
			/// the parameters ask for something this rasteriser does not do (no source, no
			/// renderer, not direct spans), and 2 when the outline is too large.
			/// </summary>
			public int render(Params p)
			{
				FT_Outline o = p.source;
				if (o == null || p.renderer == null || (p.flags & FT_RASTER_FLAG_DIRECT) == 0)
				{
					return 1;
				}
				if (o.numContours == 0)
				{
					return 0;
				}
				int numPoints = o.ends[o.numContours - 1] + 1;
				float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
				for (int i = 0; i < numPoints; i++)
				{
					minX = System.Math.Min(minX, o.xs[i]);
					maxX = System.Math.Max(maxX, o.xs[i]);
					minY = System.Math.Min(minY, o.ys[i]);
					maxY = System.Math.Max(maxY, o.ys[i]);
				}
				int left = (int)System.Math.Floor(minX);
				int top = (int)System.Math.Floor(minY);
				int w = (int)System.Math.Ceiling(maxX) - left + 1;
				int h = (int)System.Math.Ceiling(maxY) - top + 1;
				if (w > MAX_SIZE || h > MAX_SIZE)
				{
					return 2;
				}
				long signature = quarter(minX - left) | quarter(minY - top) << 8 | quarter(maxX - minX) << 16 | quarter(maxY - minY) << 40;
				GlyphEdges edges = p.cacheID >= 0 ? (GlyphEdges)edgeCache.get(p.cacheID) : null;
				if (edges == null || edges.signature != signature || edges.width != w || edges.height != h)
				{
					edges = new GlyphEdges(p.cacheID, signature, w, h, fill(o, numPoints, left, top, w, h, (p.flags & FT_RASTER_FLAG_AA) != 0));
					if (p.cacheID >= 0)
					{
						edgeCache.add(edges);
					}
				}
				edges.emit(p.renderer, left, top);
				return 0;
			}

			/// <summary>
			/// A length in quarter pixels.
			/// </summary>
			private static long quarter(float v)
			{
				return (long)System.Math.Round(v * 4) & 0xFFFFFF;
			}

			/// <summary>
			/// Fills the outline on a w by h bitmap whose top left is (left, top) and returns the
			/// coverage of each pixel, row by row.
			/// </summary>
			private static byte[] fill(FT_Outline o, int numPoints, int left, int top, int w, int h, bool antialias)
			{
				byte[] coverage = new byte[w * h];
				using (SD.Bitmap bitmap = new SD.Bitmap(w, h, SD.Imaging.PixelFormat.Format32bppArgb))
				using (SD.Graphics g = SD.Graphics.FromImage(bitmap))
				using (SD.Drawing2D.GraphicsPath path = new SD.Drawing2D.GraphicsPath((o.flags & FT_OUTLINE_EVEN_ODD_FILL) != 0 ? SD.Drawing2D.FillMode.Alternate : SD.Drawing2D.FillMode.Winding))
				using (SD.SolidBrush brush = new SD.SolidBrush(SD.Color.Black))
				{
					g.SmoothingMode = antialias ? SD.Drawing2D.SmoothingMode.AntiAlias : SD.Drawing2D.SmoothingMode.None;
					// Pixel centres at half coordinates, so a pixel is covered by the area it spans.
					g.PixelOffsetMode = SD.Drawing2D.PixelOffsetMode.Half;
					g.Clear(SD.Color.Transparent);
					int first = 0;
					for (int c = 0; c < o.numContours; c++)
					{
						int last = o.ends[c];
						SD.PointF from = point(o, last, left, top);
						path.StartFigure();
						for (int i = first; i + 2 <= last; i += 3)
						{
							SD.PointF to = point(o, i + 2, left, top);
							path.AddBezier(from, point(o, i, left, top), point(o, i + 1, left, top), to);
							from = to;
						}
						path.CloseFigure();
						first = last + 1;
					}
					g.FillPath(brush, path);
					SD.Imaging.BitmapData data = bitmap.LockBits(new SD.Rectangle(0, 0, w, h), SD.Imaging.ImageLockMode.ReadOnly, SD.Imaging.PixelFormat.Format32bppArgb);
					try
					{
						int[] row = new int[w];
						for (int y = 0; y < h; y++)
						{
							Marshal.Copy(new System.IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, w);
							for (int x = 0; x < w; x++)
							{
								coverage[y * w + x] = (byte)((row[x] >> 24) & 0xFF);
							}
						}
					}
					finally
					{
						bitmap.UnlockBits(data);
					}
				}
				return coverage;
			}

			private static SD.PointF point(FT_Outline o, int i, int left, int top)
			{
				return new SD.PointF(o.xs[i] - left, o.ys[i] - top);
			}

			/// <summary>
			/// What a render call needs: the outline, the raster flags, the span renderer and the
			/// ID the glyph's coverage is cached under (-1 for none).
			/// </summary>
			public sealed class Params
			{
				public int cacheID;
				public int flags;
				public IRenderSpans renderer;
				public FT_Outline source;
			}

			/// <summary>
			/// The coverage of one glyph at one size and sub-pixel offset.
			/// </summary>
			private sealed class GlyphEdges : Cacheable
			{
				private readonly int cacheID;
				private readonly byte[] coverage;
				public readonly int height;
				public readonly long signature;
				public readonly int width;

				public GlyphEdges(int cacheID, long signature, int width, int height, byte[] coverage)
				{
					this.cacheID = cacheID;
					this.signature = signature;
					this.width = width;
					this.height = height;
					this.coverage = coverage;
				}

				/// <summary>
				/// Hands each row to the renderer as runs of equal, non-zero coverage.
				/// </summary>
				public void emit(IRenderSpans renderer, int left, int top)
				{
					int[] xs = new int[width];
					int[] lens = new int[width];
					int[] covers = new int[width];
					for (int y = 0; y < height; y++)
					{
						int count = 0;
						int x = 0;
						while (x < width)
						{
							int cover = coverage[y * width + x];
							int start = x;
							while (x < width && coverage[y * width + x] == cover)
							{
								x++;
							}
							if (cover != 0)
							{
								xs[count] = left + start;
								lens[count] = x - start;
								covers[count] = cover;
								count++;
							}
						}
						if (count > 0)
						{
							renderer.gray_spans(top + y, count, xs, lens, covers);
						}
					}
				}

				public int getAllocSize()
				{
					return coverage.Length;
				}

				public int getCacheKey()
				{
					return cacheID;
				}

				public int setSizeObserver(CacheableSizeObserver observer)
				{
					return getAllocSize();
				}
			}
		}
	}
}
