namespace com.amazon.foundation.Internal.performance
{
    /// <summary>
    /// Measures the duration of tagged operations.
    /// </summary>
    public interface OperationMeasurer
    {
        /// <summary>
        /// Starts timing for the given tag.
        /// </summary>
        void startAdHocTimer(int tag);

        /// <summary>
        /// Stack-style timer, started with the tag it measures.
        /// </summary>
        void startCallStackTimer(int tag);

        /// <summary>
        /// Stops the ad hoc timer.
        /// </summary>
        void stopAdHocTimer();

        /// <summary>
        /// Stops the call stack timer.
        /// </summary>
        void stopCallStackTimer();
    }
}
