using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using StandIn;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// The store jobs of the program, run by its typed commands against the stand-in server: the
	/// lists and their pages, recommendations, browsing, search, details with cover, reviews and
	/// similar books, a sample, and buying and cancelling.
	/// </summary>
	public class StoreTests : IClassFixture<StoreFixture>
	{
		/// <summary>
		/// How long libraryLine keeps polling, in milliseconds (30 seconds).
		/// </summary>
		private const int DOWNLOAD_TIMEOUT = 30000;
		private const string ANN = "ann@mail.example";
		private readonly ReaderFixture reader;
		private readonly StandInServer server;

		public StoreTests(StoreFixture store)
		{
			reader = store.Reader;
			server = store.Host.Server;
		}

		/// <summary>
		/// Registers the device to Ann's account, unless it is already.
		/// </summary>
		private void registered()
		{
			// If the device is registered to an account other than Ann Adams, it is deregistered
			// and registered again, so an account left by an earlier test cannot carry over.
			string answer = reader.Command("register " + ANN + " tulip7");
			if (answer.Contains("already registered") && !answer.Contains("Ann Adams"))
			{
				reader.Command("deregister");
				answer = reader.Command("register " + ANN + " tulip7");
			}
			// A fresh registration and an existing one both pass; the answer becomes the failure
			// message.
			Assert.True(answer.Contains("Registered this device") || answer.Contains("already registered"), answer);
		}

		/// <summary>
		/// Lists the library until a book downloaded has the text in its line (or, with present
		/// false, until no line has it), and gives that line.
		/// </summary>
		private string libraryLine(string text, bool present)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(DOWNLOAD_TIMEOUT);
			while (true)
			{
				// With present true, a line still ending "| downloading" is skipped, so the wait
				// lasts until the download finishes. With present false, any line holding the text
				// counts.
				string line = reader.Lines("library").FirstOrDefault(l => l.Contains(text) && (!present || !l.EndsWith("| downloading")));
				// The loop returns once found-or-not matches what is wanted, or at the deadline.
				// On timeout the caller gets the last result (null, or a line still present),
				// which its assertion then rejects.
				if ((line != null) == present || DateTime.UtcNow > end)
				{
					return line;
				}
				// Lists the library again every 100 ms until the deadline.
				Thread.Sleep(100);
			}
		}

		[Fact]
		public void ListsComeTenBooksAPageUntilTheLast()
		{
			string[] best = reader.Lines("store bestsellers");
			// 12 books at 10 a page: the first page shows 10 and points to the next, so it has a
			// header plus 10 lines, 11 in all.
			Assert.Equal("New York Times Best Sellers: 12 books, 10 shown (more: the next page)", best[0]);
			Assert.Equal(11, best.Length);
			Assert.Equal("1. The Sand Clock | Mara Quill | B00SAND001 | $4.99 | rating 4.5", best[1]);

			// "more" continues the list last shown. Its page repeats the first ten lines and adds
			// books 11 and 12.
			string[] more = reader.Lines("more");
			Assert.Equal("New York Times Best Sellers: 12 books", more[0]);
			Assert.Equal(best.Skip(1), more.Skip(1).Take(10));
			Assert.Equal(new[] { "11. The Long Road North | Oskar Feld | B00ROAD012 | $5.49 | rating 4.0", "12. Paper Kites | June Park | B00KITE013 | Free | rating 3.0" }, more.Skip(11));
			// Asking for another page after the last one gives only this line.
			Assert.Equal(new[] { "That was the last page." }, reader.Lines("more"));

			Assert.Equal(new[] { "Editors' Picks: 2 books", "1. Letters from the Lake | Tomas Verrin | B00LAKE002 | $3.99 | rating 4.0",
				"2. Glass Orchard | Mara Quill, Tomas Verrin | B00GLASS03 | Free | rating 3.5" }, reader.Lines("store picks"));
			string[] top = reader.Lines("store top");
			Assert.EndsWith(" Top Sellers: 10 books", top[0]);
			// The top sellers list holds no free books.
			Assert.DoesNotContain(top, l => l.Contains("Free"));
			Assert.StartsWith("1. Everyday Bread |", reader.Lines("store new")[1]);
		}

		[Fact]
		public void RecommendationsAreForARegisteredDevice()
		{
			// Deregistering first makes the refusal appear whatever an earlier test left
			// registered.
			reader.Command("deregister");
			Assert.Equal(new[] { "Recommendations are for a registered device; register it first." }, reader.Lines("store recommended"));

			registered();
			string[] recommended = reader.Lines("store recommended");
			Assert.StartsWith("Recommended for You: ", recommended[0]);
			Assert.True(recommended.Length > 1);
			Assert.DoesNotContain(recommended, l => l.Contains("B00SAND001"));
		}

		[Fact]
		public void BrowsesCategoriesDownToTheirBooks()
		{
			Assert.Equal(new[] { "The store: 2 categories", "1. Fiction (6 books)", "2. Nonfiction (6 books)" }, reader.Lines("browse"));
			// "browse 1" picks a category by its list number. A bare "browse" then lists that
			// category's subcategories, which are numbered 11 and 12 under category 1.
			string[] fiction = reader.Lines("browse 1");
			Assert.Equal("Fiction: 6 books", fiction[0]);
			Assert.Equal("(browse: the categories of Fiction)", fiction.Last());
			Assert.Equal(new[] { "Fiction: 2 categories", "11. Mystery (3 books)", "12. Literary (4 books)" }, reader.Lines("browse"));
			Assert.Equal(new[] { "Mystery: 3 books", "1. The Sand Clock | Mara Quill | B00SAND001 | $4.99 | rating 4.5",
				"2. Glass Orchard | Mara Quill, Tomas Verrin | B00GLASS03 | Free | rating 3.5", "3. Nine Keys | Mara Quill | B00KEYS009 | $4.49 | rating 4.5" }, reader.Lines("browse 11"));
		}

		[Fact]
		public void FindsTheBooksWithEveryWordAndSaysWhenNoneHasThem()
		{
			Assert.Equal(new[] { "clock: 2 books", "1. The Sand Clock | Mara Quill | B00SAND001 | $4.99 | rating 4.5",
				"2. The Long Road North | Oskar Feld | B00ROAD012 | $5.49 | rating 4.0" }, reader.Lines("find clock"));
			// Every word has to match. No book has "zebra", so nothing is found, even though
			// "clock" alone matches two books.
			Assert.Equal(new[] { "No book is found for \"clock zebra\"." }, reader.Lines("find clock zebra"));
		}

		[Fact]
		public void DetailsOfABookWithItsCoverReviewsAndSimilarBooks()
		{
			string[] details = reader.Lines("details B00SAND001");
			Assert.Equal("The Sand Clock | Mara Quill | B00SAND001", details[0]);
			Assert.Equal("$4.99 | rating 4.5 | sales rank 1 | Lantern House, 2008-03-14 | 1 page | free sample", details[1]);
			Assert.Contains("Similar: Letters from the Lake | Tomas Verrin | B00LAKE002", details);
			Assert.Contains("Customer reviews: 3", details);
			Assert.Equal("Cover: 200x300", details.Last());

			string[] reviews = reader.Lines("reviews");
			Assert.Equal("Reviews of The Sand Clock: 3", reviews[0]);
			Assert.Equal(new[] { "1. 5.0 stars: Could not put it down | Lena Holt, Riverton, 2009-02-01", "   The clock keeps ticking until the last page." }, reviews.Skip(1).Take(2));

			// "similar" works on the book that "details" showed last, so details runs again first.
			// "details 1" then picks a book by its number in the similar list.
			reader.Command("details B00SAND001");
			Assert.Equal(new[] { "The Sand Clock: 2 books", "1. Glass Orchard | Mara Quill, Tomas Verrin | B00GLASS03 | Free | rating 3.5",
				"2. Letters from the Lake | Tomas Verrin | B00LAKE002 | $3.99 | rating 4.0" }, reader.Lines("similar"));
			Assert.Equal("Glass Orchard | Mara Quill, Tomas Verrin | B00GLASS03", reader.Lines("details 1")[0]);
		}

		[Fact]
		public void AnAsinTheStoreDoesNotHaveHasNoDetails()
		{
			// The server's error line comes first, then the program's own message.
			Assert.Equal(new[] { "InvalidAsin: There is no book B00NOPE000 in the store.", "The store has no details of B00NOPE000." }, reader.Lines("details B00NOPE000"));
		}

		[Fact]
		public void ASampleTriedIsDownloadedByTheSyncItStarts()
		{
			registered();
			string[] tried = reader.Lines("try B00FERN008");
			Assert.Matches("^The sample of Under the Fern is on its way to .+\\.$", tried[0]);
			Assert.Equal("Downloaded to the library: Under the Fern (sample)", tried[1]);

			string sample = libraryLine("Under the Fern | Tomas Verrin | B00FERN008 | sample", true);
			Assert.NotNull(sample);
			// A library line begins with its number, which ends at the first '.'; delete takes
			// that number.
			Assert.StartsWith("Deleted: Under the Fern", reader.Command("delete " + sample.Substring(0, sample.IndexOf('.'))));
		}

		[Fact]
		public void BuyingIsRefusedWhenBillingAnswersUnpaid()
		{
			registered();
			Assert.Equal(new[] { "InsufficientFunds: The payment for The Tide Tables ($5.99) was not accepted.", "The book was not bought." }, reader.Lines("buy B00TIDE007"));
		}

		[Fact]
		public void ABookPaidForIsDownloadedAndLeavesWhenTheOrderIsCancelled()
		{
			registered();
			server.setPurchasePaid(ANN, "B00SOUP010");
			string[] bought = reader.Lines("buy B00SOUP010");
			// Captures the order ID from the thank-you line, because unbuy needs it.
			Match order = Regex.Match(bought[0], "^Thank you for buying A Pot of Soup\\. Order (\\S+)\\.$");
			Assert.True(order.Success, bought[0]);
			Assert.Equal("Downloaded to the library: A Pot of Soup", bought[1]);
			Assert.NotNull(libraryLine("A Pot of Soup | Paul Greer | B00SOUP010 | book", true));

			Assert.Equal(new[] { "Cancelled the order " + order.Groups[1].Value + " of A Pot of Soup." }, reader.Lines("unbuy B00SOUP010 " + order.Groups[1].Value));
			// With present false, this waits until no library line names the book.
			Assert.Null(libraryLine("A Pot of Soup", false));
		}
	}
}
