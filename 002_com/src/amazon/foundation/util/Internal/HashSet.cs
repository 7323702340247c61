/*
 * Set of objects backed by a NullableHashtable whose keys are the members and whose values are all
 * one shared placeholder. Adding, removing, membership and size all go to that table, and
 * iteration walks its keys.
 */
using System;

namespace com.amazon.foundation.util.Internal
{
    public class HashSet : AbstractSet
    {
        public HashSet()
        {
            table = new NullableHashtable();
        }

        public HashSet(Collection c)
        {
            table = new NullableHashtable();
            Iterator items = c.iterator();
            while (items.hasNext())
            {
                add(items.next());
            }
        }

        public override bool add(object o)
        {
            // Adding an existing member leaves the table unchanged and returns false.
            if (table.containsKey(o))
            {
                return false;
            }

            // Only the key matters, so every entry shares one placeholder value instead of
            // allocating one per member.
            table.put(o, EMPTY_VAL);
            return true;
        }

        public override void clear()
        {
            table.clear();
        }

        public override bool contains(object o)
        {
            return table.containsKey(o);
        }

        /// <summary>
        /// Two HashSets compare their tables directly. Any other Set is equal when its size matches
        /// and each of its members is in this set. For example, {a, b} against another Set holding
        /// {b, a} passes both checks and returns true.
        /// </summary>
        public override Boolean Equals(System.Object obj)
        {
            if (!(obj is Set)) return false; // quick check

            if (obj is HashSet)
            { // optional optimisation
                HashSet that = (HashSet)obj;
                if (this.table == null)
                {
                    if (that.table != null)
                        return false;
                }
                else if (!this.table.Equals(that.table))
                    return false;
                return true;
            }

            if (this.size() != ((Set)obj).size()) return false;
            Iterator members = ((Set)obj).iterator();
            while (members.hasNext())
            {
                if (!contains(members.next())) return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int prime = 31;
            int result = 1;
            // Derived from the table's hash alone: with a table hash of 5 the result is 31 * 1 + 5
            // = 36.
            result = prime * result + ((table == null) ? 0 : table.GetHashCode());
            return result;
        }

        public override Iterator iterator()
        {
            return new HashSetIterator(this);
        }

        public override bool remove(object o)
        {
            // True only when the table returns a non-null stored value for o. Since every entry
            // holds the non-null placeholder, that happens when o was a member.
            return ((table.remove(o) != null));
        }

        public override int size()
        {
            return table.size();
        }
        
        private static readonly object EMPTY_VAL = new object();

        internal NullableHashtable table;

        /*
         * NOTE - They are completely internal classes and to be used by objects in this package.
         */
        internal class HashSetIterator : Iterator
        {
            //Constructs a new iterator for the given set
            public HashSetIterator(HashSet set)
            {
                outer_HashSet = set;
                // The enumeration of keys is taken once, when the iterator is created.
                setEnumeration = outer_HashSet.table.keys();
            }
            private HashSet outer_HashSet;

            internal Enumeration setEnumeration;

            public virtual bool hasNext()
            {
                return setEnumeration.hasMoreElements();
            }

            public virtual object next()
            {
                return setEnumeration.nextElement();
            }
        }
    }
}
