/*
 * Runs work on one UI thread whose SynchronizationContext and managed thread id are registered
 * through the static SetContext and shared by every caller through Instance. invokeLater queues a
 * Runnable with Post and returns at once, while invokeAndWait goes through Send and waits for it
 * to run.
 */
using System.Threading;
using com.amazon.system.util;

namespace com.amazon.winphone.util
{
	public class SynchronizationContextUtilities : Utilities
	{
		protected SynchronizationContextUtilities()
		{
		}

		public void invokeAndWait(Runnable runnable)
		{
			this.Send((object o) => {
				runnable.run();
			}, null);
		}

		public void invokeLater(Runnable runnable)
		{
			this.Post((object o) => {
				runnable.run();
			}, null);
		}

		public void Post(SendOrPostCallback d)
		{
			this.Post(d, null);
		}

		public void Post(SendOrPostCallback d, object state)
		{
			uxThreadContext.Post(d, state);
		}

		public void Send(SendOrPostCallback d, object state)
		{
			// A caller already on the registered thread runs the delegate directly instead of
			// handing it to the context's Send.
			if (Thread.CurrentThread.ManagedThreadId == uxThreadId) {
				d(state);
				return;
			}
			uxThreadContext.Send(d, state);
		}

		public static void SetContext(SynchronizationContext context, int threadId)
		{
			// Once a non-null context is stored, further registrations throw. SetContext has to
			// run before Post or Send, because both dereference the stored context.
			if (uxThreadContext != null) {
				throw new System.ArgumentException("SychronizationContext already set", "context");
			}
			uxThreadContext = context;
			uxThreadId = threadId;
		}

		public SynchronizationContext Context
		{
			get
			{
				return uxThreadContext;
			}
		}

		public static SynchronizationContextUtilities Instance
		{
			get
			{
				return instance;
			}
		}

		public int UxThreadId
		{
			get
			{
				return uxThreadId;
			}
		}

		private static readonly SynchronizationContextUtilities instance = new SynchronizationContextUtilities();

		private static SynchronizationContext uxThreadContext;

		private static int uxThreadId;
	}
}
