namespace com.amazon.foundation
{
    /// <summary>
    /// Implementations of this class provide calback registration. Each
    /// callback event is triggered with no arguments. If you need to pass
    /// arguments to your callbacks, they should be in the subclassed interface
    /// of <seealso cref="ICallback"/>.
    /// 
    /// 
    /// @hide
    /// @threadsafe
    ///
    /// </summary>
    public interface IEventProvider
    {
        /// <summary>
        /// Determine if the provided callback is registered to this event.
        /// @hide
        /// </summary>
        bool isRegistered(ICallback callback);

        /// <summary>
        /// Register a callback such that it is notified when the event occurs.
        /// @hide
        /// </summary>
        bool register(ICallback callback);

        /// <summary>
        /// Unregister a callback from an event such that it will no longer be
        /// notified when the event occurs.
        /// @hide
        /// </summary>
        bool unregister(ICallback callback);
    }
}
