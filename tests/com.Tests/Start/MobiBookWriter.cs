using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.Tests
{
	/// <summary>
	/// Writes a small MOBI book file (a PDB of type BOOK/MOBI, file format version 4, text in
	/// uncompressed UTF-8 records) with its title, and author, ASIN and sample flag in the EXTH
	/// metadata.
	/// </summary>
	public static class MobiBookWriter
	{
		private const int RECORD_SIZE = 4096;

		public static void write(string path, string title, string author, string asin, bool sample, string text)
		{
			byte[] textBytes = Encoding.UTF8.GetBytes(text);
			List<byte[]> records = new List<byte[]>();
			records.Add(null);
			for (int start = 0; start < textBytes.Length; start += RECORD_SIZE)
			{
				int length = System.Math.Min(RECORD_SIZE, textBytes.Length - start);
				byte[] record = new byte[length];
				System.Array.Copy(textBytes, start, record, 0, length);
				records.Add(record);
			}
			records[0] = recordZero(title, author, asin, sample, textBytes.Length, records.Count - 1);

			MemoryStream file = new MemoryStream();
			byte[] name = new byte[32];
			byte[] nameBytes = Encoding.ASCII.GetBytes(title.Length > 31 ? title.Substring(0, 31) : title);
			System.Array.Copy(nameBytes, name, nameBytes.Length);
			file.Write(name, 0, 32);
			writeInt16(file, 0);
			writeInt16(file, 0);
			for (int i = 0; i < 6; i++)
			{
				writeInt32(file, 0);
			}
			file.Write(Encoding.ASCII.GetBytes("BOOKMOBI"), 0, 8);
			writeInt32(file, 0);
			writeInt32(file, 0);
			writeInt16(file, records.Count);
			int offset = 78 + 8 * records.Count + 2;
			for (int i = 0; i < records.Count; i++)
			{
				writeInt32(file, offset);
				writeInt32(file, i);
				offset += records[i].Length;
			}
			writeInt16(file, 0);
			foreach (byte[] record in records)
			{
				file.Write(record, 0, record.Length);
			}
			File.WriteAllBytes(path, file.ToArray());
		}

		private static byte[] recordZero(string title, string author, string asin, bool sample, int textLength, int textRecords)
		{
			MemoryStream exth = new MemoryStream();
			int exthCount = 0;
			if (author != null)
			{
				exthString(exth, 100, author);
				exthCount++;
			}
			if (asin != null)
			{
				exthString(exth, 113, asin);
				exthCount++;
			}
			writeInt32(exth, 115);
			writeInt32(exth, 12);
			writeInt32(exth, sample ? 1 : 0);
			exthCount++;
			int exthLength = 12 + (int)exth.Length;
			int exthPadding = (4 - exthLength % 4) % 4;
			byte[] titleBytes = Encoding.UTF8.GetBytes(title);
			int titleOffset = 16 + 208 + exthLength + exthPadding;

			MemoryStream r = new MemoryStream();
			// Document header: no compression, the text length, records and record size, no encryption.
			writeInt16(r, 1);
			writeInt16(r, 0);
			writeInt32(r, textLength);
			writeInt16(r, textRecords);
			writeInt16(r, RECORD_SIZE);
			writeInt16(r, 0);
			writeInt16(r, 0);
			// MOBI header, version 4, 208 bytes from the magic on.
			r.Write(Encoding.ASCII.GetBytes("MOBI"), 0, 4);
			writeInt32(r, 208);
			writeInt32(r, 2);
			writeInt32(r, 65001);
			writeInt32(r, asin == null ? 1 : asin.GetHashCode() & 0x7FFFFFFF);
			writeInt32(r, 4);
			for (int i = 0; i < 11; i++)
			{
				writeInt32(r, -1);
			}
			writeInt32(r, titleOffset);
			writeInt32(r, titleBytes.Length);
			writeInt32(r, 9);
			writeInt32(r, 0);
			writeInt32(r, 0);
			writeInt32(r, 4);
			writeInt32(r, textRecords + 1);
			for (int i = 0; i < 4; i++)
			{
				writeInt32(r, 0);
			}
			// The EXTH metadata follows the header.
			writeInt32(r, 0x40);
			r.Write(new byte[32], 0, 32);
			int[] v4 = { -1, -1, 0, 0, 0, -1, 0, -1, 0, -1, 0, -1, 0, -1, 0 };
			foreach (int value in v4)
			{
				writeInt32(r, value);
			}
			r.Write(Encoding.ASCII.GetBytes("EXTH"), 0, 4);
			writeInt32(r, exthLength);
			writeInt32(r, exthCount);
			exth.WriteTo(r);
			r.Write(new byte[exthPadding], 0, exthPadding);
			r.Write(titleBytes, 0, titleBytes.Length);
			r.Write(new byte[4], 0, 4);
			return r.ToArray();
		}

		private static void exthString(MemoryStream exth, int type, string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			writeInt32(exth, type);
			writeInt32(exth, 8 + bytes.Length);
			exth.Write(bytes, 0, bytes.Length);
		}

		private static void writeInt16(Stream s, int value)
		{
			s.WriteByte((byte)(value >> 8));
			s.WriteByte((byte)value);
		}

		private static void writeInt32(Stream s, int value)
		{
			writeInt16(s, value >> 16);
			writeInt16(s, value);
		}
	}
}
