/*
 * Implements OperationMeasurer with empty methods, so callers can make timer calls that record
 * nothing.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal.performance;

namespace com.amazon.foundation.Internal.performance
{
    public sealed class NullOperationMeasurer : OperationMeasurer
    {
        /// <summary>
        /// Takes the usual measurer arguments but stores none of them, so any of them may be null.
        /// </summary>
        public NullOperationMeasurer(string name, MeasurementTagFormatter formatter, Instrument instrument)
        {

        }
        #region OperationMeasurer Members

        public void startAdHocTimer(int tag)
        {
        }

        public void startCallStackTimer(int data)
        {
        }

        public void stopAdHocTimer()
        {
        }

        public void stopCallStackTimer()
        {
        }

        #endregion
    }
}
