using System.Collections.Generic;
using System.Threading;
using com.amazon.foundation;
using com.amazon.kcp.application;
using com.amazon.winphone.util;
using Utilities = com.amazon.system.util.Utilities;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// Wraps a callback so that executing the wrapper runs it once, after the delay, on the
	/// program's thread.
	/// </summary>
	public class DelayedCallbackFactory : IDelayedCallbackFactory
	{
		private readonly Utilities utilities;
		// Running timers are kept here so that they are not collected before they fire.
		private readonly HashSet<Timer> timers = new HashSet<Timer>();

		public DelayedCallbackFactory(Utilities utilities)
		{
			this.utilities = utilities;
		}

		public ICallback createDelayedCallack(long delayInMilliseconds, ICallback callback)
		{
			return new DelayedCallback(this, delayInMilliseconds, callback);
		}

		private sealed class DelayedCallback : ICallback, Runnable
		{
			private readonly ICallback callback;
			private readonly long delay;
			private readonly DelayedCallbackFactory factory;

			public DelayedCallback(DelayedCallbackFactory factory, long delay, ICallback callback)
			{
				this.factory = factory;
				this.delay = delay;
				this.callback = callback;
			}

			public void execute()
			{
				Timer timer = null;
				timer = new Timer(state =>
				{
					lock (factory.timers)
					{
						factory.timers.Remove(timer);
					}
					timer.Dispose();
					factory.utilities.invokeLater(this);
				});
				lock (factory.timers)
				{
					factory.timers.Add(timer);
				}
				timer.Change(delay, Timeout.Infinite);
			}

			public void run()
			{
				callback.execute();
			}
		}
	}
}
