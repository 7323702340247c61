using System;
using System.Collections.Generic;
using System.Threading;
using com.amazon.foundation.util;
using com.selvano.common.log;
using Runnable = com.amazon.winphone.util.Runnable;
using ArrayList = com.amazon.foundation.util.Internal.ArrayList;
using Utils = edu.pelsaro.mathcs.backport.java.util.concurrent.helpers.Utils;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// Runs tasks on a pool of worker threads fed from a BlockingQueue. Up to corePoolSize
	/// workers are started as tasks arrive; further tasks wait in the queue, and only when the
	/// queue refuses one is an extra worker started, up to maximumPoolSize. Workers above the core
	/// size end after keepAliveTime without work. The workers are background threads, so a pool
	/// that is never shut down does not keep the process alive.
	/// </summary>
	public class ThreadPoolExecutor : AbstractExecutorService
	{
		private const int RUNNING = 0;
		private const int SHUTDOWN = 1;
		private const int STOP = 2;
		private const int TERMINATED = 3;

		private readonly int corePoolSize;
		private readonly RejectedExecutionHandler handler;
		private readonly long keepAliveNanos;
		/// <summary>
		/// Guards workers and runState; awaitTermination waits on it.
		/// </summary>
		private readonly object mainLock = new object();
		private readonly int maximumPoolSize;
		private volatile int runState = RUNNING;
		private readonly BlockingQueue workQueue;
		private readonly HashSet<Worker> workers = new HashSet<Worker>();

		public ThreadPoolExecutor(int corePoolSize, int maximumPoolSize, long keepAliveTime, TimeUnit unit, BlockingQueue workQueue)
			: this(corePoolSize, maximumPoolSize, keepAliveTime, unit, workQueue, null)
		{
		}

		/// <summary>
		/// A null handler makes refused tasks throw RejectedExecutionException.
		/// </summary>
		public ThreadPoolExecutor(int corePoolSize, int maximumPoolSize, long keepAliveTime, TimeUnit unit, BlockingQueue workQueue, RejectedExecutionHandler handler)
		{
			if (corePoolSize < 0 || maximumPoolSize <= 0 || maximumPoolSize < corePoolSize || keepAliveTime < 0)
			{
				throw new ArgumentException();
			}
			if (workQueue == null || unit == null)
			{
				throw new NullReferenceException();
			}
			this.corePoolSize = corePoolSize;
			this.maximumPoolSize = maximumPoolSize;
			this.keepAliveNanos = unit.toNanos(keepAliveTime);
			this.workQueue = workQueue;
			this.handler = handler;
		}

		/// <summary>
		/// After shutdown every task is refused.
		/// </summary>
		public override void execute(Runnable command)
		{
			if (command == null)
			{
				throw new NullReferenceException();
			}
			lock (mainLock)
			{
				if (runState == RUNNING)
				{
					if (workers.Count < corePoolSize)
					{
						addWorker(command);
						return;
					}
					if (workQueue.offer(command))
					{
						if (workers.Count == 0)
						{
							addWorker(null);
						}
						return;
					}
					if (workers.Count < maximumPoolSize)
					{
						addWorker(command);
						return;
					}
				}
			}
			if (handler != null)
			{
				handler.rejectedExecution(command, this);
			}
			else
			{
				throw new RejectedExecutionException();
			}
		}

		private void addWorker(Runnable firstTask)
		{
			Worker w = new Worker(this, firstTask);
			Thread t = new Thread(w.run);
			t.IsBackground = true;
			t.Name = "ThreadPoolExecutor worker";
			w.thread = t;
			workers.Add(w);
			t.Start();
		}

		/// <summary>
		/// Null tells the worker to end: the pool is stopping, it is shut down with nothing left to
		/// run, or an extra worker waited keepAliveTime in vain.
		/// </summary>
		private Runnable getTask()
		{
			while (true)
			{
				int rs = runState;
				if (rs >= STOP)
				{
					return null;
				}
				try
				{
					if (rs == SHUTDOWN)
					{
						return (Runnable)workQueue.poll();
					}
					bool timed;
					lock (mainLock)
					{
						timed = workers.Count > corePoolSize;
					}
					object r = timed ? workQueue.poll(keepAliveNanos, TimeUnit.NANOSECONDS) : workQueue.take();
					if (r != null)
					{
						return (Runnable)r;
					}
					lock (mainLock)
					{
						if (workers.Count > corePoolSize)
						{
							return null;
						}
					}
				}
				catch (System.Threading.ThreadInterruptedException)
				{
					// Woken by shutdown, in a wait or while taking a lock: the loop reads the new state.
				}
			}
		}

		private void runWorker(Worker w)
		{
			Runnable task = w.firstTask;
			w.firstTask = null;
			try
			{
				while (task != null || (task = getTask()) != null)
				{
					enterUninterruptibly(w.runLock);
					try
					{
						// An interrupt that shutdown aimed at this worker while it was picking up
						// the task is dropped, so it does not hit the task.
						if (runState < STOP)
						{
							try
							{
								Thread.Sleep(0);
							}
							catch (System.Threading.ThreadInterruptedException)
							{
							}
						}
						try
						{
							task.run();
						}
						catch (Exception e)
						{
							// A failing task must not end the worker thread, which would end the
							// process.
							Log.log(Log.ERROR, "ThreadPoolExecutor: task failed", e);
						}
					}
					finally
					{
						Monitor.Exit(w.runLock);
					}
					task = null;
				}
			}
			finally
			{
				workerDone(w);
			}
		}

		private void workerDone(Worker w)
		{
			enterUninterruptibly(mainLock);
			try
			{
				workers.Remove(w);
				if (runState == RUNNING)
				{
					if (workers.Count == 0 && !workQueue.isEmpty())
					{
						addWorker(null);
					}
				}
				else
				{
					tryTerminate();
				}
			}
			finally
			{
				Monitor.Exit(mainLock);
			}
		}

		/// <summary>
		/// Takes the lock as Java's lock() does: in .NET a Thread.Interrupt also breaks the wait
		/// for a lock, and one that shutdown meant for an idle worker is dropped here.
		/// </summary>
		private static void enterUninterruptibly(object lockObject)
		{
			while (true)
			{
				try
				{
					Monitor.Enter(lockObject);
					return;
				}
				catch (System.Threading.ThreadInterruptedException)
				{
				}
			}
		}

		/// <summary>
		/// Called with mainLock held.
		/// </summary>
		private void tryTerminate()
		{
			if (runState >= SHUTDOWN && runState != TERMINATED && workers.Count == 0 && (runState == STOP || workQueue.isEmpty()))
			{
				runState = TERMINATED;
				Monitor.PulseAll(mainLock);
			}
		}

		/// <summary>
		/// Tasks already queued still run; idle workers are woken so that they end once the queue
		/// is empty.
		/// </summary>
		public override void shutdown()
		{
			lock (mainLock)
			{
				if (runState < SHUTDOWN)
				{
					runState = SHUTDOWN;
				}
				foreach (Worker w in workers)
				{
					// A worker running a task holds its runLock and is left alone.
					if (Monitor.TryEnter(w.runLock))
					{
						try
						{
							w.thread.Interrupt();
						}
						finally
						{
							Monitor.Exit(w.runLock);
						}
					}
				}
				tryTerminate();
			}
		}

		/// <summary>
		/// Interrupts every worker, running or not, and returns the queued tasks that never started.
		/// </summary>
		public override List shutdownNow()
		{
			lock (mainLock)
			{
				if (runState < STOP)
				{
					runState = STOP;
				}
				foreach (Worker w in workers)
				{
					w.thread.Interrupt();
				}
				ArrayList notRun = new ArrayList();
				workQueue.drainTo(notRun);
				tryTerminate();
				return notRun;
			}
		}

		public override bool isShutdown()
		{
			return runState != RUNNING;
		}

		public override bool isTerminated()
		{
			return runState == TERMINATED;
		}

		public override bool awaitTermination(long timeout, TimeUnit unit)
		{
			long nanos = unit.toNanos(timeout);
			long deadline = Utils.nanoTime() + nanos;
			lock (mainLock)
			{
				while (runState != TERMINATED)
				{
					if (nanos <= 0)
					{
						return false;
					}
					TimeUnit.NANOSECONDS.timedWait(mainLock, nanos);
					nanos = deadline - Utils.nanoTime();
				}
				return true;
			}
		}

		private sealed class Worker
		{
			internal Runnable firstTask;
			private readonly ThreadPoolExecutor pool;
			/// <summary>
			/// Held while a task runs.
			/// </summary>
			internal readonly object runLock = new object();
			internal Thread thread;

			internal Worker(ThreadPoolExecutor pool, Runnable firstTask)
			{
				this.pool = pool;
				this.firstTask = firstTask;
			}

			internal void run()
			{
				pool.runWorker(this);
			}
		}
	}
}
