using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.net;
using com.amazon.system.security;
using com.amazon.system.util;
using com.amazon.system.xml;
using com.amazon.winphone.util;
using com.amazon.kcp.info;
using com.amazon.kcp.library;
using com.amazon.kcp.library.models;
using com.selvano.common.library.reader;
using com.amazon.kcp.application;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.store;
using Com.Amazon.System.Io;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.models;
using Debug = com.amazon.kcp.debug.Debug;
using com.amazon.kcp.application.sync.Internal;
using com.amazon.kcp.application.sync;


namespace com.amazon.kcp.sample {
	/// <summary>
	/// Application controller for a test build. It shows the library, the reader and the store; the
	/// info controller is null. Alerts and the register and deregister requests are written to the
	/// message writer; the other page and email requests do nothing.
	/// </summary>
	public class SampleApplicationController : AbstractApplicationController {
		private SampleLibraryController _library;
		private SampleReaderController _reader;
		private SampleStoreController _store;
				
		private AuthenticationManager authenticationManager;
		private ISubAppController currentSubApp;
		private IFileConnectionFactory fileSystem;
		private Runnable gotoLibrary;
		/**
		 * The singleton instance of this object.<br>
		 */
		private static SampleApplicationController instance;
		private LightWebConnector webConnector;
		private System.IO.TextWriter messages;


		/**
		 * Returns the singleton instance of this object.<br>
		 */
		public static SampleApplicationController getInstance(IFileConnectionFactory fileFactory,
		        ISecureStorage secureStorage, IRequestSigner requestSigner, FontFactory fontfactory,
		        ImageFactoryExtended imageFactory, Security security, ApplicationCommands applicationCommand,
		        InflaterFactory inflaterFactory, HttpConnectionFactory httpConnectionFactory, Utilities utilities,
		        SAXParserFactory parserFactory, IUpdateManager updateManager,
		        IDelayedCallbackFactory delayedCallBackFactory) {
			// The instance is created only on the first call; the arguments of every later call
			// are ignored and the existing instance is returned.
			if (instance == null) {
				// The connector is built here so it can be handed both to the base class and to
				// the field that getWebConnector returns.
				HttpWebConnector webConnector = new HttpWebConnector(httpConnectionFactory, utilities);
				
				instance = new SampleApplicationController(fileFactory, secureStorage, requestSigner, fontfactory, imageFactory,
				        security, applicationCommand, inflaterFactory, parserFactory, delayedCallBackFactory, webConnector,
				        updateManager, utilities);
			}
			return instance;
		}
		
		private SampleApplicationController(IFileConnectionFactory fileFactory, ISecureStorage secureStorage,
				IRequestSigner requestSigner, FontFactory fontfactory, ImageFactoryExtended imageFactory, Security security,
				ApplicationCommands applicationCommand, InflaterFactory inflaterFactory, SAXParserFactory parserFactory,
				IDelayedCallbackFactory delayedCallbackFactory, HttpWebConnector webConnector, IUpdateManager updateManager, Utilities utilities) : base(delayedCallbackFactory, 
		        webConnector, fileFactory, secureStorage, requestSigner, imageFactory, updateManager, "1.0.0.0", "KCPTest") {
			
			// The runnable is created up front so that initialize can queue it without allocating
			// anything.
			gotoLibrary = new ShowLibraryPage(this);
			fileSystem = fileFactory;
			this.webConnector = webConnector;
			// The base class's synchronization and authentication managers are the ones its
			// download and to-do managers listen to, so the sample uses the same instances.
			authenticationManager = base.getAuthenticationManager();
			// The reader comes first, since the library page is handed it.
			_reader = new SampleReaderController(this, applicationCommand);
			_library = new SampleLibraryController(this, fileFactory, fontfactory, imageFactory, security, applicationCommand,
			        inflaterFactory, parserFactory, utilities);
			_store = new SampleStoreController(this, imageFactory);
		}

		public override void exit() {
		}

		/**
		 * Returns the authentication manager.
		 */
		public override AuthenticationManager getAuthenticationManager() {
			return authenticationManager ?? base.getAuthenticationManager();
		}

		/**
		 * Returns the current sub-application.
		 */
		public override ISubAppController getCurrentSubApp() {
			return currentSubApp;
		}

		public override IFileConnectionFactory getFileSystem() {
			return fileSystem ?? base.getFileSystem();
		}

		public override long getInternalVersionNumber() {
			// The version number is derived from the same string that is passed to the base
			// constructor.
			return getInternalVersionNumber(getVersionString());
		}

		public string getVersionString() {
			return "1.0.0.0";
		}

		/**
		 * Returns the web connector.
		 */
		public override LightWebConnector getWebConnector() {
			return webConnector ?? base.getWebConnector();
		}

		/**
		 * Returns the info controller.
		 */
		public override IInfoController info() {
			return null;
		}

		/**
		 * Initializes the application.
		 * @param utilities
		 */
		public void initialize(Utilities utilities) {
			// The library page is shown through invokeLater rather than directly, so it runs after
			// initialization has returned.
			utilities.invokeLater(gotoLibrary);
		}

		/**
		 * Returns the store controller.
		 */
		public override IStoreController kindleStore() {
			return _store;
		}

		/**
		 * Returns the library controller.
		 */
		public override ILibraryController library() {
			// Asking for the library also makes it the current sub-application, so
			// getCurrentSubApp stays null until library() has been called.
			currentSubApp = _library;
			return _library;
		}

		/**
		 * @see ApplicationController#openUrl
		 */
		public override void openUrl(string url) {
			// do nothing
		}

		/**
		 * Returns the reader controller.
		 */
		public override IReaderController reader() {
			return _reader;
		}

		public override void showAlert(string title, string msg) {
			showMessage(string.IsNullOrEmpty(msg) ? title : title + ": " + msg);
		}

		public override void showAlertWithDPLink(string title, string msg1, string msg2, string msg3, string asin) {
			showMessage(title + ": " + msg1 + (string.IsNullOrEmpty(msg2) ? "" : " (" + msg2 + ": " + msg3 + ")"));
		}

		public override void showDeregisterPage() {
			showMessage("To deregister this device, type \"deregister\".");
		}

		public override void showRegisterPage() {
			showMessage("This device is not registered; register it with \"register EMAIL PASSWORD\".");
		}

		/**
		 * There is no page to wait on: the user is told to register and the request is
		 * cancelled.
		 */
		public override void showRegisterPage(ICallback successCallback, ICallback cancelationCallback) {
			showRegisterPage();
			if (cancelationCallback != null) {
				cancelationCallback.execute();
			}
		}

		/**
		 * Sets the writer that alerts and the register and deregister requests are shown on;
		 * without one they show nothing.
		 */
		public void setMessageWriter(System.IO.TextWriter writer) {
			messages = writer;
		}

		private void showMessage(string message) {
			if (messages != null) {
				messages.WriteLine(message);
			}
		}

		public override void showWelcomePage() {
		}

		public override void startEmail(string to, string subject, string body) {
			// do nothing
		}



		/**
		 * Runnable to show library page
		 */
		sealed class ShowLibraryPage : Runnable {
			SampleApplicationController controller;
			
			public ShowLibraryPage(SampleApplicationController controller) {
				this.controller = controller;
			}

			public void run() {
				controller._library.showLibraryPage();
			}
		}
	}
}
