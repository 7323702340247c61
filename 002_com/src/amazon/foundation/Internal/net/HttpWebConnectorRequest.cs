/*
 * Performs one HTTP download on a worker thread. execute queues requestCallback with the
 * QueueableRequestManager, which later calls launchRequest to start run. run opens the connection
 * with retries, passes the status code and chosen response headers to their callbacks, then reads
 * the body in chunks and writes each one to the IDataOutputStream observer, tracking progress
 * against Content-Length. Headers, body, callbacks and timeout are read by openConnection, so they
 * only take effect if set before it runs. Each ending (EOF, read failure, observer refusal or
 * kill) first closes or aborts the observer, then tears down through stopReading or
 * stopReadingFromMainThread.
 */
using System;
using System.Threading;

namespace com.amazon.foundation.Internal.net {
	using Runnable = com.amazon.winphone.util.Runnable;
	using Map = com.amazon.foundation.util.Map;
	using MetricType = com.amazon.kcp.application.metrics.MetricType;
	using MetricsManager = com.amazon.kcp.application.metrics.Internal.MetricsManager;
	using HttpConnection = com.amazon.system.net.HttpConnection;
	using HttpConnectionFactory = com.amazon.system.net.HttpConnectionFactory;
	using Utilities = com.amazon.system.util.Utilities;
	using Log = com.selvano.common.log.Log;
	using WebLoader = com.selvano.common.net.WebLoader;
	using Utils = com.amazon.kcp.util.Utils;

	/// <summary>
	/// Runs one download on its own thread and streams it to the data observer. Status, progress
	/// and the kill go through invokeUtilities.invokeLater. Teardown happens once, guarded by isStopped.
	/// </summary>
	public sealed class HttpWebConnectorRequest : WebConnectorRequest, IAsynchronousCallback, ICallback, Runnable {
		
		/// <summary>
		/// Response body; opened only for status 200 or 403, and set to null again by
		/// closeConnection.
		/// </summary>
		private System.IO.Stream inputStream;
		private HttpConnection httpConnection;
		private HttpConnectionFactory connectionFactory;
		/// <summary>
		/// Set by failures while opening, reading or writing to the observer, and by kill; run
		/// checks it after openConnection to decide whether to stream at all.
		/// </summary>
		private bool _hasError;
		
		/// <summary>
		/// Its listeners are notified at teardown, either through KillRunnable or directly in
		/// stopReadingFromMainThread.
		/// </summary>
		private EventProvider killEventProvider;
		
		/// <summary>
		/// Loop flag for run; closeConnection clears it, so any teardown also ends the read loop.
		/// </summary>
		private bool running;
		
		private Utilities invokeUtilities;
		private IStatusTracker statusTracker;
		
		/// <summary>
		/// Parsed from the response Content-Length; it stays 0 when the header is absent or
		/// unparsable, and 0 turns off all progress reporting.
		/// </summary>
		private long totalBytes;
		private long bytesRead;
		
		/// <summary>
		/// Request headers handed to WebLoader.openHTTPConnection; addFormPairPostData and
		/// setPostData also write Content-Type and Content-Length here.
		/// </summary>
		private com.amazon.winphone.util.Hashtable<string, string> headerFieldStrings;
		/// <summary>
		/// Response header names mapped to the callbacks that retrieveHeaderFields fires after a
		/// successful open.
		/// </summary>
		private com.amazon.winphone.util.Hashtable<string, IStringCallback> headerFieldCallbacks;
		private IIntCallback httpStatusCallback;
		/// <summary>
		/// Request body; null means no body was added.
		/// </summary>
		private string formData;
		
		/// <summary>
		/// Set to null at teardown; the new-data and end-of-file helpers check for that before
		/// using it.
		/// </summary>
		private IDataOutputStream dataObserver;
		
		/// <summary>
		/// The four helpers are created once in the constructor and reused; run calls them directly
		/// on the download thread instead of posting them.
		/// </summary>
		private SynchNotifyNewData synchNotifyNewData;
		private SynchNotifyEndOfFile synchNotifyEndOfFile;
		private SynchNotifyInitialisation synchNotifyInitialization;
		private SynchNotifyAbort synchNotifyAbort;
		
		private string url;
		private bool isStopped;
		
		private static int DEFAULT_BUFFER_SIZE = 10240;
		
		private QueueableRequestManager requestManager;
		
		/// <summary>
		/// Wraps launchRequest; it is queued with the manager and later used as the key to remove
		/// this request.
		/// </summary>
		private ICallback requestCallback;
		
		private long timeout;

		/// <summary>
		/// In addition to a timeout on the request itself we can also retry
		/// opening the connection a few times
		/// </summary>
		private int maxRetry;
		
		/// <summary>
		/// Uses an empty header table and maxRetry 0, which means a single open attempt.
		/// </summary>
		public HttpWebConnectorRequest(Utilities invokeUtilities, string url, IDataOutputStream observer, IStatusTracker statusTracker, QueueableRequestManager requestManager, HttpConnectionFactory connectionFactory) : this(invokeUtilities, url, observer, statusTracker, requestManager, new com.amazon.winphone.util.Hashtable<string, string>(), connectionFactory, 0) {
		}
		
		public HttpWebConnectorRequest(Utilities invokeUtilities, string url, IDataOutputStream observer, IStatusTracker statusTracker, QueueableRequestManager requestManager, com.amazon.winphone.util.Hashtable<string, string> headerFieldStrings, HttpConnectionFactory connectionFactory, int maxRetry) {
			if (maxRetry < 0) {
				throw new System.ArgumentException("The number of retries cannot be negative.");
			}
			this.invokeUtilities = invokeUtilities;
			this.dataObserver = observer;
			this.killEventProvider = new EventProvider();
			this.url = url;
			this.inputStream = null;
			this.headerFieldStrings = headerFieldStrings;
			this.headerFieldCallbacks = new com.amazon.winphone.util.Hashtable<string, IStringCallback>();
			this.requestManager = requestManager;
			this.connectionFactory = connectionFactory;
			this.maxRetry = maxRetry;
			// The first connection is taken here, so prime can use it before execute.
			this.httpConnection = this.connectionFactory.getHttpConnection();
			this.requestCallback = new GenericCallback(new EventProviderCallback(() => launchRequest()));
			this.statusTracker = statusTracker;
			this.synchNotifyNewData = new SynchNotifyNewData(this);
			this.synchNotifyEndOfFile = new SynchNotifyEndOfFile(this);
			this.synchNotifyInitialization = new SynchNotifyInitialisation(this);
			this.synchNotifyAbort = new SynchNotifyAbort(this);
		}
		
		/// <summary>
		/// Builds a urlencoded body one pair at a time. The first call starts an empty body and
		/// sets Content-Type; later calls put "&amp;" before the pair. For example, ("a","1") then
		/// ("b","2") gives "a=1&amp;b=2" and a Content-Length of "7", counted in characters of the
		/// encoded string.
		/// </summary>
		public void addFormPairPostData(string key, string value) {
			if (formData == null) {
				formData = "";
				headerFieldStrings["Content-Type"] = "application/x-www-form-urlencoded";
			}
			else if (formData.Length > 0)
				formData += "&";
			formData += com.selvano.common.util.URLEncoder.encode(key) + "=" + com.selvano.common.util.URLEncoder.encode(value);
			headerFieldStrings["Content-Length"] = Convert.ToString(formData.Length);
		}

		/// <summary>
		/// Copies each entry over the current headers, so a key given here replaces an earlier
		/// value, including one set by setPostData.
		/// </summary>
		public void addHeaders(com.amazon.winphone.util.Hashtable<string, string> headerStrings) {
			foreach (string s in headerStrings.Keys) {
				headerFieldStrings[s] = headerStrings[s];
			}
		}

		/// <summary>
		/// Clears running first so the read loop stops. It then closes the input stream and, in
		/// finally, the connection. Close errors are logged and sent as metrics, not thrown.
		/// </summary>
		private void closeConnection() {
			
			try {
				running = false;
				if (inputStream != null) {
					inputStream.Close();
					inputStream.Dispose();
				}
				inputStream = null;
			} catch (System.IO.IOException) {
				Log.log(com.selvano.common.log.Log.__Fields.ERROR, "can't close the input stream from " + url);
			}
			finally
			{
				if (httpConnection != null)
				{
					try
					{
						httpConnection.close();
					}
					catch (Exception e)
					{
						MetricsManager.getInstance().reportMetric("HttpWebConnectionRequest", "ConnectioncloseError", MetricType.ERROR, null, e.Message);
						Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Can't close the httpConnection for the URL:" + url);
					}
				}
			}
		}
		
		/// <summary>
		/// Only queues the request; the download thread starts when the manager runs
		/// requestCallback.
		/// </summary>
		public void execute() {
			requestManager.addRequestForExecution(requestCallback);
		}
		
		public IEventProvider getKillEvent() {
			return killEventProvider;
		}
		
		public bool hasError() {
			return _hasError;
		}
		
		public void kill() {
			// The error flag is set even when the request has already stopped; the abort and
			// teardown run only the first time.
			_hasError = true;
			if (!isStopped) {
				synchNotifyAbort.run();
				stopReading();
			}
		}
		
		public void launchRequest() {
			System.Threading.Thread launchRequestThread = new System.Threading.Thread(run);
			launchRequestThread.Name = "LaunchRequest";
			launchRequestThread.Start();
		}
		
		private void openConnection() {
			try {
				int responseStatusCode = -1;
				// WebLoader returns -1 when it could not open; each such attempt replaces
				// httpConnection with a fresh one from the factory. If every attempt fails,
				// responseStatusCode stays -1.
				for (int i = 0; i <= maxRetry; ++i)
				{
					httpConnection.setTimeout(this.timeout);
					responseStatusCode = WebLoader.openHTTPConnection(this.httpConnection, this.url, this.headerFieldStrings, this.formData);
					if (responseStatusCode != -1) {
						break;
					}

					// An error occurred opening the connection, retry with a new connection
					Log.log(com.selvano.common.log.Log.__Fields.INFO, "There was an error opening the connection to " + this.url);
					Log.log(com.selvano.common.log.Log.__Fields.INFO, "Retrying with a new connection ...");
					try
					{
						httpConnection.close();
					}
					catch (System.IO.IOException ex)
					{
						Log.log(com.selvano.common.log.Log.__Fields.INFO, "Error closing the old connection", ex);
					}
					httpConnection = connectionFactory.getHttpConnection();
				}

				// The callback sees the final code, which is -1 when every attempt failed.
				if (httpStatusCallback != null) {
					httpStatusCallback.execute(responseStatusCode);
				}
				if (responseStatusCode != 200) {
					// Codes 400 and above are reported as Server Error. Any other code that is not
					// 200, including -1 and 3xx, is reported as ConnectionError, with the code as
					// the substate.
					string substate = (responseStatusCode >= 400)? "Server Error": "ConnectionError";
					reportState(substate, Convert.ToString(responseStatusCode));
					Log.log(com.selvano.common.log.Log.__Fields.ERROR, "can't open HTTPConnection on the url: " + url + " (server returned status " + responseStatusCode + ")");
				}
				// A 403 is reported above, but its body is still streamed to the observer and
				// _hasError stays false; every other code except 200 sets _hasError.
				if (responseStatusCode == 200 || responseStatusCode == 403) {
					if (httpConnection != null) {
						inputStream = httpConnection.getInputStream();
						try {
							// A Content-Length that does not parse as an int throws here and is
							// caught below, so the download goes on without progress reporting.
							string contentLength = httpConnection.getHeaderField("Content-Length");
							if (!Utils.isNullOrEmpty(contentLength)) {
								this.totalBytes = Convert.ToInt32(contentLength);
								if (statusTracker != null && totalBytes > 0) {
									invokeUtilities.invokeLater(new SetMaxProgressRunnable(this));
								}
							}
						} catch (Exception e) {
							Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Could not report status: " + e);
							MetricsManager.getInstance().reportMetric("HttpWebConnectorRequest", "StatusTrackerError", MetricType.ERROR, null, e.Message);
						}
					}
				} else {
					_hasError = true;
				}
			} catch (com.amazon.winphone.util.UnsupportedEncodingException e) {
				_hasError = true;
				Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Wrong StringStream init : unsupported encoding", e);
				MetricsManager.getInstance().reportMetric("HttpWebConnectorRequest", "HttpConnectionOpenEncodingError", MetricType.ERROR, null, e.Message);
				reportState("ConnectionError", null);
			} catch (System.IO.IOException e) {
				_hasError = true;
				Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Can't get the inputStream from HttpConnection", e);
				MetricsManager.getInstance().reportMetric("HttpWebConnectorRequest", "HttpConnectionOpenErrorIO", MetricType.ERROR, null, e.Message);
				reportState("ConnectionError", null);
			} catch (System.SystemException e) {
				_hasError = true;
				Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Unexpected exception while opening connection", e);
				MetricsManager.getInstance().reportMetric("HttpWebConnectorRequest", "HttpConnectionOpenError", MetricType.ERROR, null, e.Message);
				reportState("ConnectionError", null);
			}
			// Header callbacks fire only when no error was recorded, which includes a 403.
			if (!_hasError) {
				retrieveHeaderFields();
			}
		}
		
		public void prime() {
			httpConnection.prime(url);
		}
		
		/// <summary>
		/// Posted through invokeLater instead of called; nothing is posted when there is no
		/// tracker.
		/// </summary>
		private void reportState(string state, string substate) {
			if (statusTracker != null) {
				invokeUtilities.invokeLater(new ReportStatusRunnable(this, state, substate));
			}
		}

		/// <summary>
		/// Retrieves the header fields using HttpConnection.getHeaderField(..).
		/// This method must be called from a network thread (usually the thread
		/// opening the Http connection).
		/// </summary>
		private void retrieveHeaderFields() {
			if (httpConnection != null) {
				// Callbacks run in place on this thread. A header that comes back null skips its
				// callback, and an exception while reading a header or in its callback is logged
				// without stopping the other headers.
				foreach (string name in headerFieldCallbacks.Keys) {
					try {
						string headerValue = httpConnection.getHeaderField(name);
						if (headerValue != null) {
							IStringCallback callback = headerFieldCallbacks[name];
							Runnable executeRunnable = new ExecuteRunnable(callback, headerValue);
							executeRunnable.run();
						}
					} catch (Exception) {
						Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Stream is closed while header field was read from url:" + url);
					}
				}
			}
		}
		
		public void run() {
			openConnection();
			// On an open failure, kill aborts the observer and tears down; the observer's
			// initialize is never called.
			if (_hasError) {
				kill();
				return;
			}
			// The same array is handed to the observer on every read, so anything the observer
			// keeps after write is overwritten by the next read.
			sbyte[] buffer = new sbyte[DEFAULT_BUFFER_SIZE];
			running = true;
			// If the observer refuses to initialize, teardown clears running through
			// closeConnection and the loop below is never entered.
			synchNotifyInitialization.run();
			while (running == true) {
				try {
					// Stream.Length throws on streams that cannot seek; the catch lets reading go
					// on with the current buffer. A reported length of 50000 grows the buffer to
					// 50000, and it never shrinks.
					long available = inputStream.Length;
					if (available > buffer.Length) {
						Log.log(com.selvano.common.log.Log.__Fields.INFO, "Network stream says there are " + available + " bytes available, increasing buffer");
						buffer = new sbyte[available];
					}
				} catch (System.Exception e) {
					Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Cannot check available bytes. That's fine, we can probably still read from the stream.", e);
				}
				int read = 0;
				try {
					read = inputStream.Read((byte[])(object)buffer, 0, buffer.Length);
				} catch (System.Exception e) {
					Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Cannot read from network stream for URL:." + url, e);
					// A read failure aborts the observer, reports ConnectionError with the
					// exception message and tears down, then returns directly.
					_hasError = true;
					running = false;
					synchNotifyAbort.run();
					reportState("ConnectionError", e.Message);
					stopReading();
					MetricsManager.getInstance().reportMetric("HttpWebConnectionRequest", "NetStreamReadError", MetricType.ERROR, null, e.Message);
					return;
				}
				if (read > 0) {
					// Data is delivered synchronously on this thread before the next read.
					this.synchNotifyNewData.setData(buffer, 0, read);
					synchNotifyNewData.run();
				} else {
					// Stream.Read returns 0 at the end of the stream, which leads to a close of
					// the observer (and an abort if close fails); any other non-positive count is
					// handled as an error.
					if (read == 0 || read == -1) {
						Log.log(com.selvano.common.log.Log.__Fields.INFO, "Reached EOF for connection to " + url);
						synchNotifyEndOfFile.run();
					} else {
						Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Invalid number of bytes read (" + read + ")");
						_hasError = true;
						synchNotifyAbort.run();
						reportState("ConnectionError", null);
					}
					// Both EOF and the error case tear down through stopReading, which posts
					// KillRunnable.
					stopReading();
					running = false;
				}
			}
		}
		
		public void setHttpHeaderCallback(string name, IStringCallback callback) {
			// Read only when the connection opens, so callbacks set after that are never called.
			headerFieldCallbacks[name] = callback;
		}
		
		public void setHttpStatusCallback(IIntCallback callback) {
			httpStatusCallback = callback;
		}
		
		public void setPostData(string contentType, string data) {
			// Replaces any form body; Content-Length is the character count of data, and a null
			// data throws at data.Length.
			headerFieldStrings["Content-Type"] = contentType;
			headerFieldStrings["Content-Length"] = Convert.ToString(data.Length);
			formData = data;
		}
		
		public void setTimeout(long millis) {
			this.timeout = millis;
		}
		
		/// <summary>
		/// isStopped makes this one-shot. The kill is posted to the program's thread after the
		/// request is marked stopped, so a kill listener that kills it again finds it stopped.
		/// </summary>
		private void stopReading() {
			// The observer is dropped and isStopped set before the kill is posted, so helpers that
			// run afterwards do nothing.
			if (!isStopped) {
				closeConnection();
				Runnable kr = new KillRunnable(this);
				dataObserver = null;
				isStopped = true;
				invokeUtilities.invokeLater(kr);
			}
		}
		
		/// <summary>
		/// Same teardown as stopReading, but it removes the request and fires the kill event in
		/// place instead of posting KillRunnable; the observer helpers call it after they abort.
		/// </summary>
		private void stopReadingFromMainThread() {
			if (!isStopped) {
				closeConnection();
				requestManager.removeRequest(requestCallback);
				killEventProvider.notifyListeners();
				dataObserver = null;
				isStopped = true;
			}
		}

		/// <summary>
		/// Set the completion percentage if content length is known and a status tracker is attached.
		/// </summary>
		private void tryToIncrementProgress(int delta) {
			// With Content-Length 1000 and a 400-byte write, bytesRead becomes 400; the posted
			// runnable reads bytesRead only when it runs, so it may report a later total.
			if (totalBytes > 0) {
				bytesRead += delta;
				if (statusTracker != null) {
					invokeUtilities.invokeLater(new ReportCurrentProgressRunnable(this));
				}
			}
		}

		private class ExecuteRunnable : Runnable {
			private IStringCallback callback;
			private string value;
			
			public ExecuteRunnable(IStringCallback callback, string value) {
				this.callback = callback;
				this.value = value;
			}

			public void run() {
				callback.execute(value);
			}
		}
		
		/// <summary>
		/// Posted by stopReading; it removes the request from the manager and notifies the kill
		/// listeners on the invokeLater side.
		/// </summary>
		private class KillRunnable : Runnable {
			private HttpWebConnectorRequest request;
			
			public KillRunnable(HttpWebConnectorRequest request) {
				this.request = request;
			}
			
			public void run() {
				request.requestManager.removeRequest(request.requestCallback);
				request.killEventProvider.notifyListeners();
			}
		}
		
		public class ReportCurrentProgressRunnable : Runnable {
			private HttpWebConnectorRequest request;
			
			public ReportCurrentProgressRunnable(HttpWebConnectorRequest request) {
				this.request = request;
			}
			
			public void run() {
				request.statusTracker.reportCurrentProgress(request.bytesRead);
			}
		}
		
		private class ReportStatusRunnable : Runnable {
			private HttpWebConnectorRequest request;
			private string state;
			private string substate;
			
			public ReportStatusRunnable(HttpWebConnectorRequest request, string state, string substate) {
				this.request = request;
				this.state = state;
				this.substate = substate;
			}
			
			public void run() {
				request.statusTracker.reportState(state, substate);
			}
		}
		
		private class SetMaxProgressRunnable : Runnable {
			private HttpWebConnectorRequest request;
			
			public SetMaxProgressRunnable(HttpWebConnectorRequest request) {
				this.request = request;
			}
			
			public void run() {
				request.statusTracker.setMaxProgress(request.totalBytes);
			}
		}
		
		private class SynchNotifyAbort : Runnable {
			private HttpWebConnectorRequest request;
			
			public SynchNotifyAbort(HttpWebConnectorRequest request) {
				this.request = request;
			}

			public void run() {
				// An exception from abort, including from a null observer after teardown, is
				// logged rather than rethrown, so the teardown that follows still runs.
				try {
					request.dataObserver.abort();
				} catch (System.Exception e) {
					Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Delegate dataObserver failed to abort: " + e);
				}
			}
		}
		
		private class SynchNotifyEndOfFile : Runnable {
			private HttpWebConnectorRequest request;
			
			public SynchNotifyEndOfFile(HttpWebConnectorRequest request) {
				this.request = request;
			}
			
			public void run() {
				IDataOutputStream observer = request.dataObserver;
				// Skipped once stopped; a false return from close counts as failure and aborts the
				// observer.
				if (!request.isStopped && observer != null && !observer.close()) {
					request.synchNotifyAbort.run();
				}
			}
			
		}
		
		private class SynchNotifyInitialisation : Runnable {
			private HttpWebConnectorRequest request;
			
			public SynchNotifyInitialisation(HttpWebConnectorRequest request) {
				this.request = request;
			}
			
			public void run() {
				bool b;
				try {
					// A thrown exception counts the same as a false return.
					b = request.dataObserver.initialize();
				} catch (System.Exception e) {
					Log.log(com.selvano.common.log.Log.__Fields.ERROR, "Delegate dataObserver failed to initialize: " + e);
					b = false;
				}
				if (!b) {
					request.synchNotifyAbort.run();
					request.stopReadingFromMainThread();
				}
			}
		}
		
		private class SynchNotifyNewData : Runnable {

			/// <summary>
			/// Stores a reference to run's buffer; run calls it before each delivery.
			/// </summary>
			public void setData(sbyte[] buffer, int offset, int len) {
				this.newDataBuffer = buffer;
				this.newDataBufferOffset = offset;
				this.newDataBufferLen = len;
			}
			
			private HttpWebConnectorRequest request;
			
			private sbyte[] newDataBuffer;
			private int newDataBufferOffset;
			private int newDataBufferLen;
			
			public SynchNotifyNewData(HttpWebConnectorRequest request) {
				this.request = request;
			}
			
			public void run() {
				IDataOutputStream observer = request.dataObserver;
				if (!request.isStopped && observer != null) {
					int written = observer.write(newDataBuffer, newDataBufferOffset, newDataBufferLen);
					// A short write counts as failure: it sets _hasError, reports
					// FileStreamWriteError straight to the tracker, aborts the observer and tears
					// down.
					if (written == newDataBufferLen) {
						request.tryToIncrementProgress(written);
					} else {
						request._hasError = true;
						Log.log(com.selvano.common.log.Log.__Fields.ERROR, "SynchNotifyNewData failed --> close connection.");

						// bytesRead grows only when Content-Length is known, so without that
						// header the substate is always StartOfStream.
						string substate = (request.bytesRead > 0) ? "MidStream" : "StartOfStream";
						if (request.statusTracker != null) {
							request.statusTracker.reportState("FileStreamWriteError", substate);
						}

						request.synchNotifyAbort.run();
						request.stopReadingFromMainThread();
					}
				}
			}
		}
	}
}
