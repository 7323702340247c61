using System;
using System.IO;

namespace com.amazon.foundation.Internal.performance
{
    /// <summary>
    /// This class converts an <code>int</code> into a <code>string</code>.
    /// </summary>
    public sealed class IntMeasurementTagFormatter : MeasurementTagFormatter
    {
        /// <summary>
        /// The class holds no state, so the one instance is shared by all callers.
        /// </summary>
        private static readonly IntMeasurementTagFormatter instance = new IntMeasurementTagFormatter();

        /// <summary>
        /// Private constructor to form singleton.
        /// </summary>
        private IntMeasurementTagFormatter()
        {
        }

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        /// <returns> The singleton instance of this class. </returns>
        public static IntMeasurementTagFormatter getInstance()
        {
            return instance;
        }

        public string format(int tag)
        {
            // Decimal digits with no grouping, e.g. 1234 gives "1234"; the sign of a negative
            // value follows the current culture.
            return Convert.ToString(tag);
        }

        public void write(StreamWriter o, int tag)
        {
            // Adds no separator or newline and does not flush, so callers delimit and flush.
            o.Write(format(tag));
        }
    }
}
