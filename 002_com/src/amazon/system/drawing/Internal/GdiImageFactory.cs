using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using com.amazon.system.io;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// Makes images over System.Drawing. getImage shares a picture while it is in use: asking again
	/// for the same bytes and size gives the same image. The source type (the resolution the picture
	/// was made for) does not change how it is decoded. Bytes that are no picture give null.
	/// </summary>
	public class GdiImageFactory : ImageFactoryExtended
	{
		private readonly Dictionary<string, WeakReference> images = new Dictionary<string, WeakReference>();

		public BufferedImage getBufferedImage(int width, int height)
		{
			return new GdiBufferedImage(width, height, BufferedImageExtendedConstants.TYPE_INT_RGB);
		}

		public Image getImage(sbyte[] imageData, Dimension maxDimension, int sourceType)
		{
			string key;
			using (SHA1 sha1 = SHA1.Create())
			{
				key = Convert.ToBase64String(sha1.ComputeHash((byte[])(object)imageData));
			}
			if (maxDimension != null)
			{
				key += "/" + maxDimension.width + "x" + maxDimension.height;
			}
			lock (images)
			{
				WeakReference cached;
				Image image = images.TryGetValue(key, out cached) ? (Image)cached.Target : null;
				if (image == null)
				{
					image = getNotCachedImage(imageData, maxDimension, sourceType);
					if (image != null)
					{
						images[key] = new WeakReference(image);
					}
				}
				return image;
			}
		}

		public Image getNotCachedImage(sbyte[] imageData, Dimension maxDimension, int sourceType)
		{
			try
			{
				return new GdiImage(imageData, maxDimension);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		public GeneralPath createGeneralPath(int numVerts)
		{
			return new GdiGeneralPath();
		}

		/// <summary>
		/// A glyph outline of cubic curves: each contour, ending at the index its contourEnds entry
		/// gives, holds triples (control, control, end point) and starts from its own last point. The
		/// caller keeps the path, so cacheId is not needed here.
		/// </summary>
		public GeneralPath createGeneralPath(int cacheId, int[] xCoords, int[] yCoords, int coordsOffset, int numCoords, int[] contourEnds, int contourOffset, int numContours)
		{
			GdiGeneralPath path = new GdiGeneralPath();
			int start = 0;
			for (int c = contourOffset; c < contourOffset + numContours; c++)
			{
				int end = contourEnds[c];
				path.moveTo(xCoords[coordsOffset + end], yCoords[coordsOffset + end]);
				for (int i = start; i + 2 <= end; i += 3)
				{
					int p = coordsOffset + i;
					path.curveTo(xCoords[p], yCoords[p], xCoords[p + 1], yCoords[p + 1], xCoords[p + 2], yCoords[p + 2]);
				}
				start = end + 1;
			}
			return path;
		}

		public ImageIO createImageIO()
		{
			return new GdiImageIO();
		}

		public Polygon createPolygon(int numVerts)
		{
			return new GdiPolygon(numVerts);
		}

		public BufferedImageExtended getBufferedImage(int width, int height, int type)
		{
			return new GdiBufferedImage(width, height, type);
		}
	}
}
