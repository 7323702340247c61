/*
 * Cache wrapping strategy that holds items through weak references, so unwrap returns null once an
 * item has been collected. A canary weak reference to an otherwise unreferenced object shows when
 * a garbage collection has run. After more than 1000 wraps and such a signal, wrap removes the
 * keys whose get returns null from every cache it has seen, then makes a new canary and resets the
 * count.
 */
using System;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.selvano.common.log;

namespace com.amazon.topaz.Internal.caching
{
	public class WeakReferenceWrappingStrategy : Cache.IWrappingStrategy
	{
		private int insertionCount;

		private const int MIN_INSERTS_BETWEEN_CLEANUPS = 1000;

		private Set caches = (Set)new HashSet();

		private WeakReference canary = new WeakReference((object)new object());

		public virtual void disposeWrapper(object wrapper) { }

		public virtual Cacheable unwrap(object wrapper)
		{
			WeakReference weakReference = (WeakReference)wrapper;
			if (weakReference != null)
			{
				return ((Cacheable)weakReference.Target);
			}
			else
				return (null);
		}

		public virtual object wrap(Cache cacheContainingItem, Cacheable item)
		{
			insertionCount++;
			caches.add(cacheContainingItem);
			if (insertionCount > MIN_INSERTS_BETWEEN_CLEANUPS && canary.Target == null)
			{
				Log.log(Log.DEBUG, "TOPAZ CACHE GC DETECTED - CLEANING NULL REFERENCES");
				Iterator cacheIterator = caches.iterator();
				while (cacheIterator.hasNext())
				{
					Cache cache = (Cache)cacheIterator.next();
					Iterator keyIterator = cache.keysIterator();
					while (keyIterator.hasNext())
					{
						int key = (int)keyIterator.next();
						if (cache.get(key) == null)
						{
							cache.remove(key);
						}
					}
				}
				canary = new WeakReference((object)new object());
				insertionCount = 0;
			}
			return (new WeakReference((object)item));
		}
	}
}
