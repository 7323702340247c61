namespace com.amazon.foundation.Internal.performance
{
    /// <summary>
    /// Formats measurement tags for output.
    /// </summary>
    public interface MeasurementTagFormatter
    {
        /// <summary>
        /// Turns a measurement tag into text.
        /// </summary>
        string format(int tag);

        /// <summary>
        /// Writes the formatted tag to the given writer.
        /// </summary>
        void write(System.IO.StreamWriter o, int tag);
    }
}
