namespace com.amazon.topaz.Internal.layout
{
    /// <summary>
    /// Converts between book dots and screen pixels as the ratio screenDPI/bookDPI. Neither DPI is
    /// checked, so a zero divisor throws.
    /// </summary>
    public class ZoomFactor
    {
        public ZoomFactor(int screenDPI_0, int bookDPI_1)
        {
            screenDPI = screenDPI_0;
            bookDPI = bookDPI_1;
        }

        public com.amazon.system.drawing.Rectangle bookToScreen(com.amazon.system.drawing.Rectangle bookRect)
        {
            // Each field is scaled on its own, so a width can round differently from the edges it
            // spans.
            return new com.amazon.system.drawing.Rectangle(bookToScreen(bookRect.x), bookToScreen(bookRect.y), bookToScreen(bookRect.width), bookToScreen(bookRect.height));
        }

        public int bookToScreen(int bookDots)
        {
            // Account for negative values since integer division of negative values
            // actually results in a value that is greater than the absolute division
            if (bookDots < 0)
            {
                // Rounds toward negative infinity. For example, -1 dot at 2/3 gives (-2-2)/3 = -1,
                // not 0.
                return (((bookDots * screenDPI) - (bookDPI - 1)) / bookDPI);
            }
            else
            {
                // Truncates. For example, 5 dots at screen 96 and book 300 gives 480/300 = 1.
                return ((bookDots * screenDPI) / bookDPI);
            }
        }

        public int getBookDPI()
        {
            return bookDPI;
        }

        public int getScreenDPI()
        {
            return screenDPI;
        }

        public com.amazon.system.drawing.Rectangle screenToBook(com.amazon.system.drawing.Rectangle screenRect)
        {
            return new com.amazon.system.drawing.Rectangle(screenToBook(screenRect.x), screenToBook(screenRect.y), screenToBook(screenRect.width), screenToBook(screenRect.height));
        }

        public int screenToBook(int pixels)
        {
            // Account for negative values since integer division of negative values
            // actually results in a value that is greater than the absolute division
            if (pixels < 0)
            {
                // Floor division, as in bookToScreen, so that negative offsets round down
                // consistently.
                return (((pixels * bookDPI) - (screenDPI - 1)) / screenDPI);
            }
            else
            {
                // The product can overflow int for large coordinates times the DPI.
                return ((pixels * bookDPI) / screenDPI);
            }
        }
        private readonly int bookDPI;

        private readonly int screenDPI;
    }
}
