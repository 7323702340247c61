using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using com.amazon.kcp.application;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.pages;
using com.amazon.kcp.library.pages.Internal;
using com.amazon.kcp.sample;
using com.amazon.system;
using com.amazon.system.drawing.Internal;
using com.amazon.system.io.Internal;
using com.amazon.system.net.Internal;
using com.amazon.system.util.Internal;
using com.amazon.system.xml.Internal;
using com.amazon.winphone.util;
using com.selvano.common.log;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// The console program: it builds the platform classes over one data folder, starts the sample
	/// application controller and hands each typed command, one line each, to the controller, its
	/// pages and models. All of it runs on the program's thread, which runs the work posted to it
	/// between commands and while it waits for the next one.
	/// </summary>
	public partial class ReaderProgram
	{
		public const string DEFAULT_DATA_FOLDER = "data";

		private readonly Dictionary<string, Command> commands = new Dictionary<string, Command>();
		private readonly ProgramThreadContext context;
		private readonly SampleApplicationController controller;
		private readonly TextWriter output;
		private bool quit;
		// The order of the listing: "title", "author", "recent", or null for the library's own order.
		private string sortOrder;

		private delegate void Command(string argument);

		/// <summary>
		/// The one argument is the data folder, "data" when none is given.
		/// </summary>
		public static int Main(string[] args)
		{
			ReaderProgram program = start(args.Length > 0 ? args[0] : DEFAULT_DATA_FOLDER, Console.Out);
			// The standard input is read as a plain stream: Mono's Console.In on a terminal loses the
			// first character of each line.
			program.run(new StreamReader(Console.OpenStandardInput()), Console.IsInputRedirected);
			return 0;
		}

		/// <summary>
		/// Builds the program on the calling thread, which becomes the program's thread; it can be
		/// done once in a process.
		/// </summary>
		public static ReaderProgram start(string dataFolder, TextWriter output)
		{
			return new ReaderProgram(dataFolder, output);
		}

		private ReaderProgram(string dataFolder, TextWriter output)
		{
			this.output = output;
			context = new ProgramThreadContext();
			SynchronizationContextUtilities.SetContext(context, context.getThreadId());
			EventThreadUtilities utilities = new EventThreadUtilities();
			SynchronizationUtilities.setUtilities(utilities);

			FileConnectionFactory files = new FileConnectionFactory(dataFolder);
			string persistentPath = files.getPathDescriptor().getPersistentPath();
			Log.setLogger(new FileLogger(persistentPath + "reader.log"));
			Log.setLogFilter(Log.ERROR | Log.WARNING);
			FileSecureStorage secureStorage = new FileSecureStorage(persistentPath + "secure-storage.txt");
			DeviceSecurity security = new DeviceSecurity(dataFolder, persistentPath + "device-serial.txt", secureStorage);
			DeviceInformationProviderFactory.initialize(new DeviceInformationProvider(security));

			controller = SampleApplicationController.getInstance(files, secureStorage, new HmacRequestSigner(), new GdiFontFactory(),
				new GdiImageFactory(), security, new ConsoleApplicationCommands(output, persistentPath), new ZlibInflaterFactory(),
				new WebRequestHttpConnectionFactory(), utilities, new XmlSAXParserFactory(), new UpdateManager(output),
				new DelayedCallbackFactory(utilities));
			controller.initialize(utilities);
			context.runPending();

			commands["help"] = help;
			commands["library"] = listLibrary;
			commands["sort"] = sort;
			commands["delete"] = delete;
			commands["refresh"] = refresh;
			registerReadingCommands();
			registerTopazCommands();
			registerStoreCommands();
			startServices();
			commands["quit"] = argument => quit = true;
		}

		public ProgramThreadContext getContext()
		{
			return context;
		}

		/// <summary>
		/// Reads the commands on a thread of their own and runs each on the program's thread, until
		/// "quit" or the end of the input; the next line is read once the command before it has run. echo repeats each command, for input that is not typed;
		/// typed input gets a prompt instead.
		/// </summary>
		public void run(TextReader input, bool echo)
		{
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = input.ReadLine()) != null)
				{
					string command = line;
					context.Send(state =>
					{
						if (echo)
						{
							output.WriteLine("> " + command);
						}
						execute(command);
						if (!echo && !quit)
						{
							output.Write("> ");
						}
					}, null);
				}
				context.Post(state => quit = true, null);
			});
			reader.IsBackground = true;
			output.WriteLine("Type \"help\" for the commands.");
			if (!echo)
			{
				output.Write("> ");
			}
			reader.Start();
			runUntilQuit();
			Log.setLogger(null);
		}

		/// <summary>
		/// Runs the work posted to the program's thread until a command quits.
		/// </summary>
		public void runUntilQuit()
		{
			context.runUntil(() => quit);
		}

		/// <summary>
		/// Runs one command line on the program's thread: the command's name, then its argument.
		/// A command that fails reports why and the program goes on.
		/// </summary>
		public void execute(string line)
		{
			string text = line.Trim();
			if (text.Length == 0)
			{
				return;
			}
			int space = text.IndexOf(' ');
			string name = (space < 0 ? text : text.Substring(0, space)).ToLowerInvariant();
			string argument = space < 0 ? "" : text.Substring(space + 1).Trim();
			Command command;
			if (!commands.TryGetValue(name, out command))
			{
				output.WriteLine("Unknown command \"" + name + "\"; type \"help\" for the commands.");
				return;
			}
			try
			{
				command(argument);
			}
			catch (Exception e)
			{
				Log.log(Log.ERROR, "Command failed: " + text, e);
				output.WriteLine("The command failed: " + e.Message);
			}
		}

		private ILibraryPage libraryPage()
		{
			return controller.library().showLibraryPage();
		}

		private CLibrary library()
		{
			return ((CLibraryPage)libraryPage()).getModel();
		}

		/// <summary>
		/// The library's indexes in the order of the listing.
		/// </summary>
		private int[] listingOrder()
		{
			CLibrary model = library();
			switch (sortOrder)
			{
				case "title":
					return model.sortByTitle();
				case "author":
					return model.sortByAuthor();
				case "recent":
					return model.sortByRecent();
				default:
					int[] order = new int[model.getBookCount()];
					for (int i = 0; i < order.Length; i++)
					{
						order[i] = i;
					}
					return order;
			}
		}

		private void help(string argument)
		{
			output.WriteLine("library                   list the books: title, author, ASIN, sample or not");
			output.WriteLine("sort title|author|recent  list the books in that order from now on");
			output.WriteLine("delete N                  delete book N of the listing from the data folder");
			output.WriteLine("refresh                   read the data folder again and list the books");
			helpReading();
			helpServices();
			output.WriteLine("quit                      end the program");
		}

		private void listLibrary(string argument)
		{
			CLibrary model = library();
			int[] order = listingOrder();
			if (order.Length == 0)
			{
				output.WriteLine("The library is empty.");
				return;
			}
			for (int i = 0; i < order.Length; i++)
			{
				IListableBook book = model.getBookFromIndex(order[i]);
				output.WriteLine((i + 1) + ". " + shown(book.getTitle()) + " | " + shown(book.getAuthor()) + " | " + shown(book.getAsin()) + " | " + (book.isSample() ? "sample" : "book")
					+ (model.getBookItemTypeFromIndex(order[i]) == 0 ? "" : " | downloading"));
			}
		}

		/// <summary>
		/// A value the book does not have is shown as "-".
		/// </summary>
		private static string shown(string value)
		{
			return string.IsNullOrEmpty(value) ? "-" : value;
		}

		private void sort(string argument)
		{
			string order = argument.ToLowerInvariant();
			if (order != "title" && order != "author" && order != "recent")
			{
				output.WriteLine("Sort by title, author or recent.");
				return;
			}
			sortOrder = order;
			listLibrary("");
		}

		private void delete(string argument)
		{
			int number;
			int[] order = listingOrder();
			if (!int.TryParse(argument, out number) || number < 1 || number > order.Length)
			{
				output.WriteLine("Give the number of a book of the listing, 1 to " + order.Length + ".");
				return;
			}
			CLibrary model = library();
			int index = order[number - 1];
			if (model.getBookItemTypeFromIndex(index) != 0)
			{
				output.WriteLine("Book " + number + " is still downloading.");
				return;
			}
			ILocalBookItem book = model.getLocalBookItemFromIndex(index);
			output.WriteLine((libraryPage().deleteBook(book) ? "Deleted: " : "Could not delete: ") + book.getTitle());
		}

		private void refresh(string argument)
		{
			library().refreshBookList();
			listLibrary("");
		}
	}
}
