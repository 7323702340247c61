using System;
using System.Threading;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// A unit of time, counted in nanoseconds, for the timed waits of the backport. The same type
	/// serves the locks and helpers namespaces.
	/// </summary>
	public sealed class TimeUnit
	{
		public static readonly TimeUnit NANOSECONDS = new TimeUnit(1L);
		public static readonly TimeUnit MILLISECONDS = new TimeUnit(1000000L);

		private readonly long nanosPerUnit;

		private TimeUnit(long nanosPerUnit)
		{
			this.nanosPerUnit = nanosPerUnit;
		}

		/// <summary>
		/// Durations too large for a long of nanoseconds give long.MaxValue (or MinValue).
		/// </summary>
		public long toNanos(long duration)
		{
			if (duration > long.MaxValue / nanosPerUnit)
			{
				return long.MaxValue;
			}
			if (duration < long.MinValue / nanosPerUnit)
			{
				return long.MinValue;
			}
			return duration * nanosPerUnit;
		}

		/// <summary>
		/// Waits on the monitor of obj, which the caller must hold, for at most timeout units.
		/// Parts of a millisecond are rounded up, so a short wait does not become no wait at all.
		/// Returns at once when timeout is zero or less.
		/// </summary>
		public void timedWait(object obj, long timeout)
		{
			if (timeout <= 0)
			{
				return;
			}
			long nanos = toNanos(timeout);
			long millis = nanos / 1000000L + (nanos % 1000000L != 0 ? 1 : 0);
			Monitor.Wait(obj, (int)Math.Min(millis, int.MaxValue));
		}
	}
}
