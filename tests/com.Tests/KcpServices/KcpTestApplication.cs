/*
 * Builds an application controller for tests that runs with no network or user interface. An HTTP
 * double answers each connection from the test's responder and records the exchange. A temporary
 * folder holds files and secure storage, and queued utilities make the test's thread the program's
 * thread. create saves the process-wide device provider and utilities in static fields, installs
 * test ones, then constructs the controller; Dispose puts the saved ones back and deletes the
 * folder. Work that requests post to the program's thread runs only while a test calls waitFor, so
 * a test starts an operation and then waits on a condition.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.amazon.foundation;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.info;
using com.amazon.kcp.library;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.pages;
using com.amazon.kcp.platform.Internal;
using com.amazon.kcp.reader;
using com.amazon.kcp.store;
using com.amazon.system.drawing;
using com.amazon.system.io.Internal;
using com.amazon.system.net;
using com.amazon.system.util.Internal;
using com.amazon.winphone.util;

namespace com.Tests.KcpServices
{
	/// <summary>
	/// One HTTP exchange as the test double saw it.
	/// </summary>
	public class HttpExchange
	{
		public string Url;
		public string Method = HttpConnection.GET;
		/// <summary>
		/// Filled by both setRequestHeader and setRequestProperty; a later value for the same name
		/// replaces the earlier one.
		/// </summary>
		public Dictionary<string, string> Headers = new Dictionary<string, string>();
		/// <summary>
		/// Stays null when the request wrote no body.
		/// </summary>
		public string Body;
		/// <summary>
		/// A responder that sets nothing leaves a 404 with an empty body.
		/// </summary>
		public int Status = 404;
		public string Response = "";
	}

	/// <summary>
	/// HttpConnectionFactory double: every connection answers from the responder, which gets the
	/// exchange (URL, method, headers, body) and fills in status and response text. Nothing
	/// leaves the process.
	/// </summary>
	public class StringHttpFactory : HttpConnectionFactory
	{
		private readonly Action<HttpExchange> responder;
		private readonly List<HttpExchange> exchanges = new List<HttpExchange>();

		public StringHttpFactory(Action<HttpExchange> responder)
		{
			this.responder = responder;
		}

		public List<HttpExchange> Exchanges
		{
			// Copies the list under the same lock the connections add under, so a test can read it
			// while requests are still being answered.
			get { lock (exchanges) { return new List<HttpExchange>(exchanges); } }
		}

		public List<HttpExchange> To(string pathPart)
		{
			// Matches any URL that contains the text, in the order the exchanges were answered, so
			// a test can pick a later exchange by index.
			return Exchanges.FindAll(e => e.Url.Contains(pathPart));
		}

		public HttpConnection getHttpConnection()
		{
			return new Connection(this);
		}

		public int getMaxParallelConnections()
		{
			return 4;
		}

		/// <summary>
		/// One Connection per getHttpConnection call. open starts a fresh exchange, so open must
		/// come before the setters, which write into that exchange.
		/// </summary>
		private class Connection : HttpConnection
		{
			private readonly StringHttpFactory factory;
			private HttpExchange exchange;
			private MemoryStream body;
			private bool answered;

			public Connection(StringHttpFactory factory)
			{
				this.factory = factory;
			}

			/// <summary>
			/// Runs the responder once per open, on the first call that needs the answer: response
			/// code, content length or input stream. Later calls return the same exchange. The
			/// exchange is recorded only at that point, so a request whose answer is never read
			/// does not appear in Exchanges.
			/// </summary>
			private HttpExchange answer()
			{
				if (!answered)
				{
					answered = true;
					// MemoryStream.ToArray still returns the bytes after the caller has closed the
					// stream.
					exchange.Body = body == null ? null : Encoding.UTF8.GetString(body.ToArray());
					factory.responder(exchange);
					lock (factory.exchanges)
					{
						factory.exchanges.Add(exchange);
					}
				}
				return exchange;
			}

			public override void close() { }
			/// <summary>
			/// Counts UTF-8 bytes, not characters, to match the stream getInputStream returns; "é"
			/// counts as 2.
			/// </summary>
			public override long getContentLength() { return Encoding.UTF8.GetByteCount(answer().Response); }
			public override string getContentType() { return "text/xml"; }
			/// <summary>
			/// Only Content-Length is answered; any other header reads as null.
			/// </summary>
			public override string getHeaderField(string name) { return name == "Content-Length" ? Convert.ToString(getContentLength()) : null; }
			public override Stream getInputStream() { return new MemoryStream(Encoding.UTF8.GetBytes(answer().Response)); }
			public override int getMaxResponseSize() { return 0; }
			/// <summary>
			/// Each call replaces the body, so only the last stream written reaches the responder.
			/// </summary>
			public override Stream getOutputStream() { return body = new MemoryStream(); }
			public override int getResponseCode() { return answer().Status; }
			public override void open(string url) { exchange = new HttpExchange { Url = url }; body = null; answered = false; }
			public override void prime(string url) { }
			public override void setRequestHeader(string field, string value) { exchange.Headers[field] = value; }
			public override void setRequestMethod(string method) { exchange.Method = method; }
			public override void setRequestProperty(string key, string value) { exchange.Headers[key] = value; }
			public override void setTimeout(long millis) { }
		}
	}

	/// <summary>
	/// Runs posted work at once on the calling thread.
	/// </summary>
	public class InlineUtilities : com.amazon.system.Utilities
	{
		/// <summary>
		/// Reports every thread as the event thread.
		/// </summary>
		public bool hasEventThread() { return true; }
		public bool isEventThread() { return true; }
		public void invokeAndWait(Runnable runnable) { runnable.run(); }
		public void invokeLater(Runnable runnable) { runnable.run(); }
	}

	/// <summary>
	/// The test's thread as the program's thread: work posted to it runs while the test waits
	/// (KcpTestApplication.waitFor), as the program runs it between and during its commands.
	/// </summary>
	public class QueuedUtilities : com.amazon.system.Utilities
	{
		public readonly ProgramThreadContext Context = new ProgramThreadContext();
		public bool hasEventThread() { return true; }
		/// <summary>
		/// Only the context's own thread counts as the program's thread, so work from any other
		/// thread goes through the context.
		/// </summary>
		public bool isEventThread() { return Context.isProgramThread(); }
		public void invokeAndWait(Runnable runnable) { Context.Send(state => runnable.run(), null); }
		public void invokeLater(Runnable runnable) { Context.Post(state => runnable.run(), null); }
	}

	/// <summary>
	/// Signs as "VERB path", so a test can see what a request signed.
	/// </summary>
	public class TextRequestSigner : IRequestSigner
	{
		/// <summary>
		/// The body is left out of the digest, so a test can check the verb and path alone. The
		/// token and key setters keep nothing.
		/// </summary>
		public string digestHeaderForRequest(string httpVerb, string urlPath, string body) { return httpVerb + " " + urlPath; }
		public void removeTokenAndKey() { }
		public void setKey(string key) { }
		public void setToken(string adpToken) { }
	}

	/// <summary>
	/// Fixed device values. Requests built from them carry these strings, such as the device type
	/// id and the OS version.
	/// </summary>
	public class TestDevice : IDeviceInformationProvider
	{
		public string getDeviceId() { return "SERIAL1"; }
		public string getDeviceModelId() { return "Test Model:1"; }
		public string getDeviceName() { return "Test Reader"; }
		public string getDeviceType() { return "TEST"; }
		public string getDeviceTypeId() { return "TYPE1"; }
		public string getOsVersion() { return "OS 5.1"; }
		public string getPid() { return "PID1"; }
	}

	public class RecordingUpdateManager : IUpdateManager
	{
		public readonly List<SoftwareUpdateTodoItem> Updates = new List<SoftwareUpdateTodoItem>();
		public void processUpdateTodoItem(SoftwareUpdateTodoItem todoItem) { lock (Updates) { Updates.Add(todoItem); } }
		public void clearSecureStorage() { }
		public void processStartup() { }
		/// <summary>
		/// The version this double reports as latest known; requests that carry it show 7.
		/// </summary>
		public long getLatestKnownAppVersion() { return 7; }
		public void initialize(ISecureStorage secureStorage, IKindleApplicationController appController) { }
	}

	/// <summary>
	/// Keeps delayed callbacks without running them.
	/// </summary>
	public class HeldDelayedCallbackFactory : IDelayedCallbackFactory
	{
		public readonly List<long> Delays = new List<long>();
		/// <summary>
		/// When the returned callback runs, it records the delay; the given callback is never run.
		/// Delays therefore lists only the delays whose returned callbacks were run.
		/// </summary>
		public ICallback createDelayedCallack(long delayInMilliseconds, ICallback callback)
		{
			return new com.amazon.foundation.Internal.GenericCallback(() => { lock (Delays) { Delays.Add(delayInMilliseconds); } });
		}
	}

	/// <summary>
	/// The application wired as the program wires it (AbstractApplicationController), over a
	/// temporary folder and the string HTTP double, with the creating thread as its program's
	/// thread. Signed in when asked.
	/// </summary>
	public class KcpTestApplication : AbstractApplicationController, IDisposable
	{
		public readonly string Folder;
		public readonly StringHttpFactory Http;
		/// <summary>
		/// Set by showRegisterPage: index 0 holds the success callback and index 1 the cancelation
		/// callback, so a test can answer the register prompt.
		/// </summary>
		public ICallback[] RegisterCallbacks;
		public readonly RecordingUpdateManager Updates;
		private readonly TestLibraryController libraryController;
		private readonly QueuedUtilities utilities;
		// The process-wide device and utilities, given back on Dispose for the program's tests.
		private static IDeviceInformationProvider previousDevice;
		private static com.amazon.system.Utilities previousUtilities;

		/// <summary>
		/// Each call makes a new folder and new doubles. signedIn decides whether secure storage
		/// starts with a cookie, a token and a key.
		/// </summary>
		public static KcpTestApplication create(Action<HttpExchange> responder, bool signedIn)
		{
			try
			{
				// getProvider throws when no provider has been installed. In that case null is
				// saved, and Dispose installs null back.
				previousDevice = DeviceInformationProviderFactory.getProvider();
			}
			catch (com.amazon.foundation.util.Internal.IllegalStateException)
			{
				previousDevice = null;
			}
			// These saved values are static, so they hold whatever the most recent create found.
			previousUtilities = com.amazon.system.SynchronizationUtilities.getUtilities();
			// A GUID in N format gives each application its own folder. The trailing separator
			// lets later code append file names directly, as folder + "secure.txt" does below.
			string folder = Path.Combine(Path.GetTempPath(), "kcp-services-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(folder);
			DeviceInformationProviderFactory.initialize(new TestDevice());
			// Inline utilities are installed process-wide before the controller is built. The
			// controller gets its own QueuedUtilities through the constructor.
			com.amazon.system.SynchronizationUtilities.setUtilities(new InlineUtilities());
			FileSecureStorage storage = new FileSecureStorage(folder + "secure.txt");
			if (signedIn)
			{
				// Signed-in requests later send these values, for example as the token header and
				// the cookie.
				storage.setValue("cookie", "COOKIE");
				storage.setValue("token", "TOKEN");
				storage.setValue("key", "KEY");
			}
			StringHttpFactory http = new StringHttpFactory(responder);
			return new KcpTestApplication(folder, http, storage, new RecordingUpdateManager(), new QueuedUtilities());
		}

		/// <summary>
		/// The same QueuedUtilities instance goes to the web connector and is kept for waitFor. The
		/// work the connector posts to it is therefore what waitFor runs.
		/// </summary>
		private KcpTestApplication(string folder, StringHttpFactory http, ISecureStorage storage, RecordingUpdateManager updates, QueuedUtilities utilities)
			: base(new HeldDelayedCallbackFactory(), new HttpWebConnector(http, utilities), new FileConnectionFactory(folder),
				storage, new TextRequestSigner(), null, updates, "1.0.0.5", "KCPTest")
		{
			Folder = folder;
			Http = http;
			Updates = updates;
			this.utilities = utilities;
			libraryController = new TestLibraryController(this);
		}

		public void Dispose()
		{
			// Called even when the saved provider is null, so a run that began with no provider
			// ends with none.
			DeviceInformationProviderFactory.initialize(previousDevice);
			// The saved utilities are put back only if some were found.
			if (previousUtilities != null)
			{
				com.amazon.system.SynchronizationUtilities.setUtilities(previousUtilities);
			}
			try
			{
				// Deletes the folder and everything the application wrote there. An IOException is
				// swallowed so that leftover files don't fail the test.
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Runs the work the requests post to the program's thread until the condition holds, for
		/// 20 seconds at most; tells whether it holds.
		/// </summary>
		public bool waitFor(Func<bool> condition)
		{
			// The deadline is part of the pump's stop condition. The condition is then checked
			// once more, so a timeout returns false and the caller's assert reports it.
			DateTime end = DateTime.Now.AddSeconds(20);
			utilities.Context.runUntil(() => condition() || DateTime.Now > end);
			return condition();
		}

		public override void exit() { }
		/// <summary>
		/// currentAppVersionNumber is held by the base controller.
		/// </summary>
		public override long getInternalVersionNumber() { return currentAppVersionNumber; }
		public override IInfoController info() { return null; }
		public override ISubAppController getCurrentSubApp() { return null; }
		public override IStoreController kindleStore() { return null; }
		/// <summary>
		/// The library is the only sub-controller given; info, store and reader return null.
		/// </summary>
		public override ILibraryController library() { return libraryController; }
		public override void openUrl(string url) { }
		public override IReaderController reader() { return null; }
		public override void showAlert(string title, string msg) { }
		public override void showAlertWithDPLink(string title, string msg, string linkTitle, string linkURL, string asin) { }
		public override void showDeregisterPage() { }
		public override void showRegisterPage() { }
		public override void showRegisterPage(ICallback successCallback, ICallback cancelationCallback) { RegisterCallbacks = new[] { successCallback, cancelationCallback }; }
		public override void showWelcomePage() { }
		public override void startEmail(string to, string subject, string body) { }

		private class TestLibraryController : ILibraryController
		{
			private readonly KcpTestApplication app;
			private CLibrary library;

			public TestLibraryController(KcpTestApplication app)
			{
				this.app = app;
			}

			public CLibrary getLocalLibrary()
			{
				// Builds the library once, on first use; the lock keeps two threads from each
				// building one.
				lock (this)
				{
					if (library == null)
					{
						library = new CLibrary(app.getDownloadManager(), null, app.getWebConnector(), new List<com.amazon.kcp.library.models.Internal.ILibraryCachedBookBuilder>(),
							app.getDelayedCallbackFactory(), app.getFileSystem(), app.Folder, new Dimension());
					}
					return library;
				}
			}

			public IArchivedItemsLibrary getArchivedItems() { return null; }
			/// <summary>
			/// Goes through getLocalLibrary, so asking for a book creates the library if it doesn't
			/// exist yet.
			/// </summary>
			public ILocalBookItem getBookFromAsin(string asin, bool sample) { return getLocalLibrary().getBook(asin, sample); }
			public void showArchivedItemsPage() { }
			public IArchivedItemsPage showArchivedItemsPage(ICommand command, IArchivedItemsLibrary model) { return null; }
			public ILibraryPage showLibraryPage() { return null; }
			public IBasePage showCurrentPage() { return null; }
			public IBasePage showDefaultPage() { return null; }
		}
	}
}
