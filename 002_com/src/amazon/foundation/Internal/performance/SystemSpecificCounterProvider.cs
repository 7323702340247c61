namespace com.amazon.foundation.Internal.performance
{
    /// <summary>
    /// Provides the performance counters of the current system.
    /// </summary>
    public interface SystemSpecificCounterProvider
    {
        /// <summary>
        /// Counters for garbage collection.
        /// </summary>
        Counter[] getGCCounters();

        /// <summary>
        /// Counters for input and output.
        /// </summary>
        Counter[] getIOCounters();

        /// <summary>
        /// Counters for memory.
        /// </summary>
        Counter[] getMemoryCounters();

        /// <summary>
        /// Counters for timing.
        /// </summary>
        Counter[] getTimingCounters();
    }
}
