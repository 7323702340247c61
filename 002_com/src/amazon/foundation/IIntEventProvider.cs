    
namespace com.amazon.foundation
{
    /**
     * Implementations of this class provide calback registration. Each
     * callback event is triggered with no arguments. If you need to pass
     * arguments to your callbacks, they should be in the subclassed interface
     * of IIntCallback.
     *
     *  
     * @threadsafe
     * @hide
     */
    public interface IIntEventProvider
    {
        /// <summary>
        /// True when the callback is registered to this event.
        /// </summary>
        bool isRegistered(IIntCallback callback);

        /// <summary>
        /// Registers the callback; the return tells whether the registration took place.
        /// </summary>
        bool register(IIntCallback callback);

        /// <summary>
        /// Removes the callback; the return tells whether it was removed.
        /// </summary>
        bool unregister(IIntCallback callback);
    }
}
