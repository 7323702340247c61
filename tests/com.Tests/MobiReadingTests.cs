using System;
using System.Drawing;
using System.IO;
using System.Linq;
using com.selvano.common.library.reader.hyphenation;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// Reading MOBI books in the program, with its typed commands on the program's classes as Main
	/// joins them: opening and closing, paging and jumps, the page as a picture and the font, the
	/// table of contents, search, dictionary lookup, annotations, links and hyphenation.
	/// </summary>
	public class MobiReadingTests : IClassFixture<ReaderFixture>
	{
		private readonly ReaderFixture reader;

		public MobiReadingTests(ReaderFixture reader)
		{
			this.reader = reader;
		}

		private static string[] lines(string text)
		{
			return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
		}

		/// <summary>
		/// Removes a book of the test from the shared data folder again.
		/// </summary>
		private class Added : IDisposable
		{
			private readonly ReaderFixture reader;
			internal readonly string path;

			internal Added(ReaderFixture reader, string path)
			{
				this.reader = reader;
				this.path = path;
			}

			internal string settings()
			{
				return Path.ChangeExtension(path, ".mbp");
			}

			public void Dispose()
			{
				reader.Command("close");
				File.Delete(path);
				File.Delete(settings());
				reader.Command("refresh");
			}
		}

		/// <summary>
		/// Puts the book in the data folder and reads the folder again; disposing the result closes
		/// the book and removes it with its settings file.
		/// </summary>
		private Added add(string file, byte[] book)
		{
			string path = Path.Combine(reader.Folder, file);
			File.WriteAllBytes(path, book);
			reader.Command("refresh");
			return new Added(reader, path);
		}

		/// <summary>
		/// Opens the book of that title through its number in the listing.
		/// </summary>
		private string open(string title)
		{
			string line = lines(reader.Command("library")).First(l => l.Substring(l.IndexOf(". ") + 2).StartsWith(title + " |"));
			return reader.Command("open " + line.Substring(0, line.IndexOf('.')));
		}

		private string[] text()
		{
			return lines(reader.Command("text"));
		}

		private string journal()
		{
			return File.ReadAllText(Path.Combine(reader.Folder, "system", "CAnnotationCache.xml"));
		}

		[Fact]
		public void bookOpensAtItsStartThenAtTheLastPageReadThatCloseSaves()
		{
			using (Added book = add("harbour-open.prc", ReadingBooks.novel().build()))
			{
				string[] opened = lines(open("Harbour Lights"));
				Assert.Equal("Opened \"Harbour Lights\" by Marlow, Edith.", opened[0]);
				Assert.Matches(@"^Locations \d+-\d+ of \d+, \d+% read$", opened[1]);
				// No page was read yet: the book opens where its guide says the reading starts.
				Assert.Equal("The Harbour", text()[0]);
				reader.Command("next");
				Assert.Equal("The Storm", text()[0]);

				Assert.Equal(new[] { "Closed \"Harbour Lights\"; its last page read is saved." }, lines(reader.Command("close")));
				Assert.True(File.Exists(book.settings()));
				Assert.Contains("key=\"B00HARBOR1\"", journal());
				Assert.Contains("<last_read ", journal());
				Assert.Equal(new[] { "No book is open; open one with \"open N\"." }, lines(reader.Command("text")));

				open("Harbour Lights");
				Assert.Equal("The Storm", text()[0]);
			}
			using (add("fruit-open.prc", ReadingBooks.dictionary().build()))
			{
				// Neither a page read nor a start in the guide: the first page.
				open("Pocket Fruit Dictionary");
				Assert.Equal("apple: the round fruit of a tree of the rose family, with red or green skin.", text()[0]);
			}
		}

		[Fact]
		public void pagesTurnAndTheBookJumpsToPositionsCoverAndStartAndBack()
		{
			MobiLayoutBook novel = ReadingBooks.novel();
			using (add("harbour-pages.prc", novel.build()))
			{
				open("Harbour Lights");
				reader.Command("prev");
				Assert.Equal(new[] { "Contents", "The Harbour", "The Storm", "The Lamp" }, text());
				Assert.Equal(new[] { "This is the first page." }, lines(reader.Command("prev")));
				reader.Command("next");
				reader.Command("next");
				reader.Command("next");
				Assert.Equal("The Lamp", text()[0]);
				Assert.Equal(new[] { "This is the last page." }, lines(reader.Command("next")));
				string[] progress = lines(reader.Command("progress"));
				Assert.Equal("Locations 12-16 of 16, 99% read", progress[0]);
				Assert.Matches(@"^Page \d+ of about \d+ \(estimated\)$", progress[1]);

				reader.Command("goto " + novel.positionOf("<a id=\"chapter1\">"));
				Assert.Equal("The Storm", text()[0]);
				Assert.Matches(@"^Give a position in the book, 0 to \d+\.$", lines(reader.Command("goto 999999"))[0]);
				Assert.Equal("The Storm", text()[0]);

				// The cover is the first image, drawn alone on its page.
				Assert.Equal(new[] { "Locations 1-1 of 16, 0% read" }, lines(reader.Command("cover")));
				Assert.Empty(text());
				reader.Command("start");
				Assert.Equal("The Harbour", text()[0]);
				reader.Command("back");
				Assert.Empty(text());
				reader.Command("back");
				Assert.Equal("The Storm", text()[0]);
			}
		}

		/// <summary>
		/// The rows of the picture that have dark pixels: the first and the last.
		/// </summary>
		private static int[] inkedRows(string png)
		{
			using (Bitmap page = new Bitmap(png))
			{
				Assert.Equal(480, page.Width);
				Assert.Equal(800, page.Height);
				int first = -1;
				int last = -1;
				for (int y = 0; y < page.Height; y++)
				{
					for (int x = 0; x < page.Width; x += 2)
					{
						if (page.GetPixel(x, y).GetBrightness() < 0.4f)
						{
							first = first < 0 ? y : first;
							last = y;
							break;
						}
					}
				}
				return new[] { first, last };
			}
		}

		[Fact]
		public void pageIsSavedAsAPictureOfItsTextAndTheFontLaysItOutAgain()
		{
			string png = Path.Combine(reader.Folder, "page.png");
			using (add("harbour-picture.prc", ReadingBooks.novel().build()))
			{
				open("Harbour Lights");
				string[] small = text();
				Assert.Equal(new[] { "Saved the page in " + png + "." }, lines(reader.Command("page " + png)));
				// The text of the chapter's first page is drawn in black on white, from the top
				// margin down to the end of its eleven lines; below it the page is empty.
				int[] rows = inkedRows(png);
				Assert.InRange(rows[0], 30, 45);
				Assert.InRange(rows[1], 170, 200);

				Assert.Matches(@"^Locations \d+-\d+ of 16", lines(reader.Command("font 30"))[0]);
				string[] large = text();
				Assert.Equal("The Harbour", large[0]);
				Assert.Equal("Edith came down to the", large[1]);
				Assert.True(large.Length > small.Length);
				reader.Command("page " + png);
				Assert.InRange(inkedRows(png)[1], 600, 770);
			}
			File.Delete(png);
		}

		[Fact]
		public void tableOfContentsListsTheIndexAndOpensItsEntries()
		{
			using (add("harbour-toc.prc", ReadingBooks.novel().build()))
			{
				open("Harbour Lights");
				Assert.Equal(new[] { "1. The Harbour", "2. The Storm", "3. The Lamp" }, lines(reader.Command("toc")));
				string[] opened = lines(reader.Command("toc 3"));
				Assert.Equal("The Lamp", opened[0]);
				Assert.Equal("The Lamp", text()[0]);
				Assert.Equal(new[] { "Give the number of an entry of the table of contents, 1 to 3." }, lines(reader.Command("toc 4")));
			}
			using (add("fruit-toc.prc", ReadingBooks.dictionary().build()))
			{
				open("Pocket Fruit Dictionary");
				Assert.Equal(new[] { "The book has no table of contents." }, lines(reader.Command("toc")));
			}
		}

		[Fact]
		public void searchGoesToEachOccurrenceAtItsExactPosition()
		{
			MobiLayoutBook novel = ReadingBooks.novel();
			using (add("harbour-search.prc", novel.build()))
			{
				open("Harbour Lights");
				int first = novel.positionOf("keeper of the lighthouse");
				int second = novel.positionOf("keeper's notes");
				string[] found = lines(reader.Command("search keeper"));
				Assert.StartsWith("Found at position " + first + ": keeper of the lighthouse waved", found[0]);
				Assert.Matches(@"^Locations \d+-\d+ of 16", found[1]);
				Assert.StartsWith("keeper of the lighthouse waved", text()[0]);
				Assert.StartsWith("Found at position " + second + ": keeper's notes", lines(reader.Command("search next"))[0]);
				Assert.StartsWith("Found at position " + first + ": ", lines(reader.Command("search prev"))[0]);

				// From the start of the last chapter: any case matches its title, -c only "the" in
				// small letters; "he" is found within "The", with -w only as a word.
				int title = novel.positionOf("The Lamp</h2>");
				reader.Command("toc 3");
				Assert.StartsWith("Found at position " + title + ": The Lamp", lines(reader.Command("search THE"))[0]);
				reader.Command("toc 3");
				Assert.StartsWith("Found at position " + novel.positionOf("the top") + ": the top", lines(reader.Command("search -c the"))[0]);
				reader.Command("toc 3");
				Assert.StartsWith("Found at position " + (title + 1) + ": ", lines(reader.Command("search he"))[0]);
				reader.Command("toc 3");
				Assert.StartsWith("Found at position " + novel.positionOf("he said") + ": he said", lines(reader.Command("search -w he"))[0]);

				Assert.Equal(new[] { "\"zebra\" is not found from this page on." }, lines(reader.Command("search zebra")));
				Assert.Equal(new[] { "\"zebra\" is not found before this page." }, lines(reader.Command("search prev")));
			}
		}

		[Fact]
		public void searchInAPlainTextBookGoesToEachOccurrenceAtItsExactPosition()
		{
			string story = "The tide came in.\r\nThe keeper lit the lamp, and the old keeper slept.\r\nBookkeepers count the boats.";
			MobiLayoutBook book = new MobiLayoutBook("Tide Notes", story) { encoding = MobiLayoutBook.PLAIN_TEXT };
			using (add("tide-notes.pdb", book.build()))
			{
				open("Tide Notes");
				// Each occurrence, within a word too; then a text with a blank in it.
				int first = story.IndexOf("keeper lit");
				int second = story.IndexOf("keeper slept");
				Assert.StartsWith("Found at position " + first + ": keeper lit the lamp", lines(reader.Command("search keeper"))[0]);
				Assert.StartsWith("Found at position " + second + ": keeper slept.", lines(reader.Command("search next"))[0]);
				Assert.StartsWith("Found at position " + story.IndexOf("keepers") + ": ", lines(reader.Command("search next"))[0]);
				reader.Command("goto 0");
				Assert.StartsWith("Found at position " + story.IndexOf("old keeper") + ": old keeper slept.", lines(reader.Command("search old keeper"))[0]);
			}
		}

		[Fact]
		public void wordIsLookedUpInTheDictionaryIndexAndItsEntryShown()
		{
			using (add("fruit-lookup.prc", ReadingBooks.dictionary().build()))
			{
				open("Pocket Fruit Dictionary");
				Assert.Equal(new[] { "cherry", "cherry: a small round red or black fruit with a stone." }, lines(reader.Command("lookup cherry")));
				Assert.Equal("cherry: a small round red or black fruit with a stone.", text()[0]);
				Assert.Equal(new[] { "\"durian\" is not in the dictionary." }, lines(reader.Command("lookup durian")));
			}
			using (add("harbour-lookup.prc", ReadingBooks.novel().build()))
			{
				open("Harbour Lights");
				Assert.Equal(new[] { "The open book is not a dictionary." }, lines(reader.Command("lookup harbour")));
			}
		}

		[Fact]
		public void annotationsAreKeptInTheSettingsFileAndTheJournal()
		{
			using (Added book = add("harbour-notes.prc", ReadingBooks.novel().build()))
			{
				open("Harbour Lights");
				Assert.Equal(new[] { "Bookmark added." }, lines(reader.Command("bookmark")));
				Assert.StartsWith("Note added at position ", lines(reader.Command("note Ask the keeper"))[0]);
				Assert.Equal(new[] { "Highlighted: Edith came down" }, lines(reader.Command("highlight 3 5")));
				Assert.Equal(new[] { "Give the numbers of the first and last words to highlight, counted from 1 on the page." }, lines(reader.Command("highlight 5 3")));
				string[] listed = lines(reader.Command("annotations"));
				Assert.Equal(3, listed.Length);
				Assert.Contains(listed, l => l.Contains("bookmark at location ") && l.EndsWith(": The Harbour Edith came down to the harbour"));
				Assert.Contains(listed, l => l.Contains("note at location ") && l.EndsWith(": Ask the keeper"));
				Assert.Contains(listed, l => l.Contains("highlight at location ") && l.EndsWith(": Edith came down"));
				string export = reader.Command("export");
				Assert.Contains("key=\"B00HARBOR1\"", export);
				Assert.Contains("<bookmark action=\"create\"", export);
				Assert.Contains(">Ask the keeper</note>", export);
				reader.Command("close");
				Assert.Contains(">Ask the keeper</note>", journal());

				open("Harbour Lights");
				Assert.Equal(listed, lines(reader.Command("annotations")));
				Assert.Equal(new[] { "Bookmark removed." }, lines(reader.Command("bookmark")));
				Assert.Equal(2, lines(reader.Command("annotations")).Length);
				Assert.Contains("<bookmark action=\"delete\"", reader.Command("export"));
			}
		}

		[Fact]
		public void linksOfThePageAreFollowed()
		{
			using (add("harbour-links.prc", ReadingBooks.novel().build()))
			{
				open("Harbour Lights");
				Assert.Equal(new[] { "Phone: 5550100" }, lines(reader.Command("link 1")).Take(1));
				Assert.Equal(new[] { "Link: http://harbour.example/charts" }, lines(reader.Command("link 2")).Take(1));
				Assert.Equal(new[] { "The page has 2 links." }, lines(reader.Command("link 3")));

				// The contents page links to the chapters.
				reader.Command("prev");
				string[] moved = lines(reader.Command("link 2"));
				Assert.Matches(@"^Locations \d+-\d+ of 16", moved.Last());
				Assert.Equal("The Storm", text()[0]);

				string image = lines(reader.Command("link 1"))[0];
				Assert.StartsWith("Image: ", image);
				Assert.Equal(ReadingBooks.picture(80, 60), File.ReadAllBytes(image.Substring(7)));
			}
		}

		[Fact]
		public void wordsAtALineEndAreHyphenatedByTheDefaultEngineOnANarrowPage()
		{
			using (add("harbour-narrow.prc", ReadingBooks.novel().build()))
			{
				open("Harbour Lights");
				reader.Command("font 40");
				reader.Command("next");
				string[] page = text();
				// "lantern" ends the page cut after "lan", and the next page starts with the rest.
				Assert.EndsWith(" lan", page.Last());
				reader.Command("next");
				Assert.StartsWith("tern ", text()[0]);
				HyphenationEngine engine = new HyphenationManager().getHyphenationEngine(LanguageCodes.LID_ENGLISH);
				Assert.Equal("lan-tern", engine.hyphenate("lantern").toString("-"));
			}
		}

		[Fact]
		public void sampleBooksOfTheCheckoutAreRead()
		{
			string books = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "002_com", "reader", "books");
			using (add("harbour-lights.prc", File.ReadAllBytes(Path.Combine(books, "harbour-lights.prc"))))
			using (add("fruit-dictionary.prc", File.ReadAllBytes(Path.Combine(books, "fruit-dictionary.prc"))))
			{
				open("Harbour Lights");
				Assert.Equal("The Harbour", text()[0]);
				Assert.Equal(3, lines(reader.Command("toc")).Length);
				open("Pocket Fruit Dictionary");
				Assert.Equal("cherry: a small round red or black fruit with a stone.", lines(reader.Command("lookup cherry")).Last());
			}
		}

		[Fact]
		public void fileThatIsNoBookAndEncryptedBookAreNotOpened()
		{
			using (add("torn.prc", ReadingBooks.tornPages()))
			using (add("locked.prc", ReadingBooks.encrypted()))
			{
				Assert.Contains("Could not open \"Torn Pages\": the file is not a readable book.", lines(open("Torn Pages")));
				Assert.Contains("Could not open \"Locked\": the book is encrypted.", lines(open("Locked")));
				Assert.Equal(new[] { "No book is open; open one with \"open N\"." }, lines(reader.Command("next")));
			}
		}
	}
}
