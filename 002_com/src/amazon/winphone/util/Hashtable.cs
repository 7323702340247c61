/*
 * Dictionary subclass with forgiving semantics: adding an existing key overwrites it, reading a
 * missing key yields default(TValue) rather than throwing, and equality and hashing compare
 * contents rather than references.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.amazon.winphone.util
{
    public class Hashtable<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public Hashtable()
            : base()
        {
        }

        public Hashtable(int initialCapacity) : base(initialCapacity)
        {
        }

        /// <summary>
        /// Hides Dictionary.Add and goes through the indexer, so a duplicate key replaces the old
        /// value instead of throwing. Calls made through a Dictionary reference still reach the
        /// throwing base method.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            this[key] = value;
        }

        public override bool Equals(object obj)
        {
            Hashtable<TKey, TValue> ht = obj as Hashtable<TKey, TValue>;
            if (ht == null)
            {
                return false;
            }
            if (Count != ht.Count)
            {
                return false;
            }
            // Equal counts plus every own key found in ht with an equal value means the key sets
            // match too; a null value matches only null.
            foreach(KeyValuePair<TKey, TValue> item in this)
            {
                if (ht.ContainsKey(item.Key))
                {
                    if ((item.Value == null) && (ht[item.Key] == null))
                    {
                        continue;
                    }
                    else if ((item.Value != null) && item.Value.Equals(ht[item.Key]) == true)
                    {
                        continue;
                    }
                }
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            int val = 0;
            foreach (KeyValuePair<TKey, TValue> item in this)
            {
                int keyHashCode = item.Key != null ? item.Key.GetHashCode() : 0;
                int valueHashCode = item.Value != null ? item.Value.GetHashCode() : 0;
                // Summing per-entry XORs keeps the result independent of enumeration order, so
                // tables that are equal under Equals get the same hash.
                val = val + (keyHashCode ^ valueHashCode);
            }
            return val;
        }

        new public TValue this[TKey key]
        {
            get
            {
                // TryGetValue leaves value as default(TValue) when the key is absent, so a missing
                // key reads as null for reference types.
                TValue value;
                TryGetValue(key, out value);
                return value;
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
