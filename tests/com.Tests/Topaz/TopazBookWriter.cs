using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;

namespace com.Tests.Topaz
{
	/// <summary>
	/// Binary XML as the Topaz deserializers read it: base-128 big-endian integers (0xFF before
	/// a negative one), length-prefixed UTF-8 strings, vectors (sentinel 118), tables (116),
	/// collections (95) and trees ('r'). Names are written as indexes into the book's dictionary.
	/// </summary>
	internal sealed class BinXml
	{
		private readonly List<string> strings;
		private readonly MemoryStream data = new MemoryStream();

		public BinXml(List<string> strings)
		{
			this.strings = strings;
		}

		public int Id(string s)
		{
			int i = strings.IndexOf(s);
			if (i < 0)
			{
				strings.Add(s);
				i = strings.Count - 1;
			}
			return i;
		}

		public BinXml Byte(int b)
		{
			data.WriteByte((byte)b);
			return this;
		}

		public BinXml Int(int v)
		{
			if (v < 0)
			{
				data.WriteByte(0xFF);
				v = -v;
			}
			else if (v >= 1 << 7 && (v >> 7 * (Groups(v) - 1)) == 0x7F)
			{
				data.WriteByte(0x80); // keeps a leading 0xFF byte from reading as the minus sign
			}
			for (int g = Groups(v) - 1; g >= 0; g--)
			{
				data.WriteByte((byte)(((v >> (7 * g)) & 0x7F) | (g > 0 ? 0x80 : 0)));
			}
			return this;
		}

		private static int Groups(int v)
		{
			int n = 1;
			while ((v >>= 7) != 0)
			{
				n++;
			}
			return n;
		}

		public BinXml Str(string s)
		{
			byte[] b = Encoding.UTF8.GetBytes(s);
			Int(b.Length);
			data.Write(b, 0, b.Length);
			return this;
		}

		public BinXml Vector(int[] values)
		{
			Byte(118).Int(values.Length).Int(0);
			foreach (int v in values)
			{
				Int(v);
			}
			return this;
		}

		/// <summary>A collection of named tables; each table is a name then its columns.</summary>
		public BinXml Collection(params Table[] tables)
		{
			Byte(95).Int(tables.Length);
			foreach (Table t in tables)
			{
				Int(Id(t.name)).Byte(116).Int(t.columns.Count);
				foreach (KeyValuePair<string, int[]> c in t.columns)
				{
					Int(Id(c.Key)).Vector(c.Value);
				}
			}
			return this;
		}

		/// <summary>A tree of nodes, numbered by their place in the list; node 0 is the root.</summary>
		public BinXml Tree(params Node[] nodes)
		{
			Byte('r').Int(nodes.Length);
			foreach (Node n in nodes)
			{
				Int(Id(n.type)).Int(n.attribs.Count);
				foreach (KeyValuePair<string, int> a in n.attribs)
				{
					Int(Id(a.Key)).Int(a.Value);
				}
				Vector(n.children);
			}
			return Int(0);
		}

		public byte[] ToArray()
		{
			return data.ToArray();
		}
	}

	internal sealed class Table
	{
		public readonly string name;
		public readonly List<KeyValuePair<string, int[]>> columns = new List<KeyValuePair<string, int[]>>();

		public Table(string name)
		{
			this.name = name;
		}

		public Table Col(string column, params int[] values)
		{
			columns.Add(new KeyValuePair<string, int[]>(column, values));
			return this;
		}
	}

	internal sealed class Node
	{
		public readonly string type;
		public readonly List<KeyValuePair<string, int>> attribs = new List<KeyValuePair<string, int>>();
		public int[] children = new int[0];

		public Node(string type)
		{
			this.type = type;
		}

		public Node Attr(string key, int value)
		{
			attribs.Add(new KeyValuePair<string, int>(key, value));
			return this;
		}

		public Node Children(params int[] ids)
		{
			children = ids;
			return this;
		}
	}

	/// <summary>
	/// Writes a book container in the layout IChunker reads: "TPZ0", the header length, the
	/// header (flags, then each chunk name with its records: offset, length, inflated length,
	/// encrypted flag), then the record data.
	/// </summary>
	internal sealed class TopazContainer
	{
		private sealed class Record
		{
			public string name;
			public byte[] data;
			public int inflatedLength;
			public bool encrypted;
		}

		private readonly List<Record> records = new List<Record>();
		private readonly byte[] pid;

		/// <summary>A null PID writes an unprotected book.</summary>
		public TopazContainer(string pid)
		{
			this.pid = pid == null ? null : Encoding.UTF8.GetBytes(pid);
			if (this.pid != null)
			{
				records.Add(new Record { name = "dkey", data = Crypt((byte[])this.pid.Clone()) });
			}
		}

		/// <summary>
		/// Adds a record; it is compressed (zlib) when asked, and encrypted with the PID in a
		/// protected book unless it is metadata.
		/// </summary>
		public TopazContainer Add(string name, byte[] data, bool compress)
		{
			Record r = new Record { name = name, data = data };
			if (compress)
			{
				r.inflatedLength = data.Length;
				r.data = Zlib(data);
			}
			if (pid != null && name != "metadata")
			{
				r.data = Crypt(r.data);
				r.encrypted = true;
			}
			records.Add(r);
			return this;
		}

		public byte[] ToArray()
		{
			List<string> names = new List<string>();
			foreach (Record r in records)
			{
				if (!names.Contains(r.name))
				{
					names.Add(r.name);
				}
			}
			int dataStart = 0;
			byte[] header;
			while (true)
			{
				BinXml h = new BinXml(new List<string>());
				h.Int(pid != null ? 1 : 0).Int(names.Count);
				int offset = dataStart;
				foreach (string name in names)
				{
					List<Record> mine = records.FindAll(r => r.name == name);
					h.Str(name).Int(mine.Count);
					foreach (Record r in mine)
					{
						h.Int(offset).Int(r.data.Length).Int(r.inflatedLength).Int(r.encrypted ? 1 : 0);
						offset += r.data.Length;
					}
				}
				header = h.ToArray();
				int start = 4 + new BinXml(null).Int(header.Length).ToArray().Length + header.Length;
				if (start == dataStart)
				{
					break;
				}
				dataStart = start;
			}
			MemoryStream file = new MemoryStream();
			file.Write(Encoding.ASCII.GetBytes("TPZ0"), 0, 4);
			byte[] length = new BinXml(null).Int(header.Length).ToArray();
			file.Write(length, 0, length.Length);
			file.Write(header, 0, header.Length);
			foreach (string name in names)
			{
				foreach (Record r in records.FindAll(x => x.name == name))
				{
					file.Write(r.data, 0, r.data.Length);
				}
			}
			return file.ToArray();
		}

		/// <summary>Encrypts with the book's own cipher (com.amazon.topaz.Internal.binxml.Crypto).</summary>
		private byte[] Crypt(byte[] data)
		{
			Type crypto = typeof(com.amazon.topaz.TPZBook).Assembly.GetType("com.amazon.topaz.Internal.binxml.Crypto");
			object cipher = Activator.CreateInstance(crypto, new object[] { (sbyte[])(object)pid });
			crypto.GetMethod("encrypt").Invoke(cipher, new object[] { (sbyte[])(object)data });
			return data;
		}

		private static byte[] Zlib(byte[] data)
		{
			MemoryStream z = new MemoryStream();
			z.WriteByte(0x78);
			z.WriteByte(0x9C);
			using (DeflateStream d = new DeflateStream(z, CompressionMode.Compress, true))
			{
				d.Write(data, 0, data.Length);
			}
			uint a = 1, b = 0;
			foreach (byte x in data)
			{
				a = (a + x) % 65521;
				b = (b + a) % 65521;
			}
			uint adler = (b << 16) | a;
			z.WriteByte((byte)(adler >> 24));
			z.WriteByte((byte)(adler >> 16));
			z.WriteByte((byte)(adler >> 8));
			z.WriteByte((byte)adler);
			return z.ToArray();
		}
	}
}
