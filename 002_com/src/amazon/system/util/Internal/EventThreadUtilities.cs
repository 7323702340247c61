using com.amazon.winphone.util;

namespace com.amazon.system.util.Internal
{
	/// <summary>
	/// Runs work on the program's thread through SynchronizationContextUtilities, whose context must
	/// be set first, and tells callers whether they are on that thread.
	/// </summary>
	public class EventThreadUtilities : com.amazon.system.Utilities
	{
		public bool hasEventThread()
		{
			return SynchronizationContextUtilities.Instance.Context != null;
		}

		public bool isEventThread()
		{
			return hasEventThread() && System.Threading.Thread.CurrentThread.ManagedThreadId == SynchronizationContextUtilities.Instance.UxThreadId;
		}

		public void invokeAndWait(Runnable runnable)
		{
			SynchronizationContextUtilities.Instance.invokeAndWait(runnable);
		}

		public void invokeLater(Runnable runnable)
		{
			SynchronizationContextUtilities.Instance.invokeLater(runnable);
		}
	}
}
