using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.library.models;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.drawing.Internal;
using com.amazon.system.io.Internal;
using com.selvano.common.library.reader;
using SD = System.Drawing;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// The reading commands: a book of the library is opened in the reader controller, and each
	/// command goes to the open document, its navigator, display and annotations manager, or, for
	/// what only a MOBI book offers (search, dictionary lookup, table of contents, notes and
	/// highlights), to the BookViewManager the document reads it through.
	/// </summary>
	public partial class ReaderProgram
	{
		// The size the MOBI book items lay their pages out at.
		private const int PAGE_WIDTH = 480;
		private const int PAGE_HEIGHT = 800;
		private const int SEARCH_TIMEOUT = 60000;
		// The space the layout leaves between paragraphs, more than between the lines of one.
		private const int PARAGRAPH_SPACING = 5;

		// The expression and mode of the last search, for "search next" and "search prev".
		private string searchExpression;
		private int searchMode;

		private void registerReadingCommands()
		{
			commands["open"] = open;
			commands["close"] = close;
			commands["next"] = argument => move(n => n.isNextPageAvailable(), n => n.nextPage(), "This is the last page.");
			commands["prev"] = argument => move(n => n.isPreviousPageAvailable(), n => n.previousPage(), "This is the first page.");
			commands["goto"] = gotoPosition;
			commands["cover"] = argument => move(n => n.hasCoverPage(), n => n.gotoCover(), "The book has no cover.");
			commands["start"] = argument => move(n => true, n => n.gotoStartReadingLocation(), null);
			commands["back"] = argument => move(n => n.isBackAvailable(), n => n.back(), "There is no earlier place to go back to.");
			commands["progress"] = argument => withBook(progress);
			commands["text"] = argument => withMobiBook((document, view) => printLines(pageLines(view)));
			commands["page"] = savePage;
			commands["font"] = font;
			commands["toc"] = toc;
			commands["search"] = search;
			commands["lookup"] = lookup;
			commands["bookmark"] = argument => withBook(bookmark);
			commands["note"] = note;
			commands["highlight"] = highlight;
			commands["annotations"] = argument => withBook(listAnnotations);
			commands["export"] = argument => output.WriteLine(controller.getAnnotationCache().getJournal());
			commands["link"] = link;
		}

		private void helpReading()
		{
			output.WriteLine("open N                    open book N of the listing, at the last page read");
			output.WriteLine("close                     save the reading state and close the book");
			output.WriteLine("next, prev                turn to the next or previous page");
			output.WriteLine("goto POSITION             go to the page of that position");
			output.WriteLine("cover, start              go to the cover, or where the book's reading starts");
			output.WriteLine("back                      go back to the place before the last jump");
			output.WriteLine("progress                  show the page, the locations and how far the book is read");
			output.WriteLine("text                      show the text of the page");
			output.WriteLine("page FILE.png             save a picture of the page");
			output.WriteLine("font N                    set the font size and lay the page out again");
			output.WriteLine("toc [N]                   list the table of contents, or go to its entry N");
			output.WriteLine("search [-c] [-w] TEXT     find TEXT from this page on (-c: same case, -w: whole word)");
			output.WriteLine("search next|prev          find the next or previous occurrence");
			output.WriteLine("lookup WORD               look WORD up in the open dictionary and show its entry");
			output.WriteLine("bookmark                  add a bookmark to the page, or remove it");
			output.WriteLine("note TEXT                 add a note to the first word of the page");
			output.WriteLine("highlight FROM TO         highlight the words FROM to TO of the page (counted from 1)");
			output.WriteLine("annotations               list the bookmarks, notes and highlights");
			output.WriteLine("export                    show the annotation journal");
			output.WriteLine("link N                    follow the Nth link, picture or number of the page");
		}

		private IReaderController reader()
		{
			return controller.reader();
		}

		/// <summary>
		/// Runs action on the open book; without one, says how to open one.
		/// </summary>
		private void withBook(Action<IBookDocument> action)
		{
			IBookDocument document = reader().getCurrentBook();
			if (document == null)
			{
				output.WriteLine("No book is open; open one with \"open N\".");
				return;
			}
			action(document);
		}

		private void withMobiBook(Action<CMBPBookDocument, BookViewManager> action)
		{
			withBook(document =>
			{
				CMBPBookDocument mobi = document as CMBPBookDocument;
				if (mobi == null)
				{
					output.WriteLine("This command reads MOBI books only.");
					return;
				}
				action(mobi, mobi.getBookViewManager());
			});
		}

		/// <summary>
		/// The number the argument gives, from low to high, or null after saying what is expected.
		/// </summary>
		private int? number(string argument, int low, int high, string expected)
		{
			int value;
			if (int.TryParse(argument, out value) && value >= low && value <= high)
			{
				return value;
			}
			output.WriteLine(expected);
			return null;
		}

		private void showLocation(IBookDocument document)
		{
			IBookNavigator navigator = document.getNavigator();
			output.WriteLine("Locations " + navigator.getCurrentPageFirstLocation() + "-" + navigator.getCurrentPageLastLocation() + " of "
				+ navigator.getBookLastPeldatraUserLocation() + ", " + navigator.getProgress() + "% read");
		}

		/// <summary>
		/// The locations of the page, how far the book is read, and the page number and count as
		/// the navigator estimates them from the positions.
		/// </summary>
		private void progress(IBookDocument document)
		{
			IBookNavigator navigator = document.getNavigator();
			showLocation(document);
			// A Topaz book's navigator has no page numbers.
			if (document is CMBPBookDocument)
			{
				output.WriteLine("Page " + navigator.getPageNumber() + " of about " + navigator.getLastPageNumber() + " (estimated)");
			}
		}

		private void open(string argument)
		{
			int[] order = listingOrder();
			int? n = number(argument, 1, order.Length, "Give the number of a book of the listing, 1 to " + order.Length + ".");
			if (n == null)
			{
				return;
			}
			CLibrary model = library();
			if (model.getBookItemTypeFromIndex(order[n.Value - 1]) != 0)
			{
				output.WriteLine("Book " + n + " is still downloading.");
				return;
			}
			ILocalBookItem book = model.getLocalBookItemFromIndex(order[n.Value - 1]);
			reader().closeCurrentBook();
			libraryPage().openBook(book);
			IBookDocument document = reader().getCurrentBook();
			if (document == null)
			{
				output.WriteLine("Could not open \"" + book.getTitle() + "\": " + (book.isEncrypted() ? "the book is encrypted." : "the file is not a readable book."));
				return;
			}
			output.WriteLine("Opened \"" + book.getTitle() + "\" by " + shown(book.getAuthor()) + ".");
			document.getShowBookDetailsEvent().register(new GenericCallback(new EventProviderCallback(() => output.WriteLine("The book asks for its details page in the store."))));
			document.getShowBookBuyEvent().register(new GenericCallback(new EventProviderCallback(() => output.WriteLine("The book asks to be bought in the store."))));
			showLocation(document);
		}

		private void close(string argument)
		{
			withBook(document =>
			{
				string title = document.getBookInfo().getTitle();
				reader().closeCurrentBook();
				output.WriteLine("Closed \"" + title + "\"; its last page read is saved.");
			});
		}

		/// <summary>
		/// Takes the step when it is possible and shows where the book is, else says why not.
		/// </summary>
		private void move(Func<IBookNavigator, bool> possible, Action<IBookNavigator> step, string impossible)
		{
			withBook(document =>
			{
				if (!possible(document.getNavigator()))
				{
					output.WriteLine(impossible);
					return;
				}
				step(document.getNavigator());
				showLocation(document);
			});
		}

		private void gotoPosition(string argument)
		{
			withBook(document =>
			{
				CMBPBookDocument mobi = document as CMBPBookDocument;
				int last = mobi != null ? mobi.getBookViewManager().position.getMaxPosition() : ((CTPZBookNavigator)document.getNavigator()).getBook().lastID() - 1;
				int? position = number(argument, 0, last, "Give a position in the book, 0 to " + last + ".");
				if (position == null)
				{
					return;
				}
				document.getNavigator().gotoPosition(position.Value);
				showLocation(document);
			});
		}

		/// <summary>
		/// Draws the page through the book display into an image of the program's drawing classes
		/// and saves it as PNG.
		/// </summary>
		private void savePage(string argument)
		{
			withBook(document =>
			{
				if (argument.Length == 0)
				{
					output.WriteLine("Give the name of the PNG file to save the page in.");
					return;
				}
				BufferedImageExtended image = new GdiImageFactory().getBufferedImage(PAGE_WIDTH, PAGE_HEIGHT, BufferedImageExtendedConstants.TYPE_INT_RGB);
				try
				{
					if (!document.getDisplay().render(image.createGraphics(), IBookDisplayConstants.REL_NO_SHIFT))
					{
						output.WriteLine("The page is not laid out.");
						return;
					}
					int[] pixels = new int[PAGE_WIDTH * PAGE_HEIGHT];
					image.getRaster().getPixels(0, 0, PAGE_WIDTH, PAGE_HEIGHT, pixels);
					using (SD.Bitmap bitmap = new SD.Bitmap(PAGE_WIDTH, PAGE_HEIGHT, PixelFormat.Format32bppArgb))
					{
						BitmapData data = bitmap.LockBits(new SD.Rectangle(0, 0, PAGE_WIDTH, PAGE_HEIGHT), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
						for (int row = 0; row < PAGE_HEIGHT; row++)
						{
							Marshal.Copy(pixels, row * PAGE_WIDTH, new IntPtr(data.Scan0.ToInt64() + (long)row * data.Stride), PAGE_WIDTH);
						}
						bitmap.UnlockBits(data);
						bitmap.Save(argument, ImageFormat.Png);
					}
				}
				finally
				{
					image.dispose();
				}
				output.WriteLine("Saved the page in " + argument + ".");
			});
		}

		private void font(string argument)
		{
			withBook(document =>
			{
				int? size = number(argument, 1, int.MaxValue, "Give the font size, a number above 0.");
				if (size == null)
				{
					return;
				}
				document.getDisplay().setFontSize(size.Value);
				showLocation(document);
			});
		}

		private void toc(string argument)
		{
			withBook(document =>
			{
				CMBPBookDocument mobi = document as CMBPBookDocument;
				if (mobi == null)
				{
					// A Topaz book names only the first page of its table of contents.
					if (!document.getNavigator().hasTOC())
					{
						output.WriteLine("The book has no table of contents.");
						return;
					}
					document.getNavigator().gotoTOC();
					showLocation(document);
					return;
				}
				BookViewManager view = mobi.getBookViewManager();
				TOC contents = view.getTOC();
				List<TOCItem> items = new List<TOCItem>();
				for (TOCItem item = contents == null ? null : contents.getFirstTocSection(); item != null; item = contents.getNext(item))
				{
					items.Add(item);
				}
				if (items.Count == 0)
				{
					output.WriteLine("The book has no table of contents.");
					return;
				}
				if (argument.Length == 0)
				{
					for (int i = 0; i < items.Count; i++)
					{
						output.WriteLine(new string(' ', 2 * items[i].getLevel()) + (i + 1) + ". " + items[i].getTitle());
					}
					return;
				}
				int? n = number(argument, 1, items.Count, "Give the number of an entry of the table of contents, 1 to " + items.Count + ".");
				if (n == null)
				{
					return;
				}
				view.openTOCSection(items[n.Value - 1]);
				output.WriteLine(items[n.Value - 1].getTitle());
				showLocation(document);
			});
		}

		/// <summary>
		/// Records what a search reports.
		/// </summary>
		private class SearchResults : SearchEvents
		{
			internal readonly List<FoundItem> items = new List<FoundItem>();

			public void close(bool found)
			{
			}

			public void found(FoundItem item)
			{
				items.Add(item);
			}

			public void init(int currentProgression, int maxProgression)
			{
			}

			public bool mustStop()
			{
				return false;
			}

			public void setPogression(int currentProgression)
			{
			}
		}

		/// <summary>
		/// "search [-c] [-w] TEXT" finds TEXT from the page on; "search next" and "search prev"
		/// find the next and previous occurrence of the last one. The book goes to each occurrence.
		/// </summary>
		private void search(string argument)
		{
			withMobiBook((document, view) =>
			{
				int direction;
				string lower = argument.ToLowerInvariant();
				if (lower == "next" || lower == "prev")
				{
					if (searchExpression == null)
					{
						output.WriteLine("Search for a text first.");
						return;
					}
					direction = lower == "next" ? BookViewManager.Search.SEARCH_OPTION_NEXT : BookViewManager.Search.SEARCH_OPTION_PREVIOUS;
				}
				else
				{
					searchMode = 0;
					string text = argument;
					while (text.StartsWith("-c ") || text.StartsWith("-w "))
					{
						searchMode |= text[1] == 'c' ? BookViewManager.Search.SEARCH_MATCH_CASE : BookViewManager.Search.SEARCH_WHOLE_WORD;
						text = text.Substring(3).TrimStart();
					}
					if (text.Length == 0)
					{
						output.WriteLine("Give the text to search for.");
						return;
					}
					searchExpression = text;
					direction = BookViewManager.Search.SEARCH_OPTION_NEXT;
				}
				SearchResults results = new SearchResults();
				Thread searching = view.search.asyncSearch(results, searchExpression, searchMode | direction);
				if (searching != null && !searching.Join(SEARCH_TIMEOUT))
				{
					output.WriteLine("The search takes too long.");
					return;
				}
				if (results.items.Count == 0)
				{
					output.WriteLine("\"" + searchExpression + "\" is not found " + (direction == BookViewManager.Search.SEARCH_OPTION_PREVIOUS ? "before this page." : "from this page on."));
					return;
				}
				// The page now begins with the occurrence.
				output.WriteLine("Found at position " + results.items[0].getBeginPosition() + ": " + pageLines(view).FirstOrDefault());
				showLocation(document);
			});
		}

		/// <summary>
		/// Looks the word up in the index of the open dictionary, goes to its entry and prints it.
		/// </summary>
		private void lookup(string argument)
		{
			withMobiBook((document, view) =>
			{
				if (argument.Length == 0)
				{
					output.WriteLine("Give the word to look up.");
					return;
				}
				if (!view.getCurrentBook().isDictionary())
				{
					output.WriteLine("The open book is not a dictionary.");
					return;
				}
				IndexItem[] found = view.wordSelection.lookup(new BookManager(new FileConnectionPDBFactory(controller.getFileSystem())), argument, view.getCurrentBook());
				if (found.Length == 0)
				{
					output.WriteLine("\"" + argument + "\" is not in the dictionary.");
					return;
				}
				foreach (IndexItem item in found)
				{
					output.WriteLine(item.getTitle() + (item.getMatchType() == IndexItem.MATCH_DESINFLECTION ? " (a form of it)" : ""));
				}
				view.open(found[0]);
				printLines(pageParagraph(view));
			});
		}

		private void bookmark(IBookDocument document)
		{
			IBookAnnotationsManager annotations = document.getAnnotationsManager();
			annotations.toggleBookmark();
			output.WriteLine(annotations.hasBookmark() ? "Bookmark added." : "Bookmark removed.");
		}

		/// <summary>
		/// Selects the first word of the page, then moves the selection to the word from and
		/// widens it to the word to (both counted from 1); false when the page has fewer words.
		/// </summary>
		private static bool selectWords(BookViewManager view, int from, int to)
		{
			if (!view.wordSelection.start())
			{
				return false;
			}
			for (int i = 1; i < from; i++)
			{
				if (!view.wordSelection.selectNext(BookViewManager.WordSelection.RIGHT))
				{
					return false;
				}
			}
			for (int i = from; i < to; i++)
			{
				if (!view.wordSelection.expand(BookViewManager.WordSelection.RIGHT))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The note goes on the first word of the page, into the book's settings file and the
		/// annotation journal.
		/// </summary>
		private void note(string argument)
		{
			withMobiBook((document, view) =>
			{
				if (argument.Length == 0)
				{
					output.WriteLine("Give the text of the note.");
					return;
				}
				AnnotationItem note = selectWords(view, 1, 1) ? view.wordSelection.annotateSelection(argument) : null;
				view.wordSelection.stop();
				if (note == null)
				{
					output.WriteLine("The page has no word to put a note on.");
					return;
				}
				((CMBPBookAnnotationsManager)document.getAnnotationsManager()).syncWithServer(note, CMBPAnnotationData.ACTION_NEW);
				output.WriteLine("Note added at position " + note.getBeginPosition() + ".");
			});
		}

		private void highlight(string argument)
		{
			withMobiBook((document, view) =>
			{
				string[] words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				int from, to;
				if (words.Length != 2 || !int.TryParse(words[0], out from) || !int.TryParse(words[1], out to) || from < 1 || to < from)
				{
					output.WriteLine("Give the numbers of the first and last words to highlight, counted from 1 on the page.");
					return;
				}
				AnnotationItem highlight = null;
				string content = null;
				if (selectWords(view, from, to))
				{
					content = view.wordSelection.getContent();
					highlight = view.wordSelection.highlightSelection(document.getDisplay().getHighlightColor());
				}
				view.wordSelection.stop();
				if (highlight == null)
				{
					output.WriteLine("The page has fewer than " + to + " words.");
					return;
				}
				output.WriteLine("Highlighted: " + content);
			});
		}

		private void listAnnotations(IBookDocument document)
		{
			IAnnotation[] annotations = document.getAnnotationsManager().getAnnotationsList();
			string[] types = { "bookmark", "note", "highlight" };
			int count = 0;
			foreach (IAnnotation annotation in annotations ?? new IAnnotation[0])
			{
				if (annotation != null)
				{
					count++;
					output.WriteLine(count + ". " + types[annotation.getType()] + " at location " + annotation.getUserLocation() + ": " + annotation.getUserText());
				}
			}
			if (count == 0)
			{
				output.WriteLine("The book has no annotations.");
			}
		}

		/// <summary>
		/// Selects the Nth active area of the page and performs its action: a link inside the book
		/// moves there; links, pictures and phone numbers go to the host's application commands.
		/// </summary>
		private void link(string argument)
		{
			withBook(document =>
			{
				int? n = number(argument, 1, int.MaxValue, "Give the number of a link of the page, counted from 1.");
				if (n == null)
				{
					return;
				}
				IObjectSelector selector = document.getNavigator().getObjectSelector();
				selector.selectNone();
				for (int i = 0; i < n; i++)
				{
					if (!selector.selectNext())
					{
						selector.selectNone();
						output.WriteLine("The page has " + i + " link" + (i == 1 ? "" : "s") + ".");
						return;
					}
				}
				int action = selector.performAction();
				selector.selectNone();
				if (action == IObjectSelectorContants.NO_ACTION_PERFORMED)
				{
					output.WriteLine("Nothing to do for link " + n + ".");
					return;
				}
				showLocation(document);
			});
		}

		private void printLines(IEnumerable<string> lines)
		{
			foreach (string line in lines)
			{
				output.WriteLine(line);
			}
		}

		/// <summary>
		/// The lines of text of the page, top to bottom, as the word selection selects them, each
		/// with its place on the page.
		/// </summary>
		private static List<KeyValuePair<LineMetrics, string>> pageText(BookViewManager view)
		{
			List<KeyValuePair<LineMetrics, string>> lines = new List<KeyValuePair<LineMetrics, string>>();
			for (int n = 0; view.wordSelection.selectLine(n); n++)
			{
				lines.Add(new KeyValuePair<LineMetrics, string>(view.wordSelection.getLinePositions()[0], view.wordSelection.getContent()));
			}
			view.wordSelection.stop();
			return lines;
		}

		private static List<string> pageLines(BookViewManager view)
		{
			return pageText(view).Select(line => line.Value).ToList();
		}

		/// <summary>
		/// The lines of the first paragraph of the page: up to the first line further below the
		/// one before it than the space the layout leaves between paragraphs.
		/// </summary>
		private static List<string> pageParagraph(BookViewManager view)
		{
			List<KeyValuePair<LineMetrics, string>> lines = pageText(view);
			int count = 1;
			while (count < lines.Count && lines[count].Key.y - lines[count - 1].Key.y - lines[count - 1].Key.height < PARAGRAPH_SPACING)
			{
				count++;
			}
			return lines.Take(count).Select(line => line.Value).ToList();
		}
	}
}
