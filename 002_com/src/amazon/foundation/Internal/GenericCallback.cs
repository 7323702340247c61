namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// A ClassCallback + Implementing the ICallback interface
    /// </summary>
    public class GenericCallback : ICallback, com.amazon.foundation.Internal.parser.xml.jan.SAXNodeTagCallback
    {
        /// <summary>
        /// The contained class callback
        /// </summary>
        private EventProviderCallback callback;

        /// <summary>
        /// Simple constructor for creating a class callback
        /// </summary>
        /// <param name="callback">the class callback to cover in a generic callback</param>
        public GenericCallback(EventProviderCallback callback)
        {
            // The callback is not checked for null, so a null callback fails only when execute()
            // runs.
            this.callback = callback;
        }

        /// <summary>
        /// Calls the contained class callback
        /// </summary>
        public void execute()
        {
            // The delegate runs on the caller's thread. Any exception it throws passes straight
            // through.
            this.callback();
        }
    }
}
