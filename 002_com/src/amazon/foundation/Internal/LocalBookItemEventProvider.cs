/*
 * Passes ILocalBookItem events to callbacks through a CallbackManager, which is a
 * SimpleCallbackManager unless one is supplied. notifyListeners wraps the item in a
 * CallbackExecutor, and the manager runs that executor for its callbacks.
 */
using com.amazon.kcp.library.models;
namespace com.amazon.foundation.Internal
{
    public class LocalBookItemEventProvider
        : ILocalBookItemEventProvider
    {
        /// <summary>
        /// Holds one item so the manager can invoke each callback with it. The cast means a
        /// callback of any other type in the same manager throws InvalidCastException.
        /// </summary>
        private class CallbackExecutor
            : ICallbackExecutor
        {
            private ILocalBookItem value;

            public CallbackExecutor(ILocalBookItem value)
            {
                this.value = value;
            }

            public void executeCallback(object callback)
            {
                ((ILocalBookItemCallback) callback).execute(value);
            }
        }
        private CallbackManager manager;

        public LocalBookItemEventProvider()
            : this(new SimpleCallbackManager())
        {
        }

        public LocalBookItemEventProvider(CallbackManager manager)
        {
            this.manager = manager;
        }

        public bool isRegistered(ILocalBookItemCallback callback)
        {
            return manager.isRegistered(callback);
        }

        public void notifyListeners(ILocalBookItem value)
        {
            manager.executeCallbacks(new CallbackExecutor(value));
        }

        public bool register(ILocalBookItemCallback callback)
        {
            return manager.register(callback);
        }

        public bool unregister(ILocalBookItemCallback callback)
        {
            return manager.unregister(callback);
        }
    }
}
