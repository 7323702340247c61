using System;
using System.Drawing;
using System.IO;
using System.Linq;
using com.amazon.system.io.Internal;
using com.selvano.common.filesystem;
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

		private string[] text()
		{
			return reader.Lines("text");
		}

		private string journal()
		{
			return File.ReadAllText(Path.Combine(reader.Folder, "system", "CAnnotationCache.xml"));
		}

		[Fact]
		public void bookOpensAtItsStartThenAtTheLastPageReadThatCloseSaves()
		{
			using (ReaderFixture.Added book = reader.Add("harbour-open.prc", ReadingBooks.novel().build()))
			{
				string[] opened = reader.Open("Harbour Lights");
				Assert.Equal("Opened \"Harbour Lights\" by Marlow, Edith.", opened[0]);
				Assert.Matches(@"^Locations \d+-\d+ of \d+, \d+% read$", opened[1]);
				// No page was read yet: the book opens where its guide says the reading starts.
				Assert.Equal("The Harbour", text()[0]);
				reader.Command("next");
				Assert.Equal("The Storm", text()[0]);

				Assert.Equal(new[] { "Closed \"Harbour Lights\"; its last page read is saved." }, reader.Lines("close"));
				Assert.True(File.Exists(book.settings()));
				Assert.Contains("key=\"B00HARBOR1\"", journal());
				Assert.Contains("<last_read ", journal());
				Assert.Equal(new[] { "No book is open; open one with \"open N\"." }, reader.Lines("text"));

				reader.Open("Harbour Lights");
				Assert.Equal("The Storm", text()[0]);
			}
			using (reader.Add("fruit-open.prc", ReadingBooks.dictionary().build()))
			{
				// Neither a page read nor a start in the guide: the first page.
				reader.Open("Pocket Fruit Dictionary");
				Assert.Equal("apple: the round fruit of a tree of the rose family, with red or green skin.", text()[0]);
			}
		}

		[Fact]
		public void pagesTurnAndTheBookJumpsToPositionsCoverAndStartAndBack()
		{
			MobiLayoutBook novel = ReadingBooks.novel();
			using (reader.Add("harbour-pages.prc", novel.build()))
			{
				reader.Open("Harbour Lights");
				reader.Command("prev");
				Assert.Equal(new[] { "Contents", "The Harbour", "The Storm", "The Lamp" }, text());
				Assert.Equal(new[] { "This is the first page." }, reader.Lines("prev"));
				reader.Command("next");
				reader.Command("next");
				reader.Command("next");
				Assert.Equal("The Lamp", text()[0]);
				Assert.Equal(new[] { "This is the last page." }, reader.Lines("next"));
				string[] progress = reader.Lines("progress");
				Assert.Equal("Locations 12-16 of 16, 99% read", progress[0]);
				Assert.Matches(@"^Page \d+ of about \d+ \(estimated\)$", progress[1]);

				reader.Command("goto " + novel.positionOf("<a id=\"chapter1\">"));
				Assert.Equal("The Storm", text()[0]);
				Assert.Matches(@"^Give a position in the book, 0 to \d+\.$", reader.Lines("goto 999999")[0]);
				Assert.Equal("The Storm", text()[0]);

				// The cover is the first image, drawn alone on its page.
				Assert.Equal(new[] { "Locations 1-1 of 16, 0% read" }, reader.Lines("cover"));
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
			using (reader.Add("harbour-picture.prc", ReadingBooks.novel().build()))
			{
				reader.Open("Harbour Lights");
				string[] small = text();
				Assert.Equal(new[] { "Saved the page in " + png + "." }, reader.Lines("page " + png));
				// The text of the chapter's first page is drawn in black on white, from the top
				// margin down to the end of its eleven lines; below it the page is empty.
				int[] rows = inkedRows(png);
				Assert.InRange(rows[0], 30, 45);
				Assert.InRange(rows[1], 170, 200);

				Assert.Matches(@"^Locations \d+-\d+ of 16", reader.Lines("font 30")[0]);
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
			using (reader.Add("harbour-toc.prc", ReadingBooks.novel().build()))
			{
				reader.Open("Harbour Lights");
				Assert.Equal(new[] { "1. The Harbour", "2. The Storm", "3. The Lamp" }, reader.Lines("toc"));
				string[] opened = reader.Lines("toc 3");
				Assert.Equal("The Lamp", opened[0]);
				Assert.Equal("The Lamp", text()[0]);
				Assert.Equal(new[] { "Give the number of an entry of the table of contents, 1 to 3." }, reader.Lines("toc 4"));
			}
			using (reader.Add("fruit-toc.prc", ReadingBooks.dictionary().build()))
			{
				reader.Open("Pocket Fruit Dictionary");
				Assert.Equal(new[] { "The book has no table of contents." }, reader.Lines("toc"));
			}
		}

		[Fact]
		public void searchGoesToEachOccurrenceAtItsExactPosition()
		{
			MobiLayoutBook novel = ReadingBooks.novel();
			using (reader.Add("harbour-search.prc", novel.build()))
			{
				reader.Open("Harbour Lights");
				int first = novel.positionOf("keeper of the lighthouse");
				int second = novel.positionOf("keeper's notes");
				string[] found = reader.Lines("search keeper");
				Assert.StartsWith("Found at position " + first + ": keeper of the lighthouse waved", found[0]);
				Assert.Matches(@"^Locations \d+-\d+ of 16", found[1]);
				Assert.StartsWith("keeper of the lighthouse waved", text()[0]);
				Assert.StartsWith("Found at position " + second + ": keeper's notes", reader.Lines("search next")[0]);
				Assert.StartsWith("Found at position " + first + ": ", reader.Lines("search prev")[0]);

				// From the start of the last chapter: any case matches its title, -c only "the" in
				// small letters; "he" is found within "The", with -w only as a word.
				int title = novel.positionOf("The Lamp</h2>");
				reader.Command("toc 3");
				Assert.StartsWith("Found at position " + title + ": The Lamp", reader.Lines("search THE")[0]);
				reader.Command("toc 3");
				Assert.StartsWith("Found at position " + novel.positionOf("the top") + ": the top", reader.Lines("search -c the")[0]);
				reader.Command("toc 3");
				Assert.StartsWith("Found at position " + (title + 1) + ": ", reader.Lines("search he")[0]);
				reader.Command("toc 3");
				Assert.StartsWith("Found at position " + novel.positionOf("he said") + ": he said", reader.Lines("search -w he")[0]);

				Assert.Equal(new[] { "\"zebra\" is not found from this page on." }, reader.Lines("search zebra"));
				Assert.Equal(new[] { "\"zebra\" is not found before this page." }, reader.Lines("search prev"));
			}
		}

		[Fact]
		public void searchInAPlainTextBookGoesToEachOccurrenceAtItsExactPosition()
		{
			string story = "The tide came in.\r\nThe keeper lit the lamp, and the old keeper slept.\r\nBookkeepers count the boats.";
			MobiLayoutBook book = new MobiLayoutBook("Tide Notes", story) { encoding = MobiLayoutBook.PLAIN_TEXT };
			using (reader.Add("tide-notes.pdb", book.build()))
			{
				reader.Open("Tide Notes");
				// Each occurrence, within a word too; then a text with a blank in it.
				int first = story.IndexOf("keeper lit");
				int second = story.IndexOf("keeper slept");
				Assert.StartsWith("Found at position " + first + ": keeper lit the lamp", reader.Lines("search keeper")[0]);
				Assert.StartsWith("Found at position " + second + ": keeper slept.", reader.Lines("search next")[0]);
				Assert.StartsWith("Found at position " + story.IndexOf("keepers") + ": ", reader.Lines("search next")[0]);
				reader.Command("goto 0");
				Assert.StartsWith("Found at position " + story.IndexOf("old keeper") + ": old keeper slept.", reader.Lines("search old keeper")[0]);
			}
		}

		[Fact]
		public void wordIsLookedUpInTheDictionaryIndexAndItsEntryShown()
		{
			using (reader.Add("fruit-lookup.prc", ReadingBooks.dictionary().build()))
			{
				reader.Open("Pocket Fruit Dictionary");
				Assert.Equal(new[] { "cherry", "cherry: a small round red or black fruit with a stone." }, reader.Lines("lookup cherry"));
				Assert.Equal("cherry: a small round red or black fruit with a stone.", text()[0]);
				Assert.Equal(new[] { "\"durian\" is not in the dictionary." }, reader.Lines("lookup durian"));
			}
			using (reader.Add("harbour-lookup.prc", ReadingBooks.novel().build()))
			{
				reader.Open("Harbour Lights");
				Assert.Equal(new[] { "The open book is not a dictionary." }, reader.Lines("lookup harbour"));
			}
		}

		[Fact]
		public void annotationsAreKeptInTheSettingsFileAndTheJournal()
		{
			using (ReaderFixture.Added book = reader.Add("harbour-notes.prc", ReadingBooks.novel().build()))
			{
				reader.Open("Harbour Lights");
				Assert.Equal(new[] { "Bookmark added." }, reader.Lines("bookmark"));
				Assert.StartsWith("Note added at position ", reader.Lines("note Ask the keeper")[0]);
				Assert.Equal(new[] { "Highlighted: Edith came down" }, reader.Lines("highlight 3 5"));
				Assert.Equal(new[] { "Give the numbers of the first and last words to highlight, counted from 1 on the page." }, reader.Lines("highlight 5 3"));
				string[] listed = reader.Lines("annotations");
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

				reader.Open("Harbour Lights");
				Assert.Equal(listed, reader.Lines("annotations"));
				Assert.Equal(new[] { "Bookmark removed." }, reader.Lines("bookmark"));
				Assert.Equal(2, reader.Lines("annotations").Length);
				Assert.Contains("<bookmark action=\"delete\"", reader.Command("export"));
			}
		}

		[Fact]
		public void linksOfThePageAreFollowed()
		{
			using (reader.Add("harbour-links.prc", ReadingBooks.novel().build()))
			{
				reader.Open("Harbour Lights");
				Assert.Equal(new[] { "Phone: 5550100" }, reader.Lines("link 1").Take(1));
				Assert.Equal(new[] { "Link: http://harbour.example/charts" }, reader.Lines("link 2").Take(1));
				Assert.Equal(new[] { "The page has 2 links." }, reader.Lines("link 3"));

				// The contents page links to the chapters.
				reader.Command("prev");
				string[] moved = reader.Lines("link 2");
				Assert.Matches(@"^Locations \d+-\d+ of 16", moved.Last());
				Assert.Equal("The Storm", text()[0]);

				string image = reader.Lines("link 1")[0];
				Assert.StartsWith("Image: ", image);
				Assert.Equal(ReadingBooks.picture(80, 60), File.ReadAllBytes(image.Substring(7)));
			}
		}

		[Fact]
		public void wordsAtALineEndAreHyphenatedByTheDefaultEngineOnANarrowPage()
		{
			using (reader.Add("harbour-narrow.prc", ReadingBooks.novel().build()))
			{
				reader.Open("Harbour Lights");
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
			using (reader.Add("harbour-lights.prc", File.ReadAllBytes(Path.Combine(books, "harbour-lights.prc"))))
			using (reader.Add("fruit-dictionary.prc", File.ReadAllBytes(Path.Combine(books, "fruit-dictionary.prc"))))
			{
				reader.Open("Harbour Lights");
				Assert.Equal("The Harbour", text()[0]);
				Assert.Equal(3, reader.Lines("toc").Length);
				reader.Open("Pocket Fruit Dictionary");
				Assert.Equal("cherry: a small round red or black fruit with a stone.", reader.Lines("lookup cherry").Last());
			}
		}

		[Fact]
		public void fileThatIsNoBookAndEncryptedBookAreNotOpened()
		{
			using (reader.Add("torn.prc", ReadingBooks.tornPages()))
			using (reader.Add("locked.prc", ReadingBooks.encrypted()))
			{
				Assert.Contains("Could not open \"Torn Pages\": the file is not a readable book.", reader.Open("Torn Pages"));
				Assert.Contains("Could not open \"Locked\": the book is encrypted.", reader.Open("Locked"));
				Assert.Equal(new[] { "No book is open; open one with \"open N\"." }, reader.Lines("next"));
			}
		}

		[Fact]
		public void bookWrittenByThePrcGeneratorOpensAndItsLastPageHoldsItsEnd()
		{
			// Text of two-byte characters over two records, a link to the end, and a picture.
			string path = Path.Combine(reader.Folder, "made-here.prc");
			PRCGenerator generator = new PRCGenerator(new FileConnectionPDBFactory(new FileConnectionFactory(reader.Folder)));
			int end = generator.getNewAnchor();
			int image = generator.addImage((sbyte[])(Array)ReadingBooks.picture(40, 30));
			generator.appendHtml("<html><body><p>");
			generator.appendAnchorLink(end);
			generator.appendHtml("To the end</a></p>");
			for (int i = 0; i < 80; i++)
			{
				generator.appendHtml("<p>Über die Straße, café número " + i + ": el niño y la piñata.</p>");
			}
			generator.appendAnchorLocation(end);
			generator.appendHtml("<p>The end.</p>");
			generator.appendImage(image);
			generator.appendHtml("</body></html>");
			generator.writePRC(path, "Made Here");
			reader.Command("refresh");
			using (new ReaderFixture.Added(reader, path))
			{
				Assert.StartsWith("Opened \"Made Here\"", reader.Open("Made Here")[0]);
				reader.Command("link 1");
				Assert.Equal("The end.", text()[0]);
				reader.Command("back");
				for (int turns = 0; turns < 30 && !reader.Command("next").Contains("This is the last page."); turns++)
				{
				}
				Assert.Equal("The end.", text().Last());
				Assert.EndsWith(" 100% read", reader.Lines("progress")[0]);
			}
		}
	}
}
