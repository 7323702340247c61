using System.Runtime.CompilerServices;
using com.amazon.foundation.Internal.performance;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.topaz.Internal.caching
{
    /// <summary>
    /// <para/>
    /// This is a cache for the purpose of caching Cacheable objects. It can contain
    /// any object that provides the Cacheable interface. A cache maintains an
    /// observer on the objects contained within it. It keeps track of the total
    /// size of all the objects it contains taking into consideration that objects
    /// themselves can be cacheable and therefore can contain one or more cacheable
    /// objects. This cache is thread safe.
    /// </summary>
    public class Cache :CacheableSizeObserver
    {
        /// <summary>
        /// Wrapping strategy that stores items as they are.
        /// </summary>
        public static readonly IWrappingStrategy STORE_AS_IS = new WrappingStrategy();

        /// <summary>
        /// Cache data member.
        /// </summary>
        private Map cacheData;

        /// <summary>
        /// Cache data member.
        /// </summary>
        private volatile SizeObserver observer;

        /// <summary>
        /// Cache data member.
        /// </summary>
        private CacheCounter perfCounter;

        /// <summary>
        /// Cache data member.
        /// </summary>
        private volatile int size;

        /// <summary>
        /// Cache data member.
        /// </summary>
        private IWrappingStrategy wrappingStrategy;

        /// <summary>
        /// Creates a cache with the given wrapping strategy. This cache will create an anonymous CacheCounter internally.
        /// </summary>
        public Cache(IWrappingStrategy wrappingStrategy)
            : this(wrappingStrategy, new CacheCounter(TopazStrings.EMPTY))
        {
        }

        /// <summary>
        /// Creates a cache with the given wrapping strategy and CacheCounter.
        /// </summary>
        public Cache(IWrappingStrategy wrappingStrategy, CacheCounter perfCounter)
        {
            this.perfCounter = perfCounter;
            cacheData = new HashMap();
            this.wrappingStrategy = wrappingStrategy;
            size = 0;
            observer = null;
        }

        /// <summary>
        /// <para/>
        /// Add the given Cacheable item to the cache. Overwrites previous item
        /// that was cached against the same key.
        /// </summary>
        /// <param name="c">
        /// The item to be inserted into the cache associated with the key
        /// c.getCacheKey().
        /// </param>
        public void add(Cacheable c)
        {
            int oldSize, newSize;
            lock (cacheData)
            {
                // Any item already stored against the key is removed first and its size is
                // subtracted before the new item's size is added.
                object oldWrapper = cacheData.remove(c.getCacheKey());
                Cacheable oldItem = wrappingStrategy.unwrap(oldWrapper);
                wrappingStrategy.disposeWrapper(oldWrapper);
                cacheData.put(c.getCacheKey(), wrappingStrategy.wrap(this, c));
                oldSize = size;
                if (oldItem != null)
                {
                    size -= oldItem.setSizeObserver(null);
                }
                size += c.setSizeObserver(this);
                newSize = size;
                perfCounter.setSize(size);
            }
            // Observers are called outside the lock, so an observer can call back into the cache
            // without deadlock. It may see calls out of order when several threads change the
            // cache.
            if (observer != null)
            {
                observer.sizeChanged(oldSize, newSize);
            }
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void clear()
        {
            int oldSize, newSize = 0;
            lock (cacheData)
            {
                // Removing through the map while iterating its key set depends on the map
                // tolerating it; an iterator's remove is not used.
                Iterator itr = cacheData.keySet().iterator();
                while (itr.hasNext())
                {
                    object key = itr.next();
                    object wrapper = cacheData.remove(key);
                    Cacheable toRemove = wrappingStrategy.unwrap(wrapper);
                    wrappingStrategy.disposeWrapper(wrapper);

                    if (toRemove != null)
                    {
                        toRemove.setSizeObserver(null);
                    }
                }

                oldSize = size;
                size = 0;
                perfCounter.setSize((int)0);
            }

            if (observer != null)
            {
                observer.sizeChanged(oldSize, newSize);
            }
        }

        /// <summary>
        /// Retrieves the item associated with the given cache key.
        /// </summary>
        /// <param name="cacheKey">
        /// The key corresponding to the object to be retrieved.
        /// </param>
        /// <returns>The requested cachable object, if found. NULL otherwise.</returns>
        public Cacheable get(int cacheKey)
        {
            Cacheable result;
            lock (cacheData)
            {
                result = wrappingStrategy.unwrap(cacheData.get(cacheKey));
                // Every lookup counts as a hit or a miss, depending on whether unwrap returns
                // null.
                perfCounter.increment(result != null);
            }
            return result;
        }

        /// <summary>
        /// Get the total number of cache accesses recorded against this cache.
        /// </summary>
        /// <returns>The total number of cache accesses. This is the sum of the total number of cache misses and cache hits.</returns>
        public int getAccesses()
        {
            return perfCounter.getNumHits() + perfCounter.getNumMisses();
        }

        /// <summary>
        /// Get the total number of cache hits recorded against this cache.
        /// </summary>
        /// <returns>The total number of cache hits.</returns>
        public int getHits()
        {
            return perfCounter.getNumHits();
        }

        /// <summary>
        /// Get the total number of cache misses recorded against this cache.
        /// </summary>
        /// <returns>The total number of cache misses.</returns>
        public int getMisses()
        {
            return perfCounter.getNumMisses();
        }

        /// <summary>
        /// Retrieves the size of the contents in this cache. This includes the size
        /// of the cached objects themselves and the sizes of any overhead
        /// associated with adding these objects to the cache.
        /// </summary>
        /// <returns>The current size of the contents of this cache.</returns>
        public int getSize()
        {
            return size;
        }

        /// <summary>
        /// Retrieves an iterator over all of the keys for items stored in this cache.
        /// </summary>
        /// <returns>An iterator over of all of the keys stored in this cache.</returns>
        public Iterator keysIterator()
        {
            // The iterator is returned without the lock, so callers must not change the cache
            // while they use it.
            return cacheData.keySet().iterator();
        }

        /// <summary>
        /// Removes the object associated with the given cache key from both this
        /// cache and the observer's resource list.
        /// </summary>
        /// <param name="cacheKey">
        /// The cache key correpsonding the the object to be removed.
        /// </param>
        public void remove(int cacheKey)
        {

            int oldSize, newSize;
            object wrapper;

            lock (cacheData)
            {
                wrapper = cacheData.remove(cacheKey);
                Cacheable toRemove = wrappingStrategy.unwrap(wrapper);
                wrappingStrategy.disposeWrapper(wrapper);

                oldSize = size;
                if (toRemove != null)
                {
                    // The size that setSizeObserver returns is subtracted; a missing key leaves
                    // the size unchanged but still notifies the observer.
                    size = size - toRemove.setSizeObserver(null);
                }
                newSize = size;
                perfCounter.setSize((int)size);
            }
            if (observer != null)
            {
                observer.sizeChanged(oldSize, newSize);
            }
        }

        /// <summary>
        /// Sets an external observer of this cache. Observers will maintain
        /// knowledge of the total size of all of the items cached here. They can
        /// be informed of size updates through the
        /// CacheableSizeObserver.sizeChanged(int) method.
        /// </summary>
        /// <param name="observer">The observer that is notified whenever an item is added or removed from the cache.
        /// </param>
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        public void setObserver(Cache.SizeObserver observer)
        {
            // Only one observer is allowed. It must be cleared with null before a different one is
            // set.
            if (this.observer != null && observer != null)
            {
                throw new IllegalStateException();
            }

            this.observer = observer;
        }

        /// <summary>
        /// This method represents the call back portion of the
        /// CacheableSizeObserver interface. This class gets informed whenever any
        /// object it contains changes in size (usually due to lazy loading.
        /// </summary>
        /// <param name="c">The object whise size has changed.</param>
        /// <param name="sizeDelta">The amount of change in size.</param>
        public void sizeChanged(Cacheable c, int sizeDelta)
        {
            int oldSize, newSize;
            lock (cacheData)
            {
                oldSize = size;
                size += sizeDelta;
                newSize = size;
                perfCounter.setSize((int)size);
            }
            if (observer != null)
            {
                observer.sizeChanged(oldSize, newSize);
            }
        }

        /// <summary>
        /// A custom IWrappingStrategy that applies minimal wraps to items being
        /// maintained by cache.
        /// </summary>
        private class WrappingStrategy : Cache.IWrappingStrategy
        {
            public void disposeWrapper(object o)
            {
            }

            public Cacheable unwrap(object o)
            {
                return (Cacheable)o;
            }

            public object wrap(Cache cache, Cacheable item)
            {
                return item;
            }
        }

        /// <summary>
        /// <para/>
        /// This interface defines a wrapping strategy for items being added to or
        /// removed from the cache. This uses the alogirthm known as "Gang of Four,
        /// Wrapper" to produce loosely typed objects. The problem we have is that the
        /// Cache needs to monitor the size of objects that are being cached but many
        /// different types can be cached. This leads to a situation where we have to
        /// either list dependencies of all cachable object types that we're appliable
        /// to use it OR we need to create an external list of objects that the cache
        /// requires in order to fucntion. Both of these options would lead to
        /// cumbersome, unmaintainable code whenever we added new object types. This
        /// wrapping strategy is a side effect of keeping the cache implementation free
        /// of cyclic dependency. Other options such as using explicit inheritance were
        /// not chosen beause the integration of the cache into the system started to
        /// encounter significant problems. The basic complexity factor did not justify
        /// that amount of work.
        /// </summary>
        public interface IWrappingStrategy
        {
            void disposeWrapper(object wrapper);

            Cacheable unwrap(object wrapper);

            object wrap(Cache cache, Cacheable item);
        }

        /// <summary>
        /// A size callback interface for the cache. Whenever a cache knows it has
        /// changed in size, it will send it's size in a sizeChanged call to any of
        /// its observers.
        /// </summary>
        public interface SizeObserver
        {
            /// <summary>
            /// This method represents the call back portion of the SizeObserver
            /// interface. Obeservers of caches will get informed whenever the observee
            /// changes in size.
            /// </summary>
            /// <param name="oldSize">The size before the change.</param>
            /// <param name="newSize">The size after the change.</param>
            void sizeChanged(int oldSize, int newSize);

        }
    }
}
