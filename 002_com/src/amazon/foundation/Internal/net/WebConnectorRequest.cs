using com.amazon.winphone.util;

namespace com.amazon.foundation.Internal.net
{
    /// <summary>
    /// A web request which can be configured before it is executed.
    /// </summary>
    public interface WebConnectorRequest : IAsynchronousCallback, ICallback
    {
        /// <summary>
        /// Adds a key and value to the form post data.
        /// </summary>
        void addFormPairPostData(string key, string value);

        void addHeaders(Hashtable<string, string> headerStrings);

        /// <summary>
        /// Prepares the request ahead of execute().
        /// </summary>
        void prime();

        /// <summary>
        /// Calls the callback with the value of the named response header.
        /// </summary>
        void setHttpHeaderCallback(string headerName, IStringCallback callback);

        /// <summary>
        /// Calls the callback with the HTTP status code.
        /// </summary>
        void setHttpStatusCallback(IIntCallback callback);

        void setPostData(string contentType, string data);

        /// <summary>
        /// Timeout in milliseconds.
        /// </summary>
        void setTimeout(long millis);
    }
}
