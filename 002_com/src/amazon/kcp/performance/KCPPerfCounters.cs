using Counter = com.amazon.foundation.Internal.performance.Counter;

namespace com.amazon.kcp.performance
{
	/// <summary>
	/// The application's performance counters; they count only when performance counters are
	/// linked in.
	/// </summary>
	public static class KCPPerfCounters
	{
		/// <summary>
		/// Bytes read from the disk through the file input streams.
		/// </summary>
		public static readonly Counter DISK_READ_BYTES = new Counter("DiskReadBytes");
	}
}
