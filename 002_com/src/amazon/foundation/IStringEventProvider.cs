    
namespace com.amazon.foundation
{
    /**
     * Implementations of this class provide calback registration. Each
     * callback event is triggered a string argument. 
     *
     *  
     * @threadsafe
     * @hide
     */
    public interface IStringEventProvider
    {
        /// <summary>
        /// True when the callback is registered to this event.
        /// </summary>
        bool isRegistered(IStringCallback callback);

        /// <summary>
        /// Registers the callback for string events.
        /// </summary>
        bool register(IStringCallback callback);

        /// <summary>
        /// Removes the callback from string events.
        /// </summary>
        bool unregister(IStringCallback callback);
    }
}
