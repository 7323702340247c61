/*
 * Runs submitted tasks on a supplied executor and hands their futures back in the order they
 * finish. Each submit builds a RunnableFuture, using the executor's own newTaskFor when it is an
 * AbstractExecutorService, then wraps it in a QueueingFuture. That wrapper's done hook puts the
 * inner future on completionQueue, which poll and take read.
 */
using System;
using com.amazon.winphone.util;
namespace   edu.pelsaro.mathcs.backport.java.util.concurrent
{
	
	
	public class ExecutorCompletionService:CompletionService
	{
		
		
		private readonly AbstractExecutorService aes;
		internal readonly BlockingQueue completionQueue;
		private readonly Executor executor;
		
		public ExecutorCompletionService(Executor executor)
		{
			if (executor == null)
				throw new NullReferenceException();
			this.executor = executor;
			// Cached once so newTaskFor can tell whether the executor builds its own task type or
			// a plain FutureTask is used.
			this.aes = executor is AbstractExecutorService?(AbstractExecutorService) executor:null;
			this.completionQueue = new LinkedBlockingQueue();
		}
		
		public ExecutorCompletionService(Executor executor, BlockingQueue completionQueue)
		{
			if (executor == null || completionQueue == null)
				throw new NullReferenceException();
			this.executor = executor;
			this.aes = executor is AbstractExecutorService?(AbstractExecutorService) executor:null;
			this.completionQueue = completionQueue;
		}
		
		private RunnableFuture newTaskFor(Callable task)
		{
			if (aes == null)
				return new FutureTask(task);
			return aes.newTaskFor(task);
		}
		
		private RunnableFuture newTaskFor(Runnable task, System.Object result)
		{
			if (aes == null)
				return new FutureTask(task, result);
			return aes.newTaskFor(task, result);
		}
		
		public virtual edu.pelsaro.mathcs.backport.java.util.concurrent.Future poll()
		{
			// The Queue cast selects the no-argument poll, which does not wait, unlike the timed
			// overload below.
			return (edu.pelsaro.mathcs.backport.java.util.concurrent.Future) ((Queue) completionQueue).poll();
		}
		
		public virtual edu.pelsaro.mathcs.backport.java.util.concurrent.Future poll(long timeout, TimeUnit unit)
		{
			return (edu.pelsaro.mathcs.backport.java.util.concurrent.Future) completionQueue.poll(timeout, unit);
		}
		
		public virtual edu.pelsaro.mathcs.backport.java.util.concurrent.Future submit(Callable task)
		{
			if (task == null)
				throw new NullReferenceException();
			RunnableFuture f = newTaskFor(task);
			executor.execute(new QueueingFuture(this, f));
			// The caller gets the same inner future that done later puts on the queue, so identity
			// comparisons between them hold.
			return f;
		}
		
		public virtual edu.pelsaro.mathcs.backport.java.util.concurrent.Future submit(Runnable task, System.Object result)
		{
			if (task == null)
				throw new NullReferenceException();
			RunnableFuture f = newTaskFor(task, result);
			executor.execute(new QueueingFuture(this, f));
			return f;
		}
		
		public virtual edu.pelsaro.mathcs.backport.java.util.concurrent.Future take()
		{
			return (edu.pelsaro.mathcs.backport.java.util.concurrent.Future) completionQueue.take();
		}
		
		internal class QueueingFuture:FutureTask
		{
			/// <summary>
			/// Wraps the inner task as a Runnable with a null result; only its completion matters,
			/// signalled through done.
			/// </summary>
			internal QueueingFuture(ExecutorCompletionService enclosingInstance, RunnableFuture task):base((Runnable) task, null)
			{
				InitBlock(enclosingInstance);
				this.task = task;
			}
			public ExecutorCompletionService Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private void InitBlock(ExecutorCompletionService enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private ExecutorCompletionService enclosingInstance;
			private readonly edu.pelsaro.mathcs.backport.java.util.concurrent.Future task;
			protected internal override void done()
			{
				// Adds the inner task, not this wrapper, so results read from the queue come from
				// the task that was submitted.
				Enclosing_Instance.completionQueue.add(task);
			}
		}
	}
}
