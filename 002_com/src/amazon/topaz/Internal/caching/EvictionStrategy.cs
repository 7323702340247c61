/*
 * Declares one eviction policy: whether it can evict, evicting one entry, and its wrapping
 * strategy.
 */
namespace com.amazon.topaz.Internal.caching
{
	public interface EvictionStrategy
	{
		bool canEvict();
		
		void evictOne();

		Cache.IWrappingStrategy getWrappingStrategy();
	}
}
