// Stand-in for the e-book service's web services that the reader's clients call, which cannot be
// had: the account service (register, deregister), the sync and to-do service (sync metadata, the
// to-do list and its acknowledgements), the content-delivery service (book and sidecar downloads,
// the annotation journal upload, the last page read), the metrics service (log upload), the store
// (lists, details, reviews, similar books, browse, search, samples, buying and cancelling,
// recommendations, cover images) with the watermark upload it asks for; and a billing service that
// always answers unpaid. An HTTP server on 127.0.0.1 that answers the paths the clients call (the
// reader sends every request for a "*.example" host here, same path and query) with the XML their
// parsers read, computed from the data files of its data folder (Catalogue.cs) and the state the
// calls change (State.cs), kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace StandIn
{
	/// <summary>
	/// The server. start and stop it; a test may host it in-process and set a purchase paid.
	/// </summary>
	public class StandInServer
	{
		private const string STORE = "/gp/g7g/xml/list/V1/";
		private const string WATERMARK_UPLOAD_PATH = "/WatermarkSnapshot/upload";
		private const string SUCCESS = "<response><status>SUCCESS</status></response>";
		/// <summary>
		/// The sync time that sync metadata hands out and takes back: the time of the last change.
		/// </summary>
		private const string SYNC_TIME_FORMAT = "yyyyMMddHHmmssfffffff";

		private readonly object state = new object();
		private readonly Random random = new Random();
		private HttpListener listener;
		private Thread loop;
		private string address;
		private Catalogue catalogue;
		private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		private readonly List<Device> devices = new List<Device>();
		private readonly List<Order> orders = new List<Order>();
		private readonly List<Acknowledgement> acknowledgements = new List<Acknowledgement>();
		private readonly List<Upload> uploads = new List<Upload>();
		/// <summary>
		/// The watermarks put into the books sent: account e-mail and ASIN for each.
		/// </summary>
		private readonly Dictionary<string, string> watermarks = new Dictionary<string, string>();
		private DateTime lastChange = DateTime.MinValue;
		private int itemCount;

		/// <summary>
		/// The data folder copied beside the server's assembly (where it was built, also when the
		/// assembly is run from a shadow copy).
		/// </summary>
		public static string defaultDataFolder()
		{
			return Path.Combine(Path.GetDirectoryName(new Uri(typeof(StandInServer).Assembly.CodeBase).LocalPath), "standin-data");
		}

		/// <summary>
		/// Reads the data folder and listens on 127.0.0.1 at the port.
		/// </summary>
		public void start(int port, string dataFolder)
		{
			catalogue = new Catalogue(dataFolder);
			foreach (User user in catalogue.users)
			{
				accounts[user.email] = new Account { user = user };
			}
			foreach (Ownership owned in catalogue.library)
			{
				accounts[owned.email].library.Add(new LibraryEntry { asin = owned.asin, type = owned.type, acquired = owned.acquired, changed = nextChange() });
			}
			address = "http://127.0.0.1:" + port;
			listener = new HttpListener();
			listener.Prefixes.Add(address + "/");
			listener.Start();
			loop = new Thread(listen);
			loop.IsBackground = true;
			loop.Start();
		}

		public void stop()
		{
			listener.Close();
			loop.Join(5000);
		}

		/// <summary>
		/// "http://127.0.0.1:PORT", the value for the reader's READER_SERVER setting.
		/// </summary>
		public string getAddress()
		{
			return address;
		}

		/// <summary>
		/// Billing: the next purchase of the book by the account is paid. Only an in-process caller
		/// (a test) can call this; no request can.
		/// </summary>
		public void setPurchasePaid(string email, string asin)
		{
			lock (state)
			{
				account(email).paid.Add(asin);
			}
		}

		/// <summary>
		/// Puts a to-do item on the list of every registered device of the account and gives what
		/// was queued. The attributes are title, sequence, priority, value, url, incremental,
		/// forced_update, software_version and description. A GET of a book or sample adds it to the
		/// account's library and a DEL takes it out; UPLOAD SNAP gets the server's watermark upload
		/// address; UPD_LPRD sets the account's last page read of the book to its sequence.
		/// </summary>
		public string queueTodo(string email, string action, string type, string key, IDictionary<string, string> attributes)
		{
			lock (state)
			{
				Account owner = account(email);
				List<Device> targets = devices.Where(d => d.email == owner.user.email).ToList();
				if (targets.Count == 0)
				{
					throw new ArgumentException(owner.user.email + " has no registered device");
				}
				TodoEntry item = new TodoEntry { action = action, type = type, key = key };
				foreach (KeyValuePair<string, string> attribute in attributes ?? new Dictionary<string, string>())
				{
					setAttribute(item, attribute.Key, attribute.Value);
				}
				itemCount++;
				if (type == "NAMS" && item.title == null)
				{
					item.title = "Deregister";
				}
				if (type == "CMND" && key == null)
				{
					item.key = "SYSLOG:UPLOAD";
				}
				if (type == "KCPU" && item.softwareVersion == null)
				{
					item.softwareVersion = "2";
				}
				if (type == "SNAP")
				{
					item.url = "http://snapshots.example" + WATERMARK_UPLOAD_PATH + "?id=" + itemCount;
				}
				if (item.key == null)
				{
					item.key = type + "-" + itemCount;
				}
				Book book = catalogue.findBook(item.key);
				if (book != null && (action == "GET" || action == "DEL"))
				{
					item.title = item.title ?? book.title;
					changeLibrary(owner, book, action, type);
				}
				if (action == "UPD_LPRD")
				{
					owner.annotationsOf(item.key).lastRead = new LastRead { pos = item.sequence, state = new sbyte[0], device = "the server" };
				}
				foreach (Device device in targets)
				{
					device.todo.Add(item);
				}
				return "Queued " + item + " for " + string.Join(", ", targets.Select(d => d.name));
			}
		}

		/// <summary>
		/// The acknowledgements (removeItems) received, oldest first.
		/// </summary>
		public List<Acknowledgement> getAcknowledgements()
		{
			lock (state)
			{
				return acknowledgements.ToList();
			}
		}

		/// <summary>
		/// The uploads of that kind received ("journal", "metrics", "watermarks"), oldest first.
		/// </summary>
		public List<Upload> getUploads(string kind)
		{
			lock (state)
			{
				return uploads.Where(u => u.kind == kind).ToList();
			}
		}

		/// <summary>
		/// The account's library as it stands: "ASIN TYPE" each.
		/// </summary>
		public List<string> getLibrary(string email)
		{
			lock (state)
			{
				return account(email).library.Where(e => !e.removed).Select(e => e.asin + " " + e.type).ToList();
			}
		}

		/// <summary>
		/// The annotations the account's devices uploaded for the book.
		/// </summary>
		public BookAnnotations getAnnotations(string email, string asin)
		{
			lock (state)
			{
				return account(email).annotationsOf(asin);
			}
		}

		/// <summary>
		/// The registered devices.
		/// </summary>
		public List<Device> getDevices()
		{
			lock (state)
			{
				return devices.ToList();
			}
		}

		/// <summary>
		/// All the state, as text.
		/// </summary>
		public string describeState()
		{
			lock (state)
			{
				StringBuilder text = new StringBuilder();
				foreach (Account a in accounts.Values)
				{
					text.AppendLine(a.user.email + " owns: " + string.Join(", ", a.library.Where(e => !e.removed).Select(e => e.asin + " " + e.type)));
					foreach (KeyValuePair<string, BookAnnotations> notes in a.annotations.Where(n => !n.Value.isEmpty()))
					{
						text.AppendLine("  " + notes.Key + ": " + notes.Value.marks.Count(m => m.kind == "bookmark") + " bookmarks, " + notes.Value.marks.Count(m => m.kind == "note") + " notes"
							+ (notes.Value.lastRead != null ? ", last read " + notes.Value.lastRead.pos + " on " + notes.Value.lastRead.device : ""));
					}
				}
				foreach (Device d in devices)
				{
					text.AppendLine("device " + d.name + " (" + d.serial + ") of " + d.email + ", to do: " + (d.todo.Count == 0 ? "nothing" : string.Join("; ", d.todo)));
				}
				foreach (Acknowledgement ack in acknowledgements)
				{
					text.AppendLine("done: " + ack);
				}
				foreach (Upload upload in uploads)
				{
					text.AppendLine("uploaded " + upload);
				}
				foreach (Order order in orders)
				{
					text.AppendLine("order " + order.id + ": " + order.asin + " for " + order.email + (order.cancelled ? ", cancelled" : ""));
				}
				return text.ToString();
			}
		}

		private void listen()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => serve(context));
			}
		}

		/// <summary>
		/// Answers one request; requests are answered one at a time. A failure answers 500.
		/// </summary>
		private void serve(HttpListenerContext context)
		{
			try
			{
				Exchange x = new Exchange(context);
				lock (state)
				{
					route(x);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("stand-in server: " + context.Request.RawUrl + ": " + e);
				try
				{
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		private void route(Exchange x)
		{
			string path = x.path;
			if (path == "/FirsProxy/registerDevice")
			{
				register(x);
			}
			else if (path.StartsWith("/images/P/"))
			{
				cover(x);
			}
			else if (path.StartsWith(STORE))
			{
				store(x, path.Substring(STORE.Length));
			}
			else if (path == "/FionaCDEServiceEngine/sidecar" && x.header("X-ADP-Authentication-Token") == null && x.method == "GET")
			{
				Book book = catalogue.findBook(x.q("key"));
				x.send(book == null ? 404 : 200, "application/octet-stream", book == null ? new byte[0] : BookFiles.sidecar(book, x.q("type"), new BookAnnotations()));
			}
			else
			{
				Device device = signedDevice(x);
				if (device == null)
				{
					refuse(x, "The request is not signed by a registered device; register again.");
					return;
				}
				signed(x, path, device, account(device.email));
			}
		}

		private void signed(Exchange x, string path, Device device, Account owner)
		{
			switch (path)
			{
				case "/FirsProxy/disownFiona":
					devices.Remove(device);
					x.xml(SUCCESS);
					break;
				case "/FionaTodoListProxy/syncMetaData":
					syncMetadata(x, owner);
					break;
				case "/FionaTodoListProxy/getItems":
					getItems(x, device);
					break;
				case "/FionaTodoListProxy/removeItems":
					removeItems(x, device);
					break;
				case "/FionaCDEServiceEngine/FSDownloadContent":
					download(x, device, owner);
					break;
				case "/FionaCDEServiceEngine/sidecar":
					if (x.method == "POST")
					{
						applyJournal(owner, device, x.body);
						uploads.Add(new Upload { kind = "journal", device = device.name, email = owner.user.email, text = x.body });
						x.xml(SUCCESS);
					}
					else
					{
						sidecar(x, owner);
					}
					break;
				case "/FionaCDEServiceEngine/getAnnotations":
					BookAnnotations notes;
					LastRead lastRead = owner.annotations.TryGetValue(x.q("key") ?? "", out notes) ? notes.lastRead : null;
					x.xml(lastRead == null ? "<book></book>"
						: "<book><last_read pos=\"" + lastRead.pos + "\" method=\"sync\">" + esc("Read on " + lastRead.device) + "</last_read></book>");
					break;
				case "/DeviceEventProxy/MessageLogServlet":
					uploads.Add(new Upload { kind = "metrics", device = device.name, email = owner.user.email, text = x.q("key") + "\n" + x.body });
					x.xml(SUCCESS);
					break;
				case WATERMARK_UPLOAD_PATH:
					List<string> found = new List<string>();
					foreach (KeyValuePair<string, string> pair in Exchange.form(x.body))
					{
						string known;
						found.Add(pair.Key + " " + pair.Value + (pair.Key == "watermark" && watermarks.TryGetValue(pair.Value, out known) ? " (" + known + ")" : ""));
					}
					uploads.Add(new Upload { kind = "watermarks", device = device.name, email = owner.user.email, text = string.Join("; ", found) });
					x.xml(SUCCESS);
					break;
				default:
					x.send(404, "text/plain", Encoding.UTF8.GetBytes("No service at " + path));
					break;
			}
		}

		/// <summary>
		/// Registers the device for a listed account with the right password: a new key, token and
		/// cookie; a device registered again gets new ones.
		/// </summary>
		private void register(Exchange x)
		{
			Dictionary<string, string> form = Exchange.form(x.body).GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value);
			string email, password;
			form.TryGetValue("email", out email);
			form.TryGetValue("password", out password);
			User user = catalogue.findUser(email ?? "");
			if (user == null || user.password != password)
			{
				x.xml("<error><customer_not_found>The e-mail address or the password is wrong.</customer_not_found></error>");
				return;
			}
			devices.RemoveAll(d => d.serial == x.q("deviceSerialNumber"));
			Device device = new Device
			{
				serial = x.q("deviceSerialNumber"),
				name = user.name.Split(' ')[0] + "'s " + (x.q("deviceName") ?? "reader"),
				email = user.email,
				key = Convert.ToBase64String(randomBytes(32)),
				token = hex(randomBytes(16)),
				cookie = hex(randomBytes(16))
			};
			devices.Add(device);
			x.xml("<response>" + el("device_private_key", device.key) + el("adp_token", device.token) + el("store_authentication_cookie", device.cookie)
				+ el("user_device_name", device.name) + el("name", user.name) + "</response>");
		}

		/// <summary>
		/// The account's library; with last_sync_time only what changed since: added or updated
		/// entries and removed ones.
		/// </summary>
		private void syncMetadata(Exchange x, Account owner)
		{
			DateTime last;
			if (!DateTime.TryParseExact(x.q("last_sync_time") ?? "", SYNC_TIME_FORMAT, null, System.Globalization.DateTimeStyles.None, out last))
			{
				last = DateTime.MinValue;
			}
			StringBuilder added = new StringBuilder();
			StringBuilder removed = new StringBuilder();
			foreach (LibraryEntry entry in owner.library.Where(e => e.changed > last))
			{
				Book book = catalogue.findBook(entry.asin);
				if (entry.removed)
				{
					removed.Append("<meta_data>" + el("ASIN", entry.asin) + el("cde_contenttype", entry.type) + "</meta_data>");
				}
				else
				{
					added.Append("<meta_data>" + el("ASIN", entry.asin) + el("title", book.title) + el("publication_date", book.published)
						+ el("cde_contenttype", entry.type) + el("content_type", "application/octet-stream") + "<authors>"
						+ string.Concat(book.authors.Select(a => el("author", a))) + "</authors><publishers>" + el("publisher", book.publisher) + "</publishers></meta_data>");
				}
			}
			x.xml("<response>" + el("sync_time", nextChange().ToString(SYNC_TIME_FORMAT)) + "<add_update_list>" + added + "</add_update_list><removal_list>" + removed
				+ "</removal_list><annotation_sync_status>1</annotation_sync_status><min_todo_item_request_interval>0</min_todo_item_request_interval>"
				+ "<min_sync_metadata_request_interval>0</min_sync_metadata_request_interval></response>");
		}

		/// <summary>
		/// The device's to-do list. A deregistration item (GET NAMS "Deregister") is handed out
		/// once, and the device is then no longer registered.
		/// </summary>
		private void getItems(Exchange x, Device device)
		{
			StringBuilder items = new StringBuilder();
			foreach (TodoEntry item in device.todo)
			{
				items.Append("<item" + attribute("action", item.action) + attribute("type", item.type) + attribute("key", item.key) + attribute("priority", item.priority.ToString())
					+ attribute("sequence", item.sequence.ToString()) + attribute("title", item.title) + attribute("url", item.url) + attribute("incremental", item.incremental)
					+ attribute("forced_update", item.forcedUpdate) + attribute("software_version", item.softwareVersion) + attribute("description", item.description) + ">"
					+ (item.value != null ? el("value", item.value) : "") + "</item>");
			}
			x.xml("<response>" + el("total_count", device.todo.Count) + el("next_pull_time", "0") + "<items>" + items + "</items></response>");
			if (device.todo.Any(i => i.action == "GET" && i.type == "NAMS" && i.title == "Deregister"))
			{
				devices.Remove(device);
			}
		}

		/// <summary>
		/// A device reports an item done, with its completion status (and the server's failure
		/// code, if any); the item leaves its list.
		/// </summary>
		private void removeItems(Exchange x, Device device)
		{
			TodoEntry done = device.todo.FirstOrDefault(i => i.action == x.q("action") && i.type == x.q("type") && i.key == x.q("key"));
			device.todo.Remove(done);
			acknowledgements.Add(new Acknowledgement { device = device.name, action = x.q("action"), type = x.q("type"), key = x.q("key"), status = x.q("complete_status"), failureCode = x.q("failure_code") });
			x.xml(SUCCESS);
		}

		/// <summary>
		/// The book file of a book, sample or personal document the account has. Refused with 403
		/// and the error document when the account does not have it or has no licence left for one
		/// more device. Hints a sidecar when the account has annotations of the book.
		/// </summary>
		private void download(Exchange x, Device device, Account owner)
		{
			string type = x.q("type") == "PSNL" ? "PDOC" : x.q("type");
			Book book = catalogue.findBook(x.q("key") ?? "");
			if (book == null)
			{
				x.send(404, "text/plain", Encoding.UTF8.GetBytes("No such content"));
				return;
			}
			if (owner.find(book.asin, type) == null && !(type == "EBSP" && owner.find(book.asin, "EBOK") != null))
			{
				x.send(403, "text/xml", utf8(downloadError("NotOwned", book.title, "This account does not have this title.")));
				return;
			}
			HashSet<string> holders;
			if (!owner.downloads.TryGetValue(book.asin, out holders))
			{
				holders = new HashSet<string>();
				owner.downloads[book.asin] = holders;
			}
			if (type == "EBOK" && book.licences >= 0 && !holders.Contains(device.serial) && holders.Count >= book.licences)
			{
				x.send(403, "text/xml", utf8(downloadError("LicenseLimitReached", book.title,
					"This title is on the most devices its licence allows. Remove it from another device to read it here.")));
				return;
			}
			if (type == "EBOK")
			{
				holders.Add(device.serial);
			}
			string watermark = "W" + hex(SHA1.Create().ComputeHash(utf8(owner.user.email + "|" + book.asin))).Substring(0, 12);
			watermarks[watermark] = owner.user.email + " " + book.asin;
			byte[] file = BookFiles.mobi(book, type, watermark);
			int offset;
			if (int.TryParse(x.q("Range"), out offset) && offset > 0 && offset < file.Length)
			{
				file = file.Skip(offset).ToArray();
			}
			BookAnnotations notes;
			bool hint = owner.annotations.TryGetValue(book.asin, out notes) && !notes.isEmpty();
			x.send(200, "application/octet-stream", file, hint ? "1" : null);
		}

		private void sidecar(Exchange x, Account owner)
		{
			Book book = catalogue.findBook(x.q("key") ?? "");
			string type = x.q("type") == "PSNL" ? "PDOC" : x.q("type");
			if (book == null || (owner.find(book.asin, type) == null && !(type == "EBSP" && owner.find(book.asin, "EBOK") != null)))
			{
				x.send(404, "text/plain", Encoding.UTF8.GetBytes("No such content"));
				return;
			}
			x.send(200, "application/octet-stream", BookFiles.sidecar(book, type, owner.annotationsOf(book.asin)));
		}

		/// <summary>
		/// Takes the bookmarks, notes and last page read of an annotation journal into the
		/// account's annotations. The journal is read leniently, since note texts are not escaped.
		/// </summary>
		private void applyJournal(Account owner, Device device, string journal)
		{
			foreach (Match book in Regex.Matches(journal, "<book\\b([^>]*)>(.*?)</book>", RegexOptions.Singleline))
			{
				string asin = xmlAttribute(book.Groups[1].Value, "key");
				if (asin == null)
				{
					continue;
				}
				BookAnnotations notes = owner.annotationsOf(asin);
				foreach (Match entry in Regex.Matches(book.Groups[2].Value, "<(bookmark|note|last_read)\\b([^>]*?)(/>|>(.*?)</note>)", RegexOptions.Singleline))
				{
					string attributes = entry.Groups[2].Value;
					int begin, pos;
					int.TryParse(xmlAttribute(attributes, "begin"), out begin);
					int.TryParse(xmlAttribute(attributes, "pos"), out pos);
					sbyte[] stack = unhex(xmlAttribute(attributes, "state") ?? "");
					string kind = entry.Groups[1].Value;
					if (kind == "last_read")
					{
						notes.lastRead = new LastRead { pos = pos, state = stack, device = device.name };
						continue;
					}
					notes.marks.RemoveAll(m => m.kind == kind && m.begin == begin);
					if (xmlAttribute(attributes, "action") != "delete")
					{
						notes.marks.Add(new Mark { kind = kind, begin = begin, pos = pos, state = stack, text = entry.Groups[4].Value });
					}
				}
			}
		}

		private void store(Exchange x, string call)
		{
			Device device = devices.FirstOrDefault(d => d.cookie == x.cookie("x-fsn"));
			Account owner = device == null ? null : account(device.email);
			Book book = catalogue.findBook(x.q("asin") ?? x.q("asins") ?? "");
			List<Book> inStore = catalogue.books.Where(b => b.inStore()).ToList();
			switch (call)
			{
				case "NationalBestSellers":
					list(x, inStore.OrderBy(b => b.rank).ToList());
					return;
				case "KindleTopSellers":
					list(x, inStore.Where(b => b.price > 0).OrderBy(b => b.rank).ToList());
					return;
				case "NewAndNoteworthy":
					list(x, inStore.OrderByDescending(b => b.published).ToList());
					return;
				case "EditorsPicks":
					list(x, inStore.Where(b => b.pick).ToList());
					return;
				case "Search":
					list(x, inStore.Where(b => b.matches(x.q("query") ?? "")).OrderBy(b => b.rank).ToList());
					return;
				case "GetBrowseNodes":
				case "SearchByBrowseNode":
					long id;
					if (!long.TryParse(x.q("nodeID") ?? "0", out id) || (id != 0 && catalogue.findNode(id) == null))
					{
						x.xml(storeError("InvalidNode", "There is no browse node " + x.q("nodeID") + "."));
					}
					else if (call == "GetBrowseNodes")
					{
						browseNodes(x, id);
					}
					else
					{
						list(x, catalogue.booksUnder(id).OrderBy(b => b.rank).ToList());
					}
					return;
				case "Recommendations":
					if (owner == null)
					{
						x.xml(storeError("CredentialsRequired", "Sign in to see your recommendations."));
						return;
					}
					List<Book> unowned = inStore.Where(b => owner.find(b.asin, "EBOK") == null).ToList();
					List<string> liked = owner.library.Where(e => !e.removed).SelectMany(e => catalogue.findBook(e.asin).similar).ToList();
					list(x, unowned.OrderBy(b => liked.Contains(b.asin) ? 0 : 1).ThenBy(b => b.rank).ToList());
					return;
			}
			if (book == null || !book.inStore())
			{
				x.xml(storeError("InvalidAsin", "There is no book " + (x.q("asin") ?? x.q("asins")) + " in the store."));
				return;
			}
			switch (call)
			{
				case "ItemDetailPage":
					details(x, book);
					break;
				case "CustomerReviews":
					List<Review> reviews = catalogue.reviews.Where(r => r.asin == book.asin).ToList();
					page(x, reviews, review => "<Item>" + el("Reviewer", review.reviewer) + el("Location", review.location) + el("Rating", review.rating) + el("SubmissionDate", review.date)
						+ el("Body", review.body) + el("Summary", review.summary) + "</Item>");
					break;
				case "Similarities":
					list(x, book.similar.Select(catalogue.findBook).Where(b => b != null && b.inStore()).ToList());
					break;
				case "TryASample":
				case "Buy":
				case "UnBuy":
					if (owner == null)
					{
						x.xml(storeError("CredentialsRequired", "Sign in to the store first."));
					}
					else if (call == "TryASample")
					{
						trySample(x, device, owner, book);
					}
					else if (call == "Buy")
					{
						buy(x, device, owner, book);
					}
					else
					{
						unbuy(x, owner, book);
					}
					break;
				default:
					x.send(404, "text/plain", Encoding.UTF8.GetBytes("No store service " + call));
					break;
			}
		}

		private void trySample(Exchange x, Device device, Account owner, Book book)
		{
			if (!book.sample)
			{
				x.xml(storeError("InvalidAsin", "There is no sample of " + book.title + "."));
				return;
			}
			changeLibrary(owner, book, "GET", "EBSP");
			device.todo.Add(new TodoEntry { action = "GET", type = "EBSP", key = book.asin, title = book.title });
			x.xml("<Response>" + el("Message", "The sample of " + book.title + " is on its way to " + device.name + ".") + "</Response>");
		}

		/// <summary>
		/// Buying asks billing, which answers unpaid unless a test set the purchase paid. A book
		/// owned already is not bought again: the answer gives the date it was acquired.
		/// </summary>
		private void buy(Exchange x, Device device, Account owner, Book book)
		{
			LibraryEntry owned = owner.find(book.asin, "EBOK");
			if (owned != null)
			{
				x.xml("<Response>" + el("Message", "You already own " + book.title + ".") + el("OrderID", owned.orderId ?? "") + el("DateAcquired", owned.acquired) + "</Response>");
				return;
			}
			if (book.price > 0 && !owner.paid.Remove(book.asin))
			{
				x.xml(storeError("InsufficientFunds", "The payment for " + book.title + " (" + book.formattedPrice() + ") was not accepted."));
				return;
			}
			Order order = new Order { id = "D01-" + (1000001 + orders.Count), email = owner.user.email, asin = book.asin };
			orders.Add(order);
			changeLibrary(owner, book, "GET", "EBOK").orderId = order.id;
			device.todo.Add(new TodoEntry { action = "GET", type = "EBOK", key = book.asin, title = book.title });
			x.xml("<Response>" + el("Message", "Thank you for buying " + book.title + ".") + el("OrderID", order.id) + "</Response>");
		}

		private void unbuy(Exchange x, Account owner, Book book)
		{
			Order order = orders.FirstOrDefault(o => o.id == x.q("orderID") && o.email == owner.user.email && o.asin == book.asin && !o.cancelled);
			if (order == null)
			{
				x.xml(storeError("InvalidOrder", "There is no order " + x.q("orderID") + " of " + book.title + " to cancel."));
				return;
			}
			order.cancelled = true;
			changeLibrary(owner, book, "DEL", "EBOK");
			foreach (Device d in devices.Where(d => d.email == owner.user.email))
			{
				d.todo.Add(new TodoEntry { action = "DEL", type = "EBOK", key = book.asin, title = book.title });
			}
			x.xml("<Response>" + el("Message", "Your order of " + book.title + " is cancelled.") + "</Response>");
		}

		/// <summary>
		/// A GET adds the book (or sample) to the library, a DEL removes it.
		/// </summary>
		private LibraryEntry changeLibrary(Account owner, Book book, string action, string type)
		{
			type = type == "PSNL" ? "PDOC" : type;
			LibraryEntry entry = owner.find(book.asin, type);
			if (action == "GET" && entry == null && (type == "EBOK" || type == "EBSP" || type == "PDOC"))
			{
				entry = new LibraryEntry { asin = book.asin, type = type, acquired = DateTime.UtcNow.ToString("yyyy-MM-dd"), changed = nextChange() };
				owner.library.Add(entry);
			}
			else if (action == "DEL" && entry != null)
			{
				entry.removed = true;
				entry.changed = nextChange();
			}
			return entry;
		}

		private void details(Exchange x, Book book)
		{
			List<Review> reviews = catalogue.reviews.Where(r => r.asin == book.asin).ToList();
			StringBuilder item = new StringBuilder("<Item>" + el("ASIN", book.asin) + "<ItemAttributes>" + el("CoverImage", coverUrl(book)) + el("Title", book.title)
				+ el("Authors", book.authorLine()) + el("Rating", book.rating) + el("ShouldPreorder", 0) + el("IsOrderable", 1) + el("AvailableForDevice", 1)
				+ (book.licences >= 0 ? el("LicenseCount", book.licences) : "") + el("OptimizedForDX", 0) + el("TTSEnabled", 1) + el("IsAgencyOffer", 0)
				+ el("MerchantName", book.publisher) + price("OurPrice", book) + price("ListPrice", book) + el("PublisherName", book.publisher)
				+ el("PublicationDate", book.published) + el("ReleaseDate", book.published) + el("NumEditorialReviews", 0)
				+ el("NumPages", Math.Max(1, book.html.Length / 1500)) + el("SalesRank", book.rank) + el("CustomerRatings", reviews.Count)
				+ el("Description", book.description) + el("HasFreeSample", book.sample ? 1 : 0) + "<Similarities><Items>");
			foreach (Book similar in book.similar.Select(catalogue.findBook).Where(b => b != null))
			{
				item.Append("<Item>" + el("ASIN", similar.asin) + "<ItemAttributes>" + el("Title", similar.title) + el("Authors", similar.authorLine()) + el("Rating", similar.rating) + "</ItemAttributes></Item>");
			}
			item.Append("</Items></Similarities><CustomerReviews>");
			string[] stars = { "One", "Two", "Three", "Four", "Five" };
			for (int i = 0; i < 5; i++)
			{
				item.Append(el("Customer" + stars[i] + "StarReviewCount", reviews.Count(r => r.rating == i + 1)));
			}
			item.Append("<Items>");
			foreach (Review review in reviews)
			{
				item.Append("<Item><ItemAttributes>" + el("Reviewer", review.reviewer) + el("Location", review.location) + el("Rating", review.rating)
					+ el("SubmissionDate", review.date) + el("Body", review.body) + el("Summary", review.summary) + "</ItemAttributes></Item>");
			}
			item.Append("</Items></CustomerReviews></ItemAttributes></Item>");
			x.xml("<Response>" + el("TotalItems", 1) + el("TotalPages", 1) + el("TotalItemsInThisRequest", 1) + "<Items>" + item + "</Items></Response>");
		}

		private void browseNodes(Exchange x, long id)
		{
			List<BrowseNode> children = catalogue.nodes.Where(n => n.parent == id).ToList();
			List<BrowseNode> ancestors = new List<BrowseNode>();
			for (BrowseNode node = catalogue.findNode(id); node != null; node = catalogue.findNode(node.parent))
			{
				ancestors.Insert(0, node);
			}
			Func<BrowseNode, string> item = node => "<Item>" + el("Name", node.name) + el("NodeID", node.id) + el("Count", catalogue.booksUnder(node.id).Count) + "</Item>";
			x.xml("<Response><Children>" + el("ChildCount", children.Count) + "<Items>" + string.Concat(children.Select(item)) + "</Items></Children><Ancestors>"
				+ el("AncestorCount", ancestors.Count) + "<Items>" + string.Concat(ancestors.Select(item)) + "</Items></Ancestors></Response>");
		}

		/// <summary>
		/// One page of a list of books, as the store's list clients read it.
		/// </summary>
		private void list(Exchange x, List<Book> books)
		{
			page(x, books, book => "<Item>" + el("ASIN", book.asin) + "<ItemAttributes>" + el("CoverImage", coverUrl(book)) + el("Title", book.title)
				+ el("Authors", book.authorLine()) + el("Rating", book.rating) + el("ShouldPreorder", 0) + el("IsOrderable", 1) + price("OurPrice", book) + "</ItemAttributes></Item>");
		}

		/// <summary>
		/// The page of the list that pageSize and page (from 1) ask for; a page past the last is
		/// refused as an invalid argument.
		/// </summary>
		private void page<T>(Exchange x, List<T> all, Func<T, string> item)
		{
			int size, number;
			if (!int.TryParse(x.q("pageSize"), out size) || size < 1)
			{
				size = 10;
			}
			if (!int.TryParse(x.q("page"), out number))
			{
				number = 1;
			}
			int pages = (all.Count + size - 1) / size;
			if (number < 1 || number > Math.Max(1, pages))
			{
				x.xml(storeError("InvalidArgument", "Page " + number + " is past the last page, " + pages + "."));
				return;
			}
			List<T> shown = all.Skip((number - 1) * size).Take(size).ToList();
			x.xml("<Response>" + el("TotalItems", all.Count) + el("TotalPages", pages) + el("TotalItemsInThisRequest", shown.Count) + "<Items>"
				+ string.Concat(shown.Select(item)) + "</Items></Response>");
		}

		/// <summary>
		/// "/images/P/ASIN.01.jpg", or with a size hint "/images/P/ASIN.01._SCLZZZZZZZ_SY300_.jpg".
		/// </summary>
		private void cover(Exchange x)
		{
			Match m = Regex.Match(x.path, "^/images/P/([A-Za-z0-9]+)\\.01(?:\\._SCLZZZZZZZ_SY(\\d+)_)?\\.jpg$");
			Book book = m.Success ? catalogue.findBook(m.Groups[1].Value) : null;
			if (book == null)
			{
				x.send(404, "text/plain", Encoding.UTF8.GetBytes("No such image"));
				return;
			}
			int height = m.Groups[2].Success ? Math.Min(2000, int.Parse(m.Groups[2].Value)) : 500;
			x.send(200, "image/jpeg", BookFiles.cover(book, Math.Max(8, height)));
		}

		/// <summary>
		/// The device whose token the request carries, if its digest is the one the token's key
		/// gives: Base64(HMAC-SHA256(key, verb "\n" path and query "\n" body "\n" token)).
		/// </summary>
		private Device signedDevice(Exchange x)
		{
			string token = x.header("X-ADP-Authentication-Token");
			Device device = devices.FirstOrDefault(d => d.token == token);
			if (device == null)
			{
				return null;
			}
			using (HMACSHA256 hmac = new HMACSHA256(utf8(device.key)))
			{
				string digest = Convert.ToBase64String(hmac.ComputeHash(utf8(x.method + "\n" + x.rawUrl + "\n" + x.body + "\n" + device.token)));
				return digest == x.header("X-ADP-Request-Digest") ? device : null;
			}
		}

		/// <summary>
		/// Refuses an unsigned call: the store error document for the clients that read XML, HTTP
		/// 401 for those that take the answer as a file or throw it away.
		/// </summary>
		private static void refuse(Exchange x, string message)
		{
			string error = storeError("CredentialsRequired", message);
			if (x.path.StartsWith("/FionaTodoListProxy/") || x.path.StartsWith("/FirsProxy/") || x.path.EndsWith("/getAnnotations"))
			{
				x.xml(error);
			}
			else
			{
				x.send(401, "text/xml", utf8(error));
			}
		}

		private Account account(string email)
		{
			Account found;
			if (email == null || !accounts.TryGetValue(email, out found))
			{
				throw new ArgumentException("No account " + email);
			}
			return found;
		}

		/// <summary>
		/// The time of a change of a library, later than every earlier one.
		/// </summary>
		private DateTime nextChange()
		{
			DateTime now = DateTime.UtcNow;
			lastChange = now > lastChange ? now : lastChange.AddTicks(1);
			return lastChange;
		}

		private static void setAttribute(TodoEntry item, string name, string value)
		{
			switch (name)
			{
				case "title": item.title = value; break;
				case "sequence": item.sequence = int.Parse(value); break;
				case "priority": item.priority = int.Parse(value); break;
				case "value": item.value = value; break;
				case "url": item.url = value; break;
				case "incremental": item.incremental = value; break;
				case "forced_update": item.forcedUpdate = value; break;
				case "software_version": item.softwareVersion = value; break;
				case "description": item.description = value; break;
				default: throw new ArgumentException("Unknown to-do item attribute " + name);
			}
		}

		private static string coverUrl(Book book)
		{
			return "http://covers.example/images/P/" + book.asin + ".01.jpg";
		}

		private static string price(string name, Book book)
		{
			return "<" + name + ">" + el("Amount", book.price) + el("CurrencyCode", book.currency) + el("FormattedString", book.formattedPrice()) + "</" + name + ">";
		}

		private static string downloadError(string code, string title, string message)
		{
			return "<Errors><Error>" + el("Code", code) + el("Message", message) + el("Title", title)
				+ "<Link href=\"http://store.example/manage-your-devices\">Manage your devices</Link></Error></Errors>";
		}

		private static string storeError(string kind, string message)
		{
			return "<KindleWebServicesError><" + kind + ">" + el("ErrorMessage", message) + "</" + kind + "></KindleWebServicesError>";
		}

		private static string el(string name, object value)
		{
			return "<" + name + ">" + esc(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)) + "</" + name + ">";
		}

		private static string attribute(string name, string value)
		{
			return value == null ? "" : " " + name + "=\"" + esc(value) + "\"";
		}

		private static string esc(string text)
		{
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		private static string xmlAttribute(string attributes, string name)
		{
			Match m = Regex.Match(attributes, "\\b" + name + "=\"([^\"]*)\"");
			return m.Success ? m.Groups[1].Value : null;
		}

		private static byte[] utf8(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		private byte[] randomBytes(int count)
		{
			byte[] bytes = new byte[count];
			random.NextBytes(bytes);
			return bytes;
		}

		private static string hex(byte[] bytes)
		{
			return string.Concat(bytes.Select(b => b.ToString("X2")));
		}

		private static sbyte[] unhex(string text)
		{
			sbyte[] bytes = new sbyte[text.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (sbyte)Convert.ToByte(text.Substring(2 * i, 2), 16);
			}
			return bytes;
		}
	}
}
