using com.amazon.foundation;

namespace com.amazon.kcp.application
{
    /**
     * Creates callbacks that are executed after a delay.
     */
    public interface IDelayedCallbackFactory
    {
        /// <summary>
        /// Wraps callback so that it runs after delayInMilliseconds.
        /// </summary>
        ICallback createDelayedCallack(long delayInMilliseconds, ICallback callback);
    }
}
