/*
 * Wraps a Map in read-only views. Queries pass through to the inner map, while clear, put, putAll
 * and remove throw UnsupportedOperationException. The key set, entry set and values are wrapped in
 * unmodifiable views on each call. The sorted variant wraps each submap it returns the same way.
 * Reads go to the inner map every time, so changes made to it directly are seen.
 */
using System;
using com.amazon.foundation.util.Internal;

namespace com.amazon.foundation.util {
	
	class UnmodifiableMap : Map {
		readonly protected internal Map inner;

		public UnmodifiableMap(Map inner) {
			this.inner = inner;
		}

		public virtual void clear() {
			throw new UnsupportedOperationException();
		}

		public virtual bool containsKey(object key) {
			return inner.containsKey(key);
		}

		public virtual bool containsValue(object value) {
			return inner.containsValue(value);
		}

		/// <summary>
		/// Equals and GetHashCode both defer to the inner map.
		/// </summary>
		public override bool Equals(object obj) {
			return inner.Equals(obj);
		}

		public virtual object get(object key) {
			return inner.get(key);
		}

		public override int GetHashCode() {
			return inner.GetHashCode();
		}

		public virtual bool isEmpty() {
			return inner.isEmpty();
		}

		/// <summary>
		/// A new wrapper is made on each call.
		/// </summary>
		public virtual Set keySet() {
			return new UnmodifiableSet(inner.keySet());
		}

		public virtual Set mapEntrySet() {
			return new UnmodifiableSet(inner.mapEntrySet());
		}

		public virtual object put(object key, object value) {
			throw new UnsupportedOperationException();
		}

		public virtual void putAll(Map t) {
			throw new UnsupportedOperationException();
		}

		public virtual object remove(object key) {
			throw new UnsupportedOperationException();
		}

		public virtual int size() {
			return inner.size();
		}

		public virtual Collection values() {
			return new UnmodifiableCollection(inner.values());
		}
	}
	
	/// <summary>
	/// Casts inner back to SortedMap; this constructor only accepts a SortedMap, so the cast holds.
	/// </summary>
	class UnmodifiableSortedMap : UnmodifiableMap, SortedMap {
		public UnmodifiableSortedMap(SortedMap inner) : base(inner) {
		}

		public virtual Comparator comparator() {
			return ((SortedMap)inner).comparator();
		}

		public virtual object firstKey() {
			return ((SortedMap)inner).firstKey();
		}

		/// <summary>
		/// The inner map's result is wrapped so it stays read-only.
		/// </summary>
		public virtual SortedMap headMap(object toKey) {
			return new UnmodifiableSortedMap(
					((SortedMap)inner).headMap(toKey));
		}

		public virtual object lastKey() {
			return ((SortedMap)inner).lastKey();
		}

		public virtual SortedMap subMap(object fromKey, object toKey) {
			return new UnmodifiableSortedMap(((SortedMap)inner).subMap(
					fromKey, toKey));
		}

		public virtual SortedMap tailMap(object fromKey) {
			return new UnmodifiableSortedMap(((SortedMap)inner).tailMap(fromKey));
		}
	}
}
