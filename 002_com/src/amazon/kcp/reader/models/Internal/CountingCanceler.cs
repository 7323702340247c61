using System.Threading;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.reader.models.Internal
{
	/// <summary>
	/// Counts the cancel requests not yet consumed: each requestCancel adds one, each reset takes
	/// one away. When every queued operation requests a cancel as it is enqueued and resets as it
	/// is dequeued, an operation runs only if no newer one was queued after it.
	/// </summary>
	public class CountingCanceler : ICanceler
	{
		private int count;

		public virtual bool cancelRequested()
		{
			return Volatile.Read(ref count) > 0;
		}

		public virtual void requestCancel()
		{
			Interlocked.Increment(ref count);
		}

		/// <summary>
		/// Never goes below zero.
		/// </summary>
		public virtual void reset()
		{
			int current;
			do
			{
				current = Volatile.Read(ref count);
				if (current == 0)
				{
					return;
				}
			}
			while (Interlocked.CompareExchange(ref count, current - 1, current) != current);
		}
	}
}
