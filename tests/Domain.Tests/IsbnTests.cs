/*
 * Checks that setting either ISBN of a book fills in the other, that an invalid one leaves the
 * other unchanged, and the ISBN-10 check-digit test.
 */
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace Domain.Tests
{
	public class IsbnTests
	{
		[Fact]
		public void SettingOneIsbnFillsTheOther()
		{
			var book = new Book { ISBN10 = "0306406152" };
			// The ISBN-13 is 978 followed by the first nine digits, with a check digit worked out
			// again for 13 digits, which gives 7 here.
			Assert.Equal("9780306406157", book.ISBN13);

			book.ISBN13 = "9780080442921";
			Assert.Equal("0080442927", book.ISBN10);
			Assert.Equal("9780080442921", book.ISBN13);

			book.ISBN13 = "9780804429573";
			// An ISBN-10 check digit worth 10 is written as X.
			Assert.Equal("080442957X", book.ISBN10);
		}

		[Fact]
		public void AnInvalidIsbnLeavesTheOtherAlone()
		{
			var book = new Book { ISBN10 = "0306406152" };
			// Under the ISBN-10 rule, the weighted sum of 0306406152 is 132, a multiple of 11;
			// ending the number in 3 gives 133 instead, so the old ISBN-13 is kept.
			book.ISBN10 = "0306406153";
			Assert.Equal("9780306406157", book.ISBN13);
			book.ISBN13 = "978-0306406157";
			Assert.Equal("0306406153", book.ISBN10);
			book.ISBN10 = null;
			Assert.Equal("978-0306406157", book.ISBN13);
		}

		[Fact]
		public void AnIsbn13WithoutAnIsbn10FormClearsTheIsbn10()
		{
			var book = new Book { ISBN10 = "0306406152" };
			book.ISBN13 = "9791034304561";
			Assert.Equal("9791034304561", book.ISBN13);
			Assert.Null(book.ISBN10);
		}

		[Theory]
		[InlineData("030640615X", false)]
		[InlineData("080442957x", true)]
		[InlineData("X306406152", false)]
		[InlineData("030640615", false)]
		public void Isbn10CheckDigit(string isbn, bool valid)
		{
			Assert.Equal(valid, ISBN.CheckISBN10(isbn));
		}
	}
}
