/*
 * Lets only one InterruptibleRunnable run at a time, with the latest request winning.
 * scheduleForLaunch stops any launched task by requesting an interrupt and then waiting, stores
 * the new task and posts a SingleThreadManager_RunnableImpl through invokeLater. While that post
 * is pending, further calls only swap currentRunnable, so two quick calls run just the second
 * task. When the post runs, it takes objectLock, clears queued and runs the stored task on the
 * invoking thread.
 */
using System.Threading;
using com.amazon.system.util;
using com.amazon.winphone.util;
using com.selvano.common.log;
namespace com.selvano.common.util
{
	public class SingleThreadManager
	{
		public interface InterruptibleRunnable : Runnable
		{
			void requestInterrupt();
		}
		private SingleThreadManager.InterruptibleRunnable currentRunnable;
		private Thread currentThread;
		private object objectLock;
		private bool queued;
		private readonly Utilities threadInvoker;
		public SingleThreadManager(Utilities threadInvoker, object objectLock)
		{
			this.threadInvoker = threadInvoker;
			this.queued = false;
			if (objectLock == null)
			{
				this.objectLock = new object();
			}
			else
			{
				this.objectLock = objectLock;
			}
		}
		public bool isTaskLaunched()
		{
			// A task that is stored but still waiting for its invokeLater post does not count as
			// launched.
			return this.currentRunnable != null && !this.queued;
		}
		public void scheduleForLaunch(SingleThreadManager.InterruptibleRunnable newTask)
		{
			if (this.queued)
			{
				Log.logFeature("PRERENDERING_THREAD", "scheduleForLaunch: Changing the runnable of the thread @" + newTask);
				// A post is already pending; replacing the stored task is enough, since the post
				// reads currentRunnable only when it runs.
				this.currentRunnable = newTask;
				return;
			}
			this.queued = true;
			Log.logFeature("PRERENDERING_THREAD", "scheduleForLaunch: Stacking the thread @" + newTask);
			// Runs before the new task is stored, because stop clears currentRunnable.
			this.stop();
			this.currentRunnable = newTask;
			this.threadInvoker.invokeLater(new SingleThreadManager.SingleThreadManager_RunnableImpl(this));
		}
		public void stop()
		{
			Log.logFeature("PRERENDERING_THREAD", "stop: Stopping the thread @" + this.currentRunnable);
			if (this.isTaskLaunched())
			{
				Log.logFeature("PRERENDERING_THREAD", "request to interrupt launched task");
				// The task is asked to end rather than forced, and the call then blocks until it
				// is finished.
				this.currentRunnable.requestInterrupt();
				this.waitForLaunchedTaskCompletion();
			}
			this.currentRunnable = null;
		}
		public void waitForLaunchedTaskCompletion()
		{
			Log.logFeature("PRERENDERING_THREAD", "waitForLaunchedTaskCompletion: waiting the thread @" + this.currentRunnable);
			if (!this.isTaskLaunched())
			{
				return;
			}
			if (this.currentThread != null)
			{
				try
				{
					Log.logFeature("PRERENDERING_THREAD", "waitForLaunchedTaskCompletion: joining the two thread @" + this.currentRunnable + " and @" + this.currentThread);
					// Join blocks with no timeout, so this waits as long as the thread runs.
					this.currentThread.Join();
				}
				catch (ThreadAbortException)
				{
				}
				this.currentThread = null;
			}
			this.currentRunnable = null;
		}
		internal class SingleThreadManager_RunnableImpl : Runnable
		{
			
			private readonly SingleThreadManager outer_class;

			private SingleThreadManager_RunnableImpl()
			{
			}
			
			internal SingleThreadManager_RunnableImpl(SingleThreadManager outer_class)
			{
				this.outer_class = outer_class;
			}
			public void run()
			{
				object lockObject;
				// A null lock passed to the constructor was replaced by a private object, so this
				// lock is never null.
				Monitor.Enter(lockObject = this.outer_class.objectLock);
				try
				{
					Log.logFeature("PRERENDERING_THREAD", "Invoke later thread @" + outer_class.currentRunnable);
					// Cleared first, so isTaskLaunched reports the task as running while it
					// executes, and later schedules go through stop.
					outer_class.queued = false;
					if (outer_class.currentRunnable != null)
					{
						Log.logFeature("PRERENDERING_THREAD", "Starting thread @" + outer_class.currentRunnable);
						outer_class.currentRunnable.run();
					}
				}
				finally
				{
					Monitor.Exit(lockObject);
				}
			}
		}
	}
}
