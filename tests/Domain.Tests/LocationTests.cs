/*
 * Checks that a book keeps its file and cover paths relative to a drive, so they follow the
 * drive's Letter, and what those paths give when no drive is set.
 */
using System;
using System.IO;
using System.Linq;
using SoltaRia.GALRILOR.Domain;
using Xunit;

namespace Domain.Tests
{
	public class LocationTests
	{
		/// <summary>
		/// The root ends with a separator, so appending a relative path to it gives a full path.
		/// </summary>
		private static readonly string root = Path.Combine(Path.GetTempPath(), "usb") + Path.DirectorySeparatorChar;

		[Fact]
		public void PathsAreKeptRelativeToTheirDrive()
		{
			var drive = new Drive { Letter = root };
			var book = new Book();
			book.SetBookLocation(drive, root + Path.Combine("Books", "a.PDF"));
			book.SetFrontCoverLocation(drive, root + "front.jpg");
			book.SetBackCoverLocation(drive, root + "back.jpg");

			Assert.Equal(Path.Combine("Books", "a.PDF"), book.Location);
			Assert.Equal(root + Path.Combine("Books", "a.PDF"), book.BookLocation);
			// The extension comes back in lower case, with its dot.
			Assert.Equal(".pdf", book.Extension);
			Assert.Equal("front.jpg", book.FrontCover);
			Assert.Equal(root + "back.jpg", book.BackCoverLocation);
			Assert.Same(book, drive.BooksFrontCover.Single());

			// Moving the drive moves every path on it.
			var moved = Path.Combine(Path.GetTempPath(), "disk") + Path.DirectorySeparatorChar;
			drive.Letter = moved;
			Assert.Equal(moved + Path.Combine("Books", "a.PDF"), book.BookLocation);
			Assert.Equal(moved + "front.jpg", book.FrontCoverLocation);
		}

		[Fact]
		public void WithoutADriveThereIsNoPath()
		{
			var book = new Book { Location = "a.pdf", FrontCover = "front.jpg" };
			Assert.Equal("", book.BookLocation);
			Assert.Equal("", book.Extension);
			// With no drive, the paths are empty and the HTML link falls back to '#'.
			Assert.Equal("#", book.BookLocationHtml);
			Assert.Equal("", book.FrontCoverLocation);

			// A null drive leaves the front cover as it was, an empty path clears the back cover,
			// and SetBookLocation with a null drive throws.
			book.SetFrontCoverLocation(null, "/other/front.jpg");
			book.SetBackCoverLocation(new Drive { Letter = root }, "");
			Assert.Equal("front.jpg", book.FrontCover);
			Assert.Null(book.BackCover);
			Assert.Throws<NullReferenceException>(() => book.SetBookLocation(null, "/other/a.pdf"));
		}
	}
}
