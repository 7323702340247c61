/*
 * Builds Map behaviour from only the abstract containsKey, get, keySet, size and values; put,
 * remove and clear throw UnsupportedOperationException unless overridden. The entry set stores
 * nothing: it walks the key set and wraps each key in an Entry whose getValue reads through get
 * and whose setValue writes through put. mapEntrySet creates that view on first call and caches it
 * in entrySet, and GetHashCode sums the hashes of its entries. putAll copies through put, so it
 * throws on the base class.
 */
using System;

namespace com.amazon.foundation.util.Internal
{
	/// <summary>
	/// This class provides a skeletal implementation of the {@code Map}
	/// interface, to minimize the effort required to implement this interface. This
	/// implementation is an unmodifiable map.
	/// </summary>
	public abstract class AbstractMap : Map
	{
		internal class Entry : MapEntry
		{
			private AbstractMap outer_AbstractMap;
			private object key;

			public Entry(AbstractMap map, object key)
			{
				this.outer_AbstractMap = map;
				this.key = key;
			}

			/// <summary>
			/// Only another Entry can be equal; keys match by reference or Equals, so a null key
			/// equals only a null key, and values follow the same rule.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (this == obj)
				{
					return true;
				}

				if (!(obj is Entry))
				{
					return false;
				}

				Entry that = (Entry)obj;

				object thisKey = getKey();
				object thatKey = that.getKey();
				object thisValue = getValue();
				object thatValue = that.getValue();

				if (thisKey != thatKey)
				{
					if (thisKey == null || !thisKey.Equals(thatKey))
					{
						return false;
					}
				}

				return thisValue == thatValue || thisValue != null && thisValue.Equals(thatValue);
			}

			/// <summary>
			/// A null key or value adds 0; for example, key hash 6 and value hash 3 give 6 XOR 3 =
			/// 5.
			/// </summary>
			public override int GetHashCode()
			{
				object entryKey = getKey();
				object entryValue = getValue();

				int result = 0;

				if (entryKey != null)
				{
					result = entryKey.GetHashCode();
				}

				if (entryValue != null)
				{
					result ^= entryValue.GetHashCode();
				}

				return result;
			}

			public virtual object getKey()
			{
				return key;
			}

			/// <summary>
			/// The value is fetched on each call, so an entry reflects the map at the time of the
			/// call, not when the entry was created.
			/// </summary>
			public virtual object getValue()
			{
				return this.outer_AbstractMap.get(key);
			}

			public virtual object setValue(object o)
			{
				return this.outer_AbstractMap.put(key, o);
			}
		}

		internal class EntrySet : AbstractSet
		{
			internal AbstractMap outer_AbstractMap;

			internal class EntrySetIterator : Iterator
			{
				private EntrySet outer_EntrySet;
				private Iterator keyIterator;

				public EntrySetIterator(EntrySet set)
				{
					this.outer_EntrySet = set;
					this.keyIterator = outer_EntrySet.outer_AbstractMap.keySet().iterator();
				}

				public virtual bool hasNext()
				{
					return keyIterator.hasNext();
				}

				public virtual object next()
				{
					return new Entry(outer_EntrySet.outer_AbstractMap, keyIterator.next());
				}
			}

			public EntrySet(AbstractMap map)
			{
				this.outer_AbstractMap = map;
			}

			public override bool add(object o)
			{
				throw new UnsupportedOperationException();
			}

			public override bool addAll(Collection c)
			{
				throw new UnsupportedOperationException();
			}

			public override void clear()
			{
				// Delegates to the map, so on the base class this throws.
				outer_AbstractMap.clear();
			}

			public override bool contains(object o)
			{
				if (!(o is MapEntry))
				{
					return false;
				}
				MapEntry entry = (MapEntry)o;

				object entryValue = entry.getValue();
				object mapValue = outer_AbstractMap.get(entry.getKey());

				// An entry with a null value is never reported as contained, even when the map
				// holds its key with null.
				if (entryValue == null)
				{
					return false;
				}

				return entryValue == mapValue || entryValue.Equals(mapValue);
			}

			public override bool containsAll(Collection c)
			{
				Iterator e = c.iterator();
				while (e.hasNext())
				{
					if (!contains(e.next()))
					{
						return false;
					}
				}

				return true;
			}

			public override Iterator iterator()
			{
				return new EntrySetIterator(this);
			}

			public override bool remove(object o)
			{
				if (!(o is MapEntry))
				{
					return false;
				}

				object entryKey = ((MapEntry)o).getKey();
				// The result is read before removal so it tells whether the key was present; the
				// entry's value is not compared.
				bool result = outer_AbstractMap.containsKey(entryKey);
				outer_AbstractMap.remove(entryKey);

				return result;
			}

			public override int size()
			{
				return outer_AbstractMap.size();
			}
		}

		internal EntrySet entrySet;

		public abstract bool containsKey(object key);

		public abstract object get(object key);

		public abstract Set keySet();

		public abstract int size();

		public abstract Collection values();

		protected internal AbstractMap()
		{
		}

		public virtual void clear()
		{
			throw new UnsupportedOperationException();
		}

		public virtual bool containsValue(object value)
		{
			// Linear scan over values(); a null argument matches a null element.
			Iterator it = values().iterator();
			while (it.hasNext())
			{
				object element = it.next();
				if (element == null && value == null)
				{
					return true;
				}
				if (value != null && value.Equals(element))
				{
					return true;
				}
			}
			return false;
		}

		public override bool Equals(object o)
		{
			if (this == o)
			{
				return true;
			}

			if (!(o is Map))
			{
				return false;
			}
			Map other = (Map)o;
			// Different sizes are rejected first, so the loop only checks this map's keys against
			// other.
			if (size() != other.size())
			{
				return false;
			}

			Iterator it = keySet().iterator();
			while (it.hasNext())
			{
				object key = it.next();

				object thisValue = get(key);
				object otherValue = other.get(key);
				if (thisValue == otherValue)
				{
					continue;
				}
				if (thisValue == null || !thisValue.Equals(otherValue))
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			Iterator it = mapEntrySet().iterator();
			int result = 0;
			while (it.hasNext())
			{
				result += it.next().GetHashCode();
			}
			return result;
		}

		public virtual bool isEmpty()
		{
			return size() == 0;
		}

		public virtual Set mapEntrySet()
		{
			if (entrySet == null)
			{
				entrySet = new EntrySet(this);
			}
			return entrySet;
		}

		public virtual object put(object key, object value)
		{
			throw new UnsupportedOperationException();
		}

		public virtual void putAll(Map map)
		{
			Iterator it = map.keySet().iterator();
			while (it.hasNext())
			{
				object key = it.next();
				put(key, map.get(key));
			}
		}

		public virtual object remove(object key)
		{
			throw new UnsupportedOperationException();
		}
	}

}
