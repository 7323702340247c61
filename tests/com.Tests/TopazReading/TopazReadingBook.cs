using System.Collections.Generic;
using com.Tests.Topaz;

namespace com.Tests.TopazReading
{
	/// <summary>
	/// A small book to read in the program. Page 1 holds two paragraphs; page 2 starts a chapter
	/// (a new screen) and holds a paragraph and three links: the store's details and buy anchors
	/// and a link out of the book; page 3 is the table of contents that the metadata names, with
	/// a link to each chapter. Links are entries ("tocentry" regions), which the layout makes
	/// selectable. Words are squares of one glyph, as in TopazTestBook.
	/// </summary>
	internal static class TopazReadingBook
	{
		public const string TITLE = "Topaz Reading";
		public const int PAGE1_FIRST_ID = 1;
		public const int PAGE2_FIRST_ID = 40;
		public const int TOC_FIRST_ID = 80;
		// One past the last ID: the TOC page's five words and two pairs of link marks.
		public const int BOOK_LENGTH = TOC_FIRST_ID + 9;
		public const string DETAILS_URL = "https://store.example/gp/g7g/fws/anchor/detailPageEbook.xml?asin=B000TPZRD1";
		public const string BUY_URL = "https://store.example/gp/g7g/fws/anchor/buyEbook.xml?asin=B000TPZRD1";
		public const string OTHER_URL = "https://example.org/notes.html";

		/// <summary>
		/// The book's bytes; with a PID, its chunks (all but the metadata) are encrypted. More
		/// chapters, each a page of a heading and six words, can come before the contents page.
		/// </summary>
		public static byte[] Write(string pid, int moreChapters = 0, string title = TITLE)
		{
			List<string> dict = new List<string>();
			// Link rows, numbered from 1 by the words that open and close them.
			Table links = new Table("links")
				.Col("type", Id(dict, "page"), Id(dict, "page"), Id(dict, "external"), Id(dict, "external"), Id(dict, "external"))
				.Col("page", 1, 2, 0, 0, 0)
				.Col("href", Id(dict, ""), Id(dict, ""), Id(dict, DETAILS_URL), Id(dict, BUY_URL), Id(dict, OTHER_URL))
				.Col("title", Id(dict, "Chapter one"), Id(dict, "Chapter two"), Id(dict, "About this book"), Id(dict, "Buy this book"), Id(dict, "Notes"));
			byte[] page1 = Page(dict, PAGE1_FIRST_ID, links, new[] { "text", "text" }, new[] { 9, 5 }, new[] { 0, 0 });
			byte[] page2 = Page(dict, PAGE2_FIRST_ID, links, new[] { "chapterheading", "text", "tocentry", "tocentry", "tocentry" }, new[] { 2, 3, 2, 2, 2 }, new[] { 0, 0, 3, 4, 5 });
			List<byte[]> chapters = new List<byte[]>();
			for (int c = 1; c <= moreChapters; c++)
			{
				chapters.Add(Page(dict, PAGE2_FIRST_ID + 40 * c, links, new[] { "chapterheading", "text" }, new[] { 2, 6 }, new[] { 0, 0 }));
			}
			int tocFirstID = TOC_FIRST_ID + 40 * moreChapters;
			byte[] toc = Page(dict, tocFirstID, links, new[] { "chapterheading", "tocentry", "tocentry" }, new[] { 1, 2, 2 }, new[] { 0, 1, 2 });
			byte[] glyphs = new BinXml(dict).Byte(103).Str("").Collection(
				new Table("glyph").Col("vtx", 0).Col("len", 0).Col("w", 200).Col("h", 200).Col("dpi", 1440),
				new Table("vtx").Col("x", 73, 127, 180, 180, 180, 180, 127, 73, 20, 20, 20, 20)
					.Col("y", 20, 20, 20, 73, 127, 180, 180, 180, 180, 127, 73, 20),
				new Table("len").Col("n", 11)).ToArray();
			BinXml other = new BinXml(dict).Tree(new Node("book"));
			int[] pages = new int[3 + moreChapters], refs = new int[pages.Length], pids = new int[pages.Length];
			for (int p = 0; p < pages.Length; p++)
			{
				pages[p] = p + 1;
				refs[p] = p;
				pids[p] = Id(dict, p == pages.Length - 1 ? "toc" : "p" + (p + 1));
			}
			other.Collection(new Table("pages").Col("id", pages).Col("ref", refs), new Table("original").Col("pnum", pages).Col("pid", pids));
			BinXml metadata = new BinXml(dict).Int(7).Str("Title").Str(title).Str("ASIN").Str("B000TPZRD1").Str("Authors").Str("Tess Topaz")
				.Str("fontSize").Str("120").Str("firstTextPage").Str("p1").Str("firstTOCPage").Str("toc")
				.Str("bookLength").Str((BOOK_LENGTH + 40 * moreChapters).ToString());
			foreach (string known in new[] { "_lb_", "_link_", "img", "lb", "region", "page", "word", "glyph", "links", "startID", "firstWord", "lastWord", "src", "type", "title", "id", "href", "original", "pnum", "pid" })
			{
				Id(dict, known);
			}
			BinXml dictionary = new BinXml(dict).Int(dict.Count);
			foreach (string s in dict)
			{
				dictionary.Str(s);
			}
			TopazContainer book = new TopazContainer(pid)
				.Add("metadata", metadata.ToArray(), false)
				.Add("dict", dictionary.ToArray(), false)
				.Add("other", other.ToArray(), false)
				.Add("page", page1, false)
				.Add("page", page2, true);
			foreach (byte[] chapter in chapters)
			{
				book.Add("page", chapter, false);
			}
			return book.Add("page", toc, false).Add("glyphs", glyphs, false).ToArray();
		}

		private static int Id(List<string> dict, string s)
		{
			return new BinXml(dict).Id(s);
		}

		/// <summary>
		/// One page of regions, each of a type, a word count and the link row (0 for none) that its
		/// words make.
		/// </summary>
		private static byte[] Page(List<string> dict, int startID, Table links, string[] types, int[] counts, int[] linkIds)
		{
			List<int> ocr = new List<int>(), first = new List<int>(), bl = new List<int>(), link = new List<int>();
			List<int> gx = new List<int>(), gy = new List<int>();
			List<Node> nodes = new List<Node> { new Node("page").Attr("w", 4000).Attr("h", 6000).Attr("startID", startID) };
			List<int> regions = new List<int>();
			int y = 200;
			for (int r = 0; r < counts.Length; r++)
			{
				Node region = new Node("region").Attr("type", Id(dict, types[r])).Attr("firstWord", ocr.Count);
				if (linkIds[r] != 0)
				{
					Word(ocr, first, bl, link, gx, Id(dict, "_link_"), linkIds[r], y);
				}
				for (int i = 0; i < counts[r]; i++)
				{
					Word(ocr, first, bl, link, gx, Id(dict, "w" + ocr.Count), 0, y + (i / 6) * 400);
					gx.Add(200 + (i % 6) * 600);
					gx.Add(420 + (i % 6) * 600);
					gy.Add(y + (i / 6) * 400);
					gy.Add(y + (i / 6) * 400);
				}
				if (linkIds[r] != 0)
				{
					Word(ocr, first, bl, link, gx, Id(dict, "_link_"), -linkIds[r], y);
				}
				region.Attr("lastWord", ocr.Count);
				regions.Add(nodes.Count);
				nodes.Add(region);
				y += 400 * ((counts[r] + 5) / 6) + 400;
			}
			nodes[0].Children(regions.ToArray());
			return new BinXml(dict).Byte(112).Str("").Collection(
				new Table("word").Col("ocrText", ocr.ToArray()).Col("firstGlyph", first.ToArray()).Col("bl", bl.ToArray()).Col("link_id", link.ToArray()),
				new Table("glyph").Col("glyphID", new int[gx.Count]).Col("x", gx.ToArray()).Col("y", gy.ToArray()),
				links).Tree(nodes.ToArray()).ToArray();
		}

		private static void Word(List<int> ocr, List<int> first, List<int> bl, List<int> link, List<int> gx, int text, int linkId, int y)
		{
			ocr.Add(text);
			first.Add(gx.Count);
			bl.Add(y + 200);
			link.Add(linkId);
		}
	}
}
