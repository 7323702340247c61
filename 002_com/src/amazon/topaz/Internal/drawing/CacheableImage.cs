/*
 * Pairs an image with an integer cache key so it can be held in a cache; every drawing and size
 * query is passed straight to the wrapped image.
 */
using com.amazon.topaz.Internal.caching;
using com.amazon.topaz.Internal.book;
using com.amazon.system.drawing;

namespace com.amazon.topaz.Internal.drawing {
    public sealed class CacheableImage : Cacheable, IImage {
        private readonly int cacheKey;
        private readonly IImage image;
        public CacheableImage(int cacheKey, IImage image) {
            this.cacheKey = cacheKey;
            this.image = image;
        }

        public Rectangle draw(WritableImage canvas, ScaledRectangle pos, Color color) {
            return image.draw(canvas, pos, color);
        }

        public int getAllocSize() {
            return image.getAllocSize();
        }

        public int getCacheKey() {
            return cacheKey;
        }

        public Rectangle getDestinationRect() {
            return image.getDestinationRect();
        }

        public int getHeight() {
            return image.getHeight();
        }

        public int getWidth() {
            return image.getWidth();
        }

        /// <summary>
        /// The observer is neither kept nor called; the method only returns the wrapped image's
        /// current allocation size.
        /// </summary>
        public int setSizeObserver(CacheableSizeObserver observer) {
            return image.getAllocSize();
        }
    }
}
