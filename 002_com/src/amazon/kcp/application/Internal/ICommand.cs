using com.amazon.foundation;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.application.Internal
{
    /// <summary>
    /// A killable command which reports when it becomes idle.
    /// </summary>
    public interface ICommand : IAsynchronousCallback, ICallback
    {
        /// <summary>
        /// Event raised when the command becomes idle, separate from its kill event.
        /// </summary>
        IEventProvider getIdleEvent();
    }
}
