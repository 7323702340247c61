/*
 * Each task is turned into a RunnableFuture by newTaskFor and handed to the subclass's execute,
 * and the caller gets back that same object to wait on or cancel. invokeAny routes its tasks
 * through an ExecutorCompletionService built on this executor, so it reads futures in the order
 * they finish. invokeAll keeps its futures in task order. Every batch method cancels its futures
 * from a finally block when it leaves early. Subclasses supply execute and the shutdown and
 * termination methods.
 */
using System;
using com.amazon.foundation.util;
using Runnable = com.amazon.winphone.util.Runnable;
using ArrayList = com.amazon.foundation.util.Internal.ArrayList;
using Utils = edu.pelsaro.mathcs.backport.java.util.concurrent.helpers.Utils;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// Builds submit, invokeAll and invokeAny on top of execute: each task is wrapped in the
	/// RunnableFuture that newTaskFor makes, and that future is what the caller gets back.
	/// </summary>
	public abstract class AbstractExecutorService : ExecutorService
	{
		/// <summary>
		/// Overridable hook: submit and both invokeAll methods run whatever RunnableFuture this
		/// returns, so a subclass can change the future type in one place.
		/// </summary>
		protected internal virtual RunnableFuture newTaskFor(Runnable runnable, object value)
		{
			return new FutureTask(runnable, value);
		}

		protected internal virtual RunnableFuture newTaskFor(Callable callable)
		{
			return new FutureTask(callable);
		}

		public virtual Future submit(Runnable task)
		{
			return submit(task, null);
		}

		public virtual Future submit(Runnable task, object result)
		{
			// The null check comes before newTaskFor, so a null task never reaches execute.
			if (task == null)
			{
				throw new NullReferenceException();
			}
			RunnableFuture f = newTaskFor(task, result);
			execute(f);
			return f;
		}

		public virtual Future submit(Callable task)
		{
			if (task == null)
			{
				throw new NullReferenceException();
			}
			RunnableFuture f = newTaskFor(task);
			execute(f);
			return f;
		}

		public virtual object invokeAny(Collection tasks)
		{
			return doInvokeAny(tasks, false, 0);
		}

		public virtual object invokeAny(Collection tasks, long timeout, TimeUnit unit)
		{
			// The timeout is converted to nanoseconds once; doInvokeAny then counts the rest down
			// from a fixed deadline.
			return doInvokeAny(tasks, true, unit.toNanos(timeout));
		}

		/// <summary>
		/// Submits every task, returns the result of the first one that completes without throwing
		/// and cancels the others. When all of them throw, the last ExecutionException is thrown.
		/// </summary>
		private object doInvokeAny(Collection tasks, bool timed, long nanos)
		{
			if (tasks == null)
			{
				throw new NullReferenceException();
			}
			// An empty collection has no result to return, so it is refused instead of blocking
			// forever on the completion service.
			if (tasks.size() == 0)
			{
				throw new ArgumentException("no tasks");
			}
			ExecutorCompletionService ecs = new ExecutorCompletionService(this);
			ArrayList futures = new ArrayList(tasks.size());
			try
			{
				Iterator it = tasks.iterator();
				while (it.hasNext())
				{
					// Every task is submitted before any wait begins. An element that is not a
					// Callable fails this cast, and the finally block cancels the tasks already
					// submitted.
					futures.add(ecs.submit((Callable)it.next()));
				}
				long deadline = timed ? Utils.nanoTime() + nanos : 0L;
				ExecutionException ee = null;
				// Each pass takes one finished future. For example, with three tasks where the
				// first two to finish throw, the third's value is returned. If all three throw, ee
				// holds the exception of the last one to finish.
				for (int active = futures.size(); active > 0; active--)
				{
					Future f;
					if (timed)
					{
						f = ecs.poll(nanos, TimeUnit.NANOSECONDS);
						if (f == null)
						{
							throw new TimeoutException();
						}
						// The remaining time is recomputed from the deadline after each wait. With
						// a 100 ms timeout and a first result after 30 ms, the next poll gets
						// about 70 ms.
						nanos = deadline - Utils.nanoTime();
					}
					else
					{
						f = ecs.take();
					}
					try
					{
						return f.get();
					}
					catch (ExecutionException e)
					{
						ee = e;
					}
				}
				throw ee;
			}
			finally
			{
				// This runs on every exit: a returned result, a timeout or a thrown exception.
				// Tasks still running are therefore cancelled.
				for (int i = 0; i < futures.size(); i++)
				{
					((Future)futures.get(i)).cancel(true);
				}
			}
		}

		/// <summary>
		/// Runs every task and waits for all of them; the futures come back in the order of the
		/// tasks, each one done.
		/// </summary>
		public virtual List invokeAll(Collection tasks)
		{
			if (tasks == null)
			{
				throw new NullReferenceException();
			}
			ArrayList futures = new ArrayList(tasks.size());
			// done is set only after every wait has finished. Any exception before that, including
			// a failed cast, leaves it false so that finally cancels all futures.
			bool done = false;
			try
			{
				Iterator it = tasks.iterator();
				while (it.hasNext())
				{
					RunnableFuture f = newTaskFor((Callable)it.next());
					futures.add(f);
					execute(f);
				}
				for (int i = 0; i < futures.size(); i++)
				{
					Future f = (Future)futures.get(i);
					// Failures of single tasks are swallowed here because the caller inspects each
					// returned future.
					if (!f.isDone())
					{
						try
						{
							f.get();
						}
						catch (CancellationException)
						{
						}
						catch (ExecutionException)
						{
						}
					}
				}
				done = true;
				return futures;
			}
			finally
			{
				if (!done)
				{
					cancelAll(futures);
				}
			}
		}

		/// <summary>
		/// Like invokeAll, but the tasks not done when the time runs out are cancelled.
		/// </summary>
		public virtual List invokeAll(Collection tasks, long timeout, TimeUnit unit)
		{
			if (tasks == null || unit == null)
			{
				throw new NullReferenceException();
			}
			long nanos = unit.toNanos(timeout);
			ArrayList futures = new ArrayList(tasks.size());
			bool done = false;
			try
			{
				Iterator it = tasks.iterator();
				while (it.hasNext())
				{
					futures.add(newTaskFor((Callable)it.next()));
				}
				// The deadline is taken before any task is executed, so time spent inside execute
				// counts against the timeout.
				long deadline = Utils.nanoTime() + nanos;
				for (int i = 0; i < futures.size(); i++)
				{
					execute((Runnable)futures.get(i));
				}
				for (int i = 0; i < futures.size(); i++)
				{
					Future f = (Future)futures.get(i);
					if (!f.isDone())
					{
						nanos = deadline - Utils.nanoTime();
						// Once the time is used up, the method returns with done still false, so
						// finally cancels the tasks that are not yet done.
						if (nanos <= 0L)
						{
							return futures;
						}
						try
						{
							f.get(nanos, TimeUnit.NANOSECONDS);
						}
						catch (CancellationException)
						{
						}
						catch (ExecutionException)
						{
						}
						catch (TimeoutException)
						{
							// A timeout on one future ends the whole wait in the same way, and the
							// remaining futures are cancelled.
							return futures;
						}
					}
				}
				done = true;
				return futures;
			}
			finally
			{
				if (!done)
				{
					cancelAll(futures);
				}
			}
		}

		private static void cancelAll(ArrayList futures)
		{
			for (int i = 0; i < futures.size(); i++)
			{
				((Future)futures.get(i)).cancel(true);
			}
		}

		public abstract bool awaitTermination(long timeout, TimeUnit unit);

		public abstract void execute(Runnable command);

		public abstract bool isShutdown();

		public abstract bool isTerminated();

		public abstract void shutdown();

		public abstract List shutdownNow();
	}
}
