/*
 * Checks the display text of the Domain entities: names through ToString and IFormattable,
 * Author.ViseVersa's last-first to first-last swap, and a book's size and weight strings.
 */
using System;
using System.Globalization;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace Domain.Tests
{
	public class FormattingTests
	{
		[Fact]
		public void EntitiesShowTheirNames()
		{
			var author = new Author { Name = "Pratchett, Terry" };
			Assert.Equal("Pratchett, Terry", string.Format("{0}", author));
			Assert.Equal("Pratchett, Terry", author.ToString("G", CultureInfo.InvariantCulture));
			Assert.Equal("New Genre", new Genre().ToString(null, null));
			// Plain ToString puts the title in single quotes, while the formatted form that
			// string.Format uses shows it bare.
			Assert.Equal("'New Book'", new Book().ToString());
			Assert.Equal("Good Omens", string.Format("{0}", new Book { Title = "Good Omens" }));
		}

		[Fact]
		public void ViseVersaTurnsLastFirstIntoFirstLast()
		{
			Assert.Equal("Terry Pratchett", Author.ViseVersa(new Author { Name = "Pratchett, Terry" }));
			Assert.Equal("Neil Gaiman", Author.ViseVersa(new Author { Name = "Neil Gaiman" }));
			// Only the first two comma-separated parts are swapped, and the third is dropped.
			Assert.Equal("B A", Author.ViseVersa("A, B, C"));
			Assert.Equal("Neil Gaiman", Author.ViseVersa("Neil Gaiman"));
			Assert.Equal("", Author.ViseVersa((Author)null));
			Assert.Equal("", Author.ViseVersa(""));
		}

		[Fact]
		public void DimensionsAndWeightAreShownInWholeUnits()
		{
			var book = new Book { Width = 600, Height = 913, Lenght = 125, Weight = "110" };
			// The stored values are divided by 100 and shown with one decimal (913 gives 9.1, 125
			// gives 1.2, weight 110 gives 1.1), in the current culture like the tested strings.
			Assert.Equal(string.Format("{0} x {1} x {2} in", 6, 9.1, 1.2), book.DimensionString);
			Assert.Equal(string.Format("{0} lb", 1.1), book.WeightString);
		}

		[Fact]
		public void MissingOrUnreadableSizesShowAsZero()
		{
			var book = new Book { Height = 900, Weight = "heavy" };
			Assert.Equal("0 x 9 x 0 in", book.DimensionString);
			Assert.Equal("0 lb", book.WeightString);
		}
	}
}
