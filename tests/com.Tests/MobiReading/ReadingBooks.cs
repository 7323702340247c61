using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace com.Tests
{
	/// <summary>
	/// The MOBI books the reading tests read (the sample books of 002_com/reader/books are made by
	/// them too): a short novel, PalmDoc compressed, with a cover, a picture, a guide, a table of
	/// contents index, links and a long word; a small dictionary with its index; an encrypted book
	/// and a file that only looks like a book.
	/// </summary>
	internal static class ReadingBooks
	{
		internal const string LONG_WORD = "incomprehensibilities";

		private static readonly string[] CHAPTERS = { "The Harbour", "The Storm", "The Lamp" };

		private static readonly string[][] STORY =
		{
			new[]
			{
				"Edith came down to the harbour every evening, when the boats were tied up and the gulls had gone quiet.",
				"She counted the masts, as her father had, and wrote the number in a small book with a green cover.",
				"The keeper of the lighthouse waved from the rocks; he was an old man who spoke little and read a great deal.",
				"Nobody in the village could say why the light had been dark for three nights in a row.",
				"On the fourth night Edith took her lantern and walked along the sea wall to find out.",
			},
			new[]
			{
				"The wind rose before midnight and the rain came in sideways off the water.",
				"The boats pulled at their ropes, and the old harbour bell rang by itself, slow and heavy.",
				"Edith kept to the lee of the wall, her lantern shaking, and the spray soaked her coat through.",
				"At the foot of the lighthouse the door stood open, banging against the stone in the gusts.",
				"Inside, the stairs wound up into the dark, and somewhere above a window rattled in its frame.",
			},
			new[]
			{
				"At the top she found the keeper asleep in his chair, a book open on his knees.",
				"The great lamp was clean and full of oil; only the wick had burned down to nothing.",
				"She trimmed a new wick, as she had seen her father do, and struck a match with wet fingers.",
				"The light swung out over the water, and far off a fishing boat turned its bow toward home.",
				"In the morning the keeper thanked her and gave her the book, which he said he had finished.",
			},
		};

		/// <summary>
		/// A picture of width by height: a light frame with a dark cross, as PNG.
		/// </summary>
		internal static byte[] picture(int width, int height)
		{
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
			using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
			using (MemoryStream png = new MemoryStream())
			{
				g.Clear(System.Drawing.Color.LightSteelBlue);
				g.DrawLine(System.Drawing.Pens.Navy, 0, 0, width - 1, height - 1);
				g.DrawLine(System.Drawing.Pens.Navy, width - 1, 0, 0, height - 1);
				bitmap.Save(png, ImageFormat.Png);
				return png.ToArray();
			}
		}

		/// <summary>
		/// The html with each marker "@name@" (a name of 8 chars, so the marker is as long as what
		/// replaces it) replaced by the position of the text "&lt;a id=name&gt;" in 10 digits.
		/// </summary>
		private static string placed(string html, params string[] names)
		{
			foreach (string name in names)
			{
				string anchor = "<a id=\"" + name + "\"></a>";
				int position = Encoding.UTF8.GetByteCount(html.Substring(0, html.IndexOf(anchor)));
				html = html.Replace("@" + name + "@", position.ToString("D10"));
			}
			return html;
		}

		/// <summary>
		/// "Harbour Lights": a contents page, then three chapters; the guide's start is the first
		/// chapter. Image 0 is the cover, image 1 a picture in the second chapter.
		/// </summary>
		internal static MobiLayoutBook novel()
		{
			StringBuilder html = new StringBuilder("<html><head><guide><reference type=\"toc\" title=\"Contents\" filepos=\"@contents@\" />"
				+ "<reference type=\"start\" title=\"Start\" filepos=\"@chapter0@\" /></guide></head><body>");
			html.Append("<a id=\"contents\"></a><h2>Contents</h2>");
			for (int c = 0; c < CHAPTERS.Length; c++)
			{
				html.Append("<p><a filepos=\"@chapter" + c + "@\">" + CHAPTERS[c] + "</a></p>");
			}
			html.Append("<mbp:pagebreak/>");
			for (int c = 0; c < CHAPTERS.Length; c++)
			{
				html.Append("<a id=\"chapter" + c + "\"></a><h2>" + CHAPTERS[c] + "</h2>");
				foreach (string paragraph in STORY[c])
				{
					html.Append("<p>" + paragraph + "</p>");
				}
				if (c == 0)
				{
					html.Append("<p>The harbour office (<a href=\"tel:5550100\">call it</a>) keeps <a href=\"http://harbour.example/charts\">the charts</a>, "
						+ "and the keeper's notes are full of " + LONG_WORD + " about tides.</p>");
				}
				if (c == 1)
				{
					html.Append("<p>The lighthouse stood against the sky:</p><p><a recindex=\"00002\"><img recindex=\"00002\"></a></p>");
				}
				html.Append("<mbp:pagebreak/>");
			}
			html.Append("</body></html>");
			MobiLayoutBook book = new MobiLayoutBook("Harbour Lights", placed(html.ToString(), "contents", "chapter0", "chapter1", "chapter2"));
			book.setMetadata("Marlow, Edith", "B00HARBOR1", 0);
			book.compressed = true;
			book.addImage(picture(120, 160));
			book.addImage(picture(80, 60));
			for (int c = 0; c < CHAPTERS.Length; c++)
			{
				book.addTocEntry(CHAPTERS[c], book.positionOf("<a id=\"chapter" + c + "\">"), 200, 0, -1);
			}
			return book;
		}

		internal static readonly string[][] ENTRIES =
		{
			new[] { "apple", "the round fruit of a tree of the rose family, with red or green skin." },
			new[] { "banana", "a long curved fruit with a yellow skin and soft sweet flesh." },
			new[] { "cherry", "a small round red or black fruit with a stone." },
			new[] { "damson", "a small purple plum." },
			new[] { "elderberry", "the small black berry of the elder tree." },
		};

		/// <summary>
		/// "Pocket Fruit Dictionary": one paragraph an entry, each headword in the dictionary index.
		/// </summary>
		internal static MobiLayoutBook dictionary()
		{
			StringBuilder html = new StringBuilder("<html><head><guide></guide></head><body>");
			foreach (string[] entry in ENTRIES)
			{
				html.Append("<p><b>" + entry[0] + "</b>: " + entry[1] + "</p>");
			}
			html.Append("</body></html>");
			MobiLayoutBook book = new MobiLayoutBook("Pocket Fruit Dictionary", html.ToString());
			book.setMetadata("Orchard, Olive", "B00FRUITD1", -1);
			book.compressed = true;
			foreach (string[] entry in ENTRIES)
			{
				int position = book.positionOf("<p><b>" + entry[0]);
				book.addDictionaryEntry(entry[0], position, book.positionOf("</p>", position) - position);
			}
			return book;
		}

		/// <summary>
		/// A book file cut short after its header record: its text is missing.
		/// </summary>
		internal static byte[] tornPages()
		{
			byte[] book = new MobiLayoutBook("Torn Pages", "<html><body><p>Gone.</p></body></html>").build();
			int end = (book[86] << 24) | (book[87] << 16) | (book[88] << 8) | book[89];
			byte[] cut = new byte[end];
			System.Array.Copy(book, cut, end);
			return cut;
		}

		/// <summary>
		/// A book whose text is encrypted (level 2), for a device it was not sold to.
		/// </summary>
		internal static byte[] encrypted()
		{
			return new MobiLayoutBook("Locked", "<html><body><p>Nobody may read this.</p></body></html>") { encryption = 2 }.build();
		}
	}
}
