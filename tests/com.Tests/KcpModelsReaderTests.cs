/*
 * Writes a 300-paragraph book into a fresh temporary folder and builds a library over that folder
 * with a single book builder. It then fetches the book by its ASIN and gives it a server page
 * three quarters of the way into the text. Opening a document from the book lets the test check
 * its display by drawing it in normal and night colour modes. Finally it checks that the
 * furthest-read proposal is raised once and followed only when there is nothing to ask, and that
 * closing the document closes the book.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.amazon.foundation.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.platform.Internal;
using com.amazon.kcp.reader.models;
using com.amazon.system.drawing;
using com.amazon.system.drawing.Internal;
using com.amazon.system.io.Internal;
using com.Tests.KcpModels;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// A MOBI book of the library opened into a document: its display and the server's last page
	/// read offered to it.
	/// </summary>
	public class KcpModelsReaderTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each fact, so each test gets its own uniquely named
		/// folder, which Dispose removes.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "kcpmodels-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			// The true argument deletes the folder with everything in it, including the written
			// book.
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Draws the display with no shift into a 480 by 800 RGB image and returns its pixels, one
		/// int per pixel in rows. Index 0 is the top-left corner.
		/// </summary>
		private static int[] render(IBookDisplay display, GdiImageFactory images)
		{
			BufferedImageExtended screen = images.getBufferedImage(480, 800, BufferedImageExtendedConstants.TYPE_INT_RGB);
			// render must report success; otherwise the pixels read below would only be those of
			// an undrawn image.
			Assert.True(display.render(screen.createGraphics(), IBookDisplayConstants.REL_NO_SHIFT));
			int[] pixels = new int[480 * 800];
			screen.getRaster().getPixels(0, 0, 480, 800, pixels);
			return pixels;
		}

		[Fact]
		public void OpenedBookIsDrawnInItsColourModeAndIsOfferedTheServerPage()
		{
			FileConnectionFactory fileSystem = new FileConnectionFactory(folder);
			StringBuilder text = new StringBuilder("<html><body>");
			for (int i = 0; i < 300; i++)
			{
				text.Append("<p>Paragraph " + i + " of the book.</p>");
			}
			MobiLayoutBook.write(Path.Combine(folder, "war.mobi"), "War", "Tolstoy", "B0000000W1", false, text.Append("</body></html>").ToString());
			GdiImageFactory images = new GdiImageFactory();
			CLibraryCachedBookBuilderMobi builder = new CLibraryCachedBookBuilderMobi(null, fileSystem, new GdiFontFactory(), images,
				new DeviceSecurity(folder, Path.Combine(folder, "serial"), null), null, null);
			CLibrary library = new CLibrary(new NoDownloads(), images, null, new List<ILibraryCachedBookBuilder> { builder }, null, fileSystem,
				fileSystem.getPathDescriptor().getApplicationPaths()[0], new Dimension());
			CLocalBookItem book = (CLocalBookItem)library.getBook("B0000000W1", false);
			// The html is 9816 chars, all ASCII, so the first argument is 9816 * 3 / 4 = 7362.
			// That is well past the first page, and "Page 40" is the message the proposal is
			// expected to carry.
			book.updateServerLastPageRead(text.Length * 3 / 4, null, 0, "Page 40");
			List<string> proposals = new List<string>();
			book.getFurthestReadLocationProposalEvent().register(new StringCallback(proposals.Add));
			int reachedFurthest = 0;
			// Counts the times the book reports reaching its furthest read location; this must be
			// exactly one after the three proposals below.
			book.getAtTheFurtherReadLocationEvent().register(new GenericCallback(() => reachedFurthest++));

			// Creating the document is what opens the book, as the next assertion checks.
			IBookDocument document = book.createDocument();

			Assert.True(book.isOpened());
			IBookDisplay display = document.getDisplay();
			Assert.Equal(IBookDisplayConstants.COLOR_MODE_NORMAL, display.getColorMode());
			// The top-left pixel is white in normal mode; the mask drops the byte above the RGB
			// channels.
			Assert.Equal(0xFFFFFF, render(display, images)[0] & 0xFFFFFF);
			display.setColorMode(IBookDisplayConstants.COLOR_MODE_NIGHT);
			Assert.Equal(IBookDisplayConstants.DEFAULT_COLOR_NIGHT_MODE_TEXT, display.getTextColor());
			Assert.Equal(0x000000, render(display, images)[0] & 0xFFFFFF);

			// The server's page lies beyond the first page: it is offered once, with its message.
			int firstLocation = document.getNavigator().getCurrentPageFirstLocation();
			book.proposeFurthestReadLocation(ILocalBookItemConstants.FRL_Different);
			// The repeated call shows that a second proposal of the same location raises no second
			// message.
			book.proposeFurthestReadLocation(ILocalBookItemConstants.FRL_Different);
			Assert.Equal(new[] { "Page 40" }, proposals);
			Assert.Equal(firstLocation, document.getNavigator().getCurrentPageFirstLocation());
			// With nothing to ask, the document goes there.
			book.proposeFurthestReadLocation(ILocalBookItemConstants.FRL_None);
			Assert.True(document.getNavigator().getCurrentPageFirstLocation() > firstLocation);
			Assert.Equal(1, reachedFurthest);

			// Closing the document must leave the book closed again.
			document.closeDocument();
			Assert.False(book.isOpened());
		}
	}
}
