/*
 * Wraps an image from the viewer's image factory together with one graphics context made for it at
 * construction. It draws in two ways: through that context (clear, fill, draw onto another image,
 * rotated copy), and by reading, changing and writing back raw raster pixels (Blend, Invert). The
 * raster path supports only image types 10 and 1, and any other type makes Blend and Invert throw
 * before anything is written. Callers that take getGraphics share the same context, so color
 * changes they make carry over to later calls here.
 */
namespace com.amazon.topaz.Internal.drawing
{
    /// <summary>
    /// WritableImage
    /// </summary>
    public class WritableImage
    {
        private com.amazon.system.drawing.BufferedImageExtended _bufferedImage;

        /// <summary>
        /// Created once in the constructor and returned as is by getGraphics; fill saves and
        /// restores its color so a caller's current color survives a fill.
        /// </summary>
        private com.amazon.system.drawing.GraphicsExtended _graphics;

        /// <summary>
        /// Initializes a new instance of the <see cref="WritableImage"/> class.
        /// </summary>
        public WritableImage(int width, int height, int imageType)
        {
            _bufferedImage = Viewer.getImageFactory().getBufferedImage(width, height, imageType);
            _graphics = _bufferedImage.createGraphics();
            // Every new image, including each one rotateCopy makes, starts with a white
            // background, black drawing color and antialiasing on.
            setBackground(com.amazon.system.drawing.Color.WHITE);
            setColor(com.amazon.system.drawing.Color.BLACK.getRGB());
            _graphics.setAntialias();
        }

        /// <summary>
        /// Blend
        /// </summary>
        public void Blend(com.amazon.system.drawing.Rectangle rect, com.amazon.system.drawing.Color color)
        {
            int bt = _bufferedImage.getType();
            com.amazon.system.drawing.WritableRaster raster = _bufferedImage.getRaster();
            // Clips the request to the image bounds so getPixels and setPixels stay inside the
            // raster; a rectangle wholly outside the image makes the call do nothing.
            rect = rect.intersection(new com.amazon.system.drawing.Rectangle(getWidth(), getHeight()));
            if (!rect.isEmpty())
            {
                int count = rect.width * rect.height;
                // One int per pixel, read below either as a single level (type 10) or as a color
                // packed with red in bits 16–23, green in bits 8–15 and blue in bits 0–7 (type 1).
                int[] pixels = new int[count];
                raster.getPixels(rect.x, rect.y, rect.width, rect.height, pixels);
                if (10 == bt)
                {
                    // Weights red, green and blue 5:8:3, which sum to 16, so the shift by 4
                    // averages them and the + 8 rounds; for (128, 128, 128) this gives (2048 + 8)
                    // >> 4 = 128.
                    int refColor = (8 * color.getGreen() + 3 * color.getBlue() + 5 * color.getRed() + 8) >> 4;
                    // make binary black more gray , but keep ( binary white )
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        // Scales each level by refColor/256 with rounding: a pixel of 200 with
                        // refColor 128 gives (25600 + 128) >> 8 = 100, and 0 stays 0.
                        pixels[i] = (pixels[i] * refColor + 128) >> 8;
                    }
                }
                else if (1 == bt)
                {
                    int red = color.getRed();
                    int green = color.getGreen();
                    int blue = color.getBlue();
                    // make binary black more gray , but keep ( binary white )
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        // The same rounded scaling done per channel; + binds tighter than >>, so
                        // this reads as (channel * red + 128) >> 8.
                        int pixRed = (((pixels[i] >> 16) & (0x000000ff))) * red + 128 >> 8;
                        int pixGreen = (((pixels[i] >> 8) & (0x000000ff))) * green + 128 >> 8;
                        int pixBlue = (((pixels[i]) & (0x000000ff))) * blue + 128 >> 8;
                        pixels[i] = (unchecked((int)0xff000000) & pixels[i]) | (((int)pixRed & 0xff) << 16) | ((((int)pixGreen & 0xff)) << 8) | ((int)pixBlue & 0xff);
                    }
                }
                else
                {
                    // Thrown before setPixels, so the raster stays unchanged for unsupported
                    // types.
                    throw new com.amazon.foundation.util.Internal.UnsupportedOperationException("blend on BufferedImage type " + bt);
                }
                raster.setPixels(rect.x, rect.y, rect.width, rect.height, pixels);
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void clear()
        {
            _graphics.clearRect(0, 0, getWidth(), getHeight());
        }

        /// <summary>
        /// Clears the rect.
        /// </summary>
        public void clearRect(com.amazon.system.drawing.Rectangle target)
        {
            _graphics.clearRect(target.x, target.y, target.width, target.height);
        }

        /// <summary>
        /// Draws the specified canvas.
        /// </summary>
        public void draw(WritableImage canvas, ScaledRectangle pos)
        {
            // A zero or negative target size draws nothing, which also keeps the scale factors
            // below from being zero.
            if (pos.width > 0 && pos.height > 0)
            {
                // Draws this image onto canvas, not the other way round: the context comes from
                // canvas and the source is this image.
                com.amazon.system.drawing.GraphicsExtended g = canvas.getGraphics();
                com.amazon.system.drawing.AffineTransform transform = _bufferedImage.createAffineTransform();
                transform.translate(pos.getScaledX(), pos.getScaledY());
                // The factors stretch this image's full width and height to pos's scaled size, and
                // the translation places it at pos's scaled origin.
                transform.scale((pos.getScaledWidth() / getWidth()), (pos.getScaledHeight() / getHeight()));
                g.drawImage(_bufferedImage, transform);
            }
        }

        /// <summary>
        /// Fills the specified color.
        /// </summary>
        public void fill(com.amazon.system.drawing.Color color)
        {
            fill(new com.amazon.system.drawing.Rectangle(0, 0, getWidth(), getHeight()), color);
        }

        /// <summary>
        /// Fills the specified rect.
        /// </summary>
        public void fill(com.amazon.system.drawing.Rectangle rect, com.amazon.system.drawing.Color color)
        {
            // Keeps the current ARGB color so the fill color does not stay behind as the drawing
            // color.
            int currentColor = _graphics.getARGBColor();
            setColor(color.getRGB());
            _graphics.fillRect(rect.x, rect.y, rect.width, rect.height);
            setColor(currentColor);
        }

        /// <summary>
        /// Gets the buffered image.
        /// </summary>
        /// <returns>BufferedImage</returns>
        public com.amazon.system.drawing.BufferedImageExtended getBufferedImage()
        {
            return _bufferedImage;
        }

        /// <summary>
        /// Gets the format.
        /// </summary>
        /// <returns>
        ///     <para>
        /// int
        /// </para>
        /// </returns>
        public int getFormat()
        {
            return _bufferedImage.getType();
        }

        /// <summary>
        /// Gets the graphics.
        /// </summary>
        /// <returns>GraphicsExtended</returns>
        public com.amazon.system.drawing.GraphicsExtended getGraphics()
        {
            return _graphics;
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <returns>
        ///     <para>
        /// int
        /// </para>
        /// </returns>
        public int getHeight()
        {
            return _bufferedImage.getHeight();
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <returns>
        ///     <para>
        /// int
        /// </para>
        /// </returns>
        public int getWidth()
        {
            return _bufferedImage.getWidth();
        }

        /// <summary>
        /// Inverts the specified rect against white.
        /// </summary>
        public void Invert(com.amazon.system.drawing.Rectangle rect)
        {
            Invert(rect, com.amazon.system.drawing.Color.WHITE);
        }

        /// <summary>
        /// Inverts the specified rect.
        /// </summary>
        public void Invert(com.amazon.system.drawing.Rectangle rect, com.amazon.system.drawing.Color color)
        {
            int bt = _bufferedImage.getType();
            com.amazon.system.drawing.WritableRaster raster = _bufferedImage.getRaster();
            rect = rect.intersection(new com.amazon.system.drawing.Rectangle(getWidth(), getHeight()));
            if (!rect.isEmpty())
            {
                int count = rect.width * rect.height;
                int[] pixels = new int[count];
                raster.getPixels(rect.x, rect.y, rect.width, rect.height, pixels);
                if (10 == bt)
                {
                    // Uses the same 5:8:3 gray weighting as Blend; for white, (16 * 255 + 8) >> 4
                    // = 255.
                    int invertedColor = (8 * color.getGreen() + 3 * color.getBlue() + 5 * color.getRed() + 8) >> 4;
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        // XOR with 255 turns a level p in 0–255 into 255 − p, so 200 becomes 55;
                        // other colors flip only the bits set in their gray level.
                        pixels[i] ^= invertedColor;
                    }
                }
                else if (1 == bt)
                {
                    int invertedRed = color.getRed();
                    int invertedGreen = color.getGreen();
                    int invertedBlue = color.getBlue();
                    for (int i = 0; i < pixels.Length; i++)
                    {
                        // Each channel is XORed with the matching channel of color, and the top
                        // byte is kept unchanged as in Blend.
                        int pixRed = (((pixels[i] >> 16) & (0x000000ff))) ^ invertedRed;
                        int pixGreen = (((pixels[i] >> 8) & (0x000000ff))) ^ invertedGreen;
                        int pixBlue = (((pixels[i]) & (0x000000ff))) ^ invertedBlue;
                        pixels[i] = (unchecked((int)0xff000000) & pixels[i]) | (((int)pixRed & 0xff) << 16) | ((((int)pixGreen & 0xff)) << 8) | ((int)pixBlue & 0xff);
                    }
                }
                else
                {
                    throw new com.amazon.foundation.util.Internal.UnsupportedOperationException("blend on BufferedImage type " + bt);
                }
                raster.setPixels(rect.x, rect.y, rect.width, rect.height, pixels);
            }
        }

        /// <summary>
        /// This transforms 90 degrees to the left
        /// </summary>
        /// <returns>WritableImage</returns>
        public WritableImage rotateCopy()
        {
            // Width and height swap for the rotated copy, and the format is kept.
            WritableImage rotatedImage = new WritableImage(getHeight(), getWidth(), getFormat());
            com.amazon.system.drawing.GraphicsExtended g = rotatedImage.getGraphics();
            com.amazon.system.drawing.AffineTransform transform = _bufferedImage.createAffineTransform();
            transform.translate(0, getWidth());
            // Rotating by −π/2 sends (x, y) to (y, −x), and the earlier translation by the source
            // width W shifts that into the new image. A source point (x, y) therefore lands at (y,
            // W − x), so the top row becomes the left column, read bottom to top.
            transform.rotate(-System.Math.PI / 2.0);
            g.drawImage(_bufferedImage, transform);
            return rotatedImage;
        }

        /// <summary>
        /// Sets the background.
        /// </summary>
        public void setBackground(com.amazon.system.drawing.Color backgroundColor)
        {
            _graphics.setBackground(backgroundColor.getRGB());
        }

        /// <summary>
        /// Sets the color.
        /// </summary>
        public void setColor(int color)
        {
            _graphics.setARGBColor(color);
        }
    }
}
