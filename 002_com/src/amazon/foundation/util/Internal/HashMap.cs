/*
 * Implements a map on top of a NullableHashtable, and every operation forwards to that one shared
 * table. The key set and the values collection are views over the same table, so changes made
 * through the map appear in them, and changes made through them appear in the map. Both views are
 * created on first request. Neither view accepts additions.
 */
using com.amazon.foundation.Internal.performance;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util.Internal;
using System;

namespace com.amazon.foundation.util.Internal {
	public class HashMap : AbstractMap {
		/// <summary>
		/// Reads and removals go straight to the outer map's table, so clear here empties the whole
		/// map. add and addAll throw UnsupportedOperationException.
		/// </summary>
		internal class HashMapKeySet : AbstractSet {

			internal HashMap outer_HashMap;

			public HashMapKeySet(HashMap map) {
				this.outer_HashMap = map;
			}

			public override bool add(Object o) {
				throw new UnsupportedOperationException();
			}

			public override bool addAll(Collection c) {
				throw new UnsupportedOperationException();
			}

			public override void clear() {
				this.outer_HashMap.table.clear();
			}

			public override bool contains(Object o) {
				return this.outer_HashMap.table.containsKey(o);
			}

			public override bool containsAll(Collection c) {
				Iterator i = c.iterator();
				while (i.hasNext()) {
					if (!this.outer_HashMap.containsKey(i.next())) {
						return false;
					}
				}
				return true;
			}

			public override Iterator iterator() {
				return new HashMapKeySetIterator(this);
			}

			/// <summary>
			/// Checks for the key first so the return value tells whether anything was removed. The
			/// removal itself goes through the outer map.
			/// </summary>
			public override bool remove(Object o) {
				if (this.outer_HashMap.table.containsKey(o)) {
					this.outer_HashMap.remove(o);
					return true;
				}
				return false;
			}

			public override int size() {
				return this.outer_HashMap.table.size();
			}

			/// <summary>
			/// Takes the table's key enumeration once, when the iterator is created, and hasNext
			/// and next only forward to it.
			/// </summary>
			internal class HashMapKeySetIterator : Iterator {

				private Enumeration keyEnumeration;

				private HashMapKeySet outer_HashMapKeySet;

				public HashMapKeySetIterator(HashMapKeySet set) {
					this.outer_HashMapKeySet = set;
					this.keyEnumeration = set.outer_HashMap.table.keys();
				}

				public virtual bool hasNext() {
					return this.keyEnumeration.hasMoreElements();
				}

				public virtual Object next() {
					return this.keyEnumeration.nextElement();
				}
			}

		}

		internal class HashMapValuesCollection : AbstractCollection {
			internal HashMap outer_HashMap;

			public HashMapValuesCollection(HashMap map) {
				this.outer_HashMap = map;
			}

			public override bool add(Object o) {
				throw new UnsupportedOperationException();
			}

			public override bool addAll(Collection c) {
				throw new UnsupportedOperationException();
			}

			public override void clear() {
				this.outer_HashMap.clear();
			}

			public override bool contains(Object o) {
				return this.outer_HashMap.containsValue(o);
			}

			public override bool isEmpty() {
				return this.outer_HashMap.isEmpty();
			}

			public override Iterator iterator() {
				return new HashMapValuesIterator(this);
			}

			/// <summary>
			/// Unlike the key set, this view refuses removal, since a value alone does not name an
			/// entry.
			/// </summary>
			public override bool remove(Object o) {
				throw new UnsupportedOperationException();
			}

			public override int size() {
				return this.outer_HashMap.size();
			}

			/// <summary>
			/// Produces values by walking the map's key set and looking each key up. This means
			/// values follow key order and each next costs one table lookup.
			/// </summary>
			internal class HashMapValuesIterator : Iterator {

				internal Iterator mapKeyIterator;

				private HashMapValuesCollection outer_HashMapValuesCollection;

				public HashMapValuesIterator(HashMapValuesCollection collection) {
					this.outer_HashMapValuesCollection = collection;
					this.mapKeyIterator = this.outer_HashMapValuesCollection.outer_HashMap.keySet().iterator();
				}

				public virtual bool hasNext() {
					return this.mapKeyIterator.hasNext();
				}

				public virtual Object next() {
					return this.outer_HashMapValuesCollection.outer_HashMap.get(this.mapKeyIterator.next());
				}
			}
		}

		/// <summary>
		/// The views are created lazily and then reused, so repeated keySet or values calls return
		/// the same view object.
		/// </summary>
		private HashMapKeySet KeySet;

		internal NullableHashtable table;

		private HashMapValuesCollection valuesCollection;

		public HashMap()
			: base() {
				this.table = new NullableHashtable();
		}

		/// <summary>
		/// Copies the source map entry by entry: it iterates the source's keys and puts each key
		/// with the value that get returns for it.
		/// </summary>
		public HashMap(Map m)
			: this() {
			Iterator i = m.keySet().iterator();

			while (i.hasNext()) {
				Object key = i.next();
				this.put(key, m.get(key));
			}
		}

		public HashMap(int initialCapacity)
			: base() {
				this.table = new NullableHashtable(initialCapacity);

		}

		public override void clear() {
			this.table.clear();
		}

		public override bool containsKey(Object key) {
			return this.table.containsKey(key);
		}

		public override bool containsValue(Object value) {
			// Value membership uses the table's contains, and the values view's contains reaches
			// this same check.
			return this.table.contains(value);
		}

		public override Object get(Object key) {
			return this.table.get(key);
		}

		public override Set keySet() {
			if (this.KeySet == null) {
				this.KeySet = new HashMapKeySet(this);
			}
			return this.KeySet;
		}


		public override Object put(Object key, Object value) {
			return this.table.put(key, value);
		}

		public override Object remove(Object key) {
			return this.table.remove(key);
		}

		public override int size() {
			return this.table.size();
		}

		public override Collection values() {
			if (this.valuesCollection == null) {
				this.valuesCollection = new HashMapValuesCollection(this);
			}
			return this.valuesCollection;
		}
	}
}
