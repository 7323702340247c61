using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.amazon.kcp.platform.Internal;

namespace com.Tests
{
	/// <summary>
	/// Starts the reader program as Main does, once for the test process (it can start only once),
	/// on a thread of its own over a data folder of two MOBI books (one a sample), and runs typed
	/// commands on it. Every test class that takes this fixture shares that one program and folder,
	/// so a class removes the books it adds; the folder is deleted when the process ends.
	/// </summary>
	public class ReaderFixture : IDisposable
	{
		private static readonly object starting = new object();
		private static string folder;
		private static StringBuilder output;
		private static ReaderProgram program;
		private static Thread thread;

		public readonly string Folder;

		public ReaderFixture()
		{
			lock (starting)
			{
				if (program == null)
				{
					start();
				}
			}
			Folder = folder;
		}

		private static void start()
		{
			// The program reads the stand-in server's address (READER_SERVER) when it starts.
			StandInServerHost server = StandInServerHost.Shared;
			string data = Path.Combine(Path.GetTempPath(), "reader-start-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(data);
			MobiLayoutBook.write(Path.Combine(data, "zebra.mobi"), "Zebra Days", "Adams, Ann", "B00000ZEB1", false, "<html><body><p>Stripes.</p></body></html>");
			MobiLayoutBook.write(Path.Combine(data, "apple.prc"), "Apple Orchard", "Young, Yves", "B00000APL2", true, "<html><body><p>Trees.</p></body></html>");

			StringBuilder text = new StringBuilder();
			TextWriter writer = TextWriter.Synchronized(new StringWriter(text));
			Exception failure = null;
			ReaderProgram started = null;
			Thread running;
			using (ManualResetEventSlim ready = new ManualResetEventSlim())
			{
				running = new Thread(() =>
				{
					try
					{
						started = ReaderProgram.start(data, writer);
					}
					catch (Exception e)
					{
						failure = e;
					}
					ready.Set();
					if (started != null)
					{
						started.runUntilQuit();
					}
				});
				running.IsBackground = true;
				running.Start();
				ready.Wait();
			}
			if (failure != null)
			{
				throw new InvalidOperationException("The program did not start", failure);
			}
			folder = data;
			output = text;
			program = started;
			thread = running;
			AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop();
		}

		/// <summary>
		/// Runs one command on the program's thread and returns what it printed.
		/// </summary>
		public string Command(string line)
		{
			int mark;
			lock (output)
			{
				mark = output.Length;
			}
			program.getContext().Send(state => program.execute(line), null);
			lock (output)
			{
				return output.ToString(mark, output.Length - mark);
			}
		}

		/// <summary>
		/// Runs one command and returns the lines it printed, blank lines left out.
		/// </summary>
		public string[] Lines(string line)
		{
			return Command(line).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
		}

		/// <summary>
		/// Opens the book of that title through its number in the listing.
		/// </summary>
		public string[] Open(string title)
		{
			string line = Lines("library").First(l => l.Substring(l.IndexOf(". ") + 2).StartsWith(title + " |"));
			return Lines("open " + line.Substring(0, line.IndexOf('.')));
		}

		/// <summary>
		/// Puts the book in the data folder and reads the folder again; disposing the result closes
		/// the book and removes it with its settings file.
		/// </summary>
		public Added Add(string file, byte[] book)
		{
			string path = Path.Combine(Folder, file);
			File.WriteAllBytes(path, book);
			Command("refresh");
			return new Added(this, path);
		}

		/// <summary>
		/// Removes a book of a test from the shared data folder again.
		/// </summary>
		public class Added : IDisposable
		{
			private readonly ReaderFixture reader;
			internal readonly string path;

			internal Added(ReaderFixture reader, string path)
			{
				this.reader = reader;
				this.path = path;
			}

			internal string settings()
			{
				return Path.ChangeExtension(path, ".mbp");
			}

			public void Dispose()
			{
				reader.Command("close");
				File.Delete(path);
				File.Delete(settings());
				reader.Command("refresh");
			}
		}

		/// <summary>
		/// The program goes on for the other test classes.
		/// </summary>
		public void Dispose()
		{
		}

		private static void stop()
		{
			program.getContext().Post(state => program.execute("quit"), null);
			thread.Join(5000);
			try
			{
				Directory.Delete(folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
