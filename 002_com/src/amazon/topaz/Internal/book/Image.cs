/*
 * Draws a page image that is fetched through an ImageLoader at every draw and released straight
 * after, so no decoded image stays held between draws. Each draw loads the image, paints it into
 * the element bounds or a given target, records its destination rectangle and drops the reference;
 * if no image is obtained, a dark red box is painted instead.
 */
using com.amazon.system.drawing;
using com.amazon.topaz;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal.drawing;
using com.selvano.common.log;
using System.IO;

namespace com.amazon.topaz.Internal.book
{

	public sealed class Image : Drawable
	{
		public interface ImageLoader
		{
			IImage load();
		}

		private Rectangle destRect;
		private IImage img;
		private Image.ImageLoader loader;

		public Image(int pageNum, int id, Rectangle rect, Image.ImageLoader loader) : base(
			pageNum,
			id,
			rect,
			rect.height,
			-1)
		{
			destRect = new Rectangle();
			this.loader = loader;
		}

		public override void draw(Canvas c)
		{
			loadImage();
			if (img != null)
			{
				c.draw(img, getBounds());
				// Kept so getDestinationRect can report where the last successful draw placed the
				// image; it stays an empty rectangle until then.
				destRect = img.getDestinationRect();
				unloadImage();
				return;
			}
			c.draw(new Color(127, 0, 0), getBounds());
		}

		public override void draw(Canvas c, Rectangle tgt)
		{
			loadImage();
			if (img != null)
			{
				c.draw(img, tgt);
				destRect = img.getDestinationRect();
				unloadImage();
			}
			else
			{
				c.draw(new Color(127, 0, 0), tgt);
			}
			c.drawMeta(TopazStrings.CANVAS_TYPE_IMAGE, null, tgt);
		}

		public Rectangle getDestinationRect()
		{
			return new Rectangle(destRect);
		}

		private void loadImage()
		{
			if (loader != null)
			{
				try
				{
					// A failed load is only logged, leaving img null so the caller falls back to
					// the red box.
					img = loader.load();
				}
				catch (IOException e)
				{
					Log.log(Log.ERROR, "Image load failed: " + e.Message);
				}
				catch (TopazException e)
				{
					Log.log(Log.ERROR, "Image load failed: " + e.Message);
				}
			}
		}

		private void unloadImage()
		{
			img = null;
		}
	}
}
