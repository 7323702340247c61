/*
 * Each test writes a small MOBI book with MobiLayoutBook and stores its bytes in a
 * MobiLayoutPdbFactory under a file name. It then opens the book through a BookViewManager with a
 * 480 by 800 layout and checks what drawPage puts on a MobiLayoutScreen, or what the position,
 * navigator, search, TOC, dictionary and annotation calls report. Expected positions are byte
 * offsets into the UTF-8 text, found with positionOf or Encoding.UTF8.GetByteCount, so they can be
 * compared with the positions the reader returns. Most tests use a factory of their own; the
 * dictionary and annotation tests reuse one factory to look words up or reopen the book.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using com.amazon.system.drawing.Internal;
using com.selvano.common.library.reader;
using com.selvano.common.library.reader.hyphenation;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// MOBI reading through BookViewManager on books the tests write: layout and paging, tables
	/// and images, search, table of contents, dictionary lookup, annotations and hyphenation.
	/// </summary>
	public class MobiLayoutTests
	{
		/// <summary>
		/// Wraps the body of most test books; its guide is empty, unlike the one the guide test
		/// writes with a start reference.
		/// </summary>
		private const string HEAD = "<html><head><guide></guide></head><body>";
		private const string TAIL = "</body></html>";

		private static string paragraphs(int count, string word)
		{
			StringBuilder html = new StringBuilder();
			for (int i = 1; i <= count; i++)
			{
				html.Append("<p>" + word + " " + i.ToString("D3") + " text</p>");
			}
			return html.ToString();
		}

		/// <summary>
		/// Replaces any bytes already stored under identifier, then opens them by that name. The
		/// layout size is set before openBook, and the test fails at once if the book does not open
		/// with the start-reading and first-page options.
		/// </summary>
		private static BookViewManager open(MobiLayoutPdbFactory factory, string identifier, MobiLayoutBook book)
		{
			factory.files[identifier] = book.build();
			BookViewManager view = new BookViewManager(factory, new GdiFontFactory(), new MobiLayoutImageFactory(), new MobiLayoutSecurity(), null, null);
			view.layout.setSize(480, 800);
			Assert.True(view.openBook(new BookItem(identifier, factory), new int[] { BookViewManager.OPEN_START_READING, BookViewManager.OPEN_FIRST_PAGE }));
			return view;
		}

		/// <summary>
		/// A new screen for each call, so the lines and shapes it records belong to this page
		/// alone; the test fails if drawPage returns false.
		/// </summary>
		private static MobiLayoutScreen draw(BookViewManager view)
		{
			MobiLayoutScreen screen = new MobiLayoutScreen();
			Assert.True(view.layout.drawPage(screen));
			return screen;
		}

		[Fact]
		public void firstPageIsLaidOutInLinesAndPagesComeBack()
		{
			BookViewManager view = open(new MobiLayoutPdbFactory(), "pages.prc", new MobiLayoutBook("Pages", HEAD + paragraphs(150, "Line") + TAIL));

			List<string> first = draw(view).lines();
			// Every paragraph fits on a line, so the page shows the first paragraphs in order and
			// ends before the book does.
			for (int i = 0; i < first.Count; i++)
			{
				Assert.Equal("Line " + (i + 1).ToString("D3") + " text", first[i]);
			}
			// With 150 one-line paragraphs, a count above 10 and below 150 shows that the page
			// holds many lines but not the whole book.
			Assert.True(first.Count > 10 && first.Count < 150);
			int firstBegin = view.position.getCurrentPageBeginPosition();
			Assert.True(view.navigator.isNextPagePossible());
			Assert.False(view.navigator.isPreviousPagePossible());

			// Forward, back and forward again must give the same begin position and the same lines
			// each time, so paging is repeatable in both directions.
			view.navigator.nextPage();
			List<string> second = draw(view).lines();
			Assert.Equal("Line " + (first.Count + 1).ToString("D3") + " text", second[0]);
			Assert.Equal(2, view.position.getCurrentPageNumber());
			Assert.True(view.position.getCurrentPageBeginPosition() > firstBegin);

			view.navigator.previousPage();
			Assert.Equal(firstBegin, view.position.getCurrentPageBeginPosition());
			Assert.Equal(first, draw(view).lines());

			view.navigator.nextPage();
			Assert.Equal(second, draw(view).lines());
			view.closeBook();
		}

		[Fact]
		public void bookOpensWhereItsGuideSaysTheTextStarts()
		{
			// The ten zeros hold the place of the start offset. The offset is padded to ten digits
			// as well, so replacing them keeps the length of the html, and the byte count of the
			// prefix, which includes the guide itself, stays correct.
			string html = "<html><head><guide><reference type=\"start\" title=\"Begin\" filepos=\"0000000000\" /></guide></head><body>"
				+ paragraphs(100, "Front") + "<p>Story starts</p>" + paragraphs(10, "Story") + TAIL;
			int start = Encoding.UTF8.GetByteCount(html.Substring(0, html.IndexOf("<p>Story starts")));
			BookViewManager view = open(new MobiLayoutPdbFactory(), "guide.prc", new MobiLayoutBook("Guide", html.Replace("0000000000", start.ToString("D10"))));

			Assert.Equal(start, view.position.getCurrentPageBeginPosition());
			Assert.Equal("Story starts", draw(view).lines()[0]);
			Assert.Equal("Begin", view.navigator.getGuideItems()[0].getTitle());
			// hasTOC is expected to be true here even though the book has no table of contents
			// index, only the guide.
			Assert.True(view.navigator.hasTOC());
			view.navigator.firstPage();
			Assert.Equal("Front 001 text", draw(view).lines()[0]);
			// After firstPage moves away from the start, gotoStartReading must return to the guide
			// offset.
			Assert.True(view.navigator.gotoStartReading());
			Assert.Equal(start, view.position.getCurrentPageBeginPosition());
		}

		[Fact]
		public void tableAndImageAreLaidOut()
		{
			// A plain PalmDoc book read before, whose old header allows inline tables only, leaves
			// the tables of other books as they are.
			MobiLayoutPdbFactory old = new MobiLayoutPdbFactory();
			old.files["old"] = new MobiLayoutBook("old", "<html><body><p>Old.</p></body></html>") { encoding = MobiLayoutBook.PLAIN_TEXT }.build();
			// The parser object is not kept; only parsing the old book before the new one is
			// opened matters to the test.
			new com.selvano.common.parser.HTMLEBookParser(new com.selvano.common.library.reader.bookreader.EBook("old", old, null));
			MobiLayoutBook book = new MobiLayoutBook("Table", HEAD + "<p>Before the table</p><table border=\"1\"><tr><td>North</td><td>South</td></tr>"
				+ "<tr><td>East</td><td>West</td></tr></table><p>Picture</p><img recindex=\"00001\"><p>After</p>" + TAIL);
			// A blank 40 by 30 PNG becomes the book's only image, which the img tag names by
			// recindex 00001.
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(40, 30))
			using (MemoryStream png = new MemoryStream())
			{
				bitmap.Save(png, ImageFormat.Png);
				book.addImage(png.ToArray());
			}
			BookViewManager view = open(new MobiLayoutPdbFactory(), "table.prc", book);

			MobiLayoutScreen screen = draw(view);
			List<string> lines = screen.lines();
			Assert.Equal("Before the table", lines[0]);
			Assert.Contains("North South", lines);
			Assert.Contains("East West", lines);
			Assert.True(lines.IndexOf("North South") < lines.IndexOf("East West"));
			// The cells of a row are side by side and the table has its borders.
			KeyValuePair<string, int[]> north = screen.texts.First(t => t.Key == "North");
			KeyValuePair<string, int[]> south = screen.texts.First(t => t.Key == "South");
			// Value[0] is compared as the horizontal position, so South must be drawn to the right
			// of North on the same row.
			Assert.True(south.Value[0] > north.Value[0]);
			Assert.NotEmpty(screen.rectangles);
			// The image is drawn at its size below the text before it.
			Assert.Single(screen.images);
			Assert.Equal(40, screen.images[0][2]);
			Assert.Equal(30, screen.images[0][3]);
			int pictureY = screen.texts.First(t => t.Key == "Picture").Value[1];
			// The image's vertical position must be below that of the Picture paragraph before it.
			Assert.True(screen.images[0][1] > pictureY);
		}

		[Fact]
		public void cellSpanningTwoColumnsSharesTheirWidth()
		{
			// The rows below have cells of their own in the spanned columns, so the spanning cell
			// does not set the width of its first column alone.
			BookViewManager view = open(new MobiLayoutPdbFactory(), "span.prc", new MobiLayoutBook("Span", HEAD + "<table border=\"1\"><tr><td>A</td><td>B</td>"
				+ "<td colspan=\"2\">Spanning heading text</td></tr><tr><td>1</td><td>2</td><td>3</td><td>4</td></tr></table>" + TAIL));

			MobiLayoutScreen screen = draw(view);
			// text[0] + text[2] is the right edge of the last word of the spanning cell. Cell 4 in
			// the fourth column has to start left of that edge, which only holds if the heading
			// spreads over columns three and four instead of widening column three alone.
			int[] text = screen.texts.First(t => t.Key.Trim() == "text").Value;
			Assert.True(screen.texts.First(t => t.Key.Trim() == "4").Value[0] < text[0] + text[2]);
		}

		/// <summary>
		/// Records the links the reader hands to the application.
		/// </summary>
		private class Commands : ApplicationCommands
		{
			/// <summary>
			/// Keeps external links and phone numbers in the order they were handed over, phone
			/// numbers behind "tel "; the other callbacks do nothing.
			/// </summary>
			internal readonly List<string> opened = new List<string>();

			public void buyBook(BookItem book, string fallBackURL)
			{
			}

			public void drawTableNavigation(com.amazon.system.drawing.Graphics graphics, int direction, bool selected)
			{
			}

			public void makePhoneCall(string phoneNumber)
			{
				opened.Add("tel " + phoneNumber);
			}

			public bool onTableNavigation(int x, int y, int direction)
			{
				return false;
			}

			public void openAnnotation(AnnotationItem annotation)
			{
			}

			public void openExternalLink(string url)
			{
				opened.Add(url);
			}

			public void openImage(sbyte[] data)
			{
			}

			public void openIndex(IndexDescriptor index)
			{
			}

			public void refreshBookScreen()
			{
			}

			public void showMarketingBookDetails(BookItem book, string fallBackURL)
			{
			}

			public void toolTip(string text)
			{
			}
		}

		[Fact]
		public void linksOfThePageAreSelectedAndFollowed()
		{
			// The filepos placeholder is filled in the same way as in the guide test. The hundred
			// paragraphs before the target put it beyond the first page, so following the link has
			// to move the view.
			string html = HEAD + "<p>Go to <a filepos=\"0000000000\">the end</a> now</p><p>Visit <a href=\"http://site.example/page\">the site</a></p>"
				+ paragraphs(100, "Line") + "<p>Target paragraph</p>" + TAIL;
			int target = Encoding.UTF8.GetByteCount(html.Substring(0, html.IndexOf("<p>Target")));
			MobiLayoutBook book = new MobiLayoutBook("Links", html.Replace("0000000000", target.ToString("D10")));
			BookViewManager view = open(new MobiLayoutPdbFactory(), "links.prc", book);
			Commands commands = new Commands();
			view.setApplicationCommands(commands);

			// The internal link comes first on the page, so it is selected first, and selectNext
			// reaches the external link.
			Assert.True(view.objectSelection.selectFirstObject());
			Assert.Equal(BookViewManager.ObjectSelection.LINK, view.objectSelection.getType());
			Assert.Equal("the end", view.objectSelection.getSelectedText());
			Assert.True(view.objectSelection.selectNext());
			Assert.Equal(BookViewManager.ObjectSelection.EXTERNAL_LINK, view.objectSelection.getType());
			Assert.True(view.objectSelection.performAction());
			Assert.Equal(new List<string> { "http://site.example/page" }, commands.opened);

			// Selecting the first object again picks the internal link; performing it jumps to the
			// target, and back returns to the page holding the link.
			Assert.True(view.objectSelection.selectFirstObject());
			Assert.True(view.objectSelection.performAction());
			Assert.Equal(target, view.position.getCurrentPageBeginPosition());
			Assert.Equal("Target paragraph", draw(view).lines()[0]);
			Assert.True(view.navigator.back());
			Assert.Equal("Go to the end now", draw(view).lines()[0]);
		}

		/// <summary>
		/// Records what a search reports.
		/// </summary>
		private class Events : SearchEvents
		{
			/// <summary>
			/// closed stays null until close is called, so a search that never closed can be told
			/// apart from one that closed with nothing found.
			/// </summary>
			internal readonly List<FoundItem> items = new List<FoundItem>();
			internal bool? closed;

			public void close(bool found)
			{
				closed = found;
			}

			public void found(FoundItem item)
			{
				items.Add(item);
			}

			public void init(int currentProgression, int maxProgression)
			{
			}

			/// <summary>
			/// Never asks to stop, so each search runs over the rest of the book.
			/// </summary>
			public bool mustStop()
			{
				return false;
			}

			public void setPogression(int currentProgression)
			{
			}
		}

		/// <summary>
		/// The search runs on its own thread. Joining it with a 20 second limit fails the test on a
		/// hang, and makes sure every callback has run before the events are read.
		/// </summary>
		private static Events search(BookViewManager view, string word, int mode)
		{
			Events events = new Events();
			System.Threading.Thread thread = view.search.asyncSearch(events, word, mode);
			Assert.True(thread.Join(20000));
			return events;
		}

		[Fact]
		public void searchFindsEachOccurrenceInOrderThenNone()
		{
			// The three occurrences differ in case and markup, and 60 paragraphs between them keep
			// each one on a different page.
			string html = HEAD + paragraphs(60, "Line") + "<p>A needle here</p>" + paragraphs(60, "More") + "<p>Second <b>needle</b></p>"
				+ paragraphs(60, "Last") + "<p>Needle at the end</p>" + TAIL;
			MobiLayoutBook book = new MobiLayoutBook("Search", html);
			BookViewManager view = open(new MobiLayoutPdbFactory(), "search.prc", book);

			int previous = -1;
			foreach (string occurrence in new string[] { "needle here", "needle</b>", "Needle at the end" })
			{
				Events events = search(view, "needle", BookViewManager.Search.SEARCH_OPTION_NEXT);
				Assert.Equal(true, events.closed);
				Assert.Single(events.items);
				int found = events.items[0].getBeginPosition();
				// positionOf finds the bytes of each occurrence, including the capitalized last
				// one, so the default search ignores case. The end is 6 bytes on because "needle"
				// has six letters.
				Assert.Equal(book.positionOf(occurrence), found);
				Assert.Equal(found + 6, events.items[0].getEndPosition());
				Assert.True(found > previous);
				previous = found;
				// The view goes to the occurrence: the page starts at it and ends after it.
				Assert.InRange(view.position.getCurrentPageBeginPosition(), found - 6, found + 6);
				Assert.True(found < view.position.getCurrentPosition());
			}
			// A fourth search from the last occurrence finds nothing and closes with false.
			Events after = search(view, "needle", BookViewManager.Search.SEARCH_OPTION_NEXT);
			Assert.Equal(false, after.closed);
			Assert.Empty(after.items);

			view.navigator.firstPage();
			// A missing word reports nothing, and the view stays on the first page.
			Events absent = search(view, "haystack", BookViewManager.Search.SEARCH_OPTION_FIRST);
			Assert.Equal(false, absent.closed);
			Assert.Empty(absent.items);
			Assert.Equal("Line 001 text", draw(view).lines()[0]);
		}

		[Fact]
		public void searchMatchesCaseAndWholeWordsOnlyWhenAsked()
		{
			// "Needles" matches by default, since case is ignored and the match may lie inside a
			// longer word. Matching case skips it and finds "needles", while whole words skips
			// both and finds "Needle". firstPage before each later search starts it from the top
			// again.
			MobiLayoutBook book = new MobiLayoutBook("Modes", HEAD + "<p>Needles first</p><p>then needles</p><p>last Needle</p>" + TAIL);
			BookViewManager view = open(new MobiLayoutPdbFactory(), "modes.prc", book);

			Events anyCase = search(view, "needle", BookViewManager.Search.SEARCH_OPTION_FIRST);
			Assert.Equal(book.positionOf("Needles first"), anyCase.items[0].getBeginPosition());

			view.navigator.firstPage();
			Events matchCase = search(view, "needle", BookViewManager.Search.SEARCH_OPTION_FIRST | BookViewManager.Search.SEARCH_MATCH_CASE);
			Assert.Equal(book.positionOf("needles</p>"), matchCase.items[0].getBeginPosition());

			view.navigator.firstPage();
			Events wholeWord = search(view, "needle", BookViewManager.Search.SEARCH_OPTION_FIRST | BookViewManager.Search.SEARCH_WHOLE_WORD);
			int word = book.positionOf("Needle</p>");
			Assert.Equal(word, wholeWord.items[0].getBeginPosition());
			Assert.Equal(word + 6, wholeWord.items[0].getEndPosition());
		}

		[Fact]
		public void tocFromTheIndexListsItsEntriesAndOpensASection()
		{
			string html = HEAD + "<p>Chapter One</p>" + paragraphs(80, "One") + "<p>Chapter Two</p>" + paragraphs(10, "Two")
				+ "<p>Section Two A</p>" + paragraphs(80, "TwoA") + "<p>Chapter Three</p>" + paragraphs(20, "Three") + TAIL;
			MobiLayoutBook book = new MobiLayoutBook("Contents", html);
			// Each position is that of the paragraph's opening tag; the length of 100 is the same
			// for every entry.
			book.addTocEntry("Chapter One", book.positionOf("<p>Chapter One"), 100, 0, -1);
			book.addTocEntry("Chapter Two", book.positionOf("<p>Chapter Two"), 100, 0, -1);
			// Parent 1 is the second entry added, Chapter Two, so this section becomes its child
			// at level 1.
			book.addTocEntry("Section Two A", book.positionOf("<p>Section Two A"), 100, 1, 1);
			book.addTocEntry("Chapter Three", book.positionOf("<p>Chapter Three"), 100, 0, -1);
			BookViewManager view = open(new MobiLayoutPdbFactory(), "toc.prc", book);

			TOC toc = view.getTOC();
			Assert.NotNull(toc);
			TOCItem one = toc.getFirstTocSection();
			Assert.Equal("Chapter One", one.getTitle());
			TOCItem two = toc.getNextSibling(one);
			Assert.Equal("Chapter Two", two.getTitle());
			Assert.False(toc.isLeaf(two));
			TOCItem section = toc.getFirstChild(two);
			Assert.Equal("Section Two A", section.getTitle());
			Assert.Equal(1, section.getLevel());
			Assert.Equal("Chapter Two", toc.getParent(section).getTitle());
			// getNext walks in document order into the next chapter, which is also the next
			// sibling of Chapter Two; the last entry has no next.
			TOCItem three = toc.getNext(section);
			Assert.Equal("Chapter Three", three.getTitle());
			Assert.Equal(three, toc.getNextSibling(two));
			Assert.Null(toc.getNext(three));

			view.openTOCSection(three);
			Assert.Equal(three.getStartPosition(), view.position.getCurrentPageBeginPosition());
			Assert.Equal("Chapter Three", draw(view).lines()[0]);
			Assert.Equal("Chapter Three", view.position.getCurrentSection().getTitle());
			// The previous section is the entry just before in document order, Section Two A, not
			// the previous chapter.
			Assert.Equal("Section Two A", view.position.getPreviousSection().getTitle());

			// The jump is kept in the history, so back returns to the first page.
			Assert.True(view.navigator.back());
			Assert.Equal("Chapter One", draw(view).lines()[0]);
		}

		[Fact]
		public void wordLookedUpInTheDictionaryIndexLeadsToItsEntry()
		{
			string html = HEAD + "<p>apple: a round fruit</p><p>banana: a long fruit</p><p>cherry: a small red fruit</p>" + TAIL;
			MobiLayoutBook book = new MobiLayoutBook("Fruits", html);
			foreach (string word in new string[] { "apple", "banana", "cherry" })
			{
				// Headwords are added in alphabetical order, as the builder requires, each
				// pointing at the opening tag of its paragraph with a length of 20.
				book.addDictionaryEntry(word, book.positionOf("<p>" + word), 20);
			}
			MobiLayoutPdbFactory factory = new MobiLayoutPdbFactory();
			BookViewManager view = open(factory, "fruits.prc", book);
			// The BookManager shares the view's factory, so it can find the dictionary book stored
			// there.
			BookManager books = new BookManager(factory);

			IndexItem[] found = view.wordSelection.lookup(books, "cherry");
			Assert.Single(found);
			Assert.Equal("cherry", found[0].getTitle());
			Assert.Equal(IndexItem.MATCH_CANONIZATION, found[0].getMatchType());
			Assert.Equal("Fruits", found[0].getDicTitle());
			view.open(found[0]);
			Assert.Equal(book.positionOf("<p>cherry"), view.position.getCurrentPageBeginPosition());
			Assert.Equal("cherry: a small red fruit", draw(view).lines()[0]);

			Assert.Empty(books.lookup("durian", 9));
			Assert.Equal("apple", books.lookup("apple", 9)[0].getTitle());
		}

		[Fact]
		public void bookmarkAndNoteSavedInTheSettingsFileAreReadBack()
		{
			MobiLayoutPdbFactory factory = new MobiLayoutPdbFactory();
			MobiLayoutBook book = new MobiLayoutBook("Notes", HEAD + paragraphs(100, "Line") + TAIL);
			BookViewManager view = open(factory, "notes.prc", book);
			view.navigator.nextPage();
			int secondPage = view.position.getCurrentPageBeginPosition();

			// The bookmark is taken on the second page, whose first line starts with "Line".
			AnnotationItem bookmark = view.annotations.addBookmark();
			Assert.NotNull(bookmark);
			Assert.StartsWith("Line", bookmark.getTitle());
			string firstLine = draw(view).lines()[0];
			// The first word selected is "Line"; moving right selects the number that follows it
			// on the first line, and the note is attached to that number.
			Assert.True(view.wordSelection.start());
			Assert.Equal("Line", view.wordSelection.getContent());
			Assert.True(view.wordSelection.selectNext(BookViewManager.WordSelection.RIGHT));
			Assert.Equal(firstLine.Split(' ')[1], view.wordSelection.getContent());
			AnnotationItem note = view.wordSelection.annotateSelection("remember this");
			Assert.NotNull(note);
			view.closeBook();

			// A new view on the same factory reads the settings saved at closeBook and reopens at
			// the last page read.
			BookViewManager reopened = new BookViewManager(factory, new GdiFontFactory(), new MobiLayoutImageFactory(), new MobiLayoutSecurity(), null, null);
			reopened.layout.setSize(480, 800);
			Assert.True(reopened.openBook(new BookItem("notes.prc", factory), new int[] { BookViewManager.OPEN_LAST_PAGE_READ }));
			Assert.Equal(secondPage, reopened.position.getCurrentPageBeginPosition());
			AnnotationItem[] all = reopened.annotations.getAll();
			Assert.Equal(2, all.Length);
			AnnotationItem savedBookmark = all.First(a => a.getType() == AnnotationItem.TYPE_BOOKMARK);
			Assert.Equal(secondPage, savedBookmark.getBeginPosition());
			Assert.Equal(bookmark.getTitle(), savedBookmark.getTitle());
			AnnotationItem savedNote = all.First(a => a.getType() == AnnotationItem.TYPE_NOTE);
			Assert.Equal("remember this", savedNote.getTitle());
			Assert.Equal(note.getBeginPosition(), savedNote.getBeginPosition());
			// Both the bookmark and the note lie on the reopened page.
			Assert.Equal(2, reopened.annotations.getCurrentPageAnnotations().Length);
		}

		[Fact]
		public void annotationWithoutItsPageStateIsRefusedAndLeavesThoseItOverlaps()
		{
			// Two annotations are stored with page state; note 5 to 25 overlaps the kept note at
			// 10 to 20, and highlight 25 to 45 overlaps the kept highlight at 30 to 40.
			MBPFile settings = new MBPFile(new MobiLayoutPdbFactory(), "kept.prc", "KEPT", 7);
			sbyte[] page = { 1, 2, 3 };
			Assert.NotNull(settings.addNote(10, 20, 10, 1, "words", "kept note", page));
			Assert.NotNull(settings.addHighlight(30, 40, 30, 1, "kept highlight", page, 0xFFFF00));

			Assert.Null(settings.addNote(5, 25, 5, 1, "new note", "text", null));
			Assert.Null(settings.addHighlight(25, 45, 25, 1, "new highlight", null, 0xFFFF00));
			// The titles are sorted, so the check does not depend on the order getAll returns them
			// in.
			Assert.Equal(new[] { "kept highlight", "kept note" }, settings.getAll().Select(a => a.getTitle()).OrderBy(t => t));
		}

		[Fact]
		public void wordWiderThanALineIsCutWithHyphens()
		{
			// Thirty copies of ten letters make a 300-letter word, which cannot fit after "Start"
			// on a 480 pixel line.
			string word = string.Concat(Enumerable.Repeat("abcdefghij", 30));
			BookViewManager view = open(new MobiLayoutPdbFactory(), "long.prc", new MobiLayoutBook("Long", HEAD + "<p>Start " + word + "</p><p>Next</p>" + TAIL));

			List<string> lines = draw(view).lines();
			Assert.Equal("Start", lines[0]);
			int next = lines.IndexOf("Next");
			// "Next" at index 3 or later means the word took at least two lines.
			Assert.True(next >= 3);
			StringBuilder joined = new StringBuilder();
			for (int i = 1; i < next; i++)
			{
				// The word is drawn in pieces; every line but the last ends with the hyphen of the
				// default engine.
				string line = lines[i].Replace(" ", "");
				Assert.Equal(i < next - 1, line.EndsWith("-"));
				joined.Append(line.TrimEnd('-'));
			}
			// Joining the pieces without their hyphens must give back the whole word, with no
			// letter lost or repeated.
			Assert.Equal(word, joined.ToString());
		}

		[Fact]
		public void longWordIsHyphenatedByTheDefaultEngine()
		{
			HyphenationEngine engine = new HyphenationManager().getHyphenationEngine(LanguageCodes.LID_ENGLISH);
			Assert.IsType<DefaultHyphenationEngine>(engine);
			Assert.Equal("-", engine.getHyphenSymbol());
			Assert.Equal("ex-traor-di-na-ri-ly", engine.hyphenate("extraordinarily").toString("-"));
			Assert.Equal("wea-ther", engine.hyphenate("weather").toString("-"));
			// A word with no hyphenation points is left whole.
			Assert.Empty(engine.hyphenate("strength").getHyphenationPoints());
		}
	}
}
