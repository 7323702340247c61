using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.Tests
{
	/// <summary>
	/// Writes a small MOBI book for the tests: a PDB with record 0 (PalmDoc and MOBI headers, and
	/// EXTH metadata when an author, ASIN, cover or the sample flag is set), the text in records of
	/// recordSize bytes, uncompressed, PalmDoc or HuffDic compressed, then the images, then the INDX
	/// records of an optional table of contents and dictionary index. In UTF-8 each text record
	/// ends with the bytes of a char it cuts, then one byte giving their count. With the encoding
	/// PLAIN_TEXT, a plain PalmDoc text ("TEXt"/"REAd", Western) without MOBI header.
	/// </summary>
	internal class MobiLayoutBook
	{
		internal const int UTF8 = 65001;
		internal const int PLAIN_TEXT = 0;
		private const int ENGLISH = 9;

		private readonly string title;
		private readonly byte[] text;
		private readonly List<byte[]> images = new List<byte[]>();
		private List<IndexEntry> toc;
		private List<IndexEntry> dictionary;
		private string author;
		private string asin;
		private int cover = -1;
		internal bool compressed;
		internal bool huffDic;
		internal bool sample;
		internal int encoding = UTF8;
		internal int encryption;
		internal int recordSize = 4096;
		/// <summary>The MOBI header size; bytes beyond the 232 the reader knows are zeros.</summary>
		internal int headerSize = 232;

		/// <summary>
		/// An entry of an index: its key and the values of its tags (absent tags are left out).
		/// </summary>
		internal class IndexEntry
		{
			internal readonly string key;
			internal readonly SortedDictionary<int, int> values = new SortedDictionary<int, int>();
			internal string title;

			internal IndexEntry(string key)
			{
				this.key = key;
			}
		}

		internal MobiLayoutBook(string title, string html) : this(title, Encoding.UTF8.GetBytes(html))
		{
		}

		/// <summary>
		/// A book of the text in its encoding.
		/// </summary>
		internal MobiLayoutBook(string title, byte[] text)
		{
			this.title = title;
			this.text = text;
		}

		/// <summary>
		/// Writes to path a book of the html with that title, author and ASIN, a sample or not.
		/// </summary>
		internal static void write(string path, string title, string author, string asin, bool sample, string html)
		{
			MobiLayoutBook book = new MobiLayoutBook(title, html);
			book.setMetadata(author, asin, -1);
			book.sample = sample;
			File.WriteAllBytes(path, book.build());
		}

		/// <summary>
		/// The byte position of the first occurrence of marker in the text.
		/// </summary>
		internal int positionOf(string marker)
		{
			return positionOf(marker, 0);
		}

		/// <summary>
		/// The byte position of the first occurrence of marker in the text from position from on.
		/// </summary>
		internal int positionOf(string marker, int from)
		{
			byte[] m = Encoding.UTF8.GetBytes(marker);
			for (int i = from; i + m.Length <= text.Length; i++)
			{
				int j = 0;
				while (j < m.Length && text[i + j] == m[j])
				{
					j++;
				}
				if (j == m.Length)
				{
					return i;
				}
			}
			throw new ArgumentException(marker);
		}

		internal void addImage(byte[] image)
		{
			images.Add(image);
		}

		/// <summary>
		/// The author and ASIN of the book and its cover, an image number from 0 (-1 for none).
		/// </summary>
		internal void setMetadata(string author, string asin, int cover)
		{
			this.author = author;
			this.asin = asin;
			this.cover = cover;
		}

		/// <summary>
		/// A table of contents entry: start position, length, level and parent (entry number or -1).
		/// </summary>
		internal void addTocEntry(string title, int position, int length, int level, int parent)
		{
			if (toc == null)
			{
				toc = new List<IndexEntry>();
			}
			IndexEntry entry = new IndexEntry(toc.Count.ToString("D2"));
			entry.values[1] = position;
			entry.values[2] = length;
			entry.title = title;
			entry.values[4] = level;
			if (parent >= 0)
			{
				entry.values[21] = parent;
				IndexEntry parentEntry = toc[parent];
				if (!parentEntry.values.ContainsKey(22))
				{
					parentEntry.values[22] = toc.Count;
				}
				parentEntry.values[23] = toc.Count;
			}
			toc.Add(entry);
		}

		/// <summary>
		/// A headword of the dictionary with the position and length of its entry in the text;
		/// headwords must be added in order.
		/// </summary>
		internal void addDictionaryEntry(string word, int position, int length)
		{
			if (dictionary == null)
			{
				dictionary = new List<IndexEntry>();
			}
			IndexEntry entry = new IndexEntry(word);
			entry.values[1] = position;
			entry.values[2] = length;
			dictionary.Add(entry);
		}

		internal byte[] build()
		{
			List<byte[]> records = new List<byte[]>();
			records.Add(null);
			for (int offset = 0; offset < text.Length; offset += recordSize)
			{
				byte[] record = new byte[Math.Min(recordSize, text.Length - offset)];
				Array.Copy(text, offset, record, 0, record.Length);
				records.Add(textRecord(record, offset + record.Length));
			}
			int textRecords = records.Count - 1;
			int huffIndex = records.Count;
			if (huffDic)
			{
				records.AddRange(buildHuffDic(textRecords));
			}
			int embedBase = records.Count;
			records.AddRange(images);
			int tocIndex = -1;
			if (toc != null)
			{
				tocIndex = records.Count;
				records.AddRange(buildIndex(toc, new int[] { 1, 2, 3, 4, 21, 22, 23 }));
			}
			int dicIndex = -1;
			if (dictionary != null)
			{
				dicIndex = records.Count;
				records.AddRange(buildIndex(dictionary, new int[] { 1, 2 }));
			}
			records[0] = buildRecord0(textRecords, embedBase, tocIndex, dicIndex);
			if (huffDic)
			{
				byte[] fields = new byte[16];
				MemoryStream f = new MemoryStream(fields);
				integer(f, huffIndex);
				integer(f, 2);
				integer(f, huffIndex + 2);
				integer(f, 1);
				Array.Copy(fields, 0, records[0], 112, 16);
				records[0][0] = 0x44;
				records[0][1] = 0x48;
			}
			return buildPdb(records);
		}

		/// <summary>
		/// The text record, PalmDoc compressed or not, then, as the reader expects of UTF-8 text,
		/// the bytes of a char the record cuts at end and their count.
		/// </summary>
		private byte[] textRecord(byte[] record, int end)
		{
			MemoryStream s = new MemoryStream();
			byte[] stored = compressed ? palmDoc(record) : record;
			s.Write(stored, 0, stored.Length);
			if (encoding == UTF8)
			{
				int overlap = 0;
				while (end + overlap < text.Length && (text[end + overlap] & 0xC0) == 0x80)
				{
					s.WriteByte(text[end + overlap++]);
				}
				s.WriteByte((byte)overlap);
			}
			return s.ToArray();
		}

		/// <summary>
		/// The HUFF, CDIC and DATP records of a Huffman code of 8 bits per byte whose dictionary
		/// entries are the bytes themselves, so a text record is stored as it is.
		/// </summary>
		private List<byte[]> buildHuffDic(int textRecords)
		{
			MemoryStream huff = new MemoryStream();
			huff.Write(Encoding.ASCII.GetBytes("HUFF"), 0, 4);
			integer(huff, 24);
			integer(huff, 24);
			integer(huff, 24 + 1024);
			integer(huff, 0);
			integer(huff, 0);
			MemoryStream cdic = new MemoryStream();
			cdic.Write(Encoding.ASCII.GetBytes("CDIC"), 0, 4);
			integer(cdic, 16);
			integer(cdic, 256);
			integer(cdic, 8);
			for (int i = 0; i < 256; i++)
			{
				integer(huff, (2 * i) << 8 | 0x88);
				int16(cdic, 512 + 3 * i);
			}
			huff.Write(new byte[256], 0, 256);
			for (int i = 0; i < 256; i++)
			{
				int16(cdic, 0x8001);
				cdic.WriteByte((byte)i);
			}
			MemoryStream datp = new MemoryStream();
			datp.Write(Encoding.ASCII.GetBytes("DATP"), 0, 4);
			integer(datp, 12);
			int16(datp, 0);
			int16(datp, textRecords);
			integer(datp, text.Length);
			for (int i = 0; i < textRecords; i++)
			{
				integer(datp, i * recordSize);
			}
			for (int i = 0; i < textRecords; i++)
			{
				int16(datp, Math.Min(recordSize, text.Length - i * recordSize));
			}
			return new List<byte[]> { huff.ToArray(), cdic.ToArray(), datp.ToArray() };
		}

		/// <summary>
		/// PalmDoc compression: back references of 3 to 10 bytes, space plus char pairs, and
		/// single bytes (behind a count of 1 when they would read as a code).
		/// </summary>
		private static byte[] palmDoc(byte[] input)
		{
			List<byte> output = new List<byte>();
			int i = 0;
			while (i < input.Length)
			{
				int bestLength = 0;
				int bestDistance = 0;
				for (int distance = 1; distance <= Math.Min(i, 2047); distance++)
				{
					int length = 0;
					while (length < 10 && i + length < input.Length && input[i + length] == input[i - distance + length])
					{
						length++;
					}
					if (length > bestLength)
					{
						bestLength = length;
						bestDistance = distance;
					}
				}
				if (bestLength >= 3)
				{
					int code = 0x8000 | (bestDistance << 3) | (bestLength - 3);
					output.Add((byte)(code >> 8));
					output.Add((byte)code);
					i += bestLength;
				}
				else if (input[i] == ' ' && i + 1 < input.Length && input[i + 1] >= 0x40 && input[i + 1] < 0x80)
				{
					output.Add((byte)(input[i + 1] ^ 0x80));
					i += 2;
				}
				else
				{
					if (input[i] >= 0x80 || (input[i] >= 1 && input[i] <= 8))
					{
						output.Add(1);
					}
					output.Add(input[i++]);
				}
			}
			return output.ToArray();
		}

		private byte[] buildRecord0(int textRecords, int embedBase, int tocIndex, int dicIndex)
		{
			int language = dicIndex >= 0 ? ENGLISH : -1;
			byte[] exth = buildExth();
			MemoryStream s = new MemoryStream();
			int16(s, compressed ? 2 : 1);
			int16(s, 0);
			integer(s, text.Length);
			int16(s, textRecords);
			int16(s, recordSize);
			int16(s, encryption);
			int16(s, 0);
			if (encoding == PLAIN_TEXT)
			{
				return s.ToArray();
			}
			s.Write(Encoding.ASCII.GetBytes("MOBI"), 0, 4);
			integer(s, headerSize);
			integer(s, 2);
			integer(s, encoding);
			integer(s, 0x1234);
			integer(s, 6);
			integer(s, dicIndex);
			for (int i = 0; i < 9; i++)
			{
				integer(s, -1);
			}
			integer(s, -1);
			byte[] titleBytes = Encoding.UTF8.GetBytes(title);
			integer(s, headerSize + 16 + exth.Length);
			integer(s, titleBytes.Length);
			integer(s, ENGLISH);
			integer(s, language);
			integer(s, language);
			integer(s, 6);
			integer(s, embedBase);
			for (int i = 0; i < 4; i++)
			{
				integer(s, 0);
			}
			integer(s, exth.Length > 0 ? 0x40 : 0);
			s.Write(new byte[32], 0, 32);
			integer(s, -1);
			for (int i = 0; i < 14; i++)
			{
				integer(s, 0);
			}
			integer(s, 0);
			integer(s, 0);
			integer(s, -1);
			integer(s, 0);
			integer(s, 0);
			integer(s, tocIndex);
			s.Write(new byte[headerSize - 232], 0, headerSize - 232);
			s.Write(exth, 0, exth.Length);
			s.Write(titleBytes, 0, titleBytes.Length);
			s.Write(new byte[4], 0, 4);
			return s.ToArray();
		}

		/// <summary>
		/// The EXTH block of the author (100), ASIN (113), sample flag (115) and cover (201), padded
		/// to 4 bytes; empty when none is set.
		/// </summary>
		private byte[] buildExth()
		{
			MemoryStream items = new MemoryStream();
			int count = 0;
			foreach (KeyValuePair<int, string> item in new[] { new KeyValuePair<int, string>(100, author), new KeyValuePair<int, string>(113, asin) })
			{
				if (item.Value != null)
				{
					byte[] value = Encoding.UTF8.GetBytes(item.Value);
					integer(items, item.Key);
					integer(items, 8 + value.Length);
					items.Write(value, 0, value.Length);
					count++;
				}
			}
			if (sample)
			{
				integer(items, 115);
				integer(items, 12);
				integer(items, 1);
				count++;
			}
			if (cover >= 0)
			{
				integer(items, 201);
				integer(items, 12);
				integer(items, cover);
				count++;
			}
			if (count == 0)
			{
				return new byte[0];
			}
			MemoryStream exth = new MemoryStream();
			exth.Write(Encoding.ASCII.GetBytes("EXTH"), 0, 4);
			integer(exth, 12 + (int)items.Length);
			integer(exth, count);
			items.WriteTo(exth);
			exth.Write(new byte[(4 - exth.Length % 4) % 4], 0, (int)((4 - exth.Length % 4) % 4));
			return exth.ToArray();
		}

		/// <summary>
		/// A master INDX record with the tag table, one child record with every entry, and a
		/// string record for the titles.
		/// </summary>
		private static List<byte[]> buildIndex(List<IndexEntry> entries, int[] tags)
		{
			MemoryStream strings = new MemoryStream();
			MemoryStream child = new MemoryStream();
			child.Write(new byte[28], 0, 28);
			List<int> offsets = new List<int>();
			foreach (IndexEntry entry in entries)
			{
				if (entry.title != null)
				{
					entry.values[3] = (int)strings.Length;
					byte[] t = Encoding.UTF8.GetBytes(entry.title);
					stopEncoded(strings, t.Length);
					strings.Write(t, 0, t.Length);
				}
				offsets.Add((int)child.Length);
				byte[] key = Encoding.UTF8.GetBytes(entry.key);
				child.WriteByte((byte)key.Length);
				child.Write(key, 0, key.Length);
				int control = 0;
				for (int i = 0; i < tags.Length; i++)
				{
					if (entry.values.ContainsKey(tags[i]))
					{
						control |= 1 << i;
					}
				}
				child.WriteByte((byte)control);
				foreach (int tag in tags)
				{
					if (entry.values.ContainsKey(tag))
					{
						stopEncoded(child, entry.values[tag]);
					}
				}
			}
			byte[] childRecord = finishIndexRecord(child, offsets, 28, entries.Count);

			MemoryStream master = new MemoryStream();
			master.Write(new byte[56], 0, 56);
			master.Write(Encoding.ASCII.GetBytes("TAGX"), 0, 4);
			integer(master, 12 + 4 * (tags.Length + 1));
			integer(master, 1);
			for (int i = 0; i < tags.Length; i++)
			{
				master.Write(new byte[] { (byte)tags[i], 1, (byte)(1 << i), 0 }, 0, 4);
			}
			master.Write(new byte[] { 0, 0, 0, 1 }, 0, 4);
			List<int> masterOffsets = new List<int>();
			masterOffsets.Add((int)master.Length);
			byte[] lastKey = Encoding.UTF8.GetBytes(entries[entries.Count - 1].key);
			master.WriteByte((byte)lastKey.Length);
			master.Write(lastKey, 0, lastKey.Length);
			master.WriteByte((byte)(entries.Count >> 8));
			master.WriteByte((byte)entries.Count);
			byte[] masterRecord = finishIndexRecord(master, masterOffsets, 56, 1);
			put(masterRecord, 28, UTF8);
			put(masterRecord, 32, ENGLISH);
			put(masterRecord, 36, entries.Count);
			put(masterRecord, 52, strings.Length > 0 ? 1 : 0);

			List<byte[]> records = new List<byte[]> { masterRecord, childRecord };
			if (strings.Length > 0)
			{
				records.Add(strings.ToArray());
			}
			return records;
		}

		private static byte[] finishIndexRecord(MemoryStream record, List<int> offsets, int hsize, int count)
		{
			if (record.Length % 2 != 0)
			{
				record.WriteByte(0);
			}
			int idxt = (int)record.Length;
			record.Write(Encoding.ASCII.GetBytes("IDXT"), 0, 4);
			foreach (int offset in offsets)
			{
				record.WriteByte((byte)(offset >> 8));
				record.WriteByte((byte)offset);
			}
			byte[] bytes = record.ToArray();
			Array.Copy(Encoding.ASCII.GetBytes("INDX"), bytes, 4);
			put(bytes, 4, hsize);
			put(bytes, 20, idxt);
			put(bytes, 24, count);
			return bytes;
		}

		private byte[] buildPdb(List<byte[]> records)
		{
			MemoryStream s = new MemoryStream();
			byte[] name = new byte[32];
			byte[] n = Encoding.ASCII.GetBytes(title);
			Array.Copy(n, name, Math.Min(n.Length, 31));
			s.Write(name, 0, 32);
			s.Write(new byte[28], 0, 28);
			s.Write(Encoding.ASCII.GetBytes(encoding == PLAIN_TEXT ? "TEXtREAd" : "BOOKMOBI"), 0, 8);
			integer(s, records.Count);
			integer(s, 0);
			int16(s, records.Count);
			int offset = 78 + 8 * records.Count + 2;
			for (int i = 0; i < records.Count; i++)
			{
				integer(s, offset);
				integer(s, i);
				offset += records[i].Length;
			}
			int16(s, 0);
			foreach (byte[] record in records)
			{
				s.Write(record, 0, record.Length);
			}
			return s.ToArray();
		}

		private static void stopEncoded(Stream s, int value)
		{
			List<byte> bytes = new List<byte>();
			do
			{
				bytes.Insert(0, (byte)(value & 0x7F));
				value >>= 7;
			}
			while (value > 0);
			bytes[bytes.Count - 1] |= 0x80;
			s.Write(bytes.ToArray(), 0, bytes.Count);
		}

		private static void put(byte[] bytes, int offset, int value)
		{
			bytes[offset] = (byte)(value >> 24);
			bytes[offset + 1] = (byte)(value >> 16);
			bytes[offset + 2] = (byte)(value >> 8);
			bytes[offset + 3] = (byte)value;
		}

		private static void integer(Stream s, int value)
		{
			s.WriteByte((byte)(value >> 24));
			s.WriteByte((byte)(value >> 16));
			s.WriteByte((byte)(value >> 8));
			s.WriteByte((byte)value);
		}

		private static void int16(Stream s, int value)
		{
			s.WriteByte((byte)(value >> 8));
			s.WriteByte((byte)value);
		}
	}
}
