using System;

namespace com.amazon.foundation.util.Internal
{
	/// <summary>
	/// <para>An implementation of SortedSet.</para>
	/// </summary>
    /// <remarks>
	/// <para>An implementation of SortedSet.</para>
	/// </remarks>
    public class TreeSet : AbstractSet, SortedSet
	{
        internal class TreeSetIterator : Iterator
		{
			private TreeSet outer_TreeSet;

			/// <summary>
			/// <para>Information on the iteration state of the current TreeSet. </para>
			/// </summary>
            /// <remarks>
			/// <para>Information on the iteration state of the current TreeSet. </para>
			/// </remarks>
            internal Iterator treeMapKeySetIterator;

			public TreeSetIterator(TreeSet set)
			{
				outer_TreeSet = set;
				treeMapKeySetIterator = outer_TreeSet.treeMap.keySet().iterator();
			}

            public virtual bool hasNext()
			{
				return treeMapKeySetIterator.hasNext();
			}

            public virtual object next()
			{
				return treeMapKeySetIterator.next();
			}
        }

        

		/// <summary>
		/// <para>The backing Map of the TreeSet.</para>
		/// </summary>
        /// <remarks>
		/// <para>The backing Map of the TreeSet.</para>
		/// </remarks>
        internal TreeMap treeMap;

		/// <summary>
		/// Never assigned, so every key maps to the same default value of 0. Only the keys carry
		/// meaning.
		/// </summary>
		private static readonly int placeholderValue;

        /// <summary>
		/// <para>Constructs a new empty instance of TreeSet.</para>
		/// </summary>
        /// <remarks>
		/// <para>Constructs a new empty instance of TreeSet.</para>
		/// </remarks>
        public TreeSet()
		{
			treeMap = new TreeMap();
		}

		/// <summary>
		/// <para>Constructs a new instance of TreeSet containing the unique elements from the specified Collection. </para>
		/// </summary>
        /// <remarks>
		/// <para>Constructs a new instance of TreeSet containing the unique elements from the specified Collection. </para>
		/// </remarks>
      
        /// <param name="c">the Collection containing the unique elements.</param>
		public TreeSet(Collection c)
		{
			treeMap = new TreeMap();
			addAll(c);
		}

        /// <summary>
		/// <para>Constructs a new instance of TreeSet containing the unique elements of the specified Set, sorted according to the specified comparison method.</para>
		/// </summary>
        /// <remarks>
		/// <para>Constructs a new instance of TreeSet containing the unique elements of the specified Set, sorted according to the specified comparison method.</para>
		/// </remarks>
        /// <param name="c">the sorting method.</param>
		public TreeSet(Comparator c)
		{
			treeMap = new TreeMap(c);
		}

		/// <summary>
		/// <para>Constructs a new instance of TreeSet containing the unique elements of the specified Set, sorted according to Comparable.</para>
		/// </summary>
        /// <remarks>
		/// <para>Constructs a new instance of TreeSet containing the unique elements of the specified Set, sorted according to Comparable.</para>
		/// </remarks>
        /// <param name="set">the SortedSet.</param>
        public TreeSet(SortedSet set)
		{
			// Keeps the source set's ordering instead of falling back to natural order.
			treeMap = new TreeMap(set.comparator());
			addAll(set);
		}
    
        /// <summary>
		/// <para>Adds the specified object to this close, if s not already present.</para>
		/// </summary>
        /// <remarks>
		/// <para>Adds the specified object to this close, if s not already present.</para>
		/// </remarks>
        /// <param name="o">an Object.</param>
        /// <returns>True when this close did not already contain the specified object.</returns>
		public override bool add(object o)
		{
			// A duplicate under the comparator is rejected, and the element already stored stays
			// in place.
			if (treeMap.containsKey(o))
			{
				return false;
			}
			treeMap.put(o, placeholderValue);
			return true;
		}

		/// <summary>
		/// <para>Adds all of the elements in the specified collection to this set. </para>
		/// </summary>
        /// <remarks>
		/// <para>Adds all of the elements in the specified collection to this set. </para>
		/// </remarks>
        /// <param name="c">a collection containing the elements to be added to this set.</param>
        /// <returns>True if this set ewas modified by the operation.</returns>
		public override bool addAll(Collection c)
		{
			// The result is true if at least one element was new. Duplicates inside c are added
			// only once.
			Iterator iterator = c.iterator();
			bool modified = false;
			while (iterator.hasNext())
			{
				if (add(iterator.next()))
				{
					modified = true;
				}
			}
			return modified;
		}

		/// <summary>
		/// <para>Removes all memebers of this set.</para>
		/// </summary>
        /// <remarks>
		/// <para>Removes all memebers of this set.</para>
		/// </remarks>
        public override void clear()
		{
			treeMap.clear();
		}

        /// <summary>
		/// <para>Returns the Comparator used by this set.</para>
		/// </summary>
        /// <remarks>
		/// <para>Returns the Comparator used by this set.</para>
		/// </remarks>
        /// <returns>the set's Comparator.</returns>
        public virtual Comparator comparator()
		{
			return treeMap.comparator();
		}

		/// <summary>
		/// <para>Determines whether the specified object is an element of this set.</para>
		/// </summary>
        /// <remarks>
		/// <para>Determines whether the specified object is an element of this set.</para>
		/// </remarks>
        /// <param name="o">The object to search for.</param>
        /// <returns>True when o is an element of this set, false otherwise.</returns>
		public override bool contains(object o)
		{
			return treeMap.containsKey(o);
		}

		/// <summary>
		/// <para>Determines whether this collection contains all of the elements in the specified collection. </para>
		/// </summary>
        /// <remarks>
		/// <para>Determines whether this collection contains all of the elements in the specified collection. </para>
		/// </remarks>
        /// <param name="c">the collection of objects to check.</param>
        /// <returns>True if all objects in the specified collection are elements of this set, false otherwise.</returns>
		public override bool containsAll(Collection c)
		{
			Iterator it = c.iterator();
			while (it.hasNext())
			{
				if (!treeMap.containsKey(it.next()))
				{
					return false;
				}
			}
			return true;
		}

        /// <summary>
		/// <para>Compares the specified object ot this TreeSet and returns true if they are equal.</para>
		/// </summary>
        /// <remarks>
		/// <para>Compares the specified object ot this TreeSet and returns true if they are equal.</para>
		/// </remarks>
        /// <param name="obj">the Set to compare.</param>
        /// <returns>True when the sets are equal, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			// Don't use set's equlas() for General Set, if entries are added out
			// of order then SortedSet's will be different than Sets and not
			// equal according to message of equals()
			if (!(obj is Set))
			{
				return false;
			}

			if (((Set)obj).size() != size())
			{
				return false;
			}

			if (obj is TreeSet)
			{
				TreeSet that = (TreeSet)obj;
				if (treeMap == null)
				{
					if (that.treeMap != null)
					{
						return false;
					}
                }
                else if (!(treeMap.Equals(that.treeMap)))
				{
					return false;
				}
				return true;
			}

			if (obj is SortedSet)
			{
				Iterator otherIterator = ((SortedSet)obj).iterator(), ownIterator = iterator();
				while (otherIterator.hasNext() && ownIterator.hasNext())
				{
					object otherElement = otherIterator.next();
					object ownElement = ownIterator.next();
					Comparator comparator = treeMap.comparator();
					if (comparator == null)
					{
						// With no comparator, elements must implement Comparable, otherwise this
						// cast throws.
						if (((Comparable)ownElement).compareTo(otherElement) != 0)
						{
							return false;
						}
                    }
					if (comparator != null)
					{
                        if (comparator.compare(ownElement, otherElement) != 0)
						{
							return false;
						}
					}
				}
				// Both sizes are equal, so the loop has walked every element once it finishes.
				return true;
			}
			// Equal sizes plus every element of obj present here means both sets hold the same
			// elements.
			Iterator otherElements = ((Set)obj).iterator();
			bool isEqual = true;
			while (otherElements.hasNext())
			{
				if (!(contains(otherElements.next())))
				{
					isEqual = false;
				}
			}
			return isEqual;
		}

		/// <summary>
		/// <para>Returns the first (lowest) element currently in this SortedSet.</para>
		/// </summary>
        /// <remarks>
		/// <para>Returns the first (lowest) element currently in this SortedSet.</para>
		/// </remarks>
        /// <returns>the first element.</returns>
        public virtual object first()
		{
			// An empty set has no first element, so the result depends on TreeMap.firstKey for the
			// empty case.
			return treeMap.firstKey();
		}

		/// <summary>
		/// <para>Returns an integer hash code for this TreeSet.</para>
		/// </summary>
        /// <remarks>
		/// <para>Returns an integer hash code for this TreeSet.</para>
		/// </remarks>
        /// <returns>the hashcode for this TreeSet.</returns>
		public override int GetHashCode()
		{
			int prime = 31;
			int result = 1;
			// The hash comes from the backing map only. With result = 1 this gives 31 + map hash.
			return prime * result + (treeMap == null ? 0 : treeMap.GetHashCode());
		}

		/// <summary>
		/// <para>Method designed to return new sorted set from this sorted set <br> whose elements are strictly less than toElement.</para>
		/// </summary>
        /// <remarks>
		/// <para>Method designed to return new sorted set from this sorted set <br> whose elements are strictly less than toElement.</para>
		/// <para>Returns a sorted set from this soretd set <br> whose elements are strictly less than toElement. <br> The returned sorted set is backed by this sorted set : any change to one will affect the other.</para>
		/// </remarks>
        /// <param name="toElement">The ending element.</param>
        /// <returns>Changes to the returned sorted set will propagate to the original sorted set</returns>
		public virtual SortedSet headSet(object toElement)
		{
			throw new UnsupportedOperationException();
		}

		/// <summary>
		/// <para>Version of Iterator for TreeSet, delegates operations to iterator of treemap class. Will handle TreeMapImpl handing off something that is not Set since we use TreeMap for TreeSet.</para>
		/// </summary>
        /// <remarks>
		/// <para>Version of Iterator for TreeSet, delegates operations to iterator of treemap class. Will handle TreeMapImpl handing off something that is not Set since we use TreeMap for TreeSet.</para>
		/// <para> Returns an Iterator for set. Changes to the Iterator will
		///affect this set.</para>
		/// </remarks>
        /// <returns>TreeSetIterator to iterate on this set</returns>
		public override Iterator iterator()
		{
			return new TreeSetIterator(this);
		}

		/// <summary>
		/// <para>Returns the last (highest) element currently in this SortedSet.</para>
		/// </summary>
        /// <remarks>
		/// <para>Returns the last (highest) element currently in this SortedSet.</para>
		/// </remarks>
        /// <returns>the last element.</returns>
        public virtual object last()
		{
			return treeMap.lastKey();
		}

		/// <summary>
		/// <para>Removes the object o from this set, if o is present.</para>
		/// </summary>
        /// <remarks>
		/// <para>Removes the object o from this set, if o is present.</para>
		/// </remarks>
        /// <param name="o">the Object to remove.</param>
        /// <returns>True if this set was modified by removing the object o, false otherwise.</returns>
		public override bool remove(object o)
		{
			// Relies on remove returning non-null for a present key. The stored value is boxed 0,
			// never null, so any removed element yields true.
			if ((treeMap.remove(o)) != null)
			{
				return true;
            }
            else
			{
				return false;
			}
		}

		/// <summary>
		/// <para>Returns the number of elements in this set.</para>
		/// </summary>
        /// <remarks>
		/// <para>Returns the number of elements in this set.</para>
		/// </remarks>
        /// <returns>the number of objects in this set.</returns>
		public override int size()
		{
			return treeMap.size();
		}

		/// <summary>
		/// <para>Method designed to return a new sorted set from this sorted set whose elements range from fromElement to toElement</para>
		/// </summary>
        /// <remarks>
		/// <para>Method designed to return a new sorted set from this sorted set whose elements range from fromElement to toElement</para>
		/// <para>Returns a sorted set from this soretd set whose elements range from fromElement to toElement. The returned sorted set is backed by this sorted set : any change to one will affect the other.</para>
		/// </remarks>
        /// <param name="fromElement">The starting element.</param>
        /// <param name="toElement">The ending element.</param>
        /// <returns>Changes to the returned sorted set will propagate to the original sorted set</returns>
		public virtual SortedSet subSet(object fromElement, object toElement)
		{
			throw new UnsupportedOperationException();
		}

		/// <summary>
		/// <para>Method designed to return a sorted subset from this sorted set whose elements are all greater than or equal to startElement.</para>
		/// </summary>
        /// <remarks>
		/// <para>Method designed to return a sorted subset from this sorted set whose elements are all greater than or equal to startElement.</para>
		/// <para>Returns a sorted set from this sorted set whose elements are greater than or equal to fromElement. The returned sorted set is backed by this sorted set : any change to one will affect the other.</para>
		/// </remarks>
        /// <param name="fromElement">The starting element.</param>
        /// <returns>Changes to the returned sorted set will propagate to the original sorted set</returns>
		public virtual SortedSet tailSet(object fromElement)
		{
			throw new UnsupportedOperationException();
		}
	}
}
