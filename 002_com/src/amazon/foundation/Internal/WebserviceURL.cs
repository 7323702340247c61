namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// This class holds data to help establish a connection to a webservice. It contains the
    /// base URL of the webservice and the relative path within that webservice of the specific
    /// request.
    /// </summary>
    public class WebserviceURL
    {
        private readonly string baseURL;
        private readonly string path;
        private readonly long timeout;

        /// <summary>
        /// Creates a <code>WebserviceURL</code> with the given base URL and path.
        /// </summary>
        /// <param name="baseURL"> Base URL of the webservice. </param>
        /// <param name="path"> Path within the webservice to send the request to. </param>
        public WebserviceURL(string baseURL, string path, long timeout)
        {
            this.baseURL = baseURL;
            this.path = path;
            this.timeout = timeout;
        }

        /// <summary>
        /// Returns the base URL of this <code>WebserviceURL</code>.
        /// </summary>
        /// <returns> Base URL of this <code>WebserviceURL</code>. </returns>
        public string getBaseURL()
        {
            return baseURL;
        }

        /// <summary>
        /// Returns the full URL of this <code>WebserviceURL</code>.
        /// </summary>
        /// <returns> Full URL of this <code>WebserviceURL</code>. </returns>
        public string getFullURL()
        {
            // Plain concatenation with no separator, so a path needing a slash must carry it: base
            // "a" and path "/b" give "a/b".
            return baseURL + path;
        }

        /// <summary>
        /// Returns the path of this <code>WebserviceURL</code>.
        /// </summary>
        /// <returns> Path of this <code>WebserviceURL</code>. </returns>
        public string getPath()
        {
            // Callers may add a query string to this and join it to getBaseURL, which matches
            // getFullURL only when nothing else is inserted.
            return path;
        }

        /// <summary>
        /// Fixed at construction like the other fields; the class has no setters.
        /// </summary>
        public long getTimeout()
        {
            return timeout;
        }
    }
}
