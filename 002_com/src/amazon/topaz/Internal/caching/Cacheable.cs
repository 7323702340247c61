/*
 * Declares a cacheable item: allocation size, int key, and observer registration returning an int.
 */
namespace com.amazon.topaz.Internal.caching
{
	public interface Cacheable
	{
		int getAllocSize();

		int getCacheKey();

		int setSizeObserver(CacheableSizeObserver observer);
    }
}
