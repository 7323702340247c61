/*
 * List base that gets random access from the abstract get and size: add(Object) appends through
 * the indexed add, remove(Object) finds the index with indexOf and removes by position, and
 * iteration runs through a nested cursor that reads each element with get. Equals accepts any List
 * of the same size whose elements match in order, and GetHashCode combines element hashes in
 * order. The indexed add, remove and set throw UnsupportedOperationException unless a subclass
 * overrides them.
 */
using System;

namespace com.amazon.foundation.util.Internal
{
public abstract class AbstractList:AbstractCollection, List
{
    protected internal AbstractList()
    {
    }
	
	/// <summary>
	/// Appending is an insert at index size(), so a subclass only has to override the indexed add,
	/// and this always reports true.
	/// </summary>
	public override bool add(Object o)
	{
		add(size(), o);
		return true;
	}
	
	public virtual void  add(int index, Object o)
	{
		throw new UnsupportedOperationException();
	}
	
	public virtual bool addAll(int index, Collection c)
	{
		// An index equal to size() is allowed and appends; each element goes in at the next index
		// so source order is kept, e.g. inserting [x, y] at 2 puts x at 2 and y at 3.
		if (index < 0 || index > size())
            throw new System.IndexOutOfRangeException();
		if (c.size() == 0)
		{
			return false;
		}
		Iterator it = c.iterator();
		while (it.hasNext())
		{
			add(index, it.next());
			index++;
		}
		return c.size() > 0;
	}
	
	public  override bool Equals(Object o)
	{
		if (o == this)
		{
			return true;
		}
		if (!(o is List))
		{
			return false;
		}
		List l = (List) o;
		if (l.size() != size())
		{
			return false;
		}
		Iterator it1 = iterator();
		Iterator it2 = l.iterator();
		while (it1.hasNext())
		{
			Object one = it1.next();
			Object two = it2.next();
			// Identical references, including two nulls, match at once; otherwise a null element
			// on this side cannot match, and Equals decides the rest.
			if (one != two)
			{
				if (one == null || !(one.Equals(two)))
				{
					return false;
				}
			}
		}
		return true;
	}
	
	public  override int GetHashCode()
	{
		int hashCode = 1;
		Iterator it = iterator();
		while (it.hasNext())
		{
		    Object o = it.next();
			// Each element folds in as 31 times the running value plus its hash, with null adding
			// 0; e.g. element hashes 2 and 3 give 31 * (31 * 1 + 2) + 3 = 1026.
			hashCode = 31 * hashCode + (o == null ? 0 : o.GetHashCode());
		}
		return hashCode;
	}
	
	public virtual int indexOf(Object o)
	{
		ListIterator it = listIterator();
		int result = 0;
		while (it.hasNext())
		{
			Object e = it.next();
			if (e == o || (e != null && e.Equals(o)))
			{
				return result;
			}
			result++;
		}
		return -1;
	}
	
	public override Iterator iterator()
	{
		return listIterator();
	}
	
	public virtual int lastIndexOf(Object o)
	{
		for (int i = size()-1; i >= 0; i--)
		{
			Object e = get(i);
			if (e == o || (e != null && e.Equals(o)))
			{
				return i;
			}
		}
		return -1;
	}
	
	public virtual ListIterator listIterator()
	{
		return new AbstractListIterator(this);
	}
	
	public virtual Object remove(int index)
	{
		throw new UnsupportedOperationException();
	}
	
	public override bool remove(Object o)
	{
		int index = indexOf(o);
		if (index >= 0)
		{
			remove(index);
			return true;
		}
		return false;
	}
	
	public virtual Object set(int index, Object o)
	{
		throw new UnsupportedOperationException();
	}
	
	public abstract Object get(int index);
	
	public abstract override int size();



        /// <summary>
        /// Cursor over the outer list: position is the index the next call to next() reads,
        /// lastPosition the index last returned by next or previous (-1 before either), and the
        /// flag blocks remove and set after this iterator has changed the list.
        /// </summary>
        internal class AbstractListIterator: ListIterator
        {


            private int lastPosition;
            public bool listModifiedAfterNextOrPrevious;
            private AbstractList outer_AbstractList;
            private int position;

            public AbstractListIterator(AbstractList list)
            {
                outer_AbstractList = list;
                position = 0;
                lastPosition = -1;
                listModifiedAfterNextOrPrevious = false;
            }

            public virtual void add(Object o)
            {
                // Inserting at the cursor means a following next() still returns the element that
                // came after it, and the flag makes remove or set throw until next or previous is
                // called again.
                listModifiedAfterNextOrPrevious = true;
                outer_AbstractList.add(position, o);
                position++;
                lastPosition++;
            }

            public virtual bool hasNext()
            {
                return position < outer_AbstractList.size();
            }

            public virtual bool hasPrevious()
            {
                return position - 1 >= 0;
            }

            public virtual Object next()
            {
                if (position >= outer_AbstractList.size())
                {
                    throw new NoSuchElementException();
                }
                // The index just read is recorded so remove and set know which element to act on.
                lastPosition = position;
                position++;
                listModifiedAfterNextOrPrevious = false;
                return outer_AbstractList.get(lastPosition);
            }

            public virtual int nextIndex()
            {
                return position;
            }

            public virtual Object previous()
            {
                if ((position - 1) < 0)
                {
                    throw new NoSuchElementException();
                }
                position--;
                lastPosition = position;
                listModifiedAfterNextOrPrevious = false;
                return outer_AbstractList.get(position);
            }

            public virtual int previousIndex()
            {
                return position - 1;
            }

            public virtual void remove()
            {
                if (lastPosition == -1 || listModifiedAfterNextOrPrevious)
                {
                    throw new IllegalStateException();
                }
                listModifiedAfterNextOrPrevious = true;
                outer_AbstractList.remove(lastPosition);
                // After next the removed element lay before the cursor, so position steps back,
                // e.g. from 3 to 2 after reading index 2; after previous lastPosition equals
                // position and the cursor stays put.
                if (lastPosition < position)
                {
                    position--;
                }
            }

            public virtual void set(Object o)
            {
                if (lastPosition == -1 || listModifiedAfterNextOrPrevious)
                {
                    throw new IllegalStateException();
                }
                // set leaves the flag alone, so repeated set calls on the same element are
                // allowed.
                outer_AbstractList.set(lastPosition, o);
            }
        }
    }
}
