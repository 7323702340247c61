using System.Collections.Generic;
using System.Linq;

namespace com.amazon.kcp.library.models.Internal
{
	/// <summary>
	/// Sorts a book list by author (1), recent (2) or title (3) through BookComparator and returns
	/// the book indexes in the sorted order. Books that compare equal keep their list order.
	/// </summary>
	public static class ListableBookSorter
	{
		public static int[] sort(int sortType, IBookList books)
		{
			List<BookComparator.SortableBook> sortableBooks = new List<BookComparator.SortableBook>();
			for (int i = 0; i < books.getBookCount(); i++)
			{
				BookComparator.SortableBook sortableBook = new BookComparator.SortableBook();
				sortableBook.book = books.getBookFromIndex(i);
				sortableBook.index = i;
				sortableBooks.Add(sortableBook);
			}
			BookComparator comparator = new BookComparator(sortType);
			return sortableBooks.OrderBy(book => book, Comparer<BookComparator.SortableBook>.Create((a, b) => comparator.compare(a, b))).Select(book => book.index).ToArray();
		}
	}
}
