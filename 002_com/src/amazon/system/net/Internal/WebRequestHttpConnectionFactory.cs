using System;

namespace com.amazon.system.net.Internal
{
	/// <summary>
	/// Hands out connections over HttpWebRequest. The service hosts the code names all end in
	/// ".example"; every request to such a host goes to the server named by the program's setting
	/// READER_SERVER (e.g. "http://127.0.0.1:8080"), and without that setting it fails at once, so no
	/// request ever leaves for an ".example" host.
	/// </summary>
	public class WebRequestHttpConnectionFactory : HttpConnectionFactory
	{
		public const string SERVER_SETTING = "READER_SERVER";
		private const int MAX_PARALLEL_CONNECTIONS = 4;

		private readonly Uri server;

		/// <summary>
		/// Reads the server from the environment variable READER_SERVER.
		/// </summary>
		public WebRequestHttpConnectionFactory() : this(Environment.GetEnvironmentVariable(SERVER_SETTING))
		{
		}

		/// <summary>
		/// server: the base address that replaces every ".example" host, or null or empty for none.
		/// </summary>
		public WebRequestHttpConnectionFactory(string server)
		{
			this.server = string.IsNullOrEmpty(server) ? null : new Uri(server);
		}

		public HttpConnection getHttpConnection()
		{
			return new WebRequestHttpConnection(this);
		}

		public int getMaxParallelConnections()
		{
			return MAX_PARALLEL_CONNECTIONS;
		}

		/// <summary>
		/// The address a request for url really goes to: the same path and query on the set server
		/// when the host ends in ".example", url itself otherwise. Throws IOException for an
		/// ".example" host when no server is set.
		/// </summary>
		public Uri route(string url)
		{
			Uri uri = new Uri(url);
			if (!uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
			{
				return uri;
			}
			if (server == null)
			{
				throw new System.IO.IOException("No server set for " + uri.Host + " (set " + SERVER_SETTING + ")");
			}
			return new Uri(server, uri.PathAndQuery);
		}
	}
}
