/*
 * Tests that drive the reader program through its typed commands and check three things: what each
 * command printed, the program's state read on its own thread, and what the server recorded
 * (devices, uploads, annotations, acknowledgements). All tests share one program and one server
 * through the class fixture, so no test starts from a clean state. The helpers registered,
 * deregistered and haveBook first look at the current state and act only when it differs from what
 * the test needs. Server-side changes are made by queueing to-do items or editing the server's
 * annotations before a command, usually "sync", picks them up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.sample;
using com.amazon.winphone.util;
using StandIn;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// The account, sync, archived items, download, last page read and to-do jobs of the program,
	/// run by its typed commands against the stand-in server.
	/// </summary>
	public class ServicesTests : IClassFixture<ServicesFixture>
	{
		/// <summary>
		/// The account used to register, to queue to-do items and to look up annotations on the
		/// server. With the password "tulip7" registration succeeds, and with "wrong" it is
		/// refused.
		/// </summary>
		private const string ANN = "ann@mail.example";
		private readonly ReaderFixture reader;
		private readonly StandInServer server;

		/// <summary>
		/// The fixture gives one program and one server, the same for every test of the class.
		/// </summary>
		public ServicesTests(ServicesFixture services)
		{
			reader = services.Reader;
			server = services.Host.Server;
		}

		/// <summary>
		/// Send blocks until work has run on the program's context, so result is assigned before it
		/// is returned. Work that has no value returns 0, because only a Func is taken.
		/// </summary>
		private static T on<T>(Func<T> work)
		{
			T result = default(T);
			SynchronizationContextUtilities.Instance.Context.Send(state => result = work(), null);
			return result;
		}

		/// <summary>
		/// Passes null for every argument to reach the program's controller from the test.
		/// </summary>
		private static SampleApplicationController app()
		{
			return SampleApplicationController.getInstance(null, null, null, null, null, null, null, null, null, null, null, null, null);
		}

		private static bool authenticated()
		{
			return on(() => app().getAuthenticationManager().isAuthenticated());
		}

		/// <summary>
		/// Registers only when the program is not authenticated, so any test can call it whatever
		/// the previous test left behind.
		/// </summary>
		private void registered()
		{
			if (!authenticated())
			{
				Assert.Contains("Registered this device", reader.Command("register " + ANN + " tulip7"));
			}
		}

		/// <summary>
		/// The counterpart of registered: it deregisters only when the program is authenticated.
		/// </summary>
		private void deregistered()
		{
			if (authenticated())
			{
				Assert.Contains("Deregistered", reader.Command("deregister"));
			}
		}

		/// <summary>
		/// Queues a to-do item for the device; attributes are "name=value".
		/// </summary>
		private void queue(string action, string type, string key, params string[] attributes)
		{
			// Each attribute is split at its first '=', so "value=s1,s2" becomes key "value" with
			// value "s1,s2", and a value may itself contain '='. An attribute without '=' makes
			// Substring(0, -1) throw, and a repeated name makes ToDictionary throw.
			server.queueTodo(ANN, action, type, key, attributes.ToDictionary(a => a.Substring(0, a.IndexOf('=')), a => a.Substring(a.IndexOf('=') + 1)));
		}

		/// <summary>
		/// Null when the book is not in the local library; haveBook relies on this to decide
		/// whether to queue a download.
		/// </summary>
		private static ILocalBookItem book(string asin)
		{
			return on(() => app().library().getLocalLibrary().getBook(asin, false));
		}

		/// <summary>
		/// Registers the device and brings the book into the library through the to-do list.
		/// </summary>
		private void haveBook(string asin)
		{
			registered();
			// A book already present is not queued again, so calling this twice adds no second GET
			// acknowledgement.
			if (book(asin) == null)
			{
				queue("GET", "EBOK", asin);
				Assert.Contains("To-do GET EBOK " + asin, reader.Command("sync"));
			}
			Assert.NotNull(book(asin));
		}

		/// <summary>
		/// The number of the line of the listing that shows the ASIN.
		/// </summary>
		private static int numberOf(string listing, string asin)
		{
			// The ASIN must stand between "| " and " |", so it matches only a whole field. For
			// "12. The Sand Clock | Mara Quill | B00SAND001 | book" the first '.' is at index 2,
			// giving 12. First throws when no line shows the ASIN.
			string line = listing.Split('\n').First(l => l.Contains("| " + asin + " |"));
			return int.Parse(line.Substring(0, line.IndexOf('.')));
		}

		/// <summary>
		/// Waits, ten seconds at most, until the condition holds: the program saves the sync
		/// metadata and the covers on threads of their own, which may still be writing when the
		/// command has ended.
		/// </summary>
		private static void whenSaved(Func<bool> condition)
		{
			// Polls every 20 ms and returns silently at the deadline. Callers assert the same
			// condition afterwards, so a timeout shows up as a failed assertion.
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (!condition() && DateTime.UtcNow < end)
			{
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// The file's text ("" while there is none), read while the program may be writing it.
		/// </summary>
		private static string text(string path)
		{
			// A file not yet written reads as "", so whenSaved keeps waiting instead of failing.
			if (!File.Exists(path))
			{
				return "";
			}
			// Sharing ReadWrite and Delete lets the file be opened while the program still has it
			// open for writing or removes it.
			using (StreamReader file = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
			{
				return file.ReadToEnd();
			}
		}

		private Acknowledgement acknowledgement(string action, string key)
		{
			// Takes the latest match, because earlier tests in the same process may have
			// acknowledged the same action and key, for example a GET of B00BREAD05. Null when
			// there is none.
			return server.getAcknowledgements().LastOrDefault(a => a.action == action && a.key == key);
		}

		[Fact]
		public void RegisterStoresTheCredentialsAndRunsTheLoginSync()
		{
			// Starts from an unregistered device, so that the register command's output includes
			// the login sync.
			deregistered();
			string said = reader.Command("register " + ANN + " tulip7");

			Assert.Contains("Registered this device", said);
			Assert.Contains("to Ann Adams.", said);
			Assert.Contains("Synced.", said);
			Assert.True(authenticated());
			// Each name is looked for with a tab after it, so a stored value that merely contains
			// the word does not count.
			string storage = File.ReadAllText(Path.Combine(reader.Folder, "system", "secure-storage.txt"));
			Assert.Contains("token\t", storage);
			Assert.Contains("key\t", storage);
			Assert.Contains("cookie\t", storage);
			// The server's device record must carry the same token the program now holds.
			Assert.Contains(server.getDevices(), d => d.email == ANN && d.token == on(() => app().getAuthenticationManager().getAdpToken()));
			Assert.True(on(() => app().getDownloadManager().getSyncMetadata().getResultList().getCount()) >= 3);
		}

		[Fact]
		public void AWrongPasswordIsRefused()
		{
			deregistered();
			string said = reader.Command("register " + ANN + " wrong");

			Assert.Contains("CredentialsRequired: The e-mail address or the password is wrong.", said);
			Assert.Contains("The device is not registered.", said);
			Assert.False(authenticated());
		}

		[Fact]
		public void DeregisterClearsTheCredentialsAndTheAccountSecrets()
		{
			registered();
			string token = on(() => app().getAuthenticationManager().getAdpToken());
			// Gives deregister an account secret to clear.
			on(() => { app().getAccountSecretProvider().appendAccountSecret("secret1"); return 0; });
			string covers = Path.Combine(reader.Folder, "system", "AIcovers");
			Directory.CreateDirectory(covers);
			// A cached cover file that deregistering must remove from the covers folder.
			File.WriteAllText(Path.Combine(covers, "123"), "a cached cover");

			Assert.Contains("Deregistered this device from Ann Adams", reader.Command("deregister"));
			Assert.False(authenticated());
			Assert.Empty(on(() => app().getAccountSecretProvider().getAccountSecrets()));
			Assert.DoesNotContain("token\t", File.ReadAllText(Path.Combine(reader.Folder, "system", "secure-storage.txt")));
			Assert.DoesNotContain(server.getDevices(), d => d.token == token);
			Assert.Empty(Directory.GetFiles(covers));
			Assert.Contains("This device is not registered; register it with \"register EMAIL PASSWORD\".", reader.Command("archived"));
		}

		[Fact]
		public void ASignedCallAfterDeregisteringIsRefused()
		{
			registered();
			// Saves the key, token and cookie before deregistering, so they can be put back
			// afterwards.
			AuthenticationManager authentication = on(() => app().getAuthenticationManager());
			string key = on(() => authentication.getPrivateKey());
			string token = on(() => authentication.getAdpToken());
			string cookie = on(() => authentication.getCookie());
			reader.Command("deregister");
			// With the old credentials restored, the program counts as authenticated and signs the
			// archived call with credentials the server no longer accepts.
			on(() =>
			{
				authentication.setPrivateKey(key);
				authentication.setAdpToken(token);
				authentication.setCookie(cookie);
				return 0;
			});
			try
			{
				string said = reader.Command("archived");
				Assert.Contains("CredentialsRequired", said);
				Assert.Contains("The account's books could not be had from the server.", said);
			}
			finally
			{
				// Removes the restored credentials, so later tests see an unregistered device and
				// registered() registers it again.
				on(() =>
				{
					authentication.removeAuthentication();
					return 0;
				});
			}
		}

		[Fact]
		public void StartingTheProgramRunsTheLaunchSync()
		{
			registered();
			// A to-do that sets "launch" as the only account secret; the final assertion shows it
			// was handled by the launch sync.
			queue("SET", "ACSR", null, "value=launch");

			on(() =>
			{
				// Runs the startup command directly on the program thread, since no typed command
				// starts it.
				new CStartupCommand(app().getSynchronizationManager(), app().getUpdateManager(), app().kindleStore(), app().getWebConnector()).execute();
				return 0;
			});
			// Polls isSyncing every 50 ms, for 30 seconds at most, until the sync started by the
			// command ends.
			DateTime end = DateTime.Now.AddSeconds(30);
			while (on(() => app().getSynchronizationManager().isSyncing()) && DateTime.Now < end)
			{
				Thread.Sleep(50);
			}

			Assert.Equal(new[] { "launch" }, on(() => app().getAccountSecretProvider().getAccountSecrets().ToArray()));
		}

		[Fact]
		public void SyncUploadsTheJournalThatTheServerKeeps()
		{
			haveBook("B00KITE013");
			// Counted beforehand because earlier syncs may already have uploaded journals; exactly
			// one more upload is expected.
			int journals = server.getUploads("journal").Count;
			int number = numberOf(reader.Command("library"), "B00KITE013");
			// Opening the book, moving a page on and adding a bookmark gives the journal something
			// to carry.
			reader.Command("open " + number);
			reader.Command("next");
			Assert.Contains("Bookmark added.", reader.Command("bookmark"));
			reader.Command("close");

			Assert.Contains("Synced.", reader.Command("sync"));
			Assert.Equal(journals + 1, server.getUploads("journal").Count);
			BookAnnotations kept = server.getAnnotations(ANN, "B00KITE013");
			Assert.Contains(kept.marks, m => m.kind == "bookmark");
			Assert.NotNull(kept.lastRead);

			// After reopening the book, lastread reports the position the server kept from the
			// upload.
			reader.Command("open " + number);
			Assert.Contains("The server's last page read is at position " + kept.lastRead.pos, reader.Command("lastread"));
			reader.Command("close");
		}

		[Fact]
		public void ArchivedListsTheAccountsBooksFromTheSyncMetadata()
		{
			registered();
			string said = reader.Command("archived");

			Assert.Contains("A Short Guide to Star Maps | Ilse Norden | B00STAR004 | EBOK | not downloaded", said);
			string cache = Path.Combine(reader.Folder, "system", "KindleSyncMetadataCache.xml");
			whenSaved(() => text(cache).Contains("B00STAR004"));
			Assert.Contains("B00STAR004", text(cache));
		}

		[Fact]
		public void DownloadBringsAnArchivedBookIntoTheLibraryWithItsSidecar()
		{
			registered();
			// Gives the server a last page read for the book before it is downloaded, which the
			// .mbp file checked below goes with.
			server.getAnnotations(ANN, "B00SAND001").lastRead = new LastRead { pos = 300, state = new sbyte[0], device = "another device" };
			int number = numberOf(reader.Command("archived"), "B00SAND001");

			Assert.Contains("Downloaded \"The Sand Clock\" into the library.", reader.Command("download " + number));
			Assert.Contains("The Sand Clock | Mara Quill | B00SAND001 | book", reader.Command("library"));
			Assert.True(File.Exists(Path.Combine(reader.Folder, "B00SAND001_EBOK.prc")));
			Assert.True(File.Exists(Path.Combine(reader.Folder, "B00SAND001_EBOK.mbp")));
			// Once downloaded, the book is no longer listed among the archived items.
			Assert.DoesNotContain("B00SAND001", reader.Command("archived"));
		}

		[Fact]
		public void APersonalDocumentIsDownloadedAsOne()
		{
			registered();
			int number = numberOf(reader.Command("archived"), "B00NOTES06");

			Assert.Contains("Downloaded \"Meeting Notes\" into the library.", reader.Command("download " + number));
			Assert.True(File.Exists(Path.Combine(reader.Folder, "B00NOTES06_PSNL.prc")));
		}

		[Fact]
		public void CoversOfTheArchivedItemsComeFromTheServer()
		{
			registered();
			// Lists the archived items first, and then asks for their covers.
			reader.Command("archived");
			string said = reader.Command("covers");

			Assert.Contains("A Short Guide to Star Maps: cover 133x200", said);
			Assert.DoesNotContain("no cover", said);
			string covers = Path.Combine(reader.Folder, "system", "AIcovers");
			// The covers are saved on a thread of their own, so the folder may still be empty when
			// the command returns.
			whenSaved(() => Directory.Exists(covers) && Directory.GetFiles(covers).Length > 0);
			Assert.NotEmpty(Directory.GetFiles(covers));
		}

		[Fact]
		public void LastReadGoesToTheServersPositionWhenItIsFurtherOn()
		{
			haveBook("B00LAKE002");
			// 400 is ahead of the page a freshly opened book shows, so lastread moves there. Asked
			// a second time, it reports that the page is already as far on.
			server.getAnnotations(ANN, "B00LAKE002").lastRead = new LastRead { pos = 400, state = new sbyte[0], device = "another device" };
			reader.Command("open " + numberOf(reader.Command("library"), "B00LAKE002"));
			try
			{
				string said = reader.Command("lastread");
				Assert.Contains("The server's last page read is at position 400 (Read on another device).", said);
				Assert.Contains("It is further on; went there", said);
				Assert.Contains("This page is as far on", reader.Command("lastread"));
			}
			finally
			{
				reader.Command("close");
			}
		}

		[Fact]
		public void SyncWithABookOpenGetsItsLastPageRead()
		{
			haveBook("B00KEYS009");
			// The server's position, 190, must reach the book during the sync and move the open
			// book's page forward.
			server.getAnnotations(ANN, "B00KEYS009").lastRead = new LastRead { pos = 190, state = new sbyte[0], device = "another device" };
			reader.Command("open " + numberOf(reader.Command("library"), "B00KEYS009"));
			try
			{
				int before = on(() => app().reader().getCurrentBook().getNavigator().getCurrentPageFirstLocation());
				Assert.Contains("Synced.", reader.Command("sync"));
				Assert.Equal(190, on(() => book("B00KEYS009").getServerLastPageRead().position));
				Assert.True(on(() => app().reader().getCurrentBook().getNavigator().getCurrentPageFirstLocation()) > before);
			}
			finally
			{
				reader.Command("close");
			}
		}

		[Fact]
		public void ARemovalInTheSyncMetadataDropsTheArchivedItem()
		{
			registered();
			queue("GET", "EBOK", "B00MOTH011");
			Assert.Contains("B00MOTH011", reader.Command("archived"));

			// The DEL cancels the earlier GET, so the item leaves the archived list.
			queue("DEL", "EBOK", "B00MOTH011");
			Assert.DoesNotContain("B00MOTH011", reader.Command("archived"));
			// The two items queued with the changes are taken off the to-do list.
			reader.Command("sync");
		}

		[Fact]
		public void GetOfABookDownloadsIt()
		{
			registered();
			queue("GET", "EBOK", "B00BREAD05");

			Assert.Contains("To-do GET EBOK B00BREAD05 (Everyday Bread): completed", reader.Command("sync"));
			Assert.Contains("Everyday Bread | Paul Greer | B00BREAD05 | book", reader.Command("library"));
			Assert.Equal("COMPLETED", acknowledgement("GET", "B00BREAD05").status);
		}

		[Fact]
		public void AFailedDownloadIsReportedFailed()
		{
			registered();
			// The server refuses this book with LicenseLimitReached, so the download fails and the
			// book stays out of the library.
			queue("GET", "EBOK", "B00STAR004");
			string said = reader.Command("sync");

			Assert.Contains("This title is on the most devices its licence allows.", said);
			Assert.Contains("To-do GET EBOK B00STAR004 (A Short Guide to Star Maps): failed, LicenseLimitReached", said);
			Assert.Null(book("B00STAR004"));
			Acknowledgement refused = acknowledgement("GET", "B00STAR004");
			Assert.Equal("FAILED", refused.status);
			Assert.Equal("LicenseLimitReached", refused.failureCode);
		}

		[Fact]
		public void UpdateAnnotationsDownloadsTheSidecar()
		{
			haveBook("B00GLASS03");
			// A note at position 200, which the annotations listing is expected to show as
			// location 2.
			server.getAnnotations(ANN, "B00GLASS03").marks.Add(new Mark { kind = "note", begin = 200, pos = 200, state = new sbyte[8], text = "Ring the bells" });
			queue("UPD_ANOT", "EBOK", "B00GLASS03");

			Assert.Contains("To-do UPD_ANOT EBOK B00GLASS03", reader.Command("sync"));
			Assert.Equal("COMPLETED", acknowledgement("UPD_ANOT", "B00GLASS03").status);
			reader.Command("open " + numberOf(reader.Command("library"), "B00GLASS03"));
			Assert.Contains("note at location 2: Ring the bells", reader.Command("annotations"));
			reader.Command("close");
		}

		[Fact]
		public void DeleteRevokesTheBook()
		{
			// Brings the book in first, whether or not another test already downloaded or deleted
			// it.
			haveBook("B00BREAD05");
			queue("DEL", "EBOK", "B00BREAD05");

			Assert.Contains("To-do DEL EBOK B00BREAD05", reader.Command("sync"));
			Assert.DoesNotContain("B00BREAD05", reader.Command("library"));
			Assert.False(File.Exists(Path.Combine(reader.Folder, "B00BREAD05_EBOK.prc")));
			Assert.Equal("COMPLETED", acknowledgement("DEL", "B00BREAD05").status);
		}

		[Fact]
		public void UpdateLastPageReadKeepsTheServersPosition()
		{
			haveBook("B00ROAD012");
			// The sequence attribute becomes the server's last page read position (120), and title
			// becomes its message.
			queue("UPD_LPRD", "EBOK", "B00ROAD012", "sequence=120", "title=Read on the bus");

			Assert.Contains("To-do UPD_LPRD EBOK B00ROAD012", reader.Command("sync"));
			Assert.Equal(120, on(() => book("B00ROAD012").getServerLastPageRead().position));
			Assert.Equal("Read on the bus", on(() => book("B00ROAD012").getServerLastPageRead().message));
		}

		[Fact]
		public void NameUpdateDeregisterLogsOutAndWipes()
		{
			registered();
			on(() => { app().getAccountSecretProvider().appendAccountSecret("secret2"); return 0; });
			// A GET of NAMS makes the server deregister the device during the sync, which also
			// clears the account secret appended above.
			queue("GET", "NAMS", null);

			Assert.Contains("The server deregistered this device", reader.Command("sync"));
			Assert.False(authenticated());
			Assert.Empty(on(() => app().getAccountSecretProvider().getAccountSecrets()));
		}

		[Fact]
		public void SetAccountSecretsStoresThem()
		{
			registered();
			// The comma-separated value is stored as two secrets, in order.
			queue("SET", "ACSR", null, "value=s1,s2");

			Assert.Contains("To-do SET ACSR", reader.Command("sync"));
			Assert.Equal(new[] { "s1", "s2" }, on(() => app().getAccountSecretProvider().getAccountSecrets().ToArray()));
		}

		[Fact]
		public void SendCommandUploadsTheRecordedMetrics()
		{
			registered();
			// Records a metric on the program thread, so the uploaded metrics text has a known
			// event to look for.
			on(() => { MetricsManager.getInstance().reportMetric("ServicesTests", "ProbeEvent"); return 0; });
			queue("SND", "CMND", null);

			Assert.Contains("To-do SND CMND SYSLOG:UPLOAD", reader.Command("sync"));
			Assert.Contains("ProbeEvent", server.getUploads("metrics").Last().text);
		}

		[Fact]
		public void SoftwareUpdateIsHandedToTheUpdateManager()
		{
			registered();
			// The version given in the to-do, 7, becomes the update manager's latest known
			// version.
			queue("GET", "KCPU", null, "software_version=7", "description=Faster pages");

			Assert.Contains("Software update: Faster pages, version 7.", reader.Command("sync"));
			Assert.Equal(7, on(() => app().getUpdateManager().getLatestKnownAppVersion()));
		}

		[Fact]
		public void UploadSnapshotSendsTheWatermarksOfTheBooks()
		{
			haveBook("B00KEYS009");
			string watermark = on(() => book("B00KEYS009").getWatermark());
			// Checks the watermark form first, so that the upload check below looks for a real
			// watermark.
			Assert.StartsWith("W", watermark);
			queue("UPLOAD", "SNAP", null);

			Assert.Contains("To-do UPLOAD SNAP", reader.Command("sync"));
			// The snapshot upload lists the watermark followed by the account and the ASIN in
			// parentheses.
			Assert.Contains(watermark + " (" + ANN + " B00KEYS009)", server.getUploads("watermarks").Last().text);
		}

		[Fact]
		public void AnUnknownActionIsAcknowledgedUnrecognized()
		{
			registered();
			// An action the program does not know; it is acknowledged UNRECOGNIZED rather than
			// ignored.
			queue("ZAP", "EBOK", "B00ZAP0001");

			Assert.Contains("To-do ZAP EBOK B00ZAP0001: unrecognized", reader.Command("sync"));
			Assert.Equal("UNRECOGNIZED", acknowledgement("ZAP", "B00ZAP0001").status);
		}
	}
}
