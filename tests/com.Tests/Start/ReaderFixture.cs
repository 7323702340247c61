using System;
using System.IO;
using System.Text;
using System.Threading;
using com.amazon.kcp.platform.Internal;

namespace com.Tests
{
	/// <summary>
	/// Starts the reader program as Main does, once for the test process, on a thread of its own
	/// over a data folder of two MOBI books (one a sample), and runs typed commands on it.
	/// </summary>
	public class ReaderFixture : IDisposable
	{
		public readonly string Folder;
		private readonly StringBuilder output = new StringBuilder();
		private readonly ReaderProgram program;
		private readonly Thread thread;

		public ReaderFixture()
		{
			Folder = Path.Combine(Path.GetTempPath(), "reader-start-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			MobiBookWriter.write(Path.Combine(Folder, "zebra.mobi"), "Zebra Days", "Adams, Ann", "B00000ZEB1", false, "<html><body><p>Stripes.</p></body></html>");
			MobiBookWriter.write(Path.Combine(Folder, "apple.prc"), "Apple Orchard", "Young, Yves", "B00000APL2", true, "<html><body><p>Trees.</p></body></html>");

			TextWriter writer = TextWriter.Synchronized(new StringWriter(output));
			Exception failure = null;
			ReaderProgram started = null;
			using (ManualResetEventSlim ready = new ManualResetEventSlim())
			{
				thread = new Thread(() =>
				{
					try
					{
						started = ReaderProgram.start(Folder, writer);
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
				thread.IsBackground = true;
				thread.Start();
				ready.Wait();
			}
			if (failure != null)
			{
				throw new InvalidOperationException("The program did not start", failure);
			}
			program = started;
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

		public void Dispose()
		{
			program.getContext().Post(state => program.execute("quit"), null);
			thread.Join(5000);
			try
			{
				Directory.Delete(Folder, true);
			}
			catch (IOException)
			{
			}
		}
	}
}
