using System;
using System.Collections.Generic;

namespace com.amazon.foundation.util.Internal
{
    /// <summary>
    /// Creating ArrayList Based on the ArrayList Library.
    /// </summary>
    public class ArrayList : com.amazon.foundation.util.Internal.AbstractList
    {
        /// <summary>
        /// A containting list which makes easy manipulations when your converting java code to c#
        /// </summary>
        private System.Collections.Generic.List<object> vector;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ArrayList()
        {
            //the vector is being initialized with a default size (since there is no second parameter it will auto-ajust it self)
            vector = new System.Collections.Generic.List<object>();
        }

        /// <summary>
        /// Constructor which initializes this array list to the contents of a specified collection.
        /// All of the items in the collection are added to this collection.
        /// </summary>
        /// <param name="c"></param>
        public ArrayList(com.amazon.foundation.util.Collection c)
            : this(c.size())
        {
            //puting all the objects in this collection
            addAll(c);
        }

        /// <summary>
        /// Constructor which initializes this collection with an initial capacity
        /// </summary>
        /// <param name="initialCapacity"></param>
        public ArrayList(int initialCapacity)
        {
            //the vector is being initialized with an initial capacity
            vector = new System.Collections.Generic.List<object>(initialCapacity);
        }

        /// <summary>
        /// Adds an item to the back of the collection. Returns true since a list can contain duplicates.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool add(object o)
        {
            // Appending never fails on a duplicate or a null item, so the result is always true.
            vector.Add(o);
            return true;
        }

        /// <summary>
        /// Adds an item to the collection at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="o"></param>
        public override void add(int index, object o)
        {
            // An index equal to size() is allowed here, since it means inserting at the end; get,
            // set and remove reject it.
            if (index < 0 || index > this.size())
            {
                throw new IndexOutOfRangeException();
            }
            // Items at index and after shift one place toward the end.
            vector.Insert(index, o);
        }

        /// <summary>
        /// The contents of the specified collection are inserted into this collection at the 
        /// specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public override bool addAll(int index, com.amazon.foundation.util.Collection c)
        {
            // As with add(int, object), an index of size() is valid and means append.
            if (index < 0 || index > this.size())
            {
                throw new IndexOutOfRangeException();
            }

            // If c is empty, no change needed.
            if (c.size() == 0) 
            {
                // An empty collection leaves the list unchanged and returns false, even when the
                // index is valid.
                return false;
            }

            // If insertion is at end, using addAll is more efficient.
            if (index == this.size()) 
            {
                // Appending needs no rebuild of the list, so the work is handed to the
                // single-argument addAll.
                return this.addAll(c);
            }

            // Rare situation; need to expand vector twice and copy it once.
            int newSize = c.size() + vector.Count;
            // The copy is given twice the combined size as capacity, so later appends do not grow
            // it at once. For example, 3 existing items and 2 inserted items give a capacity of
            // 10.
            System.Collections.Generic.List<Object> nv = new System.Collections.Generic.List<object>(2*newSize);
            for (int i=0; i < vector.Count; i++) 
            {
                // The inserted items go in just before the item currently at index, so the old
                // item ends up at index plus c.size(). This branch runs only when index is below
                // vector.Count, because index == size() already returned.
                if (i == index) 
                {
                    Iterator iter = c.iterator();
                    while (iter.hasNext())
                    {
                        nv.Add(iter.next());
                    }
                }
                nv.Add(vector[i]);
            }
            // The old list is dropped and replaced by the new one, not changed in place.
            vector = nv;
            return true;
        }

        /// <summary>
        /// Deletes all the items in the collection, leaving an empty collection.
        /// </summary>
        public override void clear()
        {
            // Capacity is left as it is; only the count returns to zero.
            vector.Clear();
        }

        /// <summary>
        /// Increases the capacity of this list if necessary, ensuring that it can hold at least the 
        /// specified number(minCapacity) of items.
        /// </summary>
        /// <param name="minCapacity"></param>
        public void ensureCapacity(int minCapacity)
        {
            // Taking the larger value means this call can grow capacity but never shrink it, so
            // live items are never cut off.
            int newCapacity = System.Math.Max(minCapacity, this.vector.Capacity);
            vector.Capacity = newCapacity;
        }

        /// <summary>
        /// Returns the item in the collection at the specified index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override object get(int index)
        {
            // The check throws IndexOutOfRangeException in the Java style, instead of the
            // ArgumentOutOfRangeException that List<T> would throw.
            if (index < 0 || index >= this.size())
            {
                throw new IndexOutOfRangeException();
            }
            return vector[index];
        }

        /// <summary>
        /// The index in the collection of specified item, or -1 if the collection does not contain 
        /// this item. Uses the "equals" method to compare objects.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override int indexOf(object o)
        {
            // List<object>.IndexOf compares with Equals, so a null item can be found as well.
            return vector.IndexOf(o);
        }

        /// <summary>
        /// The last index in the collection of specified item, or -1 if the collection does not 
        /// contain this item. Uses the "equals" method to compare objects.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override int lastIndexOf(object o)
        {
            return vector.LastIndexOf(o);
        }

        /// <summary>
        /// remove the item at a specified position
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override object remove(int index)
        {
            if (index < 0 || index >= this.size())
            {
                throw new IndexOutOfRangeException();
            }
            // The old item is read first so it can be returned once it is removed.
            Object oldValue = vector[index];
            vector.RemoveAt(index);
            return oldValue;
        }

        /// <summary>
        /// remove the first occurrence of the specified object
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public override bool remove(object o)
        {
            // Only the first equal item is removed. The result is false when no item matches.
            return vector.Remove(o);
        }

        /// <summary>
        /// replace the value at a specified index, with another object
        /// </summary>
        /// <param name="index">index where the value can be found</param>
        /// <param name="o">the object which should be stored at the index</param>
        /// <returns>the old object</returns>
        public override object set(int index, object o)
        {
            if (index < 0 || index >= this.size())
            {
                throw new IndexOutOfRangeException();
            }
            Object oldValue = vector[index];
            vector[index] = o;
            return oldValue;
        }

        /// <summary>
        /// Returns the number of items in the collection.
        /// </summary>
        /// <returns></returns>
        public override int size()
        {
            return vector.Count;
        }

        /// <summary>
        /// A property which provides the current COUNT 
        /// </summary>
        public new int count
        {
            // This hides the base member, so code that sees the object through the base type does
            // not reach this property.
            get
            { return vector.Count; }
        }

        /// <summary>
        /// Indexer giving direct access to the items without the set and get methods
        /// </summary>
        public new object this[int index]
        {
            // Unlike get and set, the indexer has no explicit bounds check. A bad index throws
            // List<T>'s own ArgumentOutOfRangeException.
            get { return this.vector[index]; }
            set { this.vector[index] = value; }
        }
    }

}
