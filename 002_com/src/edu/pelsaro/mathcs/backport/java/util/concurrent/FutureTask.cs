/*
 * Runs a Callable at most once and lets other threads block for its outcome. All state changes
 * happen under lock(this); the move to RAN or CANCELLED happens only once, wakes waiters with
 * PulseAll and then calls done outside the lock. get returns the result, or throws
 * CancellationException, or throws ExecutionException wrapping what the Callable threw.
 * runAndReset returns to READY after a clean call so the task can run again.
 */
using System;
using Monitor = System.Threading.Monitor;
using Thread = System.Threading.Thread;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent {
	using Runnable = com.amazon.winphone.util.Runnable;
	using Utils = edu.pelsaro.mathcs.backport.java.util.concurrent.helpers.Utils;

	public class FutureTask : RunnableFuture, Runnable, Future {
		private const int CANCELLED = 4;
		private const int RAN = 2;
		private const int READY = 0;
		private const int RUNNING = 1;
		
		private readonly Callable callable;

		private System.Exception exception;
		
		private object result;
		
		private volatile System.Threading.Thread runner;
		
		private int state;
		
		public FutureTask(Callable callable_0) {
			if (callable_0 == null) {
				throw new NullReferenceException();
			}
			callable = callable_0;
		}
		
		public FutureTask(Runnable runnable, object result_0) : this(Executors.callable(runnable, result_0)) {
		}
		
		/// <summary>
		/// mayInterruptIfRunning is not read. Cancelling a RUNNING task only marks it CANCELLED and
		/// clears runner; the callable keeps going and its later outcome is dropped by setCompleted
		/// or setFailed.
		/// </summary>
		public virtual bool cancel(bool mayInterruptIfRunning) {
			lock (this) {
				if (ranOrCancelled()) {
					return false;
				}
				state = CANCELLED;
				runner = null;
				Monitor.PulseAll(this);
			}
			done();
			return true;
		}
		
		protected internal virtual void done() {
		}
		
		/// <summary>
		/// Synchronized holds the lock on this for the call, which Monitor.Wait in waitFor
		/// requires.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public virtual object get() {
			waitFor();
			return getResult();
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public virtual object get(long timeout, TimeUnit unit) {
			// For example, 5 milliseconds becomes 5,000,000 ns; a TimeoutException is thrown if
			// that elapses first.
			waitFor(unit.toNanos(timeout));
			return getResult();
		}
		
		private object getResult() {
			if (state == CANCELLED) {
				throw new CancellationException();
			}
			if (exception != null) {
				throw new ExecutionException(exception);
			}
			return result;
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public virtual bool isCancelled() {
			return state == CANCELLED;
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public virtual bool isDone() {
			return ranOrCancelled() && runner == null;
		}
		
		private bool ranOrCancelled() {
			// The mask is 2 | 4 = 6, so READY (0) and RUNNING (1) give false.
			return (state & (RAN | CANCELLED)) != 0;
		}
		
		public virtual void run() {
			lock (this) {
				if (state != READY) {
					return;
				}
				state = RUNNING;
				runner = Thread.CurrentThread;
			}
			
			try {
				this.@set(callable.call());
			} catch (System.Exception t) {
				setException(t);
			}
		}
		
		/// <summary>
		/// Returns true only when the call finished without throwing and no cancel happened
		/// meanwhile. The result is then discarded and done is not called.
		/// </summary>
		protected internal bool runAndReset() {
			lock (this) {
				if (state != READY) {
					return false;
				}
				state = RUNNING;
				runner = Thread.CurrentThread;
			}
			
			try {
				callable.call();
				lock (this) {
					runner = null;
					if (state == RUNNING) {
						state = READY;
						return true;
					}
					return false;
				}
			} catch (System.Exception t) {
				setException(t);
				return false;
			}
		}
		
		protected internal void set(object v) {
			setCompleted(v);
		}
		
		private void setCompleted(object result_0) {
			lock (this) {
				if (ranOrCancelled()) {
					return;
				}
				state = RAN;
				result = result_0;
				runner = null;
				Monitor.PulseAll(this);
			}
			done();
		}
		
		protected internal void setException(System.Exception t) {
			setFailed(t);
		}
		
		private void setFailed(System.Exception exception_0) {
			lock (this) {
				if (ranOrCancelled()) {
					return;
				}
				state = RAN;
				this.exception = exception_0;
				runner = null;
				Monitor.PulseAll(this);
			}
			done();
		}
		
		private void waitFor() {
			while (!isDone()) {
				Monitor.Wait(this);
			}
		}
		
		private void waitFor(long nanos) {
			// A negative timeout throws ArgumentException; zero on an unfinished task skips the
			// loop and throws TimeoutException.
			if (nanos < 0L) {
				throw new System.ArgumentException();
			}
			if (isDone()) {
				return;
			} else {
				long deadline = Utils.nanoTime() + nanos;
				while (nanos > 0L) {
					TimeUnit.NANOSECONDS.timedWait(this, nanos);
					if (isDone()) {
						return;
					}
					// The remaining time is taken from the fixed deadline, so early wakeups do not
					// stretch the total wait.
					nanos = deadline - Utils.nanoTime();
				}
				throw new TimeoutException();
			}
		}
	}
}
