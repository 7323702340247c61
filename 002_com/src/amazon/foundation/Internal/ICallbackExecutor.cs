/*
 * Visitor handed each registered callback as an untyped object during notification.
 */
namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// @hide
    /// </summary>
    public interface ICallbackExecutor
    {
        void executeCallback(object callback);
    }
}
