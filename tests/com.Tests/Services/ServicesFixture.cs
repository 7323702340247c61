using System;
using System.Linq;
using StandIn;

namespace com.Tests
{
	/// <summary>
	/// The reader program of the test process (ReaderFixture), started after the process's
	/// stand-in server (StandInServerHost.Shared), which its READER_SERVER setting names. When the
	/// class is done, the server's books its tests brought into the library are deleted and the
	/// device is deregistered.
	/// </summary>
	public class ServicesFixture : IDisposable
	{
		public readonly StandInServerHost Host;
		public readonly ReaderFixture Reader;

		public ServicesFixture()
		{
			Host = StandInServerHost.Shared;
			Reader = new ReaderFixture();
		}

		public void Dispose()
		{
			Catalogue catalogue = new Catalogue(StandInServer.defaultDataFolder());
			string[] listing = Reader.Lines("library");
			// From the last, so that the numbers of the others stay.
			foreach (string line in listing.Reverse())
			{
				string[] fields = line.Split('|');
				if (fields.Length > 2 && catalogue.findBook(fields[2].Trim()) != null)
				{
					Reader.Command("delete " + line.Substring(0, line.IndexOf('.')));
				}
			}
			Reader.Command("deregister");
		}
	}
}
