using System;
using System.Collections.Generic;
using System.IO;
using com.amazon.system.io;
using com.selvano.common.filesystem;

namespace com.Tests
{
	/// <summary>
	/// Writes a book PDB ("BOOK"/"MOBI") with record 0 (PalmDoc header and a format 2 MOBI header)
	/// and the text in records of recordSize bytes, stored as they are or PalmDoc compressed; with
	/// encoding 0, a plain PalmDoc text ("TEXt"/"REAd", Western) without MOBI header.
	/// In UTF-8 each record ends with the bytes of a char it cuts, then one byte giving their
	/// count. Also an in-memory PDBFactory to open such books.
	/// </summary>
	internal class MobiTextBook : PDBFactory
	{
		internal const int NONE = 1;
		internal const int PALMDOC = 2;

		internal readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		internal void add(string name, byte[] text, int encoding, int compression, int encryption, int recordSize)
		{
			List<byte[]> records = new List<byte[]>();
			for (int offset = 0; offset < text.Length; offset += recordSize)
			{
				int size = Math.Min(recordSize, text.Length - offset);
				byte[] part = new byte[size];
				Array.Copy(text, offset, part, 0, size);
				if (compression == PALMDOC)
					part = palmDoc(part);
				MemoryStream record = new MemoryStream();
				record.Write(part, 0, part.Length);
				if (encoding == 65001)
				{
					int overlap = 0;
					while (offset + size + overlap < text.Length && (text[offset + size + overlap] & 0xC0) == 0x80)
						record.WriteByte(text[offset + size + overlap++]);
					record.WriteByte((byte)overlap);
				}
				records.Add(record.ToArray());
			}

			MemoryStream r0 = new MemoryStream();
			short16(r0, compression);
			short16(r0, 0);
			int32(r0, text.Length);
			short16(r0, records.Count);
			short16(r0, recordSize);
			short16(r0, encryption);
			short16(r0, 0);
			if (encoding != 0)
			{
				r0.Write(new byte[] { (byte)'M', (byte)'O', (byte)'B', (byte)'I' }, 0, 4);
				int32(r0, 24);
				int32(r0, 2);
				int32(r0, encoding);
				int32(r0, 0x0BADCAFE);
				int32(r0, 2);
			}
			records.Insert(0, r0.ToArray());

			MemoryStream pdb = new MemoryStream();
			byte[] pdbName = new byte[32];
			for (int i = 0; i < name.Length && i < 31; i++)
				pdbName[i] = (byte)name[i];
			pdb.Write(pdbName, 0, 32);
			pdb.Write(new byte[28], 0, 28);
			pdb.Write(System.Text.Encoding.ASCII.GetBytes(encoding != 0 ? "BOOKMOBI" : "TEXtREAd"), 0, 8);
			int32(pdb, 0);
			int32(pdb, 0);
			short16(pdb, records.Count);
			int dataOffset = 78 + 8 * records.Count + 2;
			for (int i = 0; i < records.Count; i++)
			{
				int32(pdb, dataOffset);
				int32(pdb, i);
				dataOffset += records[i].Length;
			}
			short16(pdb, 0);
			foreach (byte[] record in records)
				pdb.Write(record, 0, record.Length);
			files[name] = pdb.ToArray();
		}

		/// <summary>
		/// PalmDoc compression: back references of 3 to 10 bytes, space plus char pairs, and
		/// single bytes (behind a count of 1 when they would read as a code).
		/// </summary>
		internal static byte[] palmDoc(byte[] input)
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
						length++;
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
						output.Add(1);
					output.Add(input[i++]);
				}
			}
			return output.ToArray();
		}

		private static void int32(Stream s, int value)
		{
			short16(s, value >> 16);
			short16(s, value);
		}

		private static void short16(Stream s, int value)
		{
			s.WriteByte((byte)(value >> 8));
			s.WriteByte((byte)value);
		}

		public bool canRemoveFromCache(string identifier)
		{
			return true;
		}

		public string createBookIdentifier(string pName)
		{
			return pName;
		}

		public bool deletePDB(string identifier)
		{
			return files.Remove(identifier);
		}

		public string getBookSettings(string bookIdentifier)
		{
			return bookIdentifier + ".mbp";
		}

		public string getCacheIdentifier()
		{
			return "cache";
		}

		public long getLastModifiedDate(string identifier)
		{
			return 0;
		}

		public ReadPDB getReadPDB(string identifier)
		{
			byte[] bytes = files[identifier];
			sbyte[] data = new sbyte[bytes.Length];
			Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
			return new MemoryPdb(data);
		}

		public WritePDB getWritePDB(string identifier, sbyte[] header)
		{
			throw new NotSupportedException();
		}

		public List<string> listEBooks()
		{
			return new List<string>(files.Keys);
		}

		private class MemoryPdb : ReadPDB
		{
			private readonly sbyte[] data;
			private readonly int count;

			internal MemoryPdb(sbyte[] data)
			{
				this.data = data;
				count = ((data[76] & 0xFF) << 8) | (data[77] & 0xFF);
			}

			private int offset(int index)
			{
				if (index >= count)
					return data.Length;
				int p = 78 + 8 * index;
				return ((data[p] & 0xFF) << 24) | ((data[p + 1] & 0xFF) << 16) | ((data[p + 2] & 0xFF) << 8) | (data[p + 3] & 0xFF);
			}

			public void close()
			{
			}

			public int fileSize()
			{
				return data.Length;
			}

			public sbyte[] getHeader()
			{
				sbyte[] header = new sbyte[78 + 8 * count];
				Array.Copy(data, header, header.Length);
				return header;
			}

			public int getLastModificationDate()
			{
				return 0;
			}

			public sbyte[] getRecord(int index)
			{
				sbyte[] record = new sbyte[offset(index + 1) - offset(index)];
				Array.Copy(data, offset(index), record, 0, record.Length);
				return record;
			}

			public IFileInputStream GetFileInputStream()
			{
				return null;
			}

			public int getRecordCount()
			{
				return count;
			}
		}
	}
}
