
/*
 * Holds a fixed cache key and a size, and reports each size change to an attached observer as a
 * difference from the old size.
 */
namespace com.amazon.topaz.Internal.caching
{
    public class SimpleCacheable : Cacheable
    {
        private readonly int cacheKey;

        private CacheableSizeObserver observer;
        private int size = 0;

	    public SimpleCacheable(int cacheKey)
	    {
            this.cacheKey = cacheKey;
	    }

        public virtual int getAllocSize()
        {
            return this.size;
        }

        public virtual int getCacheKey()
        {
            return this.cacheKey;
        }

        public void setSize(int newSize)
        {
            // The difference is taken before the assignment, so growing from 10 to 25 reports 15.
            int delta = newSize - this.size;
		    this.size = newSize;

            if (this.observer != null)
            {
                this.observer.sizeChanged(this, delta);
            }
        }

        public virtual int setSizeObserver(CacheableSizeObserver observer)
        {
            this.observer = observer;
            // Returns the current size, giving a new observer a starting total for later
            // differences.
            return this.getAllocSize();
        }
    }
}
