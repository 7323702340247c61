/*
 * Read-only view over another collection. Size, emptiness and membership queries pass straight to
 * the wrapped collection, and the iterator is wrapped in UnmodifiableIterator. Every mutating
 * method throws UnsupportedOperationException. Changes made through the wrapped collection itself
 * still show through this view.
 */
using com.amazon.foundation.util.Internal;

namespace com.amazon.foundation.util
{
	internal class UnmodifiableCollection : Collection
	{
		protected internal Collection inner;

		public UnmodifiableCollection(Collection inner_0)
		{
			inner = inner_0;
		}

		/// <summary>
		/// Every mutator throws instead of returning false, so callers learn the collection is
		/// read-only rather than seeing a silent no-op.
		/// </summary>
		public virtual bool add(object o)
		{
			throw new UnsupportedOperationException();
		}

		public virtual bool addAll(Collection c)
		{
			throw new UnsupportedOperationException();
		}

		public virtual void clear()
		{
			throw new UnsupportedOperationException();
		}

		public virtual bool contains(object o)
		{
			return inner.contains(o);
		}

		public virtual bool containsAll(Collection c)
		{
			return inner.containsAll(c);
		}

		public virtual bool isEmpty()
		{
			return inner.isEmpty();
		}

		public virtual Iterator iterator()
		{
			return new UnmodifiableIterator(inner.iterator());
		}

		public virtual bool remove(object o)
		{
			throw new UnsupportedOperationException();
		}

		public virtual int size()
		{
			return inner.size();
		}

		public virtual object[] toArray()
		{
			return inner.toArray();
		}
	}
}
