// Part of the stand-in server (see StandInServer.cs): the files its content-delivery service and
// cover image service hand out, made from the catalogue: a book or sample as a MOBI file (a PDB of
// type BOOK/MOBI with uncompressed UTF-8 text and EXTH metadata), a book's sidecar (its annotation
// file, written by the reader's own MBPFile) and a cover image.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using com.amazon.system.io.Internal;
using com.selvano.common.library.reader;

namespace StandIn
{
	/// <summary>
	/// Makes the book files, sidecars and covers the server sends.
	/// </summary>
	public static class BookFiles
	{
		private const int RECORD_SIZE = 4096;

		/// <summary>
		/// The book's random ID in its MOBI header, which its sidecar repeats: the same for the
		/// same ASIN and content type (EBOK, EBSP, PDOC).
		/// </summary>
		public static int randomId(string asin, string type)
		{
			int hash = 17;
			foreach (char c in asin + "_" + type)
			{
				hash = unchecked(hash * 31 + c);
			}
			return hash & 0x7FFFFFFF;
		}

		/// <summary>
		/// The PDB name of the book file: its title in letters, digits and "_", at most 31 long.
		/// </summary>
		public static string pdbName(Book book)
		{
			StringBuilder name = new StringBuilder();
			foreach (char c in book.title)
			{
				name.Append(c < 128 && char.IsLetterOrDigit(c) ? c : '_');
			}
			return name.Length > 31 ? name.ToString(0, 31) : name.ToString();
		}

		/// <summary>
		/// The MOBI file of the book (type EBOK or PDOC) or of its sample (EBSP), carrying the
		/// watermark of the account it is sent to; the text in UTF-8, in records of 4096 bytes.
		/// </summary>
		public static byte[] mobi(Book book, string type, string watermark)
		{
			bool sample = type == "EBSP";
			byte[] text = Encoding.UTF8.GetBytes(sample ? book.sampleHtml() : book.html);
			List<byte[]> records = new List<byte[]> { null };
			for (int start = 0; start < text.Length; start += RECORD_SIZE)
			{
				// Each text record ends with the bytes of a character it cuts, then their count.
				int size = Math.Min(RECORD_SIZE, text.Length - start);
				int overlap = 0;
				while (start + size + overlap < text.Length && (text[start + size + overlap] & 0xC0) == 0x80)
				{
					overlap++;
				}
				byte[] record = new byte[size + overlap + 1];
				Array.Copy(text, start, record, 0, size + overlap);
				record[size + overlap] = (byte)overlap;
				records.Add(record);
			}
			records[0] = recordZero(book, type, watermark, text.Length, records.Count - 1);

			MemoryStream file = new MemoryStream();
			byte[] name = new byte[32];
			byte[] nameBytes = Encoding.ASCII.GetBytes(pdbName(book));
			Array.Copy(nameBytes, name, nameBytes.Length);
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
			return file.ToArray();
		}

		/// <summary>
		/// The book's sidecar: an annotation file for the book file of that content type, holding
		/// the bookmarks and notes and the last page read that the account's devices uploaded.
		/// Those with a page state shorter than 4 bytes are left out, since the reader takes a
		/// record that short for a damaged file.
		/// </summary>
		public static byte[] sidecar(Book book, string type, BookAnnotations annotations)
		{
			string folder = Path.Combine(Path.GetTempPath(), "standin-sidecar-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				FileConnectionFactory files = new FileConnectionFactory(folder);
				string path = files.getPathDescriptor().getApplicationPaths()[0] + book.asin + "_" + type + ".mbp";
				MBPFile file = new MBPFile(new FileConnectionPDBFactory(files), path, randomId(book.asin, type), pdbName(book));
				foreach (Mark mark in annotations.marks.Where(m => m.state.Length >= 4))
				{
					if (mark.kind == "note")
					{
						file.addNote(mark.begin, mark.begin, mark.pos, 0, "", mark.text, mark.state);
					}
					else
					{
						file.addPageBookmark(mark.pos, 0, "", mark.state);
					}
				}
				if (annotations.lastRead != null && annotations.lastRead.state.Length >= 4)
				{
					file.close(annotations.lastRead.pos, 0, annotations.lastRead.state);
				}
				else
				{
					file.saveFile();
				}
				return File.ReadAllBytes(path);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>
		/// A JPEG cover of the given height, two thirds as wide: the title and authors on a colour
		/// of the book's own.
		/// </summary>
		public static byte[] cover(Book book, int height)
		{
			int width = Math.Max(1, height * 2 / 3);
			int hash = randomId(book.asin, "cover");
			using (Bitmap image = new Bitmap(width, height))
			{
				using (Graphics graphics = Graphics.FromImage(image))
				using (Font font = new Font(FontFamily.GenericSerif, Math.Max(4f, height / 14f), GraphicsUnit.Pixel))
				{
					graphics.Clear(Color.FromArgb(40 + hash % 120, 40 + hash / 7 % 120, 40 + hash / 49 % 120));
					graphics.DrawString(book.title + "\n\n" + book.authorLine(), font, Brushes.White,
						new RectangleF(width / 10f, height / 8f, width * 0.8f, height * 0.75f));
				}
				MemoryStream jpeg = new MemoryStream();
				image.Save(jpeg, ImageFormat.Jpeg);
				return jpeg.ToArray();
			}
		}

		/// <summary>
		/// Record 0: the document header (no compression, no encryption), the MOBI header
		/// (version 4, UTF-8) and the EXTH metadata: authors, publisher, publication date, ASIN,
		/// sample flag, watermark, content type and title.
		/// </summary>
		private static byte[] recordZero(Book book, string type, string watermark, int textLength, int textRecords)
		{
			MemoryStream exth = new MemoryStream();
			int exthCount = 0;
			foreach (string author in book.authors)
			{
				exthCount += exthString(exth, 100, author);
			}
			exthCount += exthString(exth, 101, book.publisher);
			exthCount += exthString(exth, 106, book.published);
			exthCount += exthString(exth, 113, book.asin);
			writeInt32(exth, 115);
			writeInt32(exth, 12);
			writeInt32(exth, type == "EBSP" ? 1 : 0);
			exthCount++;
			exthCount += exthString(exth, 208, watermark);
			exthCount += exthString(exth, 501, type);
			exthCount += exthString(exth, 503, book.title);
			int exthLength = 12 + (int)exth.Length;
			int exthPadding = (4 - exthLength % 4) % 4;
			byte[] title = Encoding.UTF8.GetBytes(book.title);
			int titleOffset = 16 + 208 + exthLength + exthPadding;

			MemoryStream r = new MemoryStream();
			writeInt16(r, 1);
			writeInt16(r, 0);
			writeInt32(r, textLength);
			writeInt16(r, textRecords);
			writeInt16(r, RECORD_SIZE);
			writeInt16(r, 0);
			writeInt16(r, 0);
			r.Write(Encoding.ASCII.GetBytes("MOBI"), 0, 4);
			writeInt32(r, 208);
			writeInt32(r, 2);
			writeInt32(r, 65001);
			writeInt32(r, randomId(book.asin, type));
			writeInt32(r, 4);
			for (int i = 0; i < 11; i++)
			{
				writeInt32(r, -1);
			}
			writeInt32(r, titleOffset);
			writeInt32(r, title.Length);
			writeInt32(r, 9);
			writeInt32(r, 0);
			writeInt32(r, 0);
			writeInt32(r, 4);
			writeInt32(r, textRecords + 1);
			for (int i = 0; i < 4; i++)
			{
				writeInt32(r, 0);
			}
			writeInt32(r, 0x40);
			r.Write(new byte[32], 0, 32);
			foreach (int value in new[] { -1, -1, 0, 0, 0, -1, 0, -1, 0, -1, 0, -1, 0, -1, 0 })
			{
				writeInt32(r, value);
			}
			r.Write(Encoding.ASCII.GetBytes("EXTH"), 0, 4);
			writeInt32(r, exthLength);
			writeInt32(r, exthCount);
			exth.WriteTo(r);
			r.Write(new byte[exthPadding], 0, exthPadding);
			r.Write(title, 0, title.Length);
			r.Write(new byte[4], 0, 4);
			return r.ToArray();
		}

		/// <summary>
		/// Writes an EXTH item of text; none for an empty value. Gives the number written.
		/// </summary>
		private static int exthString(MemoryStream exth, int type, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return 0;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			writeInt32(exth, type);
			writeInt32(exth, 8 + bytes.Length);
			exth.Write(bytes, 0, bytes.Length);
			return 1;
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
