using System;
using Runnable = com.amazon.winphone.util.Runnable;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// Factory methods for executors and callables.
	/// </summary>
	public static class Executors
	{
		/// <summary>
		/// A Callable that runs task and then returns result.
		/// </summary>
		public static Callable callable(Runnable task, object result)
		{
			if (task == null)
			{
				throw new NullReferenceException();
			}
			return new RunnableAdapter(task, result);
		}

		/// <summary>
		/// One worker thread running the tasks one after another, in the order they were given.
		/// </summary>
		public static ExecutorService newSingleThreadExecutor()
		{
			return new ThreadPoolExecutor(1, 1, 0L, TimeUnit.MILLISECONDS, new LinkedBlockingQueue());
		}

		private sealed class RunnableAdapter : Callable
		{
			private readonly object result;
			private readonly Runnable task;

			internal RunnableAdapter(Runnable task, object result)
			{
				this.task = task;
				this.result = result;
			}

			public object call()
			{
				task.run();
				return result;
			}
		}
	}
}
