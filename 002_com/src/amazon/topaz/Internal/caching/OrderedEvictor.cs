/*
 * Keeps a running total of cache size from sizeChanged notifications and evicts when the total
 * goes over the limit set at construction. Strategies are tried in the order they were added, and
 * each pass evicts one item from the first strategy that can evict. Shrinking never triggers
 * eviction.
 */
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.reader.Internal;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.util;
using com.amazon.system.io.Internal;
using com.amazon.topaz.Internal.binxml;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.layout;

namespace com.amazon.topaz.Internal.caching
{
	public class OrderedEvictor : Evictor, Cache.SizeObserver
	{
		private readonly int maxTotalCacheSize;		
		private int totalCacheSize;
		private readonly ArrayList strategies = new ArrayList();
		
		public OrderedEvictor(int maxSize)
		{
			maxTotalCacheSize = maxSize;
			totalCacheSize = 0;
		}
		
        public virtual void addEvictionStrategy(EvictionStrategy strategy)
		{
			strategies.add(strategy);
		}	
		
		public virtual void sizeChanged(int oldSize, int newSize)
		{
			// For example, with oldSize 10, newSize 30, a total of 90 and a maximum of 100, the
			// total becomes 110 and eviction starts. A negative charge only lowers the total.
			int charge = newSize - oldSize;
			totalCacheSize += (newSize - oldSize);

		    if (charge > 0)
		    {
		        // Nothing in this loop lowers the total. It ends only once evictOne leads to
		        // sizeChanged calls with smaller sizes, which reduce totalCacheSize while the loop
		        // is still running.
		        while (totalCacheSize > maxTotalCacheSize)
		        {
		            com.amazon.foundation.util.Iterator iterator = strategies.iterator();

		            while (iterator.hasNext())
		            {
		                EvictionStrategy es = (EvictionStrategy) iterator.next();

		                if (es.canEvict())
		                {
		                    es.evictOne();
		                    // Stops after a single eviction so the limit is checked again before
		                    // more is evicted, starting again from the first strategy.
		                    break;
		                }
		            }
		        }
		    }
		}
	}
}
