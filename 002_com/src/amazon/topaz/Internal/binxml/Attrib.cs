namespace com.amazon.topaz.Internal.binxml
{
	/// <summary>
	/// One attribute of a tree node, looked up by key. The stored value is an int; string
	/// attributes hold the dictionary index of their text. A missing attribute reads as 0 and "".
	/// </summary>
	public sealed class Attrib
	{
		private readonly Dictionary.StringID key;
		private readonly int nodeID;
		private readonly Tree owner;

		public Attrib(Tree owner, int nodeID, Dictionary.StringID key)
		{
			this.owner = owner;
			this.nodeID = nodeID;
			this.key = key;
		}

		public bool exists()
		{
			return owner.getElement(nodeID).attribs.containsKey(key);
		}

		public Dictionary.StringID Key()
		{
			return key;
		}

		public int toInt()
		{
			object value = owner.getElement(nodeID).attribs.get(key);
			return value == null ? 0 : (int)value;
		}

		/// <summary>
		/// The dictionary string the value indexes, or the empty string when the attribute is
		/// missing.
		/// </summary>
		public override string ToString()
		{
			if (!exists())
			{
				return TopazStrings.EMPTY;
			}
			return owner.getDictionary().get(toInt());
		}
	}
}
