namespace com.amazon.foundation
{
    /// <summary>
    /// This "interface" should be used by all callback objects. It will the
    /// base type for all callbacks, with child interfaces specifying arguments
    /// to the callback.
    /// 
    /// </summary>
    public interface ICallback
    {
        /// <summary>
        /// This method is called when any event this callback is registered to receive is triggered.
        /// @hide
        /// </summary>
        void execute();
    }
}
