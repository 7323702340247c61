using edu.pelsaro.mathcs.backport.java.util.concurrent;
using edu.pelsaro.mathcs.backport.java.util.concurrent.locks;


namespace com.amazon.foundation
{
    /// <summary>
    /// A convenience base class for creating a Future with a custom cancel method (for example,
    /// to dump a network connection when you get a cancel). Since the developer can override the
    /// behavior of cancel, they should only override the object's behavior when they have a valid
    /// reason to do so.
    /// </summary>
    public abstract class CustomCancelableFuture : Future, com.amazon.winphone.util.Runnable, edu.pelsaro.mathcs.backport.java.util.concurrent.Callable
    {
        private readonly Helper impl;
        protected internal CustomCancelableFuture()
        {
            // Helper wraps this object as its Callable, so running the task calls call, which
            // calls doWork.
            this.impl = new Helper(this);
        }

        public object call()
        {
            this.doWork();
            // The result is always null, so get returns null once the work completes.
            return null;
        }

        public virtual bool cancel(bool mayInterruptIfRunning)
        {
            // Cancellation state is kept by the FutureTask; an override can add its own steps but
            // should still call this to keep it consistent.
            return this.impl.cancel(mayInterruptIfRunning);
        }

        /// <summary>
        /// Runs from Helper.done whenever the task reaches done, including after a cancel.
        /// </summary>
        protected internal void done()
        {
        }

        protected internal virtual void doWork()
        {
        }

        public object get()
        {
            return this.impl.get();
        }

        public object get(long timeout, edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit unit)
        {
            return this.impl.get(timeout, unit);
        }

        public bool isCancelled()
        {
            return this.impl.isCancelled();
        }

        public bool isDone()
        {
            return this.impl.isDone();
        }

        public void run()
        {
            // Runs the work on the calling thread; once the task is done, further runs do nothing.
            this.impl.run();
        }

        internal class Helper : FutureTask
        {
            private CustomCancelableFuture outer_CustomCancelableFuture;

            public Helper(CustomCancelableFuture future) : base((Callable)future)
            {
                this.outer_CustomCancelableFuture = future;
            }

            /// <summary>
            /// Forwards the FutureTask completion to the outer object's done.
            /// </summary>
            protected internal override void done()
            {
                this.outer_CustomCancelableFuture.done();
            }
        }
    }
}
