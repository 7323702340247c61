using System;
using System.Threading;
using com.amazon.kcp.library.models;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.testing;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// The "drive NAME" command: one of the testing drivers of com.amazon.kcp.testing reads in the
	/// reader. A reader driver pages (and jumps) through the open book until its last page; a
	/// library driver opens each Topaz book of the library in turn, from its start, and runs there
	/// the reader driver it gives. Each step is printed.
	/// </summary>
	public partial class ReaderProgram
	{
		private static readonly string[] DRIVERS = { "ReaderPagingTestDriver", "ReaderPageAndJumpTestDriver", "LibraryPageAllTopazBooksTestDriver", "LibraryPageAndJumpTopazBooksTestDriver" };

		private void registerTopazCommands()
		{
			commands["drive"] = drive;
			Command help = commands["help"];
			commands["help"] = argument =>
			{
				help(argument);
				output.WriteLine("drive NAME                run a testing driver: " + string.Join(", ", DRIVERS));
			};
		}

		private void drive(string argument)
		{
			string name = Array.Find(DRIVERS, driver => string.Equals(driver, argument, StringComparison.OrdinalIgnoreCase));
			switch (name)
			{
				case "ReaderPagingTestDriver":
					driveOpenBook(new ReaderPagingTestDriver(0, true));
					break;
				case "ReaderPageAndJumpTestDriver":
					driveOpenBook(new ReaderPageAndJumpTestDriver(0, true));
					break;
				case "LibraryPageAllTopazBooksTestDriver":
					driveLibrary(new LibraryPageAllTopazBooksTestDriver(library(), false));
					break;
				case "LibraryPageAndJumpTopazBooksTestDriver":
					driveLibrary(new LibraryPageAndJumpTopazBooksTestDriver(library(), false));
					break;
				default:
					output.WriteLine("Give the name of a driver: " + string.Join(", ", DRIVERS) + ".");
					break;
			}
		}

		private void driveOpenBook(IReaderTestDriver driver)
		{
			IBookDocument document = controller.reader().getCurrentBook();
			if (document == null)
			{
				output.WriteLine("No book is open; open one with \"open N\".");
				return;
			}
			runReaderDriver(driver, document);
		}

		/// <summary>
		/// Every Topaz book opens at its start (BookTesting's override), as many times as the driver
		/// asks, and is closed after its reader driver is done.
		/// </summary>
		private void driveLibrary(ILibraryTestDriver libraryDriver)
		{
			if (!libraryDriver.runningTests())
			{
				output.WriteLine("The library has no Topaz book.");
				return;
			}
			int lprOverride = BookTesting.getLPROverride();
			BookTesting.setLPROverride(BookTesting.LPR_OVERRIDE_GO_TO_BEGINNING);
			try
			{
				while (libraryDriver.runningTests())
				{
					libraryDriver.next();
					ILocalBookItem book = libraryDriver.getBook();
					controller.reader().closeCurrentBook();
					libraryPage().openBook(book);
					IBookDocument document = controller.reader().getCurrentBook();
					if (document == null)
					{
						output.WriteLine("Could not open \"" + book.getTitle() + "\".");
						continue;
					}
					output.WriteLine("Opened \"" + book.getTitle() + "\" at " + where(document.getNavigator()) + ".");
					runReaderDriver(libraryDriver.getReaderTestDriver(), document);
					if (controller.reader().getCurrentBook() == document)
					{
						closeDriven(document);
					}
				}
			}
			finally
			{
				BookTesting.setLPROverride(lprOverride);
			}
		}

		/// <summary>
		/// Runs the driver's actions, each after its delay (seconds), until it stops: at the last
		/// page it is stopped, and the book closed when it exits after the last page.
		/// </summary>
		private void runReaderDriver(IReaderTestDriver driver, IBookDocument document)
		{
			IBookNavigator navigator = document.getNavigator();
			ReaderTesting.setTestDriver(driver);
			ReaderTesting.setBookNavigator(navigator);
			try
			{
				if (driver.getFontSize() > 0)
				{
					document.getDisplay().setFontSize(driver.getFontSize());
					output.WriteLine("Font size " + driver.getFontSize() + ": " + where(navigator) + ".");
				}
				while (driver.runningTests())
				{
					driver.next();
					if (!driver.runningTests())
					{
						break;
					}
					Thread.Sleep(driver.getActionDelay() * 1000);
					switch (driver.getAction())
					{
						case IReaderTestDriverConstants.ACTION_NEXT_PAGE:
							string before = where(navigator);
							if (navigator.isNextPageAvailable())
							{
								navigator.nextPage();
							}
							string now = where(navigator);
							// A page turn that does not move counts as the last page too.
							if (now != before)
							{
								output.WriteLine("Next page: " + now + ".");
							}
							else
							{
								output.WriteLine("The last page is reached.");
								if (driver.exitAfterLastPage())
								{
									closeDriven(document);
								}
								driver.stopTests();
							}
							break;
						case IReaderTestDriverConstants.ACTION_JUMP:
							int target = driver.getJumpTarget();
							navigator.gotoPeldatraUserLocation(target);
							output.WriteLine("Jump to location " + target + ": " + where(navigator) + ".");
							break;
						case IReaderTestDriverConstants.ACTION_CLOSE:
							closeDriven(document);
							driver.stopTests();
							break;
					}
				}
			}
			finally
			{
				ReaderTesting.setTestDriver(null);
				ReaderTesting.setBookNavigator(null);
			}
		}

		private void closeDriven(IBookDocument document)
		{
			controller.reader().closeCurrentBook();
			output.WriteLine("Closed \"" + document.getBookInfo().getTitle() + "\".");
		}

		private static string where(IBookNavigator navigator)
		{
			return "locations " + navigator.getCurrentPageFirstLocation() + "-" + navigator.getCurrentPageLastLocation() + " of " + navigator.getBookLastPeldatraUserLocation() + ", " + navigator.getProgress() + "%";
		}
	}
}
