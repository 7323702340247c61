using System.Collections.Generic;
using System.IO;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.system.security;
using com.amazon.system.security.Internal;

namespace com.Tests.Topaz
{
	/// <summary>
	/// A two-page book. Page 1 holds three paragraphs (regions): eight words; an image and four
	/// words; a link to page 2 around three words, then three more. Page 2 holds two words. Every
	/// word is two copies of one square glyph, 200 by 200 twips. The book's own stylesheet makes
	/// regions blocks. Page 2 is stored compressed.
	/// </summary>
	internal static class TopazTestBook
	{
		public const int FIRST_ID = 1;
		public const int PAGE2_FIRST_ID = 50;

		/// <summary>
		/// The book's bytes; with a PID, its chunks (all but the metadata) are encrypted. With
		/// continued, page 1's first paragraph continues one of an earlier page, which the book lacks.
		/// With figure, page 1's image sits in a region of its own (class "figure") inside the
		/// paragraph.
		/// </summary>
		public static byte[] Write(string pid, bool continued = false, bool figure = false)
		{
			List<string> dict = new List<string>();
			byte[] page1 = Page(dict, FIRST_ID, new[] { 8, -1, 4, 3, 3 }, continued, figure);
			byte[] page2 = Page(dict, PAGE2_FIRST_ID, new[] { 2 });
			byte[] glyphs = new BinXml(dict).Byte(103).Str("").Collection(
				new Table("glyph").Col("vtx", 0).Col("len", 0).Col("w", 200).Col("h", 200).Col("dpi", 1440),
				// One contour of four straight cubic segments: (control, control, end) triples that
				// start from the last point.
				new Table("vtx").Col("x", 73, 127, 180, 180, 180, 180, 127, 73, 20, 20, 20, 20)
					.Col("y", 20, 20, 20, 73, 127, 180, 180, 180, 180, 127, 73, 20),
				new Table("len").Col("n", 11)).ToArray();
			BinXml other = new BinXml(dict).Tree(
				new Node("book").Children(1),
				new Node("stylesheet").Children(2),
				new Node("style").Attr("_tag", Id(dict, "region")).Children(3),
				new Node("rule").Attr("attr", Id(dict, "display")).Attr("value", Id(dict, "block")));
			other.Collection(new Table("pages").Col("id", 1, 2).Col("ref", 0, 1));
			BinXml metadata = new BinXml(dict).Int(3).Str("Title").Str("A Topaz Test").Str("ASIN").Str("B000TEST01").Str("Authors").Str("Ann Author");
			// The dictionary is written last, once every name the other chunks use is in it.
			foreach (string known in new[] { "_lb_", "_link_", "img", "lb", "region", "page", "word", "glyph", "links", "startID", "firstWord", "lastWord", "src", "type", "title", "id" })
			{
				Id(dict, known);
			}
			BinXml dictionary = new BinXml(dict).Int(dict.Count);
			foreach (string s in dict)
			{
				dictionary.Str(s);
			}
			return new TopazContainer(pid)
				.Add("metadata", metadata.ToArray(), false)
				.Add("dict", dictionary.ToArray(), false)
				.Add("other", other.ToArray(), false)
				.Add("page", page1, false)
				.Add("page", page2, true)
				.Add("glyphs", glyphs, false)
				.Add("img", Bitmap(), false)
				.ToArray();
		}

		private static int Id(List<string> dict, string s)
		{
			return new BinXml(dict).Id(s);
		}

		/// <summary>
		/// One page; each entry of paragraphs is a region's word count, -1 asks for an image in
		/// the next region. The third region (if any) opens a link to page 2 before its words and
		/// closes it after them.
		/// </summary>
		private static byte[] Page(List<string> dict, int startID, int[] paragraphs, bool continued = false, bool figure = false)
		{
			List<int> ocr = new List<int>(), first = new List<int>(), bl = new List<int>(), link = new List<int>();
			List<int> gx = new List<int>(), gy = new List<int>();
			List<Node> nodes = new List<Node> { new Node("page").Attr("w", 4000).Attr("h", 6000).Attr("startID", startID) };
			List<int> regions = new List<int>();
			bool image = false;
			int y = 200;
			foreach (int count in paragraphs)
			{
				if (count < 0)
				{
					image = true;
					continue;
				}
				Node region = new Node("region").Attr("type", Id(dict, "text")).Attr("firstWord", ocr.Count);
				if (image)
				{
					region.Children(nodes.Count + 1);
				}
				bool linked = regions.Count == 2;
				if (linked)
				{
					AddWord(ocr, first, bl, link, gx, Id(dict, "_link_"), 1, y);
				}
				for (int i = 0; i < count; i++)
				{
					AddWord(ocr, first, bl, link, gx, Id(dict, "w" + ocr.Count), 0, y);
					gx.Add(200 + (i % 6) * 600);
					gx.Add(420 + (i % 6) * 600);
					gy.Add(y + (i / 6) * 400);
					gy.Add(y + (i / 6) * 400);
					bl[bl.Count - 1] = y + (i / 6) * 400 + 200;
				}
				if (linked)
				{
					AddWord(ocr, first, bl, link, gx, Id(dict, "_link_"), -1, y);
				}
				region.Attr("lastWord", ocr.Count);
				regions.Add(nodes.Count);
				nodes.Add(region);
				if (image && figure)
				{
					nodes.Add(new Node("region").Attr("class", Id(dict, "figure")).Children(nodes.Count + 1));
				}
				if (image)
				{
					nodes.Add(new Node("img").Attr("src", 0).Attr("x", 200).Attr("y", y).Attr("w", 400).Attr("h", 400));
					image = false;
				}
				y += 1200;
			}
			nodes[0].Children(regions.ToArray());
			return new BinXml(dict).Byte(112).Str("").Collection(
				new Table("word").Col("ocrText", ocr.ToArray()).Col("firstGlyph", first.ToArray()).Col("bl", bl.ToArray()).Col("link_id", link.ToArray()),
				new Table("glyph").Col("glyphID", new int[gx.Count]).Col("x", gx.ToArray()).Col("y", gy.ToArray()),
				new Table("links").Col("type", Id(dict, "page")).Col("page", 2).Col("title", Id(dict, "Chapter two")),
				new Table("paraStems").Col("stemID", continued ? new[] { 1 } : new int[0])
			).Tree(nodes.ToArray()).ToArray();
		}

		private static void AddWord(List<int> ocr, List<int> first, List<int> bl, List<int> link, List<int> gx, int text, int linkId, int y)
		{
			ocr.Add(text);
			first.Add(gx.Count);
			bl.Add(y + 200);
			link.Add(linkId);
		}

		/// <summary>A 4 by 4 red picture (24-bit BMP).</summary>
		private static byte[] Bitmap()
		{
			MemoryStream bmp = new MemoryStream();
			BinaryWriter w = new BinaryWriter(bmp);
			w.Write((byte)'B');
			w.Write((byte)'M');
			w.Write(54 + 48);
			w.Write(0);
			w.Write(54);
			w.Write(40);
			w.Write(4);
			w.Write(4);
			w.Write((short)1);
			w.Write((short)24);
			w.Write(0);
			w.Write(48);
			w.Write(2835);
			w.Write(2835);
			w.Write(0);
			w.Write(0);
			for (int i = 0; i < 16; i++)
			{
				w.Write((byte)0);
				w.Write((byte)0);
				w.Write((byte)255);
			}
			w.Flush();
			return bmp.ToArray();
		}

		/// <summary>Saves the bytes in a fresh folder and opens them as the reader opens books.</summary>
		public static IFileInputStream Open(byte[] book)
		{
			string folder = Path.Combine(Path.GetTempPath(), "topaz-" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "book.tpz");
			File.WriteAllBytes(file, book);
			IFileInputStream stream = FileSystemHelper.openFileInputStream(new FileConnectionFactory(folder), file);
			// The open stream keeps the data readable once the folder is gone.
			Directory.Delete(folder, true);
			return stream;
		}
	}

	/// <summary>
	/// Device data whose first candidate PID is the one given; the others come from SHA-1 over
	/// the serial number and the book's key values.
	/// </summary>
	internal sealed class TestSecurity : Security
	{
		private readonly string pid;

		public TestSecurity(string pid)
		{
			this.pid = pid;
		}

		public override string[] getAccountSecrets() { return null; }
		public override IBase64 getBase64() { return new Base64Encoder(); }
		public override string getDeviceSerialNumber() { return "B000SERIAL"; }
		public override string getPassword(int nbAttemptLeft, int nbAttempt) { return null; }
		public override string getPID() { return pid; }
		public override IMessageDigest getSHA1MessageDigest() { return new Sha1MessageDigest(); }
		public override string getStorageSerialNumber(string identifier) { return null; }
		public override int getStorageType(string identifier) { return STORAGE_TYPE_FIXED; }
	}
}
