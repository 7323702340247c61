/*
 * Holds one cancel flag that requestCancel sets, reset clears and cancelRequested reads.
 */
using com.amazon.foundation.Internal;
using com.amazon.foundation;

namespace com.amazon.foundation.Internal
{
	public class SimpleCanceler : ICanceler, ICancelable, ICancelRequester
	{
		/// <summary>
		/// Volatile, so a flag set on one thread is seen by another thread that polls it.
		/// </summary>
		private volatile bool _cancelRequested;
		public virtual bool cancelRequested()
		{
			return this._cancelRequested;
		}
		public virtual void requestCancel()
		{
			this._cancelRequested = true;
		}
		public virtual void reset()
		{
			this._cancelRequested = false;
		}
	}
}
