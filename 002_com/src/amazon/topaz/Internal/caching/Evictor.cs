/*
 * Accepts eviction strategies to register.
 */
namespace com.amazon.topaz.Internal.caching
{
	public interface Evictor
	{
		void addEvictionStrategy(EvictionStrategy strategy);
	}
}
