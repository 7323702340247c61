using System;
using System.Collections.Concurrent;
using System.Threading;

namespace com.amazon.system.util.Internal
{
	/// <summary>
	/// A synchronization context on the program's own thread (the thread that creates it). Post
	/// queues work; Send queues it and waits, or runs it at once on the program's thread. The queued
	/// work runs only while that thread pumps (runPending, runUntil).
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
		/// Runs the queued work, waiting up to timeoutMs for the first item; returns how many ran.
		/// </summary>
		public int runPending(int timeoutMs)
		{
			int count = 0;
			Action work;
			while (queue.TryTake(out work, count == 0 ? timeoutMs : 0))
			{
				work();
				count++;
			}
			return count;
		}

		/// <summary>
		/// Runs queued work as it comes until done() is true.
		/// </summary>
		public void runUntil(Func<bool> done)
		{
			while (!done())
			{
				runPending(100);
			}
		}
	}
}
