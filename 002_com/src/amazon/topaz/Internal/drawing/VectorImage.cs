/*
 * Draws a filled outline given as x and y coordinate arrays split into contours by a table of
 * contour end indices. The constructor checks that the last contour ends on the last point and
 * that every contour has a multiple of three points, then either copies the slices or keeps the
 * caller's arrays with their offsets. draw scales the outline from its width and height bounds to
 * the scaled target and fills it, either through a GeneralPath built once by Viewer's image
 * factory when the graphics can render glyphs, or through the FreeType raster, whose spans a
 * shared RenderSpans draws as anti-aliased horizontal lines. Both ways report the same reused
 * destination rectangle.
 */
using System;
using com.amazon.system.drawing;
using com.amazon.topaz.exception;
using com.selvano.common.log;
using com.amazon.topaz.Internal.book;

namespace com.amazon.topaz.Internal.drawing
{
    public class VectorImage : IImage
    {
        /// <summary>
        /// Source size of the outline; draw scales from this size to the target.
        /// </summary>
        private Rectangle _bounds;
        /// <summary>
        /// Refilled and returned by every draw, so a caller that keeps the result sees it change on
        /// the next draw.
        /// </summary>
        private Rectangle _destRect;
        private readonly int[] contourEnds;
        private readonly int contourOffset;
        private readonly int coordOffset;
        private readonly FreeType.TRaster freeTypeRaster;
        private readonly int id;
        private readonly int numContours;
        private readonly int numCoords;
        /// <summary>
        /// Created on the first draw with glyph-capable graphics and reused after that.
        /// </summary>
        private GeneralPath path;
        private readonly int[] xCoords;
        private readonly int[] yCoords;
        private const long serialVersionUID = 1L;

        /// <summary>
        /// Shared by every VectorImage; draw sets its graphics right before each raster render.
        /// </summary>
        private static RenderSpans renderer = new RenderSpans();

        public VectorImage(int id, FreeType.TRaster freeTypeRaster, int[] xCoords, int[] yCoords, int coordOffset, int numCoords, int[] contourEnds, int contourOffset, int numContours, bool copyData, int width, int height)
        {
            // Only negative IDs are rejected; zero passes.
            if (id < 0)
            {
                throw new ArgumentException("ID must not be zero.");
            }
            this.id = id;
            // Contour ends are indices counted from the first point, not from coordOffset: ends 2
            // and 8 require numCoords of 9.
            if ((numContours > 0) && (numCoords != (contourEnds[(contourOffset + numContours) - 1] + 1)))
            {
                throw new InvalidContourException("Number of points doesn't match contour lengths");
            }
            // Each contour runs from the previous end + 1 to its own end; ends 2 and 8 give
            // lengths 3 and 6, which pass, while an end of 4 would give 5 and throw.
            int contourStart = 0;
            for (int i = contourOffset; i < (contourOffset + numContours); i++)
            {
                int contourEnd = contourEnds[i];
                int pointCount = (contourEnd - contourStart) + 1;
                if ((pointCount % 3) != 0)
                {
                    throw new InvalidContourException("Expected all-bezier segments");
                }
                contourStart = contourEnd + 1;
            }
            this.freeTypeRaster = freeTypeRaster;
            // With copyData the slices move to new arrays and both offsets become 0; otherwise
            // later changes to the caller's arrays show up in the next draw.
            if (copyData)
            {
                this.xCoords = new int[numCoords];
                this.yCoords = new int[numCoords];
                Array.Copy(xCoords, coordOffset, this.xCoords, 0, numCoords);
                Array.Copy(yCoords, coordOffset, this.yCoords, 0, numCoords);
                this.coordOffset = 0;
                this.contourEnds = new int[numContours];
                Array.Copy(contourEnds, contourOffset, this.contourEnds, 0, numContours);
                this.contourOffset = 0;
            }
            else
            {
                this.xCoords = xCoords;
                this.yCoords = yCoords;
                this.coordOffset = coordOffset;
                this.contourEnds = contourEnds;
                this.contourOffset = contourOffset;
            }
            this.numCoords = numCoords;
            this.numContours = numContours;
            this._bounds = new Rectangle(width, height);
            this._destRect = new Rectangle();
        }

        public virtual Rectangle draw(WritableImage canvas, ScaledRectangle pos, Color color)
        {
            // Returns an empty rectangle without drawing when the target has no area or there are
            // no contour ends.
            if (((pos.width <= 0) || (pos.height <= 0)) || (this.contourEnds.Length <= 0))
            {
                return new Rectangle();
            }
            GraphicsExtended graphics = canvas.getGraphics();
            graphics.setColor(color.getRGB());
            // Position is truncated and one pixel is added to each size: a scaled width of 10.7
            // gives 11.
            this._destRect.x = (int)pos.getScaledX();
            this._destRect.y = (int)pos.getScaledY();
            this._destRect.width = ((int)pos.getScaledWidth()) + 1;
            this._destRect.height = ((int)pos.getScaledHeight()) + 1;
            if (graphics.canRenderGlyphs())
            {
                if (this.path == null)
                {
                    this.path = Viewer.getImageFactory().createGeneralPath(this.id, this.xCoords, this.yCoords, this.coordOffset, this.numCoords, this.contourEnds, this.contourOffset, this.numContours);
                }
                // The transform is saved and restored around the fill so the translate and scale
                // do not carry over to later drawing on the same graphics.
                AffineTransform transform = graphics.getTransform();
                graphics.translate(pos.getScaledX(), pos.getScaledY());
                // The scale factor is target size over bounds: bounds width 100 drawn 25 wide
                // gives 0.25.
                graphics.scale(pos.getScaledWidth() / ((float)this._bounds.width), pos.getScaledHeight() / ((float)this._bounds.height));
                graphics.fill(this.path);
                graphics.setTransform(transform);
            }
            else
            {
                FreeType.TRaster freeTypeRaster = this.freeTypeRaster;
                // The raster is reset and its outline refilled on every draw; bounds and pos are
                // passed along with the points, with even-odd fill.
                freeTypeRaster.reset();
                FreeType.FT_Outline outline = freeTypeRaster.getOutline();
                outline.setOutline(this.xCoords, this.yCoords, this.coordOffset, this.numCoords, this.contourEnds, this.contourOffset, this.numContours, this._bounds, pos, FreeType.FT_OUTLINE_EVEN_ODD_FILL);
                FreeType.TRaster.Params blankParams = freeTypeRaster.getBlankParams();
                blankParams.source = outline;
                // Direct mode hands spans to the renderer instead of a bitmap; clipping and
                // anti-aliasing are on.
                blankParams.flags = FreeType.FT_RASTER_FLAG_AA | FreeType.FT_RASTER_FLAG_DIRECT | FreeType.FT_RASTER_FLAG_CLIP;
                renderer.setGraphics(graphics);
                blankParams.renderer = renderer;
                blankParams.cacheID = this.id;
                // A nonzero result is only logged; the destination rectangle is still returned.
                if (freeTypeRaster.render(blankParams) != 0)
                {
                    Log.log(Log.ERROR, "Glyph rendering error");
                }
            }
            return this._destRect;
        }

        public virtual int getAllocSize()
        {
            return 0;
        }

        public virtual Rectangle getDestinationRect()
        {
            return this._destRect;
        }

        public virtual int getHeight()
        {
            return this._bounds.height;
        }

        public virtual int getWidth()
        {
            return this._bounds.width;
        }

        /// <summary>
        /// Receives anti-aliased spans from the FreeType raster and draws them on whatever graphics
        /// setGraphics last gave it.
        /// </summary>
        private class RenderSpans : FreeType.IRenderSpans
        {
            private GraphicsExtended graphics;

            public virtual void gray_spans(int y, int count, int[] spans_x, int[] spans_len, int[] spans_cover)
            {
                // The current ARGB color is saved here and restored after the loop, since each
                // span changes it.
                int aRGBColor = this.graphics.getARGBColor();
                for (int i = 0; i < count; i++)
                {
                    int x = spans_x[i];
                    // Coverage becomes the alpha byte over the color from getColor: coverage 128
                    // gives alpha 0x80. A span at x 5 of length 3 draws from 5 to 7.
                    this.graphics.setARGBColor((spans_cover[i] << 24) | this.graphics.getColor());
                    this.graphics.drawLine(x, y, (x + spans_len[i]) - 1, y);
                }
                this.graphics.setARGBColor(aRGBColor);
            }

            public void setGraphics(GraphicsExtended graphics)
            {
                this.graphics = graphics;
            }
        }
    }
}
