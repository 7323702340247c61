/*
 * Checks that the Domain entities keep both ends of each association in step: adding, removing or
 * replacing a link from one side shows on the other, for collections and single references alike.
 */
using System.Linq;
using SoltaRia.GALRILOR.Domain;
using Xunit;

// Test classes run one after another: Mono 6.8 (seen on arm64) at times crashes when several threads
// load the entity types of System.Data.Entity at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Domain.Tests
{
	public class LinkingTests
	{
		[Fact]
		public void AssociationsAreSeenFromBothEnds()
		{
			var first = new Author { Name = "Pratchett, Terry" };
			var second = new Author { Name = "Gaiman, Neil" };
			var book = new Book { Title = "Good Omens" };
			book.Authors.Add(first);
			// The second author is linked from its own end, yet it still appears in the book's
			// Authors, after the first.
			second.Books.Add(book);
			var tag = new Tag { Name = "funny" };
			book.Tags.Add(tag);
			var fiction = new Genre { Name = "Fiction" };
			var fantasy = new Genre { Name = "Fantasy", ParentGenre = fiction };
			fantasy.Books.Add(book);
			var drive = new Drive { Name = "usb" };
			book.DriveLocation = drive;
			book.Publisher = new Publisher { Name = "Gollancz" };
			book.Series = new Series { Name = "Standalone" };

			Assert.Same(book, first.Books.Single());
			Assert.Equal(new[] { first, second }, book.Authors.ToArray());
			Assert.Same(book, tag.Books.Single());
			Assert.Same(fantasy, book.Genres.Single());
			Assert.Same(fantasy, fiction.SubGenre.Single());
			// GetChildGenres lists the genre itself before its subgenres, and the full path joins
			// parent then child with the platform's separator.
			Assert.Equal(new[] { fiction, fantasy }, fiction.GetChildGenres());
			Assert.Equal(System.IO.Path.Combine("Fiction", "Fantasy"), book.GetFullGenrePath());
			Assert.Same(book, drive.Books.Single());
			// This stays empty because only DriveLocation was set and no front cover was placed on
			// the drive.
			Assert.Empty(drive.BooksFrontCover);
			Assert.Same(book, book.Publisher.Books.Single());
			Assert.Same(book, book.Series.Books.Single());
			// The names come in first-last form, joined by a comma.
			Assert.Equal("Terry Pratchett, Neil Gaiman", book.AuthorsToString(5));
			Assert.Equal("funny", book.TagsLine);
		}

		[Fact]
		public void RemovingOrReplacingALinkUpdatesTheOtherEnd()
		{
			var author = new Author();
			var book = new Book();
			author.Books.Add(book);
			book.Authors.Remove(author);
			Assert.Empty(author.Books);

			var oldPublisher = new Publisher();
			var newPublisher = new Publisher();
			book.Publisher = oldPublisher;
			// Replacing the publisher takes the book out of the old publisher's Books.
			book.Publisher = newPublisher;
			Assert.Empty(oldPublisher.Books);
			Assert.Same(book, newPublisher.Books.Single());

			// A thumbnail, table of contents or description creates the book's BookFull, linked back.
			book.TOC = "1. Start";
			Assert.Same(book, book.BookFull.Book);
		}

		[Fact]
		public void BooksCountGivesTheKeyWhileTheBooksAreNotLoaded()
		{
			var author = new Author();
			author.Books.Add(new Book());
			Assert.Equal(author.AuthorId, author.BooksCount);
		}
	}
}
