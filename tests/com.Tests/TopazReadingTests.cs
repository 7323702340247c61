/*
 * Tests the reader end to end on Topaz books built by TopazReadingBook.Write. Each test adds its
 * book file to the shared ReaderFixture in a using block, opens it by title and runs typed
 * commands, comparing the lines printed. onBook reaches the open IBookDocument directly on the
 * program's thread for what no command shows. The fixture outlives each test, so state such as the
 * last-page-read override is set back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using com.amazon.foundation.Internal;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.sample;
using com.amazon.kcp.testing;
using com.amazon.system;
using com.amazon.system.util.Internal;
using com.amazon.winphone.util;
using com.Tests.TopazReading;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// Reading a Topaz book in the program, with its typed commands on the program's classes as Main
	/// joins them: opening at the last page read and closing, paging, the contents page, the page
	/// as a picture, bookmarks, links, the testing drivers, and the books it refuses.
	/// </summary>
	public class TopazReadingTests : IClassFixture<ReaderFixture>
	{
		/// <summary>
		/// Status lines printed after a page turn: the book has three locations, one a page.
		/// gotoTOC below reports progress 100, the same as the third page.
		/// </summary>
		private const string FIRST_PAGE = "Locations 1-1 of 3, 15% read";
		private const string SECOND_PAGE = "Locations 2-2 of 3, 63% read";
		private const string CONTENTS_PAGE = "Locations 3-3 of 3, 100% read";

		/// <summary>
		/// IClassFixture gives every test of the class the same instance, so books and settings
		/// left by one test can reach the next.
		/// </summary>
		private readonly ReaderFixture reader;

		public TopazReadingTests(ReaderFixture reader)
		{
			this.reader = reader;
			// The program's utilities, which the worker of a Topaz document takes from
			// SynchronizationUtilities: other tests of the process may have put their own there.
			SynchronizationUtilities.setUtilities(new EventThreadUtilities());
		}

		/// <summary>
		/// Runs work on the program's thread with the book open in the reader.
		/// </summary>
		private static T onBook<T>(Func<IBookDocument, T> work)
		{
			// Send runs the delegate on the program's thread and waits for it, so result is
			// assigned before it is returned. When no book is open the document passed in is null,
			// which the refusal tests assert.
			T result = default(T);
			SynchronizationContextUtilities.Instance.Context.Send(state => result = work(SampleApplicationController.getInstance(null, null, null, null, null, null, null, null, null, null, null, null, null).reader().getCurrentBook()), null);
			return result;
		}

		[Fact]
		public void bookOpensAtTheLastPageReadThatCloseSavesElseAtItsFirstPage()
		{
			// A null PID writes an unencrypted book; the "TZPID042" book at 249 is refused.
			using (ReaderFixture.Added book = reader.Add("topaz-open.tpz", TopazReadingBook.Write(null)))
			{
				Assert.Equal(new[] { "Opened \"Topaz Reading\" by Tess Topaz.", FIRST_PAGE }, reader.Open("Topaz Reading"));
				Assert.Equal(new[] { SECOND_PAGE }, reader.Lines("next"));
				Assert.Equal(new[] { "Closed \"Topaz Reading\"; its last page read is saved." }, reader.Lines("close"));
				// Closing writes the book's settings file, which holds the saved last page read.
				Assert.True(File.Exists(book.settings()));

				// Reopening lands on the second page, the one that was showing at close.
				Assert.Equal(SECOND_PAGE, reader.Open("Topaz Reading")[1]);
				reader.Command("close");
				// The override makes the open ignore the saved page; it is set back to OFF in
				// finally so later tests, and the check at 238, find it off.
				BookTesting.setLPROverride(BookTesting.LPR_OVERRIDE_GO_TO_BEGINNING);
				try
				{
					Assert.Equal(FIRST_PAGE, reader.Open("Topaz Reading")[1]);
				}
				finally
				{
					BookTesting.setLPROverride(BookTesting.LPR_OVERRIDE_OFF);
				}
			}
		}

		[Fact]
		public void pagesTurnToTheEndsOfTheBookWhichGoesToItsContentsPageAndToPositions()
		{
			using (reader.Add("topaz-pages.tpz", TopazReadingBook.Write(null)))
			{
				reader.Open("Topaz Reading");
				// At the first page "prev" prints a message in place of a status line and the page
				// does not change; "next" at the end does the same.
				Assert.Equal(new[] { "This is the first page." }, reader.Lines("prev"));
				Assert.Equal(new[] { SECOND_PAGE }, reader.Lines("next"));
				Assert.Equal(new[] { CONTENTS_PAGE }, reader.Lines("next"));
				Assert.Equal(new[] { "This is the last page." }, reader.Lines("next"));
				// Going back to the second page shows the refused "next" did not move past the
				// last page.
				Assert.Equal(new[] { SECOND_PAGE }, reader.Lines("prev"));

				// The contents page is the one the metadata names; going there can be undone.
				Assert.True(onBook(document => document.getNavigator().hasTOC()));
				// gotoTOC and getProgress run on the document itself; 100 matches the contents
				// page's status.
				Assert.Equal(100, onBook(document =>
				{
					document.getNavigator().gotoTOC();
					return document.getNavigator().getProgress();
				}));
				// "back" undoes the jump to the contents page, returning to where reading was.
				Assert.Equal(new[] { SECOND_PAGE }, reader.Lines("back"));
				Assert.Equal(15, onBook(document =>
				{
					// A position three past the first page's first id is expected to report the
					// first page's 15%.
					document.getNavigator().gotoPosition(TopazReadingBook.PAGE1_FIRST_ID + 3);
					return document.getNavigator().getProgress();
				}));
			}
		}

		[Fact]
		public void thePageIsSavedAsAPictureWithItsLinksInTheirColour()
		{
			using (reader.Add("topaz-page.tpz", TopazReadingBook.Write(null)))
			{
				reader.Open("Topaz Reading");
				reader.Command("next");
				string file = Path.Combine(reader.Folder, "topaz-page.png");
				Assert.Equal(new[] { "Saved the page in " + file + "." }, reader.Lines("page " + file));
				// Masking off the alpha byte makes the colour comparable with the pixels masked
				// the same way at 120.
				int linkColour = onBook(document => document.getDisplay().getLinkColor()) & 0xFFFFFF;
				int ink = 0, links = 0, background = 0;
				using (Bitmap page = new Bitmap(file))
				{
					// The saved picture is the reader's 480 by 800 screen.
					Assert.Equal(new Size(480, 800), page.Size);
					for (int y = 0; y < page.Height; y++)
					{
						for (int x = 0; x < page.Width; x++)
						{
							int rgb = page.GetPixel(x, y).ToArgb() & 0xFFFFFF;
							ink += rgb == 0 ? 1 : 0;
							links += rgb == linkColour ? 1 : 0;
							background += rgb == 0xFFFFFF ? 1 : 0;
						}
					}
				}
				// The file is deleted before the asserts, so a failing count still leaves no
				// picture behind.
				File.Delete(file);
				Assert.True(ink > 200, ink + " pixels of text");
				Assert.True(links > 200, links + " pixels of links");
				// More than nine tenths of 480 × 800 = 384,000, that is over 345,600 white pixels.
				Assert.True(background > 480 * 800 * 9 / 10, background + " pixels of background");
			}
		}

		[Fact]
		public void bookmarksAreListedAndKeptInTheSettingsFile()
		{
			using (reader.Add("topaz-bookmark.tpz", TopazReadingBook.Write(null)))
			{
				reader.Open("Topaz Reading");
				Assert.Equal(new[] { "The book has no annotations." }, reader.Lines("annotations"));
				// "bookmark" toggles: on a location without one it adds, on the same location
				// again at 147 it removes.
				Assert.Equal(new[] { "Bookmark added." }, reader.Lines("bookmark"));
				Assert.Equal(new[] { "1. bookmark at location 1: " }, reader.Lines("annotations"));
				reader.Command("close");

				reader.Open("Topaz Reading");
				// The bookmark is still listed after close and reopen, so it was kept in the
				// settings file.
				Assert.Equal(new[] { "1. bookmark at location 1: " }, reader.Lines("annotations"));
				Assert.Equal(new[] { "Bookmark removed." }, reader.Lines("bookmark"));
				Assert.Equal(new[] { "The book has no annotations." }, reader.Lines("annotations"));
			}
		}

		/// <summary>
		/// Records the links the document hands to the application.
		/// </summary>
		private class LinkCommands : com.selvano.common.library.reader.ApplicationCommands
		{
			/// <summary>
			/// Only openExternalLink records anything; the other members are empty so the class can
			/// stand in as the document's application commands.
			/// </summary>
			internal readonly List<string> links = new List<string>();

			public void openExternalLink(string url) { links.Add(url); }
			public void buyBook(com.selvano.common.library.reader.BookItem book, string fallBackURL) { }
			public void drawTableNavigation(com.amazon.system.drawing.Graphics graphics, int direction, bool selected) { }
			public void makePhoneCall(string phoneNumber) { }
			public bool onTableNavigation(int x, int y, int direction) { return false; }
			public void openAnnotation(com.selvano.common.library.reader.AnnotationItem annotation) { }
			public void openImage(sbyte[] data) { }
			public void openIndex(com.selvano.common.library.reader.IndexDescriptor index) { }
			public void refreshBookScreen() { }
			public void showMarketingBookDetails(com.selvano.common.library.reader.BookItem book, string fallBackURL) { }
			public void toolTip(string text) { }
		}

		/// <summary>
		/// A link inside the book goes there; the store's anchors raise the details and buy events,
		/// on the program's thread; any other link goes to the application's commands.
		/// </summary>
		[Fact]
		public void linksGoInTheBookToTheStoreOrToTheApplication()
		{
			using (reader.Add("topaz-links.tpz", TopazReadingBook.Write(null)))
			{
				reader.Open("Topaz Reading");
				// The first page has no links, so "link 1" only reports the count.
				Assert.Equal(new[] { "The page has 0 links." }, reader.Lines("link 1"));
				reader.Command("next");
				List<string> events = new List<string>();
				LinkCommands commands = new LinkCommands();
				onBook(document =>
				{
					// The thread id is read inside onBook, so it is the program's thread; each
					// event callback prints True only when raised on that same thread.
					int thread = SynchronizationContextUtilities.Instance.UxThreadId;
					document.getShowBookDetailsEvent().register(new GenericCallback(new EventProviderCallback(() => events.Add("details " + (System.Threading.Thread.CurrentThread.ManagedThreadId == thread)))));
					document.getShowBookBuyEvent().register(new GenericCallback(new EventProviderCallback(() => events.Add("buy " + (System.Threading.Thread.CurrentThread.ManagedThreadId == thread)))));
					document.setApplicationCommands(commands);
					// The value is ignored; onBook needs work to return something.
					return 0;
				});
				Assert.Equal(new[] { "The book asks for its details page in the store.", SECOND_PAGE }, reader.Lines("link 1"));
				Assert.Equal(new[] { "The book asks to be bought in the store.", SECOND_PAGE }, reader.Lines("link 2"));
				Assert.Equal(new[] { "details True", "buy True" }, events);
				// The store's anchors raise events only; nothing reaches openExternalLink.
				Assert.Empty(commands.links);
				// Link 3 hands OTHER_URL to the application's commands and the page does not
				// change.
				Assert.Equal(new[] { SECOND_PAGE }, reader.Lines("link 3"));
				Assert.Equal(new[] { TopazReadingBook.OTHER_URL }, commands.links);
				// Asking for link 4 of a page with three links prints the count in place of
				// following one.
				Assert.Equal(new[] { "The page has 3 links." }, reader.Lines("link 4"));

				reader.Command("next");
				// On the contents page link 2 leads to the second page and link 1 at 205 to the
				// first.
				Assert.Equal(new[] { SECOND_PAGE }, reader.Lines("link 2"));
				Assert.Equal(new[] { CONTENTS_PAGE }, reader.Lines("back"));
				Assert.Equal(new[] { FIRST_PAGE }, reader.Lines("link 1"));
			}
		}

		/// <summary>
		/// A reader driver pages through the open book to its end and closes it; a library driver
		/// does so for every Topaz book, twice each, from the start (the second time at font size 5),
		/// and the jumping drivers jump once they have turned ten pages.
		/// </summary>
		[Fact]
		public void testingDriversPageThroughTheTopazBooksToTheirEnd()
		{
			using (reader.Add("topaz-drive.tpz", TopazReadingBook.Write(null)))
			using (reader.Add("topaz-long.tpz", TopazReadingBook.Write(null, 12, "Topaz Long Read")))
			{
				// An unknown driver name prints the list of driver names.
				Assert.StartsWith("Give the name of a driver: ReaderPagingTestDriver, ", reader.Lines("drive nothing")[0]);
				Assert.Equal(new[] { "No book is open; open one with \"open N\"." }, reader.Lines("drive ReaderPagingTestDriver"));
				reader.Open("Topaz Reading");
				Assert.Equal(new[] { "Next page: locations 2-2 of 3, 63%.", "Next page: locations 3-3 of 3, 100%.", "The last page is reached.", "Closed \"Topaz Reading\"." },
					reader.Lines("drive ReaderPagingTestDriver"));
				reader.Open("Topaz Long Read");
				string[] one = reader.Lines("drive ReaderPageAndJumpTestDriver");
				Assert.Equal(10, one.TakeWhile(l => l.StartsWith("Next page: ")).Count());
				Assert.StartsWith("Jump to location ", one[10]);
				Assert.Equal(10, one.Skip(11).TakeWhile(l => l.StartsWith("Next page: ")).Count());
				Assert.Equal(new[] { "Closed \"Topaz Long Read\"." }, one.Skip(21));

				string[] all = reader.Lines("drive LibraryPageAllTopazBooksTestDriver");
				// Two books run twice each give four opens, every one from locations 1-1.
				Assert.Equal(4, all.Count(l => l.StartsWith("Opened \"Topaz ") && l.Contains(" at locations 1-1 of ")));
				Assert.Equal(2, all.Count(l => l.StartsWith("Font size 5: ")));
				Assert.Equal(4, all.Count(l => l == "The last page is reached."));
				Assert.Equal(4, all.Count(l => l.StartsWith("Closed \"Topaz ")));
				// The three-location book turns 2 pages a run, twice; the long book turns 14 a
				// run, twice: 2 + 2 + 28 = 32.
				Assert.Equal(2 + 2 + 2 * 14, all.Count(l => l.StartsWith("Next page: ")));
				// The library driver leaves the last-page-read override off once it ends.
				Assert.Equal(BookTesting.LPR_OVERRIDE_OFF, BookTesting.getLPROverride());

				string[] jumps = reader.Lines("drive LibraryPageAndJumpTopazBooksTestDriver");
				// Jumps come only after ten turns, so only the long book's two runs jump; the
				// short book turns just two pages.
				Assert.Equal(2, jumps.Count(l => l.StartsWith("Jump to location ")));
				Assert.Equal(4, jumps.Count(l => l.StartsWith("Closed \"Topaz ")));
			}
		}

		[Fact]
		public void anEncryptedBookThatNoPidOfTheDeviceOpensIsRefused()
		{
			using (ReaderFixture.Added book = reader.Add("topaz-locked.tpz", TopazReadingBook.Write("TZPID042")))
			{
				string[] opened = reader.Open("Topaz Reading");
				Assert.Equal("Could not open \"Topaz Reading\": the book is encrypted.", opened.Last());
				// No document is current after the refusal.
				Assert.Null(onBook(document => document));
				// A refused book gets no settings file.
				Assert.False(File.Exists(book.settings()));
			}
		}

		[Fact]
		public void aTruncatedBookIsNotOpenedOrNotListed()
		{
			byte[] whole = TopazReadingBook.Write(null);
			// Dropping the last 200 bytes keeps the book in the library but makes it fail to open.
			using (reader.Add("topaz-cut.tpz", whole.Take(whole.Length - 200).ToArray()))
			{
				Assert.Equal("Could not open \"Topaz Reading\": the file is not a readable book.", reader.Open("Topaz Reading").Last());
				Assert.Null(onBook(document => document));
			}
			// The library listing is taken before adding a 40-byte file, which is not listed, so
			// the listing stays the same.
			string before = reader.Command("library");
			using (reader.Add("topaz-header.tpz", whole.Take(40).ToArray()))
			{
				Assert.Equal(before, reader.Command("library"));
			}
		}
	}
}
