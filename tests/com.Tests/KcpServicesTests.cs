/*
 * Tests the application's sync manager, to-do queue and web-service clients end to end against a
 * KcpTestApplication. Its HTTP double answers from either answerSyncAndTodo or a per-test
 * responder. Asynchronous work is driven by one pattern throughout: register a completion
 * callback, start the operation, then pump the program's thread with waitFor until the callback
 * has run. runSync and execute wrap that pattern. The asserts then read the recorded exchanges,
 * found by URL substring in answer order, along with the models, caches and managers that the
 * responses filled. Each test disposes its application with using, which restores the process-wide
 * state.
 */
using System;
using System.Collections.Generic;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.application.sync.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.library.models;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.store.models.Internal;
using com.amazon.system.drawing;
using com.selvano.common.library.reader;
using com.Tests.KcpServices;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// The application's services: sync orchestration, the to-do queue and the web-service
	/// clients, run as AbstractApplicationController wires them over an HTTP double.
	/// </summary>
	public class KcpServicesTests
	{
		/// <summary>
		/// These two intervals let a second launch sync that falls inside them skip both of its
		/// requests.
		/// </summary>
		private const string SYNC_METADATA_RESPONSE = "<response><sync_time>2010-01-01T00:00:00</sync_time>"
			+ "<min_todo_item_request_interval>30</min_todo_item_request_interval>"
			+ "<min_sync_metadata_request_interval>30</min_sync_metadata_request_interval></response>";

		private const string EMPTY_TODO_RESPONSE = "<response><total_count>0</total_count><items></items></response>";

		/// <summary>
		/// Every request gets status 200. Only sync metadata, to-do items and annotations get a
		/// body, so any other request, such as the annotation upload, sees an empty answer.
		/// </summary>
		private static void answerSyncAndTodo(HttpExchange exchange)
		{
			exchange.Status = 200;
			if (exchange.Url.Contains("/syncMetaData"))
			{
				exchange.Response = SYNC_METADATA_RESPONSE;
			}
			else if (exchange.Url.Contains("/getItems"))
			{
				exchange.Response = EMPTY_TODO_RESPONSE;
			}
			else if (exchange.Url.Contains("/getAnnotations"))
			{
				// The last page read, which a book sync fetches after its upload.
				exchange.Response = "<book><last_read pos=\"1234\" method=\"sync\">read</last_read></book>";
			}
		}

		/// <summary>
		/// Runs one sync through the manager and returns its result.
		/// </summary>
		private static SyncResult runSync(KcpTestApplication app, SyncType type, ILocalBookInfo book, DateTime deadline)
		{
			SynchronizationManager manager = app.getSynchronizationManager();
			bool finished = false;
			SyncResult result = SyncResult.NOT_STARTED;
			// The result is read from the manager's parameters inside the finished callback,
			// before a later sync can replace them.
			ICallback onFinished = new GenericCallback(() => { result = manager.getSyncParameters().getResult(); finished = true; });
			// Registered before the sync starts, so a sync that ends at once is still seen.
			manager.getSyncFinishedEvent().register(onFinished);
			manager.sync(new SyncParameters(type, book, deadline, null));
			Assert.True(app.waitFor(() => finished), "sync did not finish");
			// Unregistered so that later syncs don't write into these locals.
			manager.getSyncFinishedEvent().unregister(onFinished);
			return result;
		}

		[Fact]
		public void LaunchSyncWaitsForTheServerIntervalsWhileLoginAndManualSyncsDoNot()
		{
			using KcpTestApplication app = KcpTestApplication.create(answerSyncAndTodo, true);

			// DateTime.MinValue is not treated as a passed deadline: every sync given it here
			// succeeds.
			Assert.Equal(SyncResult.SUCCESS, runSync(app, SyncType.LAUNCH, null, DateTime.MinValue));
			Assert.Single(app.Http.To("/syncMetaData"));
			Assert.Single(app.Http.To("/getItems"));

			// Within the intervals the server gave, a second launch asks for nothing.
			Assert.Equal(SyncResult.SUCCESS, runSync(app, SyncType.LAUNCH, null, DateTime.MinValue));
			Assert.Single(app.Http.To("/syncMetaData"));
			Assert.Single(app.Http.To("/getItems"));

			// A login sync ignores the intervals, so both requests go out again, but without the
			// customer reason. Exchanges keep answer order, so index 1 below is the login sync's
			// pull and index 2 the manual sync's pull.
			Assert.Equal(SyncResult.SUCCESS, runSync(app, SyncType.LOGIN, null, DateTime.MinValue));
			Assert.Equal(2, app.Http.To("/syncMetaData").Count);
			Assert.Equal(2, app.Http.To("/getItems").Count);
			Assert.DoesNotContain("reason=Customer", app.Http.To("/getItems")[1].Url);

			// The user's own sync tells the to-do server so.
			Assert.Equal(SyncResult.SUCCESS, runSync(app, SyncType.MANUAL, null, DateTime.MinValue));
			Assert.Equal(3, app.Http.To("/getItems").Count);
			Assert.Contains("&reason=Customer", app.Http.To("/getItems")[2].Url);
		}

		[Fact]
		public void ThrottledSyncQueuedBehindAPullEndsWhenItSkipsThePull()
		{
			using KcpTestApplication app = KcpTestApplication.create(answerSyncAndTodo, true);
			SynchronizationManager manager = app.getSynchronizationManager();
			int finished = 0;
			// A single callback sees both syncs end, so the counter must reach 2.
			manager.getSyncFinishedEvent().register(new GenericCallback(() => finished++));

			// The launch sync starts when the login sync ends, inside the end of its pull, and
			// finds the pull just made.
			manager.sync(new SyncParameters(SyncType.LOGIN, null, DateTime.MinValue, null));
			manager.sync(new SyncParameters(SyncType.LAUNCH, null, DateTime.MinValue, null));
			Assert.True(app.waitFor(() => finished == 2), "the queued sync did not finish");
			// The queued sync skipped its pull, yet it still ended and left the manager idle; one
			// pull served both syncs.
			Assert.False(manager.isSyncing());
			Assert.Single(app.Http.To("/getItems"));
		}

		[Fact]
		public void BookSyncsUploadTheJournalAsTheirTypeSaysAndFetchTheLastPageRead()
		{
			using KcpTestApplication app = KcpTestApplication.create(answerSyncAndTodo, true);
			IAnnotationCache cache = app.getAnnotationCache();
			// With annotation sync off, only a sync type that forces it uploads the journal.
			cache.setAnnotationSyncStatus(false);
			// State bytes 1 and 10 are written in hex, giving the 010A in the upload below.
			AnnotationExport bookmark = new AnnotationExport { begin = 10, end = 10, pos = 10, type = AnnotationItem.BT_BOOKMARK, state = new sbyte[] { 1, 10 } };
			cache.annotationChanged(new MBPBookData("B9", "GUID9"), new CMBPAnnotationData(bookmark));
			TestBook book = new TestBook("B9", false);

			// With annotation sync off, leaving the book uploads nothing.
			Assert.Equal(SyncResult.SUCCESS, runSync(app, SyncType.BOOK_EXIT, book, DateTime.MinValue));
			Assert.Empty(app.Http.To("/sidecar"));
			Assert.False(cache.isEmpty());

			// The user's sync in the book forces the upload, then asks for the last page read.
			Assert.Equal(SyncResult.SUCCESS, runSync(app, SyncType.BOOK_MANUAL, book, DateTime.MinValue));
			HttpExchange upload = Assert.Single(app.Http.To("/sidecar"));
			Assert.Equal("POST", upload.Method);
			Assert.Equal("https://cde.example/FionaCDEServiceEngine/sidecar", upload.Url);
			// The digest from TextRequestSigner covers the verb and the path, without the host.
			Assert.Equal("POST /FionaCDEServiceEngine/sidecar", upload.Headers["X-ADP-Request-Digest"]);
			Assert.Equal("text/xml", upload.Headers["Content-Type"]);
			Assert.Contains("<book guid=\"GUID9\" key=\"B9\" type=\"EBOK\"", upload.Body);
			Assert.Contains("<bookmark action=\"create\" begin=\"10\" pos=\"10\" state=\"010A\"", upload.Body);
			// A successful upload empties the cache.
			Assert.True(cache.isEmpty());
			HttpExchange lastRead = Assert.Single(app.Http.To("/getAnnotations"));
			// A book that isn't a sample is sent as type EBOK. The nonce varies, so only the start
			// of the URL is checked.
			Assert.StartsWith("https://cde.example/FionaCDEServiceEngine/getAnnotations?key=B9&type=EBOK&filter=last_read&nonce=", lastRead.Url);

			// A sample's exit sync is dropped, and one whose deadline has passed is canceled
			// without holding up the next.
			app.getSynchronizationManager().sync(new SyncParameters(SyncType.BOOK_EXIT, new TestBook("S1", true), DateTime.MinValue, null));
			// Checked without pumping: the sample's exit sync never starts, so the manager is idle
			// at once.
			Assert.False(app.getSynchronizationManager().isSyncing());
			// A deadline one second in the past ends the sync as CANCELED and frees the manager,
			// so the next exit sync succeeds.
			Assert.Equal(SyncResult.CANCELED, runSync(app, SyncType.BOOK_EXIT, book, DateTime.Now.AddSeconds(-1)));
			Assert.False(app.getSynchronizationManager().isSyncing());
			Assert.Equal(SyncResult.SUCCESS, runSync(app, SyncType.BOOK_EXIT, book, DateTime.MinValue));
		}

		[Fact]
		public void AnnotationJournalIsReadBackAsItWasWritten()
		{
			using KcpTestApplication app = KcpTestApplication.create(answerSyncAndTodo, true);
			IAnnotationCache cache = app.getAnnotationCache();
			// State −1 as an sbyte is the byte 0xFF, so the journal shows FF00.
			AnnotationExport note = new AnnotationExport { begin = 5, end = 9, pos = 5, type = AnnotationItem.BT_NOTE, state = new sbyte[] { -1, 0 }, text = "mine" };
			CMBPAnnotationData data = new CMBPAnnotationData(note);
			data.setAction(CMBPAnnotationData.ACTION_DELETE);
			cache.annotationChanged(new MBPBookData("B7", "GUID7"), data);
			cache.annotationChanged(new MBPBookData("B7", "GUID7"), new CMBPAnnotationData(new AnnotationExport { begin = 20, pos = 20, type = AnnotationExport.BT_LAST_READ_PAGE, state = new sbyte[] { 3 } }));
			// Writes the journal to CAnnotationCache.xml under the persistent path, where a new
			// cache then reads it back.
			cache.serialize();

			string path = app.getFileSystem().getPathDescriptor().getPersistentPath() + "CAnnotationCache.xml";
			AnnotationCache reread = new AnnotationCache(path, app.getFileSystem(), app.getApplicationSettings());
			Assert.Contains("<note action=\"delete\" begin=\"5\" pos=\"5\" state=\"FF00\"", reread.getJournal());
			Assert.Contains("<last_read begin=\"20\" pos=\"20\" state=\"03\"", reread.getJournal());
			// The whole journal must match, through the comparison that leaves out its timestamp.
			Assert.True(reread.equalsIgnoreJournalTimestamp(cache.getJournal()));
		}

		[Fact]
		public void NoteTextWithMarkupIsReadBackFromTheJournal()
		{
			using KcpTestApplication app = KcpTestApplication.create(answerSyncAndTodo, true);
			IAnnotationCache cache = app.getAnnotationCache();
			cache.annotationChanged(new MBPBookData("B7", "GUID7"), new CMBPAnnotationData(new AnnotationExport { begin = 5, end = 9, pos = 5, type = AnnotationItem.BT_NOTE, state = new sbyte[] { 1 }, text = "fish & chips <3" }));
			cache.serialize();

			AnnotationCache reread = new AnnotationCache(app.getFileSystem().getPathDescriptor().getPersistentPath() + "CAnnotationCache.xml", app.getFileSystem(), app.getApplicationSettings());
			// The ampersand and the less-than sign in the note are escaped in the stored journal
			// and stay escaped when it is read back.
			Assert.Contains(">fish &amp; chips &lt;3</note>", reread.getJournal());
		}

		[Fact]
		public void TodoQueueRunsEachActionThroughItsCommandAndAcknowledgesIt()
		{
			// Ten items: one for each action the queue handles, plus the unknown action FOO to
			// take the unrecognized path.
			string items = "<response><total_count>10</total_count><items>"
				+ "<item action=\"GET\" type=\"EBOK\" key=\"B1\" priority=\"1\"/>"
				+ "<item action=\"UPD_ANOT\" type=\"EBOK\" key=\"B2\" priority=\"2\"/>"
				+ "<item action=\"DEL\" type=\"EBOK\" key=\"B3\" priority=\"3\"/>"
				+ "<item action=\"UPD_LPRD\" type=\"EBOK\" key=\"B4\" priority=\"4\" sequence=\"77\"/>"
				+ "<item action=\"SND\" type=\"CMND\" key=\"SYSLOG:UPLOAD\" priority=\"5\"/>"
				+ "<item action=\"GET\" type=\"KCPU\" key=\"U1\" priority=\"6\" software_version=\"42\" forced_update=\"1\" description=\"New\"/>"
				+ "<item action=\"SET\" type=\"ACSR\" key=\"A1\" priority=\"7\"><value>s1,s2</value></item>"
				+ "<item action=\"UPLOAD\" type=\"SNAP\" key=\"W1\" priority=\"8\" url=\"https://snap.example/up\"/>"
				+ "<item action=\"FOO\" type=\"EBOK\" key=\"B9\" priority=\"9\"/>"
				+ "<item action=\"GET\" type=\"NAMS\" key=\"N1\" priority=\"10\" title=\"Deregister\"/>"
				+ "</items></response>";
			using KcpTestApplication app = KcpTestApplication.create(exchange =>
			{
				// Content downloads answer 404 and everything else answers 200; only getItems gets
				// a body.
				exchange.Status = exchange.Url.Contains("/FSDownloadContent") ? 404 : 200;
				if (exchange.Url.Contains("/getItems"))
				{
					exchange.Response = items;
				}
			}, true);
			// Reported before the queue runs, so the log upload for the SND item has this metric
			// in its body.
			MetricsManager.getInstance().reportMetric("KcpServicesTests", "Start");
			LocalTodoManager todo = app.getTodoManager();
			List<string> secretsWhenSet = null;
			// The secrets are captured at the moment the A1 item is processed, because the
			// deregister item later in the queue clears them.
			todo.getItemProcessedEvent().register(new StatefulTodoItemCallback(item =>
			{
				if (item.getTodoItem().getKey() == "A1")
				{
					secretsWhenSet = app.getAccountSecretProvider().getAccountSecrets();
				}
			}));

			todo.syncWithRemoteTodo(false, CallbackPriority.CBP_HIGH);
			// Waits first for the sign-out caused by the N1 item, then for the queue to empty.
			Assert.True(app.waitFor(() => !app.getAuthenticationManager().isAuthenticated()));
			Assert.True(app.waitFor(() => todo.getQueueSize() == 0));

			Assert.Single(app.Http.To("/FSDownloadContent?type=EBOK&key=B1&"));
			// Each acknowledgement goes through removeItems with the item's type, action, key and
			// completion status: CANCELLED for the annotation and last-read updates, COMPLETED for
			// the delete, and UNRECOGNIZED for FOO.
			Assert.Single(app.Http.To("/removeItems?type=EBOK&action=UPD_ANOT&key=B2&complete_status=CANCELLED&"));
			Assert.Single(app.Http.To("/removeItems?type=EBOK&action=DEL&key=B3&complete_status=COMPLETED&"));
			Assert.Single(app.Http.To("/removeItems?type=EBOK&action=UPD_LPRD&key=B4&complete_status=CANCELLED&"));
			HttpExchange metrics = Assert.Single(app.Http.To("/MessageLogServlet?key=SYSLOG:UPLOAD"));
			Assert.Equal("POST", metrics.Method);
			Assert.Contains("KcpServicesTests", metrics.Body);
			// The software update reaches RecordingUpdateManager with its version and forced flag
			// read from the item's attributes.
			SoftwareUpdateTodoItem update = Assert.Single(app.Updates.Updates);
			Assert.Equal(42L, update.getSoftwareVersion());
			Assert.True(update.isForcedUpdate());
			Assert.Equal(new List<string> { "s1", "s2" }, secretsWhenSet);
			HttpExchange snapshot = Assert.Single(app.Http.To("https://snap.example/up"));
			Assert.Equal("POST", snapshot.Method);
			// The snapshot is posted to the URL the item gave and signed with that URL's path
			// only.
			Assert.Equal("POST /up", snapshot.Headers["X-ADP-Request-Digest"]);
			Assert.Single(app.Http.To("/removeItems?type=EBOK&action=FOO&key=B9&complete_status=UNRECOGNIZED&"));
			// The forced deregistration signs out, clears the secrets and is not acknowledged.
			Assert.Empty(app.getAccountSecretProvider().getAccountSecrets());
			Assert.Empty(app.Http.To("key=N1"));
		}

		[Fact]
		public void GetItemsRequestCarriesTheDeviceStateAndEachItemIsReadFromItsAttributes()
		{
			string response = "<response><total_count>2</total_count><next_pull_time>60</next_pull_time><items>"
				+ "<item action=\"GET\" type=\"KCPU\" key=\"U1\" priority=\"1\" sequence=\"3\" title=\"Update\" url=\"https://u.example/p\" "
				+ "incremental=\"true\" forced_update=\"1\" software_version=\"42\" description=\"New\"><value>v1</value></item>"
				+ "<item action=\"DEL\" type=\"EBOK\" key=\"B1\" priority=\"2\"/>"
				+ "</items></response>";
			using KcpTestApplication app = KcpTestApplication.create(exchange => { exchange.Status = 200; exchange.Response = response; }, true);
			TodoModel model = new TodoModel();

			// Software revision 5 and the manual-sync pull reason are passed in here; they appear
			// in the URL as software_rev=5 and reason=Customer.
			bool error = execute(app, new GetItemsWebservice(app.getWebConnector()).createGetItemsRequest(app.getUpdateManager(), app.getAuthenticationManager(), model, 5, null, TodoModel.PULL_REASON_MANUAL_SYNC));

			Assert.False(error);
			HttpExchange exchange = Assert.Single(app.Http.Exchanges);
			// patch_rev=7 comes from RecordingUpdateManager. The device's OS version and model
			// have their spaces and colons turned into underscores.
			string path = "/FionaTodoListProxy/getItems?software_rev=5&device_lto=" + com.amazon.kcp.util.Utils.getGMTOffsetInMinutes()
				+ "&patch_rev=7&os_version=OS_5.1&device_model=Test_Model_1&reason=Customer&nonce=";
			Assert.StartsWith("https://todo.example" + path, exchange.Url);
			// The digest covers the path and query, nonce included.
			Assert.Equal("GET " + exchange.Url.Substring("https://todo.example".Length), exchange.Headers["X-ADP-Request-Digest"]);
			// TOKEN is the value create put in secure storage for a signed-in application.
			Assert.Equal("TOKEN", exchange.Headers["X-ADP-Authentication-Token"]);

			Assert.Equal("60", model.getNextPullTime());
			Assert.Equal(2, model.getResultList().getCount());
			SoftwareUpdateTodoItem update = (SoftwareUpdateTodoItem)model.getResultList().get(0);
			Assert.Same(TodoItem.Action.DOWNLOAD, update.getAction());
			Assert.Same(TodoItem.Type.SOFTWARE_UPDATE, update.getType());
			// Attribute text is converted: incremental "true" and forced_update "1" both give
			// true, software_version gives 42L, and the value comes from the child element.
			Assert.Equal(new object[] { "U1", 1, 3, "Update", "https://u.example/p", "v1", true, 42L, true, "New" },
				new object[] { update.getKey(), update.getPriority(), update.getSequence(), update.getTitle(), update.getURL(), update.getValue(),
					update.isIncremental(), update.getSoftwareVersion(), update.isForcedUpdate(), update.getDescription() });
			TodoItem delete = (TodoItem)model.getResultList().get(1);
			Assert.Same(TodoItem.Action.DELETE, delete.getAction());
			Assert.Same(TodoItem.Type.BOOK, delete.getType());
			// Nothing carries over from the item before.
			Assert.Equal(new object[] { "B1", 2, "", "", "" }, new object[] { delete.getKey(), delete.getPriority(), delete.getTitle(), delete.getURL(), delete.getValue() });
		}

		[Fact]
		public void BuyRequestSendsTheCookieAndReadsTheOrderOrTheStoreError()
		{
			// The responder closes over this variable, so assigning it later changes what the next
			// request receives.
			string response = "<Response><Message>Thanks</Message><OrderID>O-1</OrderID></Response>";
			using KcpTestApplication app = KcpTestApplication.create(exchange => { exchange.Status = 200; exchange.Response = response; }, true);
			BuyWebservice client = new BuyWebservice(app.getWebConnector());
			BuyResultsModel model = new BuyResultsModel();
			BookDetails book = new BookDetails();
			book.setAsin("B5");
			model.setBookDetails(book);

			Assert.False(execute(app, client.createBuyRequest(app.getAuthenticationManager(), model, null)));
			HttpExchange exchange = Assert.Single(app.Http.Exchanges);
			// clientID is the test device's type id.
			Assert.Equal("https://store.example/gp/g7g/xml/list/V1/Buy?asin=B5&clientID=TYPE1", exchange.Url);
			// The cookie from secure storage is sent as x-fsn.
			Assert.Equal("x-fsn=COOKIE", exchange.Headers["cookie"]);
			Assert.Equal(new object[] { "Thanks", "O-1", false }, new object[] { model.getMessage(), model.getOrderID(), model.wasAlreadyOwned() });

			response = "<Response><OrderID>O-0</OrderID><DateAcquired>2010-01-01</DateAcquired></Response>";
			Assert.False(execute(app, client.createBuyRequest(app.getAuthenticationManager(), model, null)));
			// A DateAcquired in the answer marks the book as already owned, even on the reused
			// model.
			Assert.True(model.wasAlreadyOwned());

			response = "<KindleWebServicesError><BuyError><ErrorMessage>No card</ErrorMessage></BuyError></KindleWebServicesError>";
			RecordingTracker tracker = new RecordingTracker();
			// A fresh model, so the error answer isn't read into the one already filled.
			BuyResultsModel refused = new BuyResultsModel();
			refused.setBookDetails(book);
			Assert.True(execute(app, client.createBuyRequest(app.getAuthenticationManager(), refused, tracker)));
			// The tracker gets the error element's name as the state and its message as the
			// substate.
			Assert.Equal("BuyError:No card", tracker.State);
		}

		[Theory]
		[InlineData("search")]
		[InlineData("browse")]
		[InlineData("recommended")]
		[InlineData("new")]
		[InlineData("picks")]
		[InlineData("similar")]
		[InlineData("bestsellers")]
		public void StoreListItemWithoutRatingCoverOrPriceKeepsNoneOfThePreviousItems(string list)
		{
			// Picks the describer for this list; all seven describers are fed the same document.
			Func<CSearchModel, SAXDescriberHandler> describer = new Dictionary<string, Func<CSearchModel, SAXDescriberHandler>>
			{
				["search"] = SearchWebservice.getNewSearchDescriber,
				["browse"] = BrowseInBrowseNodeWebservice.getNewBrowseInBrowseNodeDescriber,
				["recommended"] = RecommendedForYouWebservice.getNewRecommendedForYouDescriber,
				["new"] = NewAndNoteworthyWebservice.getNewNewAndNoteworthyDescriber,
				["picks"] = EditorsPicksWebservice.getNewEditorsPicksDescriber,
				["similar"] = SimilaritiesWebservice.getNewSimilaritiesDescriber,
				["bestsellers"] = BestSellersWebservice.getNewBestSellersDescriber,
			}[list];
			CSearchModel model = new CSearchModel();
			SAXParser parser = new SAXParser(describer(model));
			parser.initialize();
			parser.write(("<Response><TotalItems>2</TotalItems><Items>"
				+ "<Item><ASIN>B1</ASIN><ItemAttributes><CoverImage>http://covers.example/B1.jpg</CoverImage><Title>One</Title><Rating>4.5</Rating>"
				+ "<OurPrice><Amount>499</Amount><CurrencyCode>USD</CurrencyCode><FormattedString>$4.99</FormattedString></OurPrice></ItemAttributes></Item>"
				+ "<Item><ASIN>B2</ASIN><ItemAttributes><Title>Two</Title></ItemAttributes></Item></Items></Response>").ToCharArray());
			// initialize must come before write, and close must report success for the document to
			// count as parsed.
			Assert.True(parser.close());

			Assert.Equal(2, model.getResultList().getCount());
			BookDetails second = (BookDetails)model.getResultList().get(1);
			// The second item has no rating, cover or price. It gets rating 0, a null price and a
			// null or empty cover, not the first item's values.
			Assert.Equal(new object[] { "B2", "Two", 0f, null }, new object[] { second.getAsin(), second.getTitle(), second.getRating(), second.getPrice() });
			Assert.True(string.IsNullOrEmpty(second.getCoverUrl()));
			Assert.Equal(4.5f, ((BookDetails)model.getResultList().get(0)).getRating());
		}

		[Fact]
		public void OrderCancelledWhileSignedOutAsksToRegisterAndEndsWhenThatIsCancelled()
		{
			using KcpTestApplication app = KcpTestApplication.create(exchange => exchange.Status = 200, false);
			BuyResultsModel model = new BuyResultsModel();
			model.setBookDetails(new BookDetails());
			UnBuyCommand command = new UnBuyCommand(app, model, null);
			bool killed = false;
			command.getKillEvent().register(new GenericCallback(() => killed = true));
			command.execute();

			// No request is made; the command asks the user to register instead.
			Assert.Empty(app.Http.Exchanges);
			// Index 1 is the cancelation callback that showRegisterPage stored.
			app.RegisterCallbacks[1].execute();
			Assert.True(killed && command.hasError());
		}

		/// <summary>
		/// Runs a request to its end through an executor, as the commands do; true on error.
		/// </summary>
		private static bool execute(KcpTestApplication app, IAsynchronousCallback request)
		{
			CAsynchronousCallbackExecutor executor = new CAsynchronousCallbackExecutor();
			bool done = false;
			executor.execute(request, new GenericCallback(() => done = true));
			Assert.True(app.waitFor(() => done), "request did not end");
			// The executor's error flag is read after the done callback has run.
			return executor.hasError();
		}

		private class RecordingTracker : IStatusTracker
		{
			public string State;
			public void reportCurrentProgress(long progress) { }
			/// <summary>
			/// Keeps only the last state, joined as state:substate.
			/// </summary>
			public void reportState(string state, string substate) { State = state + ":" + substate; }
			public void setMaxProgress(long max) { }
		}

		/// <summary>
		/// A book on the device as the sync manager sees it.
		/// </summary>
		private class TestBook : ILocalBookInfo
		{
			private readonly string asin;
			private readonly bool sample;
			public TestBook(string asin, bool sample) { this.asin = asin; this.sample = sample; }
			public string getAsin() { return asin; }
			/// <summary>
			/// A sample book is one whose exit sync the manager drops without starting it.
			/// </summary>
			public bool isSample() { return sample; }
			/// <summary>
			/// The GUID and the file name are both built from the ASIN.
			/// </summary>
			public string getAmzGuid() { return "GUID-" + asin; }
			public IEventProvider getAtTheFurtherReadLocationEvent() { return null; }
			public int getBookFurthestLocation() { return 0; }
			public string getFileName() { return asin + ".mobi"; }
			public IStringEventProvider getFurthestReadLocationProposalEvent() { return null; }
			public ServerLastPageReadDesc getServerLastPageRead() { return null; }
			public string getSettingsFileName() { return null; }
			public string getWatermark() { return null; }
			public void gotoFurthestReadLocation() { }
			public bool resetServerLastPageRead() { return true; }
			public string getAuthor() { return "Author"; }
			public Image getCover() { return null; }
			public string getCoverUrl() { return null; }
			public long getDate() { return 0; }
			public string getTitle() { return "Title"; }
		}
	}
}
