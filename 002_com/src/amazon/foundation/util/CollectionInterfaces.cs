using System;
using System.Collections.Generic;

namespace com.amazon.foundation.util
{
	/// Interface which represents functionality of a collection object.
	public interface Collection
    {
        /// @see java.util.Collection
		bool add(Object o);

        /// @see java.util.Collection
        bool addAll(Collection c);

        /// @see java.util.Collection
        void clear();

        /// @see java.util.Collection
        bool contains(Object o);

        /// @see java.util.Collection
        bool containsAll(Collection c);

        ///@see java.util.Collection
        bool isEmpty();

        /// @see java.util.Collection
        Iterator iterator();

        /// @see java.util.Collection
        bool remove(Object o);

        /// @see java.util.Collection
        int size();

        /// @see java.util.Collection
        object[] toArray();
	}

	/// Sets the ordering of the specific class.
	public interface Comparator
    {
        /// @see java.util.Comparator
        int compare(Object o1, Object o2);
    }

	/// Implementing a method for imposing a total ordering on objects of each class
	public interface Comparable
	{
		/// @see java.lang.Comparable
		int compareTo(Object a);
	}

	/// Interface for enumerating a series of elements.
	public interface Enumeration
	{
		/// @see java.util.Enumeration
		bool hasMoreElements();

		/// @see java.util.Enumeration
		Object nextElement();
	}

	/// Interface for a method returning a collection of element
	public interface Iterator
    {
        /// @see java.util.Iterator
        bool hasNext();

        /// @see java.util.Iterator
        Object next();
    }

	/// The user of this interface has control over the list insertion positions and can access components
	public interface List : Collection
	{
		/// @see java.util.List
		bool add(object o);

		/// Insert the specified object o at the specified position index in this List.
	    /// @see java.util.List
		void add(int index, object o);

		/// Add all elements in the specified Collection to the end of this List.
		/// @see java.util.List
        bool addAll(Collection c);

		/// Add all elements in the specified Collection at the given index of this List.
		/// @see java.util.List
        bool addAll(int index, Collection c);

		/// Remove all elements in this List.
		/// @see java.util.List
		void clear();

        /// @see java.util.List
		bool contains(Object o);

        /// @see java.util.List
        bool Equals(Object o);

		/// Get the element at the given index in this List.
		/// @hide
		object get(int index);

		/// Get the index of the given element in this List.
		/// @see java.util.List
		int indexOf(Object o);

        /// @see java.util.List
		bool isEmpty();

        /// @see java.util.List
        Iterator iterator();

        /// @see java.util.List
		int lastIndexOf(Object o);

        /// @see java.util.List
        ListIterator listIterator();

		/// Remove the element at the given index in this List. 
		/// @hide
		object remove(int index);
		
		/// @see java.util.List
		bool remove(Object o);

		/// @see java.util.List
		object set(int index, object o);

        /// @see java.util.List
		int size();

        /// @see java.util.List
        Object[] toArray();
}

	/// Interface for allowing iteration during insert and remove operations.
	/// @see java.util.ListIterator
	public interface ListIterator : Iterator
	{	
		/// Inserts the element o before the element that would be returned by next
		/// and after the element that would be returned by previous
		/// @see java.util.Iterator
		void add(object o);	
		
		/// @see java.util.Iterator
		bool hasPrevious();
        
		/// Get the index of the element which would be returned by a subsequent call to next.
        /// @see java.util.Iterator
		int nextIndex();
		
		/// @see java.util.Iterator
		object previous();
		
		/// Get the index of the element which would be returned by a subsequent call to previous()
		/// @see java.util.Iterator
		int previousIndex();
		
		/// @see java.util.Iterator
		new void remove();

		/// Replaces the element returned by the last call to next or previous with the element o.
		/// @see java.util.Iterator
		void set(object o);
	}

	/// Interface for an object which maps keys to values.
	public interface Map
	{
		/// @see java.util.Map
		void clear();

		/// @see java.util.Map
		bool containsKey(Object key);

		/// @see java.util.Map
		bool containsValue(Object value);

		/// @see java.util.Map
		bool Equals(Object o);

		/// @see java.util.Map
		object get(Object key);

		/// @see java.util.Map
		int GetHashCode();

		/// @see java.util.Map
		bool isEmpty();

		/// @see java.util.Map
		Set keySet();

		/// @see java.util.Map
		Set mapEntrySet();

		/// @see java.util.Map
		object put(object key, object value);

		/// @see java.util.Map
		void putAll(Map t);

		/// @see java.util.Map
		object remove(Object key);

		/// @see java.util.Map
		int size();

		/// @see java.util.Map
		Collection values();
	}

	/// Interface for a key value pair of a map.
	public interface MapEntry
	{
		/// @see java.util.Map.Entry
		bool Equals(Object o);

		/// @see java.util.Map.Entry
		int GetHashCode();

		/// @see java.util.Map.Entry
		object getKey();

		/// @see java.util.Map.Entry
		object getValue();

		/// @see java.util.Map.Entry
		object setValue(object o);
	}

	/// Interface for a collection which contains no duplicate elements.
	public interface Set : Collection
	{
		/// @see java.util.Set
		new object[] toArray();
	}

	/// Interface for a map whose keys are ordered.
	public interface SortedMap : Map
	{
		/// @see java.util.SortedMap
		Comparator comparator();

		/// @see java.util.SortedMap
		object firstKey();

		/// @see java.util.SortedMap
		SortedMap headMap(object toKey);

		/// @see java.util.SortedMap
		object lastKey();

		/// @see java.util.SortedMap
		SortedMap subMap(object fromKey, object toKey);

		/// @see java.util.SortedMap
		SortedMap tailMap(object fromKey);
	}

	/// Interface for a set whose elements are ordered.
	public interface SortedSet : Set, Collection
	{
		/// @see java.util.SortedSet
		Comparator comparator();

		/// @see java.util.SortedSet
		object first();

		/// @see java.util.SortedSet
		SortedSet headSet(object toElemnt);

		/// @see java.util.SortedSet
		object last();

		/// @see java.util.SortedSet
		SortedSet subSet(object fromElement, object toElement);

		/// @see java.util.SortedSet
		SortedSet tailSet(object fromElement);
	}
}
