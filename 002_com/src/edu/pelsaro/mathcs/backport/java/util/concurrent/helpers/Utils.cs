using System.Diagnostics;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent.helpers
{
	/// <summary>
	/// Clock for the timed waits of the backport.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Nanoseconds of a monotonic clock; only the difference between two calls means anything.
		/// </summary>
		public static long nanoTime()
		{
			long ticks = Stopwatch.GetTimestamp();
			long frequency = Stopwatch.Frequency;
			return (ticks / frequency) * 1000000000L + (ticks % frequency) * 1000000000L / frequency;
		}
	}
}
