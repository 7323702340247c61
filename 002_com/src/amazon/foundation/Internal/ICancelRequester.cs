namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// The <code>ICancelRequester</code> interface is to be implemented by commands
    /// that wish to allow the request of a cancel. 
    /// 
    /// 
    /// @noimplements com.amazon.foundation.event.ICancelRequester
    /// </summary>
    public interface ICancelRequester
    {
        /// <summary>
        /// @hide
        /// </summary>
        bool cancelRequested();
    }
}
