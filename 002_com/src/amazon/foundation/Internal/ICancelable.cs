using com.amazon.foundation.Internal;

namespace com.amazon.foundation.Internal
{
    /// <summary>
    ///  This "interface" should be used by method which need both, a cancel method and a 
    ///  dirty flag (reset method). This interface can be used to allow callers to 
    ///  requestCancel and later reset objects which methods had been cancelled.
    ///
    /// </summary>
    public interface ICancelable
    {
        /// <summary>
        ///  Requests a cancel.
        /// 
        /// </summary>        
        void requestCancel();

        /// <summary>
        /// Sets the dirty flag to false
        /// </summary>
        void reset();
    }
}
