using System;
using System.Collections.Generic;

namespace com.amazon.foundation.util 
{
	/// <summary>
	/// An unmodifiable view of a list.
	/// Any method that would otherwise change the list will throw UnsupportedOperationException.
	/// Other methods are passed through to the underlying list. 
	/// </summary>
	class UnmodifiableList : UnmodifiableCollection, List
	{
		/// <summary>
		/// Wraps the given list without copying it, so later changes to the inner list show through
		/// this view.
		/// </summary>
		public UnmodifiableList(List inner) : base(inner)
		{
		}
		
		public virtual void add(int index, Object o)
		{
			throw new Internal.UnsupportedOperationException();
		}

		public virtual bool addAll(int index, Collection c)
		{
			throw new Internal.UnsupportedOperationException();
		}

		/// <summary>
		/// Equality and hash code come from the inner list, so the view compares the same way the
		/// list does.
		/// </summary>
		public override bool Equals(object obj)
		{
			return inner.Equals(obj);
		}

		public virtual Object get(int index)
		{
			return ((List)inner).get(index);
		}

		public override int GetHashCode()
		{
			return inner.GetHashCode();
		}

		public virtual int indexOf(Object o)
		{
			return ((List)inner).indexOf(o);
		}

		public virtual int lastIndexOf(Object o)
		{
			return ((List)inner).lastIndexOf(o);
		}

		/// <summary>
		/// The iterator is wrapped too, so the list cannot be changed through it either.
		/// </summary>
		public virtual ListIterator listIterator()
		{
			return new UnmodifiableListIterator(((List)inner).listIterator());
		}

		public virtual Object remove(int index)
		{
			throw new Internal.UnsupportedOperationException();
		}

		public virtual Object set(int index, Object o)
		{
			throw new Internal.UnsupportedOperationException();
		}
	}
}
