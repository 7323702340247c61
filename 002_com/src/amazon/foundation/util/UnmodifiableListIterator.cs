/*
 * Read-only view over a ListIterator. The constructor hands the iterator to the base
 * UnmodifiableIterator. hasPrevious, previous, nextIndex and previousIndex forward to it by
 * casting the base's inner field back to ListIterator. add, remove and set throw
 * UnsupportedOperationException, so the list underneath is never changed through this object.
 */
namespace com.amazon.foundation.util
{

	using UnsupportedOperationException = com.amazon.foundation.util.Internal.UnsupportedOperationException;

	class UnmodifiableListIterator : UnmodifiableIterator, ListIterator
	{
		public UnmodifiableListIterator(ListIterator inner) : base(inner) {
		}

		public virtual void add(object o)
		{
			throw new UnsupportedOperationException();
		}

		public virtual bool hasPrevious()
		{
			return ((ListIterator)inner).hasPrevious();
		}

		public virtual int nextIndex()
		{
			return ((ListIterator)inner).nextIndex();
		}

		public virtual object previous()
		{
			return ((ListIterator)inner).previous();
		}

		public virtual int previousIndex()
		{
			return ((ListIterator)inner).previousIndex();
		}

		public virtual void remove()
		{
			throw new UnsupportedOperationException();
		}

		public virtual void set(object o)
		{
			throw new UnsupportedOperationException();
		}
	}
}
