namespace com.amazon.foundation.Internal
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Utility delegate class to provide an {@link ICanceler} that can be chained
    /// to one or two {@link ICancelable}s.
    /// This cannot be chained to another local {@link ICanceler}.
    /// </summary>
    /// <remarks>
    /// This class supports the first constructor argument being any ICanceler that
    /// implements this interface and the second being ICancelable.
    /// </remarks>
    public class ChainingCanceler : ICanceler
    {
        /// <summary>
        /// This can be written multiple times compared to the "final" local ICanceler.
        /// Volatile so that it can be read outside the synchronized methods.
        /// </summary>
        private volatile ICancelable chainedCancelable;

        /// <summary>
        /// The local {@link ICanceler} represents the source of the cancel request and is not modified.
        /// </summary>
        private readonly ICanceler local;

        /// <summary>
        /// Simplest useful constructor.
        /// </summary>
        /// <param name="intern">is the local ICanceler to use as a delegate.</param>
        public ChainingCanceler(ICanceler intern) : this(intern, null)
        {
        }

        /// <summary>
        /// Explicit unchaining constructor.
        /// </summary>
        /// <param name="local">is the local ICanceler to use as a delegate.</param>
        /// <param name="chained">may be null, and can always be reset by setChained().</param>
        public ChainingCanceler(ICanceler local, ICancelable chained)
        {
            // A null local canceler is rejected at once, since every method calls it without
            // checking for null.
            if (local == null)
            {
                throw new System.NullReferenceException();
            }
            this.local = local;
            this.chainedCancelable = chained;
        }

        /// <summary>
        /// This typically just calls the cancellable it was constructed with.
        /// May be overridden to do other things based on whether a cancel has been requested.
        /// </summary>
        /// <returns>true if cancel has been requested.</returns>
        public virtual bool cancelRequested()
        {
            // Only the local canceler is asked. A cancel on the chained one alone is not reported
            // here.
            return this.local.cancelRequested();
        }

        /// <summary>
        /// Requests cancellation from the cancellable it was constructed with and any chained ICancelable.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual void requestCancel()
        {
            this.local.requestCancel();
            // The field is volatile and only written inside synchronized methods, so reading it
            // here gives the latest chained value.
            if (this.chainedCancelable != null)
            {
                this.chainedCancelable.requestCancel();
            }
        }

        /// <summary>
        /// Resets this canceler of a cancel request.
        /// </summary>
        public virtual void reset()
        {
            // This method is not synchronized, so it can run at the same time as requestCancel or
            // setChained.
            this.local.reset();
            if (this.chainedCancelable != null)
            {
                this.chainedCancelable.reset();
            }
        }

        /// <summary>
        /// Chain the given canceler.
        /// </summary>
        /// <param name="chained"> may be null.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void setChained(ICancelable chained)
        {
            this.chainedCancelable = chained;
            // If a cancel was already requested, it is passed on to the newly chained item, so a
            // late chain still gets cancelled.
            if (this.local.cancelRequested())
            {
                if (this.chainedCancelable != null)
                {
                    this.chainedCancelable.requestCancel();
                }
            }
        }

    }
}
