namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// Implements a proper version of EventProvider.
    /// </summary>
    public class EventProvider : IEventProvider
    {
        private readonly ICallbackExecutor executor;
        private readonly CallbackManager manager;

        /// <summary>
        /// Creates an <code>EventProvider</code>.
        /// </summary>
        public EventProvider() : this(new SimpleCallbackManager())
        {
        }

        /// <summary>
        /// Creates an <code>EventProvider</code> with the given <code>CallbackManager</code>.
        /// </summary>
        /// <param name="manager"> The <code>CallbackManager</code> to use. </param>
        public EventProvider(CallbackManager manager)
        {
            // Each provider has its own executor, while the manager may be shared with other
            // providers.
            this.executor = new CallbackExecutor();
            this.manager = manager;
        }

        public bool isRegistered(ICallback callback)
        {
            return manager.isRegistered(callback);
        }

        public void notifyListeners()
        {
            // Dispatch is left to the manager, which hands each registered callback to the
            // executor below.
            manager.executeCallbacks(this.executor);
        }

        public bool register(ICallback callback)
        {
            return manager.register(callback);
        }

        public bool unregister(ICallback callback)
        {
            return manager.unregister(callback);
        }

        /// <summary>
        /// This class executes callbacks when they are populated from the
        /// CallbackManager.
        /// </summary>
        private class CallbackExecutor : ICallbackExecutor
        {
            /// <summary>
            /// Every object the manager passes must be an ICallback, or the cast throws
            /// InvalidCastException.
            /// </summary>
            public void executeCallback(object callback)
            {
                ((ICallback)callback).execute();
            }
        }
    }
}
