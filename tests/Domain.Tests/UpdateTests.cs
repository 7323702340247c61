/*
 * Checks how Book.Update copies a search result, given as an IBaseBookInfo, into a Book. Each test
 * builds a fresh, filled result with Found, may change one field, calls Update, and asserts the
 * Book's fields. The asserts show which fields are copied as text, which are converted to numbers
 * or a date, and which are derived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace Domain.Tests
{
	public class UpdateTests
	{
		/// <summary>
		/// A settable IBaseBookInfo, so a test can build a result field by field; members left
		/// unset stay null.
		/// </summary>
		private class BookInfo : IBaseBookInfo
		{
			public List<BaseAuthorInfo> Authors { get; set; }
			public List<string> Genres { get; set; }
			public List<string> Tags { get; set; }
			public byte[] Thumb { get; set; }
			public string BackImage { get; set; }
			public string Binding { get; set; }
			public string Description { get; set; }
			public string DetailUrl { get; set; }
			public string Edition { get; set; }
			public string FormatedPrice { get; set; }
			public string Height { get; set; }
			public string ISBN10 { get; set; }
			public string ISBN13 { get; set; }
			public string Language { get; set; }
			public string LargeImage { get; set; }
			public string Length { get; set; }
			public string NumberOfPages { get; set; }
			public string PublicationDate { get; set; }
			public string Publisher { get; set; }
			public string Rating { get; set; }
			public string Series { get; set; }
			public string SmallImage { get; set; }
			public string Title { get; set; }
			public string TOC { get; set; }
			public string Weight { get; set; }
			public string Width { get; set; }
			public bool IsValid { get; set; }
			public string LCCN { get; set; }
		}

		/// <summary>
		/// Returns a new result on each call, so a test that changes one field cannot affect
		/// another test. ISBN10 and PublicationDate are left unset, and the asserts expect Update
		/// to derive them.
		/// </summary>
		private static BookInfo Found()
		{
			return new BookInfo
			{
				Title = "Good Omens", Language = "English", Publisher = "Gollancz - 1990-05-01",
				ISBN13 = "9780575048003", NumberOfPages = "288", Width = "600", Height = "912.5", Weight = "110",
				Binding = "Hardcover", LargeImage = "http://images.example/l.jpg", Thumb = new byte[] { 1, 2 },
				SmallImage = "http://images.example/s.jpg", TOC = "1. In the Beginning", Rating = "4.5",
				Series = "Standalone", DetailUrl = "http://shop.example/good-omens", FormatedPrice = "$20.00",
			};
		}

		[Fact]
		public void UpdateCopiesASearchResult()
		{
			var book = new Book();
			book.Update(Found());

			Assert.Equal("Good Omens", book.Title);
			Assert.Equal("English", book.Language);
			// PublicationDate is null in the result, so this date is read from the publisher text
			// after its " - " separator.
			Assert.Equal(new DateTime(1990, 5, 1), book.PublicationDate);
			Assert.Equal("9780575048003", book.ISBN13);
			// Derived from ISBN13. Dropping the 978 prefix and the last digit leaves 057504800.
			// Its weighted sum 0·10+5·9+7·8+5·7+0·6+4·5+8·4+0·3+0·2 = 188 leaves 1 mod 11, so the
			// check digit is 11−1 = 10, written X.
			Assert.Equal("057504800X", book.ISBN10);
			Assert.Equal("288", book.NumberOfPages);
			// Width and Height are parsed into numbers, and 912.5 keeps its fraction; Weight stays
			// text.
			Assert.Equal(600, book.Width);
			Assert.Equal(912.5, book.Height);
			Assert.Equal("110", book.Weight);
			Assert.Equal("Hardcover", book.Binding);
			Assert.Equal("http://images.example/l.jpg", book.LargeImageUrl);
			Assert.Equal(new byte[] { 1, 2 }, book.Thumbnail);
			Assert.Equal("http://images.example/s.jpg", book.SmallImageUrl);
			Assert.Equal("1. In the Beginning", book.TOC);
			// A rating of 4.5 becomes 4, so the fraction is dropped rather than rounded.
			Assert.Equal((short)4, book.Rating);
			Assert.Equal("Standalone", book.Series.Name);
			// The link runs both ways: the new series lists this book as its only member.
			Assert.Same(book, book.Series.Books.Single());
			Assert.Equal("http://shop.example/good-omens", book.DetailUrl);
			Assert.Equal("$20.00", book.FormatedPrice);
		}

		[Fact]
		public void UpdateKeepsTheBooksSeriesOfTheSameName()
		{
			// The book already belongs to a series with the result's series name, so Update must
			// keep that instance instead of making a new one.
			var series = new Series { Name = "Standalone" };
			var book = new Book { Series = series };
			book.Update(Found());
			Assert.Same(series, book.Series);
		}

		[Fact]
		public void TheThumbsBytesGiveNoMediumImageUrl()
		{
			var book = new Book();
			book.Update(Found());
			Assert.Null(book.MediumImageUrl);
		}

		[Fact]
		public void AResultWithoutThumbIsCopiedWhole()
		{
			var found = Found();
			// A null Thumb leaves Thumbnail null and does not stop later fields, such as the
			// price, from being copied.
			found.Thumb = null;
			var book = new Book();
			book.Update(found);
			Assert.Null(book.Thumbnail);
			Assert.Equal("$20.00", book.FormatedPrice);
		}

		/// <summary>
		/// The cases are a publisher with no separator, one whose trailing part is only a year, and
		/// a null publisher. In each, PublicationDate stays null and the other fields are still
		/// copied.
		/// </summary>
		[Theory]
		[InlineData("Gollancz")]
		[InlineData("Gollancz - 1990")]
		[InlineData(null)]
		public void APublisherWithoutReadableDateKeepsTheDateAndCopiesTheRest(string publisher)
		{
			var found = Found();
			found.Publisher = publisher;
			var book = new Book();
			book.Update(found);
			Assert.Equal("Good Omens", book.Title);
			Assert.Equal("English", book.Language);
			Assert.Null(book.PublicationDate);
			Assert.Equal("9780575048003", book.ISBN13);
			Assert.Equal("$20.00", book.FormatedPrice);
		}
	}
}
