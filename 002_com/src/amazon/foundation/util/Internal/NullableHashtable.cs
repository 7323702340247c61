/*
 * Stores null as a key or value by swapping each null argument for a private sentinel object
 * before it reaches the inner Hashtable. The sentinel is swapped back to null in every value that
 * get, put, remove and the enumerations return. Enumerations copy the keys or values into an array
 * when created, so later changes to the table do not reach one already taken.
 */
using System;

using System.Collections.Generic;
using System.Collections;
using com.amazon.winphone.util;

namespace com.amazon.foundation.util.Internal
{

	/// <summary>
	/// A Hashtable with elements added/retrieved as Objects 
	/// This table can contain null keys and values
	/// </summary>
	public class NullableHashtable
	{
		// Using a marher static object to inject null objects
		private static readonly object NULL_OBJECT = new object();
		private Hashtable<object, object> table;

		/// <summary>
		/// Creates a new empty table
		/// </summary>
		public NullableHashtable()
		{
			this.table = new Hashtable<object, object>();
		}

		/// <summary>
		/// Creates a new table with an initial capacity.
		/// The capacity grows as entries are added, therefore it is not a limit
		/// </summary>
		public NullableHashtable(int initialCapacity)
		{
			this.table = new Hashtable<object, object>(initialCapacity);
		}


		public void clear()
		{
			this.table.Clear();
		}

		public bool contains(Object value)
		{
			// A null argument looks for the sentinel, so contains(null) is true once some key was
			// put with a null value.
			return this.table.ContainsValue(value == null ? NULL_OBJECT : value);
		}

		public bool containsKey(Object key)
		{
			return this.table.ContainsKey(key == null ? NULL_OBJECT : key);
		}

		public Enumeration elements()
		{
			return new NullableHashtableEnumeration(table.Values);
		}

		public override bool Equals(Object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}
			if (!(obj is NullableHashtable))
			{
				return false;
			}
			NullableHashtable other = (NullableHashtable) obj;
			if (this.table == null)
			{
				if (other.table != null)
				{
					return false;
				}
			}
			else if (!this.table.Equals(other.table))
			{
				return false;
			}
			return true;
		}

		public Object get(Object key)
		{
			Object keyToUse = key != null ? key : NULL_OBJECT;
			// For a missing key, whatever the inner indexer yields is returned unchanged unless it
			// is the sentinel.
			Object value = table[keyToUse];
			//Set key to null if NULL_OBJECT
			if (isNullObject(value))
			{
				value = null;
			}

			return value;
		}

		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
			// With prime 31 and a start of 1 this is 31 plus the table's hash; for a table hash of
			// 5 the result is 36.
			result = prime * result + ((this.table == null) ? 0 : this.table.GetHashCode());
			return result;
		}

		public bool isEmpty()
		{
			return this.table.Count == 0;
		}

		internal static bool isNullObject(Object o)
		{
			// The sentinel is a plain object, so Equals compares by reference and only the
			// sentinel itself matches.
			return NULL_OBJECT.Equals(o);
		}

		public Enumeration keys()
		{
			return new NullableHashtableEnumeration(table.Keys);
		}

		public Object put(Object key, Object value)
		{
			Object keyToUse = key != null ? key : NULL_OBJECT;
			Object valueToUse = value != null ? value : NULL_OBJECT;

			// Read before overwriting so the caller gets the replaced value; a stored null comes
			// back as null, not as the sentinel.
			Object oldValue = table[keyToUse];

			table[keyToUse] = valueToUse;

			if (isNullObject(oldValue))
			{
				oldValue = null;
			}

			return oldValue;
		}

		public Object remove(Object key)
		{
			Object keyToUse = key != null ? key : NULL_OBJECT;
			// The value is read first because Remove discards it; as in get, the sentinel is
			// turned back into null.
			Object removedObject = table[keyToUse];
			table.Remove(keyToUse);
			//Set key to null if NULL_OBJECT
			if (isNullObject(removedObject))
			{
				removedObject = null;
			}

			return removedObject;
		}

		public int size()
		{
			return this.table.Count;
		}

		/// <summary>
		/// Enumeration class for the keys and elements of this table
		/// </summary>
		private sealed class NullableHashtableEnumeration : Enumeration
		{
			/// <summary>
			/// True once MoveNext has run for the element not yet handed out, so repeated
			/// hasMoreElements calls don't skip elements.
			/// </summary>
			bool didMoveNextCall;
			bool nextElementExists;
			System.Collections.IEnumerator cldcHashtableEnumeration;

			private NullableHashtableEnumeration()
			{
			}

			public NullableHashtableEnumeration(System.Collections.Generic.Dictionary<object, object>.KeyCollection keys) : this()
			{
				object[] array = new object[keys.Count];
				keys.CopyTo(array, 0);
				this.cldcHashtableEnumeration = array.GetEnumerator();
			}

			public NullableHashtableEnumeration(System.Collections.Generic.Dictionary<object, object>.ValueCollection values) : this()
			{
				object[] array = new object[values.Count];
				values.CopyTo(array, 0);
				this.cldcHashtableEnumeration = array.GetEnumerator();
			}

			public bool hasMoreElements()
			{
				if (!didMoveNextCall)
				{
					// Advances at most once per element; the result is cached until nextElement
					// consumes it and clears the flag.
					nextElementExists = this.cldcHashtableEnumeration.MoveNext();
					didMoveNextCall = true;
				}
				return nextElementExists;
			}

			public Object nextElement()
			{
				if (!hasMoreElements())
				{
					throw new NoSuchElementException();
				}
				didMoveNextCall = false;
				Object element = this.cldcHashtableEnumeration.Current;
				if (isNullObject(element))
				{
					element = null;
				}
				return element;
			}
		}
	}

}
