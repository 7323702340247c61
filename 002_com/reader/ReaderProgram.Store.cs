using System;
using System.Globalization;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.store;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.store.pages;
using com.amazon.kcp.store.pages.Internal;
using com.amazon.system.drawing;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// The store commands: each goes to the store controller or to its current page, and waits
	/// until the page it leads to has its model from the store, then prints that model. A sample
	/// or a book bought is downloaded by the to-do sync the command starts; the command waits
	/// until its buy-results page reports it in the library.
	/// </summary>
	public partial class ReaderProgram
	{
		// Longer than the store's own request time-out, so a request that fails is reported by it.
		private const int STORE_TIMEOUT = 45000;
		private const int COVER_TIMEOUT = 15000;
		private const int DOWNLOAD_TIMEOUT = 60000;
		private const int COVER_LOADED = 2;
		private const int COVER_FAILED = 3;
		private static readonly Dimension DETAIL_COVER_SIZE = new Dimension(200, 300);

		private void registerStoreCommands()
		{
			commands["store"] = storeList;
			commands["more"] = more;
			commands["browse"] = browse;
			commands["find"] = find;
			commands["details"] = details;
			commands["reviews"] = argument => withDetailPage(page => showPage(page.showCustomerReviews, null));
			commands["similar"] = argument => withDetailPage(page => showPage(page.showSims, null));
			commands["try"] = trySample;
			commands["buy"] = buy;
			commands["unbuy"] = unbuy;
			Command help = commands["help"];
			commands["help"] = argument =>
			{
				help(argument);
				output.WriteLine("store bestsellers|new|picks|top|recommended   list books of the store");
				output.WriteLine("more                      the next page of the list or the reviews");
				output.WriteLine("browse [NODE]             the store's categories; NODE: the books of that category");
				output.WriteLine("find TEXT                 search the store");
				output.WriteLine("details N|ASIN            the details of book N of the list, or of that ASIN");
				output.WriteLine("reviews, similar          the customer reviews of the book, or books like it");
				output.WriteLine("try ASIN                  send the sample of the book; the sync it starts downloads it");
				output.WriteLine("buy ASIN                  buy the book");
				output.WriteLine("unbuy ASIN ORDER          cancel the order of the book");
			};
		}

		private IStoreController store()
		{
			return controller.kindleStore();
		}

		/// <summary>
		/// Runs the work posted to the program's thread until done() or until timeout milliseconds
		/// have passed; tells whether done() came true.
		/// </summary>
		private bool waitForStore(Func<bool> done, int timeout)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
			context.runUntil(() => done() || DateTime.UtcNow > end);
			return done();
		}

		private static bool settled(IAsyncModel model)
		{
			return model.getState() == IAsyncModelState.LOADED || model.getState() == IAsyncModelState.ERROR;
		}

		/// <summary>
		/// Runs the command until it has ended (its kill event, which comes after the page has had
		/// its idle event and shown an error); false when the store does not answer in time.
		/// </summary>
		private bool runStoreCommand(CCommand command)
		{
			bool ended = false;
			CAsynchronousCallbackExecutor executor = new CAsynchronousCallbackExecutor();
			executor.execute(command, new GenericCallback(() => ended = true));
			if (!waitForStore(() => ended, STORE_TIMEOUT))
			{
				executor.cancel();
				output.WriteLine("The store does not answer.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs a store command that shows a page, and prints that page.
		/// </summary>
		private void showCommandPage(CCommand command)
		{
			IBasePage before = store().showCurrentPage();
			if (runStoreCommand(command) && store().showCurrentPage() != before)
			{
				printWhenSettled(store().showCurrentPage());
			}
		}

		/// <summary>
		/// Runs action, which shows a new store page, and prints that page once its model is in;
		/// prints noPage when no page came (null: nothing).
		/// </summary>
		private void showPage(Action action, string noPage)
		{
			IBasePage before = store().showCurrentPage();
			action();
			IBasePage page = store().showCurrentPage();
			if (page == before)
			{
				if (noPage != null)
				{
					output.WriteLine(noPage);
				}
				return;
			}
			printWhenSettled(page);
		}

		private void printWhenSettled(IBasePage page)
		{
			CAsyncPage asyncPage = page as CAsyncPage;
			if (asyncPage != null && !waitForStore(() => settled(asyncPage.getAsyncModel()), STORE_TIMEOUT))
			{
				output.WriteLine("The store does not answer.");
				return;
			}
			if (page is CSearchPage)
			{
				printList(((CSearchPage)page).getModel());
			}
			else if (page is CBrowsePage)
			{
				printNodes(((CBrowsePage)page).getModel());
			}
			else if (page is CReviewsPage)
			{
				printReviews((CReviewsPage)page);
			}
			else if (page is CDetailPage)
			{
				printDetails((CDetailPage)page);
			}
		}

		private void storeList(string argument)
		{
			switch (argument.ToLowerInvariant())
			{
				case "bestsellers":
					showPage(store().showBestSellers, null);
					break;
				case "new":
					showPage(store().showNewNoteworthy, null);
					break;
				case "picks":
					showPage(store().showEditorsPicks, null);
					break;
				case "top":
					showPage(store().showTopSellers, null);
					break;
				case "recommended":
					showPage(store().showRecommended, "Recommendations are for a registered device; register it first.");
					break;
				default:
					output.WriteLine("Give the list: bestsellers, new, picks, top or recommended.");
					break;
			}
		}

		/// <summary>
		/// The next page of the current list or reviews, while the store has more than arrived.
		/// </summary>
		private void more(string argument)
		{
			IBasePage page = store().showCurrentPage();
			ISearchPage list = page as ISearchPage;
			IReviewsPage reviews = page as IReviewsPage;
			if (list == null && reviews == null)
			{
				output.WriteLine("There is no list to go on with; show one first.");
				return;
			}
			if (!settled(((CAsyncPage)page).getAsyncModel()))
			{
				output.WriteLine("The page is still loading.");
				return;
			}
			if (list != null ? !list.canLoadMore() : !reviews.canLoadMore())
			{
				output.WriteLine("That was the last page.");
				return;
			}
			if (list != null)
			{
				list.loadMore();
			}
			else
			{
				reviews.loadMore();
			}
			printWhenSettled(page);
		}

		/// <summary>
		/// Without NODE: the categories below the current list's category, if it has any, or else
		/// the store's top categories. With NODE: the books of that category of the browse page.
		/// </summary>
		private void browse(string argument)
		{
			IBasePage page = store().showCurrentPage();
			if (argument.Length == 0)
			{
				ISearchPage list = page as ISearchPage;
				if (list != null && list.hasSubcategory())
				{
					showPage(list.browseSubcategory, null);
				}
				else
				{
					showPage(store().showBrowse, null);
				}
				return;
			}
			IBrowsePage browsePage = page as IBrowsePage;
			long id;
			IBrowseNode node = null;
			if (browsePage != null && long.TryParse(argument, out id))
			{
				IBrowseModel model = browsePage.getModel();
				for (int i = 0; i < model.getResultList().getCount() && node == null; i++)
				{
					IBrowseNode candidate = (IBrowseNode)model.getResultList().get(i);
					node = candidate.getNodeId() == id ? candidate : null;
				}
			}
			if (node == null)
			{
				output.WriteLine("Give a category the browse page lists; type \"browse\" to list them.");
				return;
			}
			showPage(() => browsePage.openBrowseNode(node), null);
		}

		private void find(string argument)
		{
			if (argument.Length == 0)
			{
				output.WriteLine("Give the text to find.");
				return;
			}
			showCommandPage(new CSearchCommand(store(), controller.getWebConnector(), argument));
		}

		/// <summary>
		/// N is a book of the current list; anything else is taken as an ASIN.
		/// </summary>
		private void details(string argument)
		{
			int number;
			ISearchPage list = store().showCurrentPage() as ISearchPage;
			if (list != null && int.TryParse(argument, out number))
			{
				CSearchModel model = list.getModel();
				if (number < 1 || number > model.getResultList().getCount())
				{
					output.WriteLine(model.getResultList().getCount() == 0 ? "The list has no books." : "Give the number of a book of the list, 1 to " + model.getResultList().getCount() + ".");
					return;
				}
				showCommandPage(new CDetailCommand(store(), controller.getWebConnector(), (IBookInfo)model.getResultList().get(number - 1)));
				return;
			}
			if (argument.Length == 0)
			{
				output.WriteLine("Give the number of a book of the list, or an ASIN.");
				return;
			}
			showCommandPage(new CDetailCommand(store(), controller.getWebConnector(), bookInfo(argument)));
		}

		private static BookInfo bookInfo(string asin)
		{
			BookInfo info = new BookInfo();
			info.setAsin(asin);
			return info;
		}

		private void withDetailPage(Action<CDetailPage> action)
		{
			CDetailPage page = store().showCurrentPage() as CDetailPage;
			if (page == null || page.getModel().getState() != IAsyncModelState.LOADED)
			{
				output.WriteLine("Show the details of a book first (details N|ASIN).");
				return;
			}
			action(page);
		}

		/// <summary>
		/// The detail page of the ASIN, with its details in, or null when the store has none.
		/// </summary>
		private CDetailPage detailPage(string asin)
		{
			CDetailPage page = store().showCurrentPage() as CDetailPage;
			if (page == null || page.getModel().getState() != IAsyncModelState.LOADED || page.getModel().getAsin() != asin)
			{
				if (!runStoreCommand(new CDetailCommand(store(), controller.getWebConnector(), bookInfo(asin))))
				{
					return null;
				}
				page = store().showCurrentPage() as CDetailPage;
				if (page == null || !waitForStore(() => settled(page.getModel()), STORE_TIMEOUT) || page.getModel().getState() != IAsyncModelState.LOADED)
				{
					output.WriteLine("The store has no details of " + asin + ".");
					return null;
				}
			}
			return page;
		}

		/// <summary>
		/// Runs action, an order, on the detail page of the ASIN until the order has ended; returns
		/// the buy-results page it ended in, or null.
		/// </summary>
		private BuyResultsPage order(string asin, Action<CDetailPage> action)
		{
			if (asin.Length == 0)
			{
				output.WriteLine("Give the ASIN of the book.");
				return null;
			}
			CDetailPage page = detailPage(asin);
			if (page == null)
			{
				return null;
			}
			return endOfOrder(page, page.getBuyFinishedEvent(), () => action(page));
		}

		/// <summary>
		/// Runs action, which starts an order from page, until the order has ended: in a new page,
		/// the buy-results page returned; or in finishedEvent, raised once while action runs (no
		/// registered device), or else twice, by the command's idle event and then by its kill
		/// event, after the page has shown the error.
		/// </summary>
		private BuyResultsPage endOfOrder(IBasePage page, IEventProvider finishedEvent, Action action)
		{
			int finished = 0;
			ICallback onFinished = new GenericCallback(() => finished++);
			finishedEvent.register(onFinished);
			action();
			bool endedAtOnce = finished > 0;
			waitForStore(() => endedAtOnce || finished >= 2 || store().showCurrentPage() != page, STORE_TIMEOUT);
			if (finishedEvent.isRegistered(onFinished))
			{
				finishedEvent.unregister(onFinished);
			}
			return store().showCurrentPage() != page ? store().showCurrentPage() as BuyResultsPage : null;
		}

		private void trySample(string argument)
		{
			BuyResultsPage page = order(argument, detail => detail.trySample());
			if (page == null)
			{
				output.WriteLine("No sample was sent.");
				return;
			}
			output.WriteLine(page.getModel().getMessage());
			waitForDownload(page);
		}

		private void buy(string argument)
		{
			BuyResultsPage page = order(argument, detail => detail.buy());
			if (page == null)
			{
				output.WriteLine("The book was not bought.");
				return;
			}
			IBuyResultsModel model = page.getModel();
			if (model.wasAlreadyOwned())
			{
				output.WriteLine(model.getMessage() + " (since " + model.getDateAcquired() + ")");
				return;
			}
			output.WriteLine(model.getMessage() + " Order " + model.getOrderID() + ".");
			waitForDownload(page);
		}

		/// <summary>
		/// Cancels through the buy-results page of that order when it is the current page, or else
		/// from the book's detail page.
		/// </summary>
		private void unbuy(string argument)
		{
			string[] words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length != 2)
			{
				output.WriteLine("Give the ASIN of the book and the order.");
				return;
			}
			// Without a registered device the user is told to register, and nothing is sent.
			if (!controller.getAuthenticationManager().isAuthenticated())
			{
				controller.showRegisterPage();
				return;
			}
			BuyResultsPage results = store().showCurrentPage() as BuyResultsPage;
			BuyResultsPage cancelled;
			if (results != null && results.getModel().getBookDetails().getAsin() == words[0] && results.getModel().getOrderID() == words[1])
			{
				cancelled = endOfOrder(results, results.getCancelFinishedEvent(), results.unBuy);
			}
			else
			{
				cancelled = order(words[0], detail =>
				{
					BuyResultsModel model = new BuyResultsModel();
					model.setBookDetails(detail.getModel().getBookDetail());
					model.setOrderID(words[1]);
					new UnBuyCommand(controller, model, detail).execute();
				});
			}
			if (cancelled == null)
			{
				output.WriteLine("The order was not cancelled.");
				return;
			}
			output.WriteLine("Cancelled the order " + cancelled.getModel().getOrderID() + " of " + cancelled.getModel().getBookDetails().getTitle() + ".");
		}

		/// <summary>
		/// Waits for the download of the book or sample that the order's sync starts, as the
		/// buy-results page reports it.
		/// </summary>
		private void waitForDownload(BuyResultsPage page)
		{
			string title = page.getModel().getBookDetails().getTitle() + (page.getModel().getType() == BuyResultsModel.EBookPurchaseTypeSample ? " (sample)" : "");
			bool completed = false;
			bool failed = false;
			ICallback onCompleted = new GenericCallback(() => completed = true);
			ICallback onFailed = new GenericCallback(() => failed = true);
			page.getDownloadCompleteEvent().register(onCompleted);
			page.getDownloadErrorEvent().register(onFailed);
			waitForStore(() => completed || failed, DOWNLOAD_TIMEOUT);
			page.getDownloadCompleteEvent().unregister(onCompleted);
			page.getDownloadErrorEvent().unregister(onFailed);
			output.WriteLine(completed ? "Downloaded to the library: " + title : failed ? "The download of " + title + " failed." : title + " is not downloaded yet.");
		}

		private void printList(CSearchModel model)
		{
			if (model.getState() == IAsyncModelState.ERROR)
			{
				output.WriteLine("The store could not give the list.");
				return;
			}
			int count = model.getResultList().getCount();
			if (count == 0)
			{
				output.WriteLine(model.getModelType() == ISearchModelConstants.enumSearch ? "No book is found for \"" + model.getSearchTerm() + "\"." : "The list is empty.");
				return;
			}
			output.WriteLine(model.getViewTitle() + ": " + quantity(model.getTotalItems(), "book", "books") + (count < model.getTotalItems() ? ", " + count + " shown (more: the next page)" : ""));
			for (int i = 0; i < count; i++)
			{
				BookDetails book = (BookDetails)model.getResultList().get(i);
				output.WriteLine((i + 1) + ". " + book.getTitle() + " | " + book.getAuthor() + " | " + book.getAsin() + " | " + book.getPrice() + " | rating " + rating(book.getRating()));
			}
			if (model.getModelType() == ISearchModelConstants.enumBrowseANode)
			{
				output.WriteLine("(browse: the categories of " + model.getViewTitle() + ")");
			}
		}

		private void printNodes(IBrowseModel model)
		{
			if (model.getState() == IAsyncModelState.ERROR)
			{
				output.WriteLine("The store could not give its categories.");
				return;
			}
			output.WriteLine((model.isRootBrowseNode() ? "The store" : model.getParentNodeName()) + ": " + quantity(model.getResultList().getCount(), "category", "categories"));
			for (int i = 0; i < model.getResultList().getCount(); i++)
			{
				IBrowseNode node = (IBrowseNode)model.getResultList().get(i);
				output.WriteLine(node.getNodeId() + ". " + node.getName() + " (" + quantity(node.getCount(), "book", "books") + ")");
			}
		}

		private void printReviews(CReviewsPage page)
		{
			IReviewsModel model = page.getModel();
			if (model.getState() == IAsyncModelState.ERROR)
			{
				output.WriteLine("The store could not give the reviews.");
				return;
			}
			int count = model.getResultList().getCount();
			output.WriteLine("Reviews of " + page.getBookDetail().getTitle() + ": " + model.getTotalItems() + (count < model.getTotalItems() ? ", " + count + " shown (more: the next page)" : ""));
			for (int i = 0; i < count; i++)
			{
				IReviewInfo review = (IReviewInfo)model.getResultList().get(i);
				output.WriteLine((i + 1) + ". " + rating(review.getRating()) + " stars: " + review.getSummary() + " | " + review.getReviewer() + ", " + review.getLocation() + ", " + review.getDate());
				output.WriteLine("   " + review.getBody());
			}
		}

		/// <summary>
		/// The details of the book and its cover, downloaded at the detail page's size.
		/// </summary>
		private void printDetails(CDetailPage page)
		{
			IDetailsModel model = page.getModel();
			if (model.getState() == IAsyncModelState.ERROR)
			{
				output.WriteLine("The store has no details of " + model.getAsin() + ".");
				return;
			}
			IBookDetails book = model.getBookDetail();
			output.WriteLine(book.getTitle() + " | " + book.getAuthor() + " | " + book.getAsin());
			output.WriteLine(book.getPrice() + " | rating " + rating(book.getRating()) + " | sales rank " + book.getSalesRank() + " | " + book.getPublisher() + ", " + book.getPublicationDate()
				+ " | " + book.getNumPages() + (book.getNumPages() == "1" ? " page | " : " pages | ") + (book.hasSample() ? "free sample" : "no sample"));
			output.WriteLine(book.getDescription());
			for (int i = 0; i < book.getSimCount(); i++)
			{
				output.WriteLine("Similar: " + book.getSim(i).getTitle() + " | " + book.getSim(i).getAuthor() + " | " + book.getSim(i).getAsin());
			}
			output.WriteLine("Customer reviews: " + book.getTotalCustomerReviewCount());
			page.downloadCovers(DETAIL_COVER_SIZE);
			if (waitForStore(() => book.getCoverState() == COVER_LOADED || book.getCoverState() == COVER_FAILED, COVER_TIMEOUT) && book.getCoverState() == COVER_LOADED)
			{
				output.WriteLine("Cover: " + book.getCover().getWidth() + "x" + book.getCover().getHeight());
			}
			else
			{
				output.WriteLine("Cover: none");
			}
		}

		private static string quantity(int number, string one, string many)
		{
			return number + " " + (number == 1 ? one : many);
		}

		private static string rating(float value)
		{
			return value.ToString("0.0", CultureInfo.InvariantCulture);
		}
	}
}
