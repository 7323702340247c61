using System;
using System.Collections.Generic;
using System.Text;

namespace com.selvano.common.parser
{
	/// <summary>
	/// Ternary search trees of names (tags and attributes, entities, attribute keywords) and the
	/// HTML entity helpers. A tree is a short[][] of nodes {char, lower, equal, higher, value}
	/// (-1 for a missing child, value 0 when no name ends on the node); a walk starts from the
	/// slot of its root and may go on over several pieces of one name.
	/// </summary>
	public static class TernaryTree
	{
		private const int CHAR = 0;
		private const int LOWER = 1;
		private const int EQUAL = 2;
		private const int HIGHER = 3;
		private const int VALUE = 4;

		/// <summary>
		/// The code identify_entity returns for a numeric entity, whose char it gives apart.
		/// </summary>
		public const int HE_Identity = 0x7FFF;

		private static readonly string[] entityNames;
		private static readonly char[] entityChars;

		/// <summary>The entity names and their codes (see TernaryTreeData.kgHTMLEntityList).</summary>
		public static readonly short[][] kgHTMLEntities;

		private static readonly short[][] kgHTMLKeywords;

		static TernaryTree()
		{
			string[] list = TernaryTreeData.kgHTMLEntityList.Split(' ');
			entityNames = new string[list.Length / 2];
			entityChars = new char[list.Length / 2];
			object[] pairs = new object[list.Length];
			for (int i = 0; i < entityNames.Length; i++)
			{
				entityNames[i] = list[2 * i];
				entityChars[i] = (char)int.Parse(list[2 * i + 1]);
				pairs[2 * i] = entityNames[i];
				pairs[2 * i + 1] = i + 1;
			}
			kgHTMLEntities = build(pairs, TernaryTreeData.ENTITY_TREE_ROOT, false);
			kgHTMLKeywords = build(TernaryTreeData.kgHTMLKeywords, 0, true);
		}

		/// <summary>
		/// Builds the tree of the given (name, code) pairs, names of one case when ignoreCase.
		/// The names are inserted middle first so the tree is balanced. Its root takes the slot
		/// root, where the callers start their walks, and the other nodes fill the other slots in
		/// the order they were made.
		/// </summary>
		internal static short[][] build(object[] pairs, int root, bool ignoreCase)
		{
			List<KeyValuePair<string, int>> names = new List<KeyValuePair<string, int>>();
			for (int i = 0; i < pairs.Length; i += 2)
				names.Add(new KeyValuePair<string, int>(ignoreCase ? ((string)pairs[i]).ToLowerInvariant() : (string)pairs[i], (int)pairs[i + 1]));
			names.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
			List<int[]> nodes = new List<int[]>();
			insertBalanced(nodes, names, 0, names.Count);

			int count = Math.Max(nodes.Count, root + 1);
			short[][] tree = new short[count][];
			for (int i = 0; i < count; i++)
				tree[i] = new short[] { 0, -1, -1, -1, 0 };
			for (int k = 0; k < nodes.Count; k++)
			{
				int[] node = nodes[k];
				tree[slot(k, root)] = new short[] { (short)node[CHAR], (short)slot(node[LOWER], root), (short)slot(node[EQUAL], root),
					(short)slot(node[HIGHER], root), (short)node[VALUE] };
			}
			return tree;
		}

		private static int slot(int node, int root)
		{
			if (node <= 0)
				return node == 0 ? root : -1;
			return node - 1 < root ? node - 1 : node;
		}

		private static void insertBalanced(List<int[]> nodes, List<KeyValuePair<string, int>> names, int from, int to)
		{
			if (from >= to)
				return;
			int middle = (from + to) / 2;
			insert(nodes, names[middle].Key, names[middle].Value);
			insertBalanced(nodes, names, from, middle);
			insertBalanced(nodes, names, middle + 1, to);
		}

		private static void insert(List<int[]> nodes, string name, int value)
		{
			if (nodes.Count == 0)
				nodes.Add(new int[] { name[0], -1, -1, -1, 0 });
			int node = 0;
			int i = 0;
			while (true)
			{
				char c = name[i];
				int link;
				if (c < nodes[node][CHAR])
					link = LOWER;
				else if (c > nodes[node][CHAR])
					link = HIGHER;
				else if (i == name.Length - 1)
				{
					nodes[node][VALUE] = value;
					return;
				}
				else
				{
					link = EQUAL;
					c = name[++i];
				}
				if (nodes[node][link] < 0)
				{
					nodes[node][link] = nodes.Count;
					nodes.Add(new int[] { c, -1, -1, -1, 0 });
				}
				node = nodes[node][link];
			}
		}

		/// <summary>
		/// Goes on with the walk of index[0] over the chars of value. Returns true when no name
		/// goes on with them (result[0] is then 0); otherwise false, with result[0] the code of
		/// the name they end (0 when none) and index[0] the node the next piece starts from.
		/// </summary>
		public static bool follow_ternary_tree(StrDescriptor value, short[][] tree, int[] index, short[] result)
		{
			return follow(value, tree, index, result, false);
		}

		/// <summary>
		/// follow_ternary_tree for the trees whose names are matched without regard to case.
		/// </summary>
		public static bool follow_up_ternary_tree(StrDescriptor value, short[][] tree, int[] index, short[] result)
		{
			return follow(value, tree, index, result, true);
		}

		private static bool follow(StrDescriptor value, short[][] tree, int[] index, short[] result, bool ignoreCase)
		{
			int node = index[0];
			int length = value.length();
			for (int i = 0; i < length; i++)
			{
				char c = value.charAt(i);
				if (ignoreCase)
					c = char.ToLowerInvariant(c);
				while (node >= 0 && tree[node][CHAR] != c)
					node = c < tree[node][CHAR] ? tree[node][LOWER] : tree[node][HIGHER];
				if (node < 0)
				{
					result[0] = 0;
					index[0] = -1;
					return true;
				}
				if (i == length - 1)
					result[0] = tree[node][VALUE];
				node = tree[node][EQUAL];
			}
			index[0] = node;
			return false;
		}

		/// <summary>
		/// Whether the whole value is a keyword of attribute values; its code goes in
		/// occurrence[0].
		/// </summary>
		public static bool findHtmlKeyword(StrDescriptor value, short[] occurrence)
		{
			short[] result = new short[1];
			if (value.length() == 0 || follow(value, kgHTMLKeywords, new int[] { 0 }, result, true) || result[0] == 0)
				return false;
			occurrence[0] = result[0];
			return true;
		}

		/// <summary>
		/// The char of an entity code.
		/// </summary>
		public static char get_entity_char(int code)
		{
			return entityChars[code - 1];
		}

		/// <summary>
		/// The code of the entity whose char is unicode, or 0 when no entity has it.
		/// </summary>
		public static int find_unicode_entity(int unicode)
		{
			int found = Array.BinarySearch(entityChars, (char)unicode);
			return found >= 0 ? found + 1 : 0;
		}

		/// <summary>
		/// Replaces the entities of a text (named ones, and numeric ones such as "&amp;#233;" or
		/// "&amp;#xE9;") by their chars; what is not an entity stays as it is.
		/// </summary>
		public static string html_entities_code(string text)
		{
			if (text == null || text.IndexOf('&') < 0)
				return text;
			StringBuilder decoded = new StringBuilder(text.Length);
			int i = 0;
			while (i < text.Length)
			{
				int semicolon = text[i] == '&' ? text.IndexOf(';', i + 1) : -1;
				int c = semicolon > i + 1 ? decodeEntity(text.Substring(i + 1, semicolon - i - 1)) : -1;
				if (c < 0)
				{
					decoded.Append(text[i++]);
					continue;
				}
				decoded.Append((char)c);
				i = semicolon + 1;
			}
			return decoded.ToString();
		}

		private static int decodeEntity(string name)
		{
			if (name[0] == '#')
			{
				int value;
				bool hex = name.Length > 1 && (name[1] == 'x' || name[1] == 'X');
				if (!int.TryParse(name.Substring(hex ? 2 : 1), hex ? System.Globalization.NumberStyles.AllowHexSpecifier : System.Globalization.NumberStyles.None,
					System.Globalization.CultureInfo.InvariantCulture, out value) || value > 0xFFFF)
					return -1;
				return value < 160 ? UnicodeWestern.w2u(value) : value;
			}
			short[] result = new short[1];
			if (follow(new StrDescriptor(name), kgHTMLEntities, new int[] { TernaryTreeData.ENTITY_TREE_ROOT }, result, false) || result[0] == 0)
				return -1;
			return get_entity_char(result[0]);
		}

		/// <summary>
		/// Escapes the chars of a text that XML gives a meaning to.
		/// </summary>
		public static string html_entities_encode(string text)
		{
			if (text == null)
				return null;
			StringBuilder encoded = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				switch (c)
				{
					case '&':
						encoded.Append("&amp;");
						break;
					case '<':
						encoded.Append("&lt;");
						break;
					case '>':
						encoded.Append("&gt;");
						break;
					case '"':
						encoded.Append("&quot;");
						break;
					default:
						encoded.Append(c);
						break;
				}
			}
			return encoded.ToString();
		}
	}
}
