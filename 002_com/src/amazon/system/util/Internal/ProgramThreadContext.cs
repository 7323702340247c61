using System;
using System.Collections.Concurrent;
using System.Threading;

namespace com.amazon.system.util.Internal
{
	/// <summary>
	/// A synchronization context on the program's own thread (the thread that creates it). Post
	/// queues work; Send queues it and waits, or runs it at once on the program's thread. The queued
	/// work runs when that thread calls runPending or runUntil.
	/// </summary>
	public class ProgramThreadContext : SynchronizationContext
	{
		private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		private readonly int threadId;

		public ProgramThreadContext()
		{
			threadId = Thread.CurrentThread.ManagedThreadId;
		}

		public int getThreadId()
		{
			return threadId;
		}

		public bool isProgramThread()
		{
			return Thread.CurrentThread.ManagedThreadId == threadId;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			queue.Add(() => d(state));
		}

		/// <summary>
		/// An exception thrown by the work is thrown again to the sender.
		/// </summary>
		public override void Send(SendOrPostCallback d, object state)
		{
			if (isProgramThread())
			{
				d(state);
				return;
			}
			Exception error = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				queue.Add(() =>
				{
					try
					{
						d(state);
					}
					catch (Exception e)
					{
						error = e;
					}
					finally
					{
						done.Set();
					}
				});
				done.Wait();
			}
			if (error != null)
			{
				throw new InvalidOperationException("Work sent to the program's thread failed", error);
			}
		}

		public override SynchronizationContext CreateCopy()
		{
			return this;
		}

		/// <summary>
		/// Runs the work queued so far, and what that work queues in turn.
		/// </summary>
		public void runPending()
		{
			Action work;
			while (queue.TryTake(out work))
			{
				work();
			}
		}

		/// <summary>
		/// Runs queued work as it comes, one item at a time, until done() is true.
		/// </summary>
		public void runUntil(Func<bool> done)
		{
			Action work;
			while (!done())
			{
				if (queue.TryTake(out work, 100))
				{
					work();
				}
			}
		}
	}
}
