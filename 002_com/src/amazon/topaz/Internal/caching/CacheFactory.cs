/*
 * Creates a cache tied to a performance counter.
 */
using com.amazon.foundation.Internal.performance;

namespace com.amazon.topaz.Internal.caching
{
	public interface CacheFactory
	{
		Cache newCache(CacheCounter perfCounter);
	}
}
