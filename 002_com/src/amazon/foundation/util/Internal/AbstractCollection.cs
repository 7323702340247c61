/*
 * Collection base that builds contains, containsAll, addAll, isEmpty and toArray on the abstract
 * size and iterator, while add, remove and clear throw UnsupportedOperationException unless a
 * subclass overrides them.
 */
using System;

namespace com.amazon.foundation.util.Internal
{


public abstract class AbstractCollection : Collection
{
    protected internal AbstractCollection()
    {
    }
	
	public virtual bool add(Object o)
	{
		throw new UnsupportedOperationException();
	}
	
	public virtual bool addAll(Collection c)
	{
		// An empty source returns false at once; otherwise the result is true when at least one
		// add call reported a change.
		if (c.size() == 0)
		{
			return false;
		}
		bool result = false;
		Iterator i = c.iterator();
		while (i.hasNext())
		{
			Object o = i.next();
			if (add(o))
			{
				result = true;
			}
		}
		return result;
	}
	
	public virtual void  clear()
	{
		throw new UnsupportedOperationException();
	}
	
	public virtual bool contains(Object o)
	{
		Iterator i = iterator();
		while (i.hasNext())
		{
			Object e = i.next();
			// A null argument matches only null elements; otherwise Equals is called on the
			// argument, never on the element.
			if (o == null)
			{
				if (e == null)
					return true;
			}
			else if (o.Equals(e))
				return true;
		}
		return false;
	}
	
	public virtual bool containsAll(Collection c)
	{
		Iterator i = c.iterator();
		while (i.hasNext())
		{
			if (!contains(i.next()))
			{
				return false;
			}
		}
		return true;
	}
	
	public virtual bool isEmpty()
	{
		return size() == 0;
	}
	
	public virtual bool remove(Object o)
	{
		throw new UnsupportedOperationException();
	}
	
	public virtual Object[] toArray()
	{
		Iterator i = iterator();
		Object[] results = new Object[size()];
		int index = 0;
		while (i.hasNext())
		{
			results[index] = i.next();
			index++;
		}
		return results;
	}
	
	public abstract int size();
	
	public abstract Iterator iterator();
}

}
