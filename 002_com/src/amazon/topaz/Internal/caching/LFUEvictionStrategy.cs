/*
 * Least-frequently-used eviction policy for a Cache. wrap puts each cached item in a Node whose
 * count starts at 1 and adds it to records. Each unwrap raises the count and returns the item, and
 * disposeWrapper drops the node from records. evictOne scans every record for the smallest count
 * and asks that node's cache to remove its item by key; records shrink only through
 * disposeWrapper.
 */
using com.amazon.foundation.util.Internal;

namespace com.amazon.topaz.Internal.caching
{
    public class LFUEvictionStrategy : EvictionStrategy
    {
        private Cache.IWrappingStrategy storageStrategy;

        private ArrayList records = new ArrayList();

        public LFUEvictionStrategy()
        {
            storageStrategy = new CacheWrappingStrategy(this);
        }

        public bool canEvict()
        {
            // True whenever any wrapped node remains; evictOne reads records.get(0) without a
            // check, so this is the guard before calling it.
            return records.size() > 0;
        }

        public void evictOne()
        {
            Node first = (Node) records.get(0);
            for (int i = 1; i < records.size(); i++)
            {
                Node current = (Node) records.get(i);
                // Strict less-than keeps the earliest-added node among ties; for counts [3, 1, 1]
                // the second record is chosen.
                if (current.getAccessCount() < first.getAccessCount())
                {
                    first = current;
                }
            }
            first.getCache().remove(first.getItem().getCacheKey());
        }

        public Cache.IWrappingStrategy getWrappingStrategy()
        {
            return storageStrategy;
        }

        private class CacheWrappingStrategy : Cache.IWrappingStrategy
        {
            private LFUEvictionStrategy strategy;

            public CacheWrappingStrategy(LFUEvictionStrategy strategy)
            {
                this.strategy = strategy;
            }

            public void disposeWrapper(object o)
            {
                strategy.records.remove(o);
            }

            public Cacheable unwrap(object o)
            {
                // A null wrapper yields null and counts no access.
                if (o == null)
                {
                    return null;
                }
                Node n = (Node)o;
                // Every read through unwrap counts as one access.
                n.incrementAccessCount();
                return n.getItem();
            }

            public object wrap(Cache cache, Cacheable item)
            {
                Node n = new Node(cache, item);
                strategy.records.add(n);
                return n;
            }
        }

        private class Node
        {
            private int _accessCount;

            private Cache _cache;

            private Cacheable _item;

            public Node(Cache cache, Cacheable item)
            {
                _cache = cache;
                _item = item;
                // A freshly wrapped item starts with one access, for its insertion.
                _accessCount = 1;
            }

            public int getAccessCount()
            {
                return _accessCount;
            }

            public Cache getCache()
            {
                return _cache;
            }

            public Cacheable getItem()
            {
                return _item;
            }

            public void incrementAccessCount()
            {
                _accessCount += 1;
            }
        }
    }
}
