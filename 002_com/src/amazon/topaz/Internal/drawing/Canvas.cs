namespace com.amazon.topaz.Internal.drawing
{
    using System;
    using com.amazon.system.drawing;
    using com.amazon.topaz.Internal.layout;
    using com.amazon.topaz.Internal.book;

    /// <summary>
    /// Normaly,, we would aim toward a GDI+(.NET) drawing solution.
    /// However, we should minimize the seam between the .NET version
    /// and possible future PocketPC compatability.  This class represents
    /// our only accepted interface to the actual drawing engine so we have
    /// a chance to replace any portions of the code that would otherwise not
    /// make it to the PocketPC.
    /// </summary>
    public abstract class Canvas
    {
        private static Color DEFAULT_BACKGROUND_COLOR = Color.WHITE;
        private static Color DEFAULT_FOREGROUND_COLOR = Color.BLACK;

        protected internal Color backgroundColor = DEFAULT_BACKGROUND_COLOR;
        protected internal Color color = DEFAULT_FOREGROUND_COLOR;
        /// <summary>
        /// By default one book unit is 24 screen units, until setZoomFactor replaces this.
        /// </summary>
        private ZoomFactor zoomFactor_ = new ZoomFactor(100 /* booDPI */, 2400 /* screenDPI */);

        public abstract void clearRect(com.amazon.system.drawing.Rectangle target);
        /// <summary>
        /// The function draws a solid fill of the given color value to the
        /// given location.
        /// </summary>
        /// <param name="color">The color for the fill.</param>
        /// <param name="target">The location and bounds of the fill.</param>
        public abstract void draw(Color color, com.amazon.system.drawing.Rectangle target);
        public abstract void draw(IImage image, com.amazon.system.drawing.Rectangle target);
        public abstract void drawMeta(Word word, com.amazon.system.drawing.Rectangle target);
        public abstract void drawMeta(String type, String text, com.amazon.system.drawing.Rectangle target);
        /// <summary>
        /// Returns the screen height in pixels.
        /// </summary>
        /// <returns>The screen height in pixels.</returns>
        public abstract int getScreenHeight();
        /// <summary>
        /// Returns the screen width in pixels.
        /// </summary>
        /// <returns>The screen width in pixels.</returns>
        public abstract int getScreenWidth();
        public abstract void invert(Color color, com.amazon.system.drawing.Rectangle target);
        /// <summary>
        /// The function draws a shaded fill of the given color value to the given location.
        /// </summary>
        /// <param name="color">The color for the shading.</param>
        /// <param name="target">The location and bounds of the fill.</param>
        public abstract void shade(Color color, com.amazon.system.drawing.Rectangle target);
        /// <summary>
        /// In the case of resizeable windows, this routine takes a rectangle in
        /// terms of the BookDPI and converts it to the screen/window sizes.
        /// </summary>
        public Rectangle bookToScreen(Rectangle src)
        {
            return zoomFactor_.bookToScreen(src);
        }

        /// <summary>
        /// In the case of resizeable windows, this converts a rectangle in
        /// terms of the BookDPI and converts it to the screen/window sizes.
        /// </summary>
        public int bookToScreen(int src)
        {
            return zoomFactor_.bookToScreen(src);
        }

        /// <summary>
        /// Converts a rectangle from book coordinates to screen coordinates,
        /// taking the subpixel shift into account.
        /// </summary>
        protected internal Rectangle drawZoom(Rectangle src)
        {
            // Scales by the screen DPI, drops coordShift_ subpixel bits, then divides by the book
            // DPI. Negative coordinates are moved down by bookDPI - 1 first, so the division
            // rounds toward negative infinity instead of toward zero. For example, -1 with a DPI
            // of 100 gives -1, not 0.
            Rectangle zoomed = new Rectangle(src);
            zoomed = RectangleUtils.shiftLeft(RectangleUtils.multiply(zoomed, zoomFactor_.getScreenDPI()), coordShift_);
            int bookDPI = zoomFactor_.getBookDPI();

            if (zoomed.x < 0)
            {
                zoomed.x -= bookDPI - 1;
            }

            if (zoomed.y < 0)
            {
                zoomed.y -= bookDPI - 1;
            }
            return RectangleUtils.divide(zoomed, bookDPI);
        }
        /// <summary>
        /// Returns the current background color of this canvas.
        /// </summary>
        /// <returns>The current background color of this canvas.</returns>
        public Color getBackgroundColor()
        {
            return backgroundColor;
        }

        /// <summary>
        /// Returns the canvas height in the book's coordinate space.
        /// </summary>
        /// <returns>The canvas height in the book's coordinate space.</returns>
        public int getBookHeight()
        {
            return zoomFactor_.screenToBook(getScreenHeight());
        }

        /// <summary>
        /// Returns the canvas width in the book's coordinate space.
        /// </summary>
        /// <returns>The canvas width in the book's coordinate space.</returns>
        public int getBookWidth()
        {
            return zoomFactor_.screenToBook(getScreenWidth());
        }

        /// <summary>
        /// Returns the current draping color of this canvas.
        /// </summary>
        /// <returns>The current draping color of this canvas.</returns>
        public Color getColor()
        {
            return color;
        }

        private int coordShift_;

        protected internal int getCoordShift()
        {
            return coordShift_;
        }

        public ZoomFactor getZoomFactor()
        {
            return zoomFactor_;
        }
        /// <summary>
        /// Converts point in terms of the screen/window sizes displayed to the
        /// BookDPI.
        /// </summary>
        public Rectangle screenToBook(Rectangle src)
        {
            return zoomFactor_.screenToBook(src);
        }

        /// <summary>
        /// In the case of resizeable windows, this routine converts an arbitrary
        /// screen/window size displayed to the BookDPI size.
        /// </summary>
        public int screenToBook(int size)
        {
            return zoomFactor_.screenToBook(size);
        }

        /// <summary>
        /// Sets the background color of this canvas to the given color.
        /// </summary>
        /// <param name="backgroundColor">
        /// The new background color of this canvas.
        /// </param>
        public virtual void setBackgroundColor(Color backgroundColor)
        {
            this.backgroundColor = backgroundColor;
        }

        /// <summary>
        /// Sets the draping color of this canvas to the given color.
        /// </summary>
        /// <param name="color">The new draping color of this canvas.</param>
        public virtual void setColor(Color color)
        {
            this.color = color;
        }

        /// <summary>
        /// Specifies the number of bits used for subpixel accuracy. 0 means all our
        /// drawings are rounded to the nearest pixel, used for icons etc. Higher
        /// values will let the engine be more accurate when dealing with many
        /// drawings at the same time.
        /// </summary>
        /// <param name="nBits">Number of bits.</param>
        protected internal void setSubpixel(int nBits)
        {
            coordShift_ = nBits;
        }

        public virtual void setZoomFactor(ZoomFactor zoomFactor)
        {
            zoomFactor_ = zoomFactor;
        }
    }
}
