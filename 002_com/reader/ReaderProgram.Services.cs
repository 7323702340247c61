using System;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.application.pages.Internal;
using com.amazon.kcp.application.sync.Internal;
using com.amazon.kcp.library.Internal.commands;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.library.pages;
using com.amazon.kcp.library.pages.Internal;
using com.amazon.kcp.reader.models;
using com.amazon.system.drawing;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// The account and library services: registering and deregistering the device, the sync with
	/// the server, the archived items (the books of the account that are not on the device), their
	/// download and covers, and the server's last page read of the open book. Each command runs the
	/// program's pages and commands, then runs the work posted to the program's thread until they
	/// have ended.
	/// </summary>
	public partial class ReaderProgram
	{
		// How long a command waits for the server, in milliseconds.
		private const int SERVICE_TIMEOUT = 60000;
		private const int ARCHIVED_COVER_WIDTH = 150;
		private const int ARCHIVED_COVER_HEIGHT = 200;

		/// <summary>
		/// Registers the commands, loads the sync metadata cached by the last run and starts the
		/// program as CStartupCommand does: a launch sync when the device is registered, and the
		/// update manager's start.
		/// </summary>
		private void startServices()
		{
			controller.setMessageWriter(output);
			commands["register"] = register;
			commands["deregister"] = deregister;
			commands["sync"] = sync;
			commands["archived"] = archived;
			commands["download"] = download;
			commands["covers"] = covers;
			commands["lastread"] = lastRead;
			controller.deserializeSyncMetadataCache();
			new CStartupCommand(controller.getSynchronizationManager(), controller.getUpdateManager(), controller.kindleStore(), controller.getWebConnector()).execute();
		}

		private void helpServices()
		{
			output.WriteLine("register EMAIL PASSWORD   register this device to the account on the server");
			output.WriteLine("deregister                deregister this device; its credentials and account secrets are cleared");
			output.WriteLine("sync                      upload the annotations, update the account's books, run the server's to-do list");
			output.WriteLine("archived                  list the account's books that are not on this device");
			output.WriteLine("download N                download book N of the archived items into the library");
			output.WriteLine("covers                    load the covers of the archived items");
			output.WriteLine("lastread                  get the server's last page read of the open book; go there when it is further on");
		}

		/// <summary>
		/// Runs the work posted to the program's thread until done() or the time is up; says so and
		/// gives false when the time ran out.
		/// </summary>
		private bool waitForServer(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddMilliseconds(SERVICE_TIMEOUT);
			context.runUntil(() => done() || DateTime.Now > end);
			if (!done())
			{
				output.WriteLine("The server did not answer in time.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs the command until it ends; true when it ended without an error.
		/// </summary>
		private bool runCommand(IAsynchronousCallback command)
		{
			bool finished = false;
			CAsynchronousCallbackExecutor executor = new CAsynchronousCallbackExecutor();
			executor.execute(command, new GenericCallback(() => finished = true));
			if (!waitForServer(() => finished))
			{
				executor.cancel();
				return false;
			}
			return !executor.hasError();
		}

		/// <summary>
		/// True when the device is registered; otherwise the user is told to register.
		/// </summary>
		private bool registered()
		{
			if (controller.getAuthenticationManager().isAuthenticated())
			{
				return true;
			}
			controller.showRegisterPage();
			return false;
		}

		private void register(string argument)
		{
			string[] words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length != 2)
			{
				output.WriteLine("Give the e-mail address and the password: register EMAIL PASSWORD.");
				return;
			}
			AuthenticationManager authentication = controller.getAuthenticationManager();
			if (authentication.isAuthenticated())
			{
				output.WriteLine("This device is already registered to " + authentication.getUserName() + "; type \"deregister\" first.");
				return;
			}
			bool succeeded = false;
			bool failed = false;
			RegisterPage page = new RegisterPage(controller, new GenericCallback(() => succeeded = true), null);
			page.getFailureEventProvider().register(new GenericCallback(() => failed = true));
			// A registration queues the first sync.
			runSyncs(() =>
			{
				page.register(words[0], words[1], page.getStatusTracker());
				if (!waitForServer(() => succeeded || failed))
				{
					return false;
				}
				if (failed)
				{
					output.WriteLine("The device is not registered.");
					return false;
				}
				output.WriteLine("Registered this device (" + authentication.getDeviceName() + ") to " + authentication.getUserName() + ".");
				return true;
			}, SyncType.LOGIN);
		}

		private void deregister(string argument)
		{
			AuthenticationManager authentication = controller.getAuthenticationManager();
			if (!authentication.isAuthenticated())
			{
				output.WriteLine("This device is not registered.");
				return;
			}
			string user = authentication.getUserName();
			bool succeeded = false;
			bool failed = false;
			DeregisterPage page = new DeregisterPage(controller);
			page.getSuccessEventProvider().register(new GenericCallback(() => succeeded = true));
			page.getFailureEventProvider().register(new GenericCallback(() => failed = true));
			page.deregister(false);
			if (waitForServer(() => succeeded || failed))
			{
				output.WriteLine(failed ? "The device could not be deregistered." : "Deregistered this device from " + user + "; its credentials and account secrets are cleared.");
			}
		}

		/// <summary>
		/// The user's sync of the library, and then, when a book is open, the sync of that book:
		/// its annotations and the server's last page read of it.
		/// </summary>
		private void sync(string argument)
		{
			if (!registered())
			{
				return;
			}
			SynchronizationManager manager = controller.getSynchronizationManager();
			IBookDocument document = controller.reader().getCurrentBook();
			// The book's sync is dropped for a sample or a book without an ASIN.
			bool book = document != null && !document.getBookInfo().isSample() && !string.IsNullOrEmpty(document.getBookInfo().getAsin());
			runSyncs(() =>
			{
				manager.sync(new SyncParameters(SyncType.MANUAL, null, DateTime.MinValue, null));
				if (book)
				{
					manager.sync(new SyncParameters(SyncType.BOOK_MANUAL, document.getBookInfo(), DateTime.MinValue, null));
				}
				return true;
			}, book ? SyncType.BOOK_MANUAL : SyncType.MANUAL);
		}

		/// <summary>
		/// Runs start, which queues syncs, the last of type last (false: it queued none), and waits
		/// until that one has finished, or until a deregistration has cancelled the syncs, telling
		/// each to-do item's result as it comes; then sums up.
		/// </summary>
		private void runSyncs(Func<bool> start, SyncType last)
		{
			SynchronizationManager manager = controller.getSynchronizationManager();
			AuthenticationManager authentication = controller.getAuthenticationManager();
			SyncResult result = SyncResult.SUCCESS;
			bool finished = false;
			ICallback onFinished = new GenericCallback(() =>
			{
				SyncParameters parameters = manager.getSyncParameters();
				if (parameters.getResult() != SyncResult.SUCCESS)
				{
					result = parameters.getResult();
				}
				finished |= parameters.getType() == last;
			});
			manager.getSyncFinishedEvent().register(onFinished);
			bool done = watchTodoItems(() => start() && waitForServer(() => finished || (!authentication.isAuthenticated() && !manager.isSyncing())));
			manager.getSyncFinishedEvent().unregister(onFinished);
			if (!done)
			{
				return;
			}
			if (!authentication.isAuthenticated())
			{
				output.WriteLine("The server deregistered this device; its credentials and account secrets are cleared.");
				return;
			}
			output.WriteLine(result == SyncResult.SUCCESS ? "Synced." : "The sync ended: " + result + ".");
			output.WriteLine("The account has " + controller.getDownloadManager().getSyncMetadata().getResultList().getCount() + " books, "
				+ controller.library().getArchivedItems().getBookCount() + " of them not on this device (type \"archived\").");
		}

		/// <summary>
		/// Runs wait while telling the result of each to-do item processed meanwhile.
		/// </summary>
		private bool watchTodoItems(Func<bool> wait)
		{
			LocalTodoManager todo = controller.getTodoManager();
			IStatefulTodoItemCallback processed = new StatefulTodoItemCallback(item => output.WriteLine(describe(item, false)));
			IStatefulTodoItemCallback failed = new StatefulTodoItemCallback(item => output.WriteLine(describe(item, true)));
			todo.getItemProcessedEvent().register(processed);
			todo.getItemErrorEvent().register(failed);
			try
			{
				return wait();
			}
			finally
			{
				todo.getItemProcessedEvent().unregister(processed);
				todo.getItemErrorEvent().unregister(failed);
			}
		}

		/// <summary>
		/// "To-do GET EBOK B00BREAD05 (Everyday Bread): completed", with the reason of a failure.
		/// </summary>
		private static string describe(StatefulTodoItemWrapper item, bool failed)
		{
			TodoItem todo = item.getTodoItem();
			string status = item.getCompletionStatus();
			if (failed && status == StatefulTodoItemWrapper.CompletionStatus.COMPLETED.ToString())
			{
				status = StatefulTodoItemWrapper.CompletionStatus.FAILED.ToString();
			}
			string reason = string.IsNullOrEmpty(todo.getServerFailureCode()) ? item.getSubstate() : todo.getServerFailureCode();
			return "To-do " + todo.getActionString() + " " + todo.getTypeString() + (string.IsNullOrEmpty(todo.getKey()) ? "" : " " + todo.getKey())
				+ (string.IsNullOrEmpty(todo.getTitle()) ? "" : " (" + todo.getTitle() + ")") + ": " + status.ToLowerInvariant()
				+ (failed && !string.IsNullOrEmpty(reason) ? ", " + reason : "");
		}

		/// <summary>
		/// Shows the archived items page, which brings the sync metadata up to date, and lists its
		/// books.
		/// </summary>
		private void archived(string argument)
		{
			CArchivedItemsLibrary items = (CArchivedItemsLibrary)controller.library().getArchivedItems();
			CGetArchivedItemsCommand command = new CGetArchivedItemsCommand(controller, controller.getAuthenticationManager(), controller.library(), controller.getDownloadManager(), items);
			if (!runCommand(command))
			{
				if (controller.getAuthenticationManager().isAuthenticated())
				{
					output.WriteLine("The account's books could not be had from the server.");
				}
				return;
			}
			if (items.getBookCount() == 0)
			{
				output.WriteLine("Every book of the account is on this device.");
				return;
			}
			for (int i = 0; i < items.getBookCount(); i++)
			{
				IMetadata book = items.getArchivedBookFromIndex(i);
				output.WriteLine((i + 1) + ". " + shown(book.getTitle()) + " | " + shown(string.Join("; ", book.getAuthors())) + " | " + shown(book.getAsin()) + " | "
					+ shown(book.getCdeContentType()) + " | " + downloadState(book));
			}
		}

		private static string downloadState(IMetadata book)
		{
			string error = string.IsNullOrEmpty(book.getErrorState()) ? "" : " (" + book.getErrorState()
				+ (string.IsNullOrEmpty(book.getErrorSubstate()) ? "" : ": " + book.getErrorSubstate()) + ")";
			switch (book.getDownloadState())
			{
				case IDownloadBookItemConstants.DBS_DOWNLOADING:
					return "downloading";
				case IDownloadBookItemConstants.DBS_ERROR:
					return "download failed" + error;
				case IDownloadBookItemConstants.DBS_DOWNLOADED:
					return "on this device";
				default:
					return "not downloaded" + error;
			}
		}

		/// <summary>
		/// The archived item of the listing numbered by argument, or null after saying what is
		/// expected.
		/// </summary>
		private IMetadata archivedItem(string argument)
		{
			IArchivedItemsLibrary items = controller.library().getArchivedItems();
			int number;
			if (items.getBookCount() == 0)
			{
				output.WriteLine("There are no archived items; list them with \"archived\".");
				return null;
			}
			if (!int.TryParse(argument, out number) || number < 1 || number > items.getBookCount())
			{
				output.WriteLine("Give the number of a book of the archived items, 1 to " + items.getBookCount() + ".");
				return null;
			}
			return items.getArchivedBookFromIndex(number - 1);
		}

		/// <summary>
		/// Queues the download of an archived item on the to-do list, as its page does, and waits
		/// until the list has run it.
		/// </summary>
		private void download(string argument)
		{
			IMetadata book = archivedItem(argument);
			if (book == null || !registered())
			{
				return;
			}
			string asin = book.getAsin();
			string title = book.getTitle();
			bool? succeeded = null;
			LocalTodoManager todo = controller.getTodoManager();
			IStatefulTodoItemCallback processed = new StatefulTodoItemCallback(item =>
			{
				if (item.getTodoItem().getKey() == asin)
				{
					succeeded = true;
				}
			});
			IStatefulTodoItemCallback failed = new StatefulTodoItemCallback(item =>
			{
				if (item.getTodoItem().getKey() == asin)
				{
					succeeded = false;
					output.WriteLine(describe(item, true));
				}
			});
			todo.getItemProcessedEvent().register(processed);
			todo.getItemErrorEvent().register(failed);
			output.WriteLine("Downloading \"" + title + "\"...");
			CArchivedItemsPage.downloadBook(controller, book);
			bool done = waitForServer(() => succeeded != null);
			// The library adds the book through work it posted to the program's thread before the
			// item was processed.
			context.runPending();
			todo.getItemProcessedEvent().unregister(processed);
			todo.getItemErrorEvent().unregister(failed);
			if (done)
			{
				output.WriteLine(succeeded == true && controller.library().getLocalLibrary().getBook(asin, book.isSample()) != null
					? "Downloaded \"" + title + "\" into the library." : "\"" + title + "\" could not be downloaded.");
			}
		}

		/// <summary>
		/// Loads the covers of the archived items that have none yet, from the cover cache or else
		/// from the server, and tells their sizes.
		/// </summary>
		private void covers(string argument)
		{
			IArchivedItemsLibrary items = controller.library().getArchivedItems();
			if (items.getBookCount() == 0)
			{
				output.WriteLine("There are no archived items; list them with \"archived\".");
				return;
			}
			int[] indexes = new int[items.getBookCount()];
			for (int i = 0; i < indexes.Length; i++)
			{
				indexes[i] = i;
			}
			IArchivedItemsPage page = controller.library().showArchivedItemsPage(null, items);
			page.downloadCovers(indexes, new Dimension(ARCHIVED_COVER_WIDTH, ARCHIVED_COVER_HEIGHT));
			waitForServer(() =>
			{
				for (int i = 0; i < indexes.Length; i++)
				{
					if (items.getArchivedBookFromIndex(i).getCoverState() < 2)
					{
						return false;
					}
				}
				return true;
			});
			for (int i = 0; i < indexes.Length; i++)
			{
				IMetadata book = items.getArchivedBookFromIndex(i);
				Image cover = book.getCoverState() == 2 ? book.getCover() : null;
				output.WriteLine((i + 1) + ". " + shown(book.getTitle()) + ": " + (cover == null ? "no cover" : "cover " + cover.getWidth() + "x" + cover.getHeight()));
			}
		}

		/// <summary>
		/// Asks the server for the last page read of the open book; the book goes there when it
		/// is further on than the page shown.
		/// </summary>
		private void lastRead(string argument)
		{
			IBookDocument document = controller.reader().getCurrentBook();
			if (document == null)
			{
				output.WriteLine("No book is open; open one with \"open N\".");
				return;
			}
			ILocalBookInfo book = document.getBookInfo();
			if (string.IsNullOrEmpty(book.getAsin()) || book.isSample())
			{
				output.WriteLine("The server keeps no last page read of this book.");
				return;
			}
			if (!registered())
			{
				return;
			}
			bool moved = false;
			ICallback arrived = new GenericCallback(() => moved = true);
			book.getAtTheFurtherReadLocationEvent().register(arrived);
			bool answered = runCommand(new UpdateLocationCommand(book, controller, controller.getAuthenticationManager(), controller.library().getLocalLibrary(), controller.getWebConnector()));
			book.getAtTheFurtherReadLocationEvent().unregister(arrived);
			ServerLastPageReadDesc last = book.getServerLastPageRead();
			if (!answered || last == null)
			{
				output.WriteLine("The server's last page read could not be had.");
				return;
			}
			output.WriteLine("The server's last page read is at position " + last.position + (string.IsNullOrEmpty(last.message) ? "" : " (" + last.message + ")") + ".");
			IBookNavigator navigator = document.getNavigator();
			output.WriteLine(moved ? "It is further on; went there: page " + navigator.getPageNumber() + " of " + navigator.getLastPageNumber() + "."
				: "This page is as far on; the book stays here.");
		}
	}
}
