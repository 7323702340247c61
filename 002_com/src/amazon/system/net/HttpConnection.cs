using com.amazon.foundation;
using System.IO;
namespace com.amazon.system.net
{
    /**
     * Platform implementation of an http connection.  Provides a very featureless
     * interface to be used as the lowest common denominator of http implementations
     * on different platforms.
     *
     * Typical usage should look like the following:
     *
     * while (continue processing) {
     *     //must call close in between each call to open
     *     connection.close();
     *     //open url
     *     connection.open(url);
     *     stream = connection.getInputStream();
     *     //process response
     *     if (stream != null) {
     *         while (!eof) {...}
     *         //must close stream before calling open again
     *         stream.close();
     *     }
     * }
     * //close the connection if finished each time
     * connection.close();
     */
    public abstract class HttpConnection
    {
        /** The "GET" http method. */
        public const string GET = "GET";
        /** The "POST" http method. */
        public const string POST = "POST";

        /**
         * Close the connection and release resources associated with it.
         *
         * Accepted state transition:
         *   Open, Closed -> Closed
         */
        public abstract void close();

        /**
         * Returns the Content-Length.
         *
         * @return Content-Length
         */
        public abstract long getContentLength();

        /**
         * Returns the Content-Type.
         *
         * @return Content-Type
         */
        public abstract string getContentType();

        /**
         * Returns the value of a header field.
         *
         * @param name of desired header field
         *
         * @return value of header field, null if not set
         */
        public abstract string getHeaderField(string name);

        /**
         * Returns an input stream for reading from the URL.
         *
         * @return input stream of URL
         */
        public abstract Stream getInputStream();

        /**
         * The maximum number of bytes that this implementation will give back as response
         * data.  It's possible that more data will come until connection is closed - or
         * on the next open (which will throw away an unread remainder).
         * @return Maximum number of bytes in response
         */
        public abstract int getMaxResponseSize();

        /**
         * Returns an output stream for writing to the URL.
         *
         * This method should be called once per connection.  Operations which may cause
         * the connection to be reset after calling this method will throw an exception:
         * namely open and setTimeout.
         *
         * @return output stream of URL
         */
        public abstract Stream getOutputStream();

        /**
         * Returns the response code.
         *
         * @return response code
         */
        public abstract int getResponseCode();

        /**
         * Set the URL to perform operations on.
         *
         * Accepted state transition:
         *   Open, Closed -> Open
         *
         * @param url URL
         */
        public abstract void open(string url);

        /**
         * Heat up the connection so that later opens on different threads will
         * go faster.
         * @param url
         */
        public abstract void prime(string url);

        /**
         * Sets the value of the specified request "header" field.  This
         * method is used to set user request preferences.
         *
         * This method should be called once per connection, and before adding POST
         * input data.  Operations which may cause the connection to be reset after
         * calling this method will throw an exception: namely open and setTimeout.
         *
         * @param field name of the header field
         * @param value value of the header field
         */
        public abstract void setRequestHeader(string field, string value);

        /**
         * Set the request method e.g. GET or POST
         * Note that some implementations require setting to be called before the input stream is
         * used.  For portability these implementations should be satisfied.
         *
         * @param method HTTP_GET or HTTP_POST
         */
        public abstract void setRequestMethod(string method);

        /**
         * Set a request property
         *
         * @param key   property name
         * @param value property value
         */
        public abstract void setRequestProperty(string key, string value);

        /**
         * Reset the timeout of the connection.  It is difficult and undesirable to change
         * the timeout on an existing connection (usages tend to come when quality of the
         * connection qualitatively changes).  Usages call for closing and reopening
         * the connection.
         *
         * The reality is that there are implementations of the HttpConnection that do require
         * reopening.  To reduce platform-specific code detection, we promote the idea that
         * this call should be made early -- before any open/close attempts happen.  The
         * resulting call will only open/close as necessary.  If you call setTimeout()
         * after having attempted a call, that may or may not have closed the connection
         * and it may or may not have been a protocol error.
         *
         * @param millis Time to wait in milliseconds
         */
        public abstract void setTimeout(long millis);
    }
}
