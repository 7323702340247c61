/*
 * Reads one binary node record in a fixed order: type id, attribute count, that many int key/value
 * pairs keyed by Dictionary.StringID, then the child vector; the attributes end up in a sorted
 * read-only map.
 */
using System;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.topaz.Internal.binxml
{
	internal class NodeData
	{
		public readonly Map attribs;

		public readonly int[] children;

		public readonly int typeID;

		public NodeData(Deserializer ins)
		{
			Map attribs = new TreeMap((Comparator)Dictionary.StringID.getComparator());
			typeID = ins.readInt();
			int numAttribs = ins.readInt();
			for (int i = 0; i < numAttribs; ++i)
			{
				int key = ins.readInt();
				int value = ins.readInt();
				attribs.put(new Dictionary.StringID(key), (Object)value);
			}
			this.attribs = (Map)new UnmodifiableMap(attribs);
			children = ins.readVector();
		}

		/// <summary>
		/// Builds a node of the given type without reading any input.
		/// </summary>
		public NodeData(Dictionary.StringID typeID)
		{
			this.typeID = typeID.intValue();
			attribs = (Map)new UnmodifiableMap((Map)new TreeMap((Comparator)BinaryTree.getNumericComparator()));
			// Nodes built from a type alone have no attributes and an empty child array.
			children = new int[0];
		}
	}
}
