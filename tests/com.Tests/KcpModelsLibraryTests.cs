/*
 * Builds a small library on disk from written MOBI files and their settings files, and opens it
 * through CLibrary with a single book builder. The tests check lookup, ordering by last read,
 * server page state and deletion. The sorter test uses an in-memory Shelf instead, so titles and
 * authors are compared without files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.amazon.device.utils;
using com.amazon.foundation.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io.Internal;
using com.Tests.KcpModels;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// The library's book lists and their sort orders.
	/// </summary>
	public class KcpModelsLibraryTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets a fresh folder, and Dispose deletes it with everything the
		/// library wrote there, including its system folder.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "kcpmodels-" + Guid.NewGuid().ToString("N"));
		private readonly FileConnectionFactory fileSystem;

		public KcpModelsLibraryTests()
		{
			fileSystem = new FileConnectionFactory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// A MOBI book in the library folder, last read at the given time (seconds).
		/// </summary>
		private string addBook(string fileName, string title, string author, string asin, int lastRead)
		{
			string path = Path.Combine(folder, fileName);
			MobiLayoutBook.write(path, title, author, asin, false, "<html><body><p>" + title + "</p></body></html>");
			string settings = Path.ChangeExtension(path, ".mbp");
			File.WriteAllBytes(settings, new byte[0]);
			// The settings file's write time is a fixed base plus lastRead seconds. With 300, 100
			// and 500, the order by most recent is therefore Mango, Zebra, apple.
			File.SetLastWriteTimeUtc(settings, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(lastRead));
			return path;
		}

		private CLibrary openLibrary()
		{
			List<ILibraryCachedBookBuilder> builders = new List<ILibraryCachedBookBuilder>
			{
				new CLibraryCachedBookBuilderMobi(null, fileSystem, null, null, null, null, null)
			};
			// The library root is the first application path of the same file system that holds
			// the books.
			return new CLibrary(new NoDownloads(), null, null, builders, null, fileSystem, fileSystem.getPathDescriptor().getApplicationPaths()[0], new Dimension());
		}

		private static string[] titles(CLibrary library, int[] order)
		{
			return Array.ConvertAll(order, i => library.getBookFromIndex(i).getTitle());
		}

		[Fact]
		public void LibraryKeepsTheReadingDatesAndServerPagesOfItsBooksAndDeletesThemWithTheirFiles()
		{
			string zebra = addBook("zebra.mobi", "The Zebra", "Austen", "B00000000Z", 300);
			addBook("apple.prc", "apple", "tolstoy", "B00000000A", 100);
			addBook("mango.azw", "A Mango", "Dickens", "B00000000M", 500);
			CLibrary library = openLibrary();
			ILocalBookItem book = library.getBook("B00000000Z", false);
			Assert.Equal(new[] { "The Zebra", "Austen", zebra }, new[] { book.getTitle(), book.getAuthor(), book.getFileName() });
			// The date of a book is the time its settings file was last written.
			Assert.Equal(new[] { "A Mango", "The Zebra", "apple" }, titles(library, library.sortByRecent()));
			Assert.True(book.updateServerLastPageRead(1234, null, 0, "page 12"));
			List<int> deleted = new List<int>();
			library.getDeleteEvent().register(new IntCallback(new EventProviderCallback<int>(deleted.Add)));

			// The server's last page read outlives the book item.
			library.refreshBookList();
			book = library.getBook("B00000000Z", false);
			Assert.Equal(1234, book.getServerLastPageRead().position);
			Assert.Equal("page 12", book.getServerLastPageRead().message);
			// The book's position is taken before the deletion, because the delete event reports
			// that index.
			int index = Array.IndexOf(titles(library, new[] { 0, 1, 2 }), "The Zebra");

			Assert.True(library.deleteBook(book));

			Assert.Equal(new[] { index }, deleted);
			Assert.Equal(2, library.getBookCount());
			Assert.Null(library.getBook("B00000000Z", false));
			// Both the book file and its .mbp settings file are gone, while the other books and
			// the system folder remain.
			Assert.Equal(new[] { "apple.mbp", "apple.prc", "mango.azw", "mango.mbp", "system" + Path.DirectorySeparatorChar }, fileSystem.openFile(folder).list());
		}

		private class Shelf : IBookList
		{
			public readonly List<IListableBook> books = new List<IListableBook>();

			public void add(string title, string author)
			{
				// Download book items serve here as plain listable books that carry only a title
				// and an author.
				CDownloadBookItem book = new CDownloadBookItem();
				book.setTitle(title);
				book.setAuthor(author);
				books.Add(book);
			}

			public int getBookCount()
			{
				return books.Count;
			}

			public IListableBook getBookFromIndex(int index)
			{
				return books[index];
			}
		}

		[Fact]
		public void SorterComparesTitlesAndAuthorsWithoutCaseAccentsOrArticles()
		{
			Shelf shelf = new Shelf();
			shelf.add("The Zebra", "tolstoy");
			shelf.add("apple", "Austen");
			shelf.add("A Mango", "Dickens");
			shelf.add("\u00C9clair", "austen");
			// By title, the keys become apple, Banana, Eclair, Mango and Zebra, which gives
			// indices 1, 4, 3, 2, 0. By author, Austen (1) comes before austen (3) by list order,
			// followed by Dickens (2), tolstoy (0) and Zola (4).
			shelf.add("Banana", "Zola");

			// Case and accents do not count, and a leading article is skipped.
			Assert.Equal(new[] { 1, 4, 3, 2, 0 }, ListableBookSorter.sort(CanonicalSortOrder.BY_TITLE, shelf));
			// Authors compare without case; equal ones keep their list order.
			Assert.Equal(new[] { 1, 3, 2, 0, 4 }, ListableBookSorter.sort(CanonicalSortOrder.BY_AUTHOR, shelf));
		}
	}
}
