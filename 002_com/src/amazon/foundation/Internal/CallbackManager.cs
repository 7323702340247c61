using System;

namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// This class manages a list of callback objects and provides mechanisms
    /// for notifying callbacks.
    ///
    /// This class is not thread-safe.
    /// 
    /// @hide
    /// </summary>
    public interface CallbackManager
    {
        /// <summary>
        /// For each registered callback, this method calls the executor's
        /// executeCallback() method.
        /// @hide
        /// </summary>
        void executeCallbacks(ICallbackExecutor executor);

        /// <summary>
        /// The returned list contains a snapshot of all registered callbacks.
        /// @hide
        /// </summary>
        Object[] getCallbacksArray();

        /// <summary>
        /// Determines if the passed in callback is registered.
        /// @hide
        /// </summary>
        bool isRegistered(Object callback);

        /// <summary>
        /// Registers a callback.
        /// @hide
        /// </summary>
        bool register(Object callback);

        /// <summary>
        /// Unregisters the passed in callback.
        /// @hide
        /// </summary>
        bool unregister(Object callback);
    }
}
