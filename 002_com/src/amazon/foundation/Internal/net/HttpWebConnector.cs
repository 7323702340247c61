/*
 * Builds HttpWebConnectorRequest objects. All of them share one QueueableRequestManager, sized
 * from the connection factory's maximum number of parallel connections, along with the same
 * factory and synchronization utilities. The four createRequest overloads lead into two request
 * constructors: one without headers and one that takes headers and a retry count.
 */
using com.amazon.system.net;
using com.amazon.system.util;
using com.amazon.winphone.util;

namespace com.amazon.foundation.Internal.net {

	public class HttpWebConnector : LightWebConnector {
		HttpConnectionFactory connectionFactory;

		QueueableRequestManager requestManager;

		Utilities synchronizationUtilities;

		public HttpWebConnector(HttpConnectionFactory connectionFactory, Utilities synchronizationUtilities) {
			this.connectionFactory = connectionFactory;
			this.synchronizationUtilities = synchronizationUtilities;
			// Created once here, so every request from this connector is queued against the same
			// parallel-connection limit.
			requestManager = new QueueableRequestManager(this.connectionFactory.getMaxParallelConnections());
		}

		public WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker) {
			// Passes a retry count of 0 to the overload below.
			return createRequest(url, responseStream, statusTracker, 0);
		}

		public WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker,
		        Hashtable<string, string> headers) {
			// Passes the headers on with a retry count of 0.
			return createRequest(url, responseStream, statusTracker, headers, 0);
		}

		public WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker,
		        int numRetry) {
			return new HttpWebConnectorRequest(synchronizationUtilities, url, responseStream, statusTracker, requestManager,
			        connectionFactory);
		}

		/// <summary>
		/// Only this overload hands both headers and a retry count to the request.
		/// </summary>
		public WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker,
		        Hashtable<string, string> headers, int numRetry) {
			return new HttpWebConnectorRequest(synchronizationUtilities, url, responseStream, statusTracker, requestManager,
			        headers, connectionFactory, numRetry);
		}
	}
}
