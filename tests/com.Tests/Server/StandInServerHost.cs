using System;
using System.Net;
using System.Net.Sockets;
using StandIn;

namespace com.Tests
{
	/// <summary>
	/// Runs the stand-in server (stubs/StandInServer) in the test process on a free loopback port,
	/// over its own data files, until disposed. Address is the value for the reader's
	/// READER_SERVER setting; Server gives the server's state and its billing (setPurchasePaid) and
	/// to-do (queueTodo) calls.
	/// </summary>
	public class StandInServerHost : IDisposable
	{
		public readonly StandInServer Server = new StandInServer();

		private static readonly object starting = new object();
		private static StandInServerHost shared;

		/// <summary>
		/// The one server of the test process for the reader program, which starts only once and
		/// reads READER_SERVER when it starts: started on first use, with READER_SERVER set to it,
		/// it serves until the process ends.
		/// </summary>
		public static StandInServerHost Shared
		{
			get
			{
				lock (starting)
				{
					if (shared == null)
					{
						shared = new StandInServerHost();
						Environment.SetEnvironmentVariable(com.amazon.system.net.Internal.WebRequestHttpConnectionFactory.SERVER_SETTING, shared.Address);
						AppDomain.CurrentDomain.ProcessExit += (sender, e) => shared.Dispose();
					}
					return shared;
				}
			}
		}

		public StandInServerHost()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Server.start(port, StandInServer.defaultDataFolder());
		}

		/// <summary>
		/// "http://127.0.0.1:PORT".
		/// </summary>
		public string Address
		{
			get { return Server.getAddress(); }
		}

		public void Dispose()
		{
			Server.stop();
		}
	}
}
