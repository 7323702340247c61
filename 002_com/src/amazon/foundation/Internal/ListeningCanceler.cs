namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// A <code>ICanceler</code> that can be canceled in two ways: first, by a <code>ICanceler</code>
    /// provided to the constructor and second, by a <code>ICancelRequester</code>.
    /// </summary>
    public class ListeningCanceler : ICanceler
    {
        private readonly ICanceler inner;
        /// <summary>
        /// volatile so a source set on one thread is seen by cancelRequested on another without
        /// locking.
        /// </summary>
        private volatile ICancelRequester source;

        /// <summary>
        /// Creates a <code>ListeningCanceler</code> with the given <code>ICancelable</code> and no source.
        /// </summary>
        /// <param name="inner"> The source of cancel requests. </param>
        public ListeningCanceler(ICanceler inner) : this(inner, null)
        {
        }

        /// <summary>
        /// Creates a <code>ListeningCanceler</code> with the given <code>ICancelable</code> and source.
        /// </summary>
        /// <param name="inner"> The source of cancel requests. </param>
        /// <param name="source"> Another source of cancel requests. </param>
        public ListeningCanceler(ICanceler inner, ICancelRequester source)
        {
            this.inner = inner;
            this.source = source;
        }

        /// <summary>
        /// Returns whether a cancel has been requested.
        /// </summary>
        /// <returns> True if a cancel has been requested; false otherwise. </returns>
        /// <seealso cref= ICancelRequester#cancelRequested() </seealso>
        public virtual bool cancelRequested()
        {
            // Read once so the null check and the call use the same source even if setSource runs
            // in between.
            ICancelRequester currentSource = source;
            // Either source is enough; inner is checked first.
            return inner.cancelRequested() || (currentSource != null && currentSource.cancelRequested());
        }

        /// <summary>
        /// Requests that the <code>ICancelable</code> cancel.
        /// </summary>
        /// <seealso cref= ListeningCanceler#setSource(ICancelRequester) </seealso>
        /// <seealso cref= ICancelRequester#requestCancel() </seealso>
        public virtual void requestCancel()
        {
            // Only inner receives the request; the source is only listened to.
            inner.requestCancel();
        }

        /// <summary>
        /// Resets the state of this <code>ICancelable</code> to inactive.
        /// </summary>
        public virtual void reset()
        {
            // Clears inner only; if the source still reports a request, cancelRequested stays
            // true.
            inner.reset();
        }

        /// <summary>
        /// Sets another source of cancel requests.
        /// </summary>
        /// <param name="source"> Another source of cancel requests. </param>
        public void setSource(ICancelRequester source)
        {
            // Passing null removes the second source.
            this.source = source;
        }
    }
}
