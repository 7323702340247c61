/*
 * Builds web requests whose response bytes go to an IDataOutputStream while progress is reported
 * to an IStatusTracker.
 */
using com.amazon.winphone.util;

namespace com.amazon.foundation.Internal.net
{
    /// <summary>
    /// Creates web requests whose responses are written to an output stream.
    /// </summary>
    public interface LightWebConnector
    {
        WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker);

        /// <summary>
        /// The four overloads differ only in adding request headers, a maxRetry count, or both.
        /// </summary>
        WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker, Hashtable<string, string> headers);

        WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker, int maxRetry);

        WebConnectorRequest createRequest(string url, IDataOutputStream responseStream, IStatusTracker statusTracker, Hashtable<string, string> headers, int maxRetry);
    }
}
