using System;
using com.amazon.foundation;
using com.amazon.foundation.util.Internal;

namespace com.amazon.foundation.Internal {

	/// <summary>
	/// Base class for status trackers. It keeps track of the progress
	/// against a maximum; state reporting has to be supplied by
	/// subclasses that support it.
	/// </summary>
	public abstract class AbstractStatusTracker : IStatusTracker {

		/// <summary> The maximum amount of whatever to be "done" </summary>
		private long max;
		/// <summary> How much of the max we've done </summary>
		private long progress;
	
		protected internal long getMax() {
			return max;
		}
 
		protected internal long getProgress() {
			return progress;
        }

		/// <summary>
		/// Reports the current progress
		/// </summary>
		public virtual void  reportCurrentProgress(long progress) {
			// Progress can only be reported after setMaxProgress has set a positive maximum.
			if (max <= 0)
				throw new IllegalStateException();
			
			// Progress never goes backward and is clamped to the maximum: with max 100 and
			// progress 40, reporting 30 keeps 40 and reporting 150 gives 100.
			if (progress < this.progress)
				progress = this.progress;
			
			if (progress > max)
				progress = max;
			
			this.progress = progress;
		}

		/// <summary>
		/// Throws an unsupported operation exception because if state tracking is supported it should
		/// be overriden
		/// </summary>
		public virtual void  reportState(System.String state, System.String substate) {
			throw new UnsupportedOperationException();
		}

		/// <summary>
		/// Sets the maximum progress, and adjust as needed for the maximum..
		/// </summary>
		public virtual void  setMaxProgress(long newMax) {
			if (newMax <= 0)
            {
				throw new System.ArgumentException();
            }

			this.max = newMax;
			// Lowering the maximum clamps the progress already made down to it.
			if (progress > max)
            {
				progress = max;
            }
		}
	}
}
