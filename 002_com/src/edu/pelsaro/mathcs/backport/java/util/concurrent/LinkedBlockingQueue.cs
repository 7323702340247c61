/*
 * A LinkedList holds the elements, guarded by a single lock object. Producers wait while the count
 * equals capacity, and consumers wait while it is zero. Every insertion or removal wakes all
 * waiters, so each rechecks its own condition. Timed offer and poll wait against a fixed deadline
 * and resume with whatever time remains. Iteration works on an array copied under the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.amazon.foundation.util;
using Utils = edu.pelsaro.mathcs.backport.java.util.concurrent.helpers.Utils;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// First-in first-out blocking queue, bounded by a capacity (unbounded by default). Null
	/// elements are refused, since poll and peek use null for "empty".
	/// </summary>
	public class LinkedBlockingQueue : AbstractQueue, BlockingQueue
	{
		private readonly int capacity;
		private readonly LinkedList<object> items = new LinkedList<object>();
		/// <summary>
		/// One monitor for both waits, not empty and not full; every change pulses all waiters.
		/// </summary>
		private readonly object sync = new object();

		public LinkedBlockingQueue() : this(int.MaxValue)
		{
		}

		public LinkedBlockingQueue(int capacity)
		{
			// A capacity of zero could never accept an element, so it is refused along with
			// negative values.
			if (capacity <= 0)
			{
				throw new ArgumentException();
			}
			this.capacity = capacity;
		}

		public override bool offer(object e)
		{
			if (e == null)
			{
				throw new NullReferenceException();
			}
			lock (sync)
			{
				// This offer never waits: a full queue makes it return false at once.
				if (items.Count == capacity)
				{
					return false;
				}
				items.AddLast(e);
				// PulseAll rather than Pulse, because with one monitor a single pulse could wake
				// another producer instead of a waiting consumer.
				Monitor.PulseAll(sync);
				return true;
			}
		}

		public virtual bool offer(object e, long timeout, TimeUnit unit)
		{
			if (e == null)
			{
				throw new NullReferenceException();
			}
			long nanos = unit.toNanos(timeout);
			long deadline = Utils.nanoTime() + nanos;
			lock (sync)
			{
				// The loop rechecks after every wake, since PulseAll wakes all waiters and another
				// producer may take the free slot first. With capacity 1 and a 50 ms timeout, a
				// wake at 20 ms that finds the queue full again waits about 30 ms more.
				while (items.Count == capacity)
				{
					if (nanos <= 0)
					{
						return false;
					}
					TimeUnit.NANOSECONDS.timedWait(sync, nanos);
					nanos = deadline - Utils.nanoTime();
				}
				items.AddLast(e);
				Monitor.PulseAll(sync);
				return true;
			}
		}

		public virtual void put(object e)
		{
			if (e == null)
			{
				throw new NullReferenceException();
			}
			lock (sync)
			{
				while (items.Count == capacity)
				{
					// put has no time limit and waits as long as the queue stays full.
					Monitor.Wait(sync);
				}
				items.AddLast(e);
				Monitor.PulseAll(sync);
			}
		}

		public virtual object take()
		{
			lock (sync)
			{
				while (items.Count == 0)
				{
					Monitor.Wait(sync);
				}
				return removeFirst();
			}
		}

		public override object poll()
		{
			lock (sync)
			{
				return items.Count == 0 ? null : removeFirst();
			}
		}

		/// <summary>
		/// Returns null when no element came within the timeout.
		/// </summary>
		public virtual object poll(long timeout, TimeUnit unit)
		{
			long nanos = unit.toNanos(timeout);
			long deadline = Utils.nanoTime() + nanos;
			lock (sync)
			{
				while (items.Count == 0)
				{
					// A timeout of zero or less returns null at once when the queue is empty,
					// without waiting.
					if (nanos <= 0)
					{
						return null;
					}
					TimeUnit.NANOSECONDS.timedWait(sync, nanos);
					nanos = deadline - Utils.nanoTime();
				}
				return removeFirst();
			}
		}

		public override object peek()
		{
			lock (sync)
			{
				return items.Count == 0 ? null : items.First.Value;
			}
		}

		/// <summary>
		/// Called with sync held.
		/// </summary>
		private object removeFirst()
		{
			object x = items.First.Value;
			items.RemoveFirst();
			// Removing an element frees a slot, so waiting producers in put and offer are woken
			// here.
			Monitor.PulseAll(sync);
			return x;
		}

		public override int size()
		{
			lock (sync)
			{
				return items.Count;
			}
		}

		public virtual int remainingCapacity()
		{
			lock (sync)
			{
				// With the default capacity this is int.MaxValue minus the current count.
				return capacity - items.Count;
			}
		}

		public virtual int drainTo(Collection c)
		{
			return drainTo(c, int.MaxValue);
		}

		public virtual int drainTo(Collection c, int maxElements)
		{
			if (c == null)
			{
				throw new NullReferenceException();
			}
			if (c == this)
			{
				throw new ArgumentException();
			}
			lock (sync)
			{
				int n = 0;
				// Elements move in FIFO order until maxElements have moved or the queue is empty.
				// A maxElements of zero or less moves nothing and returns 0.
				while (n < maxElements && items.Count > 0)
				{
					c.add(removeFirst());
					n++;
				}
				return n;
			}
		}

		public override bool remove(object o)
		{
			lock (sync)
			{
				// Null is never stored, so removing null finds nothing. Otherwise only the first
				// equal element is removed.
				bool removed = o != null && items.Remove(o);
				if (removed)
				{
					Monitor.PulseAll(sync);
				}
				return removed;
			}
		}

		public override void clear()
		{
			lock (sync)
			{
				items.Clear();
				Monitor.PulseAll(sync);
			}
		}

		public override object[] toArray()
		{
			lock (sync)
			{
				object[] a = new object[items.Count];
				items.CopyTo(a, 0);
				return a;
			}
		}

		/// <summary>
		/// Walks a copy taken now, so later changes to the queue do not show.
		/// </summary>
		public override Iterator iterator()
		{
			return new SnapshotIterator(toArray());
		}

		private sealed class SnapshotIterator : Iterator
		{
			private readonly object[] elements;
			private int index;

			internal SnapshotIterator(object[] elements)
			{
				this.elements = elements;
			}

			public bool hasNext()
			{
				return index < elements.Length;
			}

			public object next()
			{
				if (index >= elements.Length)
				{
					// Calling next past the end of the copied array throws.
					throw new com.amazon.foundation.util.Internal.NoSuchElementException();
				}
				return elements[index++];
			}
		}
	}
}
