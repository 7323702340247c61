/*
 * Implements a sorted map by keeping keys twice: a BinaryTree holds them in order, and a HashMap
 * holds each key with its value. Ordering queries, iteration, size and isEmpty read the tree,
 * while get reads the hash map, and each change updates both. containsKey and put throw
 * IllegalStateException when the two disagree. The key set and values collection are live views
 * created on first use; both walk keys from the tree and refuse add. headMap, subMap and tailMap
 * throw UnsupportedOperationException.
 */
namespace com.amazon.foundation.util.Internal {
	public class TreeMap : AbstractMap, SortedMap {
		internal BinaryTree binaryTree;

		private TreeMapKeySet KeySet;

		private HashMap keyValueMap;

		private Collection valuesCollection;

		public TreeMap() {
			binaryTree = new BinaryTree();
			keyValueMap = new HashMap();
		}

		public TreeMap(Comparator c) {
			binaryTree = new BinaryTree(c);
			keyValueMap = new HashMap();
		}

		/// <summary>
		/// Keys take the tree's default ordering, not any order of m.
		/// </summary>
		public TreeMap(Map m) : this() {
			putAll(m);
		}

		/// <summary>
		/// Copies m's comparator so the new map orders keys the same way.
		/// </summary>
		public TreeMap(SortedMap m) : this(m.comparator()) {
			putAll(m);
		}

		public override void clear() {
			binaryTree.clear();
			keyValueMap.clear();
		}

		public virtual Comparator comparator() {
			return binaryTree.comparator();
		}

		/// <summary>
		/// A key found in only one of the two structures means they have fallen out of step.
		/// </summary>
		public override bool containsKey(object key) {
			bool inTree = binaryTree.contains(key);
			bool inMap = keyValueMap.containsKey(key);
			if (inTree != inMap) {
				throw new IllegalStateException();
			}
			return inTree;
		}

		public virtual object firstKey() {
			return binaryTree.getFirst();
		}

		/// <summary>
		/// Looks up the hash map only; the tree is not consulted.
		/// </summary>
		public override object get(object key) {
			return keyValueMap.get(key);
		}

		public virtual SortedMap headMap(object toKey) {
			throw new UnsupportedOperationException();
		}

		public override bool isEmpty() {
			return binaryTree.isEmpty();
		}

		/// <summary>
		/// Created once and reused; it reads the map on each call, so later changes show through.
		/// </summary>
		public override Set keySet() {
			if (KeySet == null) {
				KeySet = new TreeMapKeySet(this);
			}
			return KeySet;
		}

		public virtual object lastKey() {
			return binaryTree.getLast();
		}

		/// <summary>
		/// When the tree already had the key, the hash map must have held a non-null value for it;
		/// a null old value there is treated as a mismatch.
		/// </summary>
		public override object put(object key, object value) {
			bool added = binaryTree.add(key);
			object oldValue = keyValueMap.put(key, value);
			if (!added && oldValue == null) {
				throw new IllegalStateException();
			}
			return oldValue;
		}

		/// <summary>
		/// Removes from the tree and the hash map and returns the value the hash map held.
		/// </summary>
		public override object remove(object key) {
			binaryTree.remove(key);
			return keyValueMap.remove(key);
		}

		public override int size() {
			return binaryTree.size();
		}

		public virtual SortedMap subMap(object fromKey, object toKey) {
			throw new UnsupportedOperationException();
		}

		public virtual SortedMap tailMap(object fromKey) {
			throw new UnsupportedOperationException();
		}

		public override Collection values() {
			if (valuesCollection == null) {
				valuesCollection = new TreeMapValuesCollection(this);
			}
			return valuesCollection;
		}

		/// <summary>
		/// Key view backed by the map: lookups, removals and clear go to the map, and additions are
		/// refused.
		/// </summary>
		internal class TreeMapKeySet : AbstractSet {
			public TreeMapKeySet(TreeMap map) {
				outer_TreeMap=map;
			}

			public override bool add(object o) {
				throw new UnsupportedOperationException();
			}

			public override bool addAll(Collection c) {
				throw new UnsupportedOperationException();
			}

			public override void clear() {
				outer_TreeMap.clear();
			}

			public override bool contains(object o) {
				return outer_TreeMap.containsKey(o);
			}

			/// <summary>
			/// Stops at the first element of c that is not a key; an empty c gives true.
			/// </summary>
			public override bool containsAll(Collection c) {
				Iterator i = c.iterator();
				while (i.hasNext()) {
					if (!contains(i.next())) {
						return false;
					}
				}
				return true;
			}

			public override bool isEmpty() {
				return outer_TreeMap.isEmpty();
			}

			public override Iterator iterator() {
				return new TreeMapKeySetIterator(this);
			}
			
			/// <summary>
			/// Checks first so a missing key reports false instead of depending on the map's remove
			/// result.
			/// </summary>
			public override bool remove(object o) {
				if (!outer_TreeMap.containsKey(o)) {
					return false;
				}
				outer_TreeMap.remove(o);
				return true;
			}

			public override int size() {
				return outer_TreeMap.size();
			}
			
			internal class TreeMapKeySetIterator : Iterator {
				public TreeMapKeySetIterator(TreeMapKeySet set) {
					{
						outer_TreeMapKeySet=set;
					}
					// Iterates the tree, so keys come in sorted order.
					keyIterator = outer_TreeMapKeySet.outer_TreeMap.binaryTree.iterator();
				}

				public virtual bool hasNext() {
					return keyIterator.hasNext();
				}

				public virtual object next() {
					return keyIterator.next();
				}

				internal Iterator keyIterator;
				private TreeMapKeySet outer_TreeMapKeySet;

			}
			
			internal TreeMap outer_TreeMap;

		}

		/// <summary>
		/// Values view backed by the map: clear empties the map, while add and remove are refused.
		/// </summary>
		internal class TreeMapValuesCollection : AbstractCollection {
			public TreeMapValuesCollection(TreeMap map) {
				outer_TreeMap=map;
			}

			public override bool add(object o) {
				throw new UnsupportedOperationException();
			}

			public override bool addAll(Collection c) {
				throw new UnsupportedOperationException();
			}

			public override void clear() {
				outer_TreeMap.clear();
			}

			public override bool contains(object o) {
				// containsValue comes from the AbstractMap base.
				return outer_TreeMap.containsValue(o);
			}

			public override bool isEmpty() {
				return outer_TreeMap.isEmpty();
			}

			public override Iterator iterator() {
				return new TreeMapValuesIterator(this);
			}

			public override bool remove(object o) {
				throw new UnsupportedOperationException();
			}

			public override int size() {
				return outer_TreeMap.size();
			}

			internal class TreeMapValuesIterator : Iterator {
				public TreeMapValuesIterator(TreeMapValuesCollection collection) {
					{
						outer_TreeMapValuesCollection=collection;
					}
					// Walks keys through the map's key set, so values come out in key order.
					keyIterator = outer_TreeMapValuesCollection.outer_TreeMap.keySet().iterator();
				}

				public virtual bool hasNext() {
					return keyIterator.hasNext();
				}

				public virtual object next() {
					// Each value costs one hash map lookup of the next key.
					return outer_TreeMapValuesCollection.outer_TreeMap.get(keyIterator.next());
				}
				
				internal Iterator keyIterator;
				
				private TreeMapValuesCollection outer_TreeMapValuesCollection;
			}
			
			internal TreeMap outer_TreeMap;
		}
	}
}
