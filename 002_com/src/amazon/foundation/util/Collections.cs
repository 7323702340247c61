/*
 * Static helpers that wrap their argument in the matching Unmodifiable wrapper type, creating a
 * new wrapper on every call and caching nothing.
 */
using com.amazon.foundation.util;
using System.Collections.Generic;

namespace com.amazon.foundation.util
{
	public class Collections
	{
		/// <summary>
		/// The argument goes straight to the wrapper, so a null input reaches its constructor
		/// unchecked.
		/// </summary>
		public static Collection unmodifiableCollection(Collection c)
		{
			return new UnmodifiableCollection(c);
		}

		public static List unmodifiableList(List list)
		{
			return new UnmodifiableList(list);
		}

		public static Map unmodifiableMap(Map m)
		{
			return new UnmodifiableMap(m);
		}

		public static Set unmodifiableSet(Set s)
		{
			return new UnmodifiableSet(s);
		}

		public static SortedMap unmodifiableSortedMap(SortedMap m)
		{
			return new UnmodifiableSortedMap(m);
		}

		public static SortedSet unmodifiableSortedSet(SortedSet s)
		{
			return new UnmodifiableSortedSet(s);
		}
	}
}
