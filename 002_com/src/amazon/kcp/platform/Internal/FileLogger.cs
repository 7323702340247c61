using System;
using System.IO;
using com.selvano.common.log;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// Appends the log lines, each with its time, to a file of the data folder, so that they stay
	/// out of the user's console.
	/// </summary>
	public class FileLogger : Logger
	{
		private StreamWriter writer;

		public FileLogger(string fileName)
		{
			writer = new StreamWriter(new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
			writer.AutoFlush = true;
		}

		public void close()
		{
			lock (this)
			{
				if (writer != null)
				{
					writer.Close();
					writer = null;
				}
			}
		}

		public void output(string lineToLog)
		{
			lock (this)
			{
				if (writer != null)
				{
					writer.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + lineToLog);
				}
			}
		}
	}
}
