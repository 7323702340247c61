using com.amazon.foundation.Internal;

namespace com.amazon.foundation.Internal
{
    /// <summary>
    ///  This "interface" should be used by methods whose execution may be killed. Thus 
    ///  hasError() should only be called after  execute() has returned. Additionally 
    ///  the event returned by getKillEvent() may be registered to BEFORE execute() is 
    ///  called.
    ///
    /// </summary>
    public interface IAsynchronousCallback : ICallback
    {
        /// <summary>
        ///  Returns the event that can notify things interested that the kill method has been called.
        /// 
        /// </summary>
        /// @hide 
        IEventProvider getKillEvent();

        /// <summary>
        ///  Returns true if the executed task had an error; otherwise false.
        ///  This method is invalid before execute() has returned or after kill() has been called. This function may throw exceptions if the
        ///  above condition is violated.
        /// 
        /// </summary>
        /// @hide         
        bool hasError();

        /// <summary>
        ///  Kills an asynchronously executing operation. If the operation has not completed the
        ///  event returned by getKillEvent will execute.
        ///  

        /// @hide
        /// </summary>
        void kill();
    }
}
