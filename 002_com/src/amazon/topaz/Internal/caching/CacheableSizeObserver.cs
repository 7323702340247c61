/*
 * Receives the change in a cacheable's size as a signed delta.
 */
namespace com.amazon.topaz.Internal.caching
{
	public interface CacheableSizeObserver
	{
		void sizeChanged(Cacheable c, int sizeDelta);
	}
}
