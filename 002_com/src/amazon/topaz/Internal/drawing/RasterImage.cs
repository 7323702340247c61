/*
 * Draws a wrapped buffered image onto a canvas, stretched to fit a scaled rectangle. The
 * constructor stores the image and notes whether it counts as a colour raster, which getAllocSize
 * uses. draw builds a transform that moves to the scaled position and scales to the scaled size,
 * then records the integer target rectangle that getDestinationRect returns afterwards.
 */
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.drawing;

namespace com.amazon.topaz.Internal.drawing
{
    public class RasterImage : IImage
    {
        private const int _bytes_per_color_pixel = 4;
        private com.amazon.system.drawing.BufferedImageExtended _bufferedImage;
        private bool _color_raster;
        private com.amazon.system.drawing.Rectangle _destRect;

        public RasterImage (com.amazon.system.drawing.BufferedImageExtended bufferedImage)
        {
            initRasterImage (bufferedImage);
        }

        public virtual com.amazon.system.drawing.Rectangle draw (WritableImage canvas, ScaledRectangle pos,
            com.amazon.system.drawing.Color color)
        {
            // A zero or negative width or height draws nothing and returns a new empty rectangle,
            // leaving _destRect as the previous draw left it.
            if (pos.width <= 0 || pos.height <= 0)
            {
                return new com.amazon.system.drawing.Rectangle ();
            }
            GraphicsExtended g = canvas.getGraphics ();
            AffineTransform tx = _bufferedImage.createAffineTransform ();
            tx.translate (pos.getScaledX (), pos.getScaledY ());
            // Each factor is target size over image size, e.g. a 100-pixel-wide image drawn 200
            // wide is scaled by 2.
            tx.scale (pos.getScaledWidth ()/getWidth (), pos.getScaledHeight ()/getHeight ());
            // The casts truncate the scaled values, and the same _destRect object is filled and
            // returned on every draw, so a caller holding it sees later draws' values.
            _destRect.x = (int) pos.getScaledX ();
            _destRect.y = (int) pos.getScaledY ();
            _destRect.width = (int) pos.getScaledWidth ();
            _destRect.height = (int) pos.getScaledHeight ();
            g.drawImage (_bufferedImage, tx);
            return _destRect;
        }

        public virtual int getAllocSize ()
        {
            // Four bytes per pixel for colour, one otherwise, e.g. a 10x20 colour image gives 800.
            return getWidth ()*getHeight ()*(_color_raster ? 4 : 1);
        }

	public virtual com.amazon.system.drawing.Rectangle getDestinationRect()
	{
            return _destRect;
	}

        public int getHeight ()
        {
            return _bufferedImage.getHeight ();
        }

        public int getWidth ()
        {
            return _bufferedImage.getWidth ();
        }

        private void initRasterImage (BufferedImageExtended bufferedImage)
        {
            _bufferedImage = bufferedImage;
            // Only image type 10 is treated as non-colour; every other type counts as colour.
            _color_raster = !(bufferedImage.getType () == 10);
            _destRect = new com.amazon.system.drawing.Rectangle ();
        }
    }
}
