using edu.pelsaro.mathcs.backport.java.util.concurrent.helpers;

using com.amazon.foundation.Internal;


namespace com.amazon.foundation.Internal
{
/// <summary>
/// Provides the notifying interface for the Int events.
/// </summary>
public class IntEventProvider : IIntEventProvider
{
    /// <summary>
    /// Holds the registered callbacks; every method passes straight through to it.
    /// </summary>
    private readonly CallbackManager manager;

    /// <summary>
    /// Construct a new IntEventProvider.
    /// </summary>
    public IntEventProvider() : this(new SimpleCallbackManager())
    {
    }

    /// <summary>
    /// Construct a new IntEventProvider with the given CallbackManager.
    /// </summary>
    public IntEventProvider(CallbackManager manager)
    {
        this.manager = manager;
    }

    /// <summary>
    /// Checks to see if a callback is registered.
    /// </summary>
    /// <param name="callback"> the callback to check.</param>
    /// <returns>True if the callback is registered.</returns>
    public bool isRegistered(IIntCallback callback)
    {
        return manager.isRegistered(callback);
    }

    /// <summary>
    /// Notify listeners of the change in the value.
    /// </summary>
    /// <param name="value"> the new value.</param>
    public void notifyListeners(int value)
    {
        // Each notification gets its own executor carrying the value, so every listener receives
        // the same number.
        manager.executeCallbacks(new CallbackExecutor(value));
    }

    private class CallbackExecutor : ICallbackExecutor
    {
        private int value;

        public CallbackExecutor(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// Every registered callback is assumed to be an IIntCallback; any other type fails with an
        /// InvalidCastException.
        /// </summary>
        public void executeCallback(object callback)
        {
            ((IIntCallback) callback).execute(value);
        }
    }


    /// <summary>
    /// Register a listener to receive this event's notices.
    /// </summary>
    /// <param name="callback"> the callback to execute when the event occurs.</param>
    /// <returns>True on successful registration, false otherwise.</returns>
    public bool register(IIntCallback callback)
    {
        return manager.register(callback);
    }

    /// <summary>
    /// Unregister a listener to prevent further notification.
    /// </summary>
    /// <param name="callback"> the callback to remove.</param>
    /// <returns>True on successful un-registration, false otherwise.</returns>
    public bool unregister(IIntCallback callback)
    {
        return manager.unregister(callback);
    }
}

}
