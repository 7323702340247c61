using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.amazon.system.net;
using com.amazon.system.net.Internal;
using Xunit;

namespace com.Tests
{
	/// <summary>
	/// The program's start and its library commands, on the platform classes of this machine.
	/// </summary>
	public class ReaderStartTests : IClassFixture<ReaderFixture>
	{
		private readonly ReaderFixture reader;

		public ReaderStartTests(ReaderFixture reader)
		{
			this.reader = reader;
		}

		[Fact]
		public void ListsSortsAndDeletesTheBooksOfTheDataFolder()
		{
			string[] listing = reader.Lines("library");
			Assert.Equal(2, listing.Length);
			Assert.Contains("Zebra Days | Adams, Ann | B00000ZEB1 | book", listing.Select(l => l.Substring(3)));
			Assert.Contains("Apple Orchard | Young, Yves | B00000APL2 | sample", listing.Select(l => l.Substring(3)));

			Assert.Equal(new[] { "1. Zebra Days | Adams, Ann | B00000ZEB1 | book", "2. Apple Orchard | Young, Yves | B00000APL2 | sample" }, reader.Lines("sort author"));
			Assert.Equal(new[] { "1. Apple Orchard | Young, Yves | B00000APL2 | sample", "2. Zebra Days | Adams, Ann | B00000ZEB1 | book" }, reader.Lines("sort title"));

			Assert.Equal(new[] { "Deleted: Apple Orchard" }, reader.Lines("delete 1"));
			Assert.False(File.Exists(Path.Combine(reader.Folder, "apple.prc")));
			Assert.Equal(new[] { "1. Zebra Days | Adams, Ann | B00000ZEB1 | book" }, reader.Lines("library"));
		}

		[Fact]
		public void AFileThatIsNoBookIsLeftOutOfTheLibrary()
		{
			string before = reader.Command("library");
			File.WriteAllText(Path.Combine(reader.Folder, "notes.prc"), "These are notes, not a book.");

			Assert.Equal(before, reader.Command("refresh"));
			Assert.True(File.Exists(Path.Combine(reader.Folder, "notes.prc")));
			Assert.Equal(before, reader.Command("library"));
		}

		[Fact]
		public void RequestsForExampleHostsGoToTheSetServerAndNowhereElse()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			HttpListener server = new HttpListener();
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			string seen = null;
			Thread serving = new Thread(() =>
			{
				try
				{
					HttpListenerContext exchange = server.GetContext();
					seen = exchange.Request.HttpMethod + " " + exchange.Request.Url.PathAndQuery + " " + exchange.Request.Headers["X-ADP-Request-Digest"] + " "
						+ new StreamReader(exchange.Request.InputStream).ReadToEnd();
					exchange.Response.StatusCode = 201;
					byte[] answer = Encoding.UTF8.GetBytes("<ok/>");
					exchange.Response.OutputStream.Write(answer, 0, answer.Length);
					exchange.Response.Close();
				}
				catch (System.Exception)
				{
					// The server was closed before a request came.
				}
			});
			serving.IsBackground = true;
			serving.Start();
			try
			{
				HttpConnection connection = new WebRequestHttpConnectionFactory("http://127.0.0.1:" + port).getHttpConnection();
				connection.open("https://firs.example/FirsProxy/registerDevice?a=1");
				connection.setRequestHeader("X-ADP-Request-Digest", "d1");
				connection.setRequestMethod(HttpConnection.POST);
				Stream body = connection.getOutputStream();
				body.Write(Encoding.UTF8.GetBytes("k=v"), 0, 3);
				body.Close();
				Assert.Equal(201, connection.getResponseCode());
				Assert.Equal("<ok/>", new StreamReader(connection.getInputStream()).ReadToEnd());
				connection.close();
				serving.Join(5000);
				Assert.Equal("POST /FirsProxy/registerDevice?a=1 d1 k=v", seen);
			}
			finally
			{
				server.Close();
			}

			// Without the setting, a request for such a host fails before anything is sent.
			HttpConnection unset = new WebRequestHttpConnectionFactory(null).getHttpConnection();
			Assert.Throws<IOException>(() => unset.open("https://todo.example/FionaTodoListProxy/getItems"));
		}
	}
}
