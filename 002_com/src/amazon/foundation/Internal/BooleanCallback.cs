namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// Callback that can be used within class structures.
    /// </summary>
    public class BooleanCallback : GenericCallback<bool>, IBooleanCallback
    {
        ///
        /// <param name="callback"> The callback providing the actual operation. </param>
        public BooleanCallback(EventProviderCallback<bool> callback) : base(callback)
        {
        }
    }
}
