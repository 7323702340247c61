/*
 * Condition variable built from an exclusive reentrant lock and the monitor of the CondVar object
 * itself. Each wait method reads the caller's hold count, releases the lock that many times while
 * holding the monitor, and then waits on the monitor. In a finally block it takes the lock back
 * the same number of times, so the caller's nesting depth is restored after a signal, timeout or
 * interruption. signal and signalAll pulse the same monitor after checking lock ownership, and the
 * wait-queue queries are left to a subclass.
 */
using System;
using System.Threading;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent.locks
{
    /// <summary>
    /// Implementation of the Condition interface that provides
    /// the server side support for regular Object monitors.
    /// This is not a general purpose Condition implementation -
    /// it does not support waiting on a lock that is not held.
    /// </summary>
    internal class CondVar : Condition
    {
        /// <summary>
        /// CondVar reads getHoldCount to know how many unlock calls fully release the lock and how
        /// many Lock calls restore it, and uses isHeldByCurrentThread to guard signal and
        /// signalAll.
        /// </summary>
        public interface ExclusiveLock : Lock
        {
            /// <summary>
            /// Return the number of times this lock is held by
            /// the current thread
            /// </summary>
            int getHoldCount();

            /// <summary>
            /// Query if this lock is held by the current thread.
            /// @return <code>true</code> if current thread holds this lock and
            /// <code>false</code> otherwise.
            /// </summary>
            bool isHeldByCurrentThread();
        }
        
        internal readonly ExclusiveLock Lock;

        internal CondVar(ExclusiveLock alock)
        {
            Lock = alock;
        }

        public virtual void Await()
        {
            // A count of zero means the caller does not hold the lock, which each wait here
            // requires.
            int holdCount = Lock.getHoldCount();
            if (holdCount == 0)
                throw new IllegalMonitorStateException();

            int i;
            try
            {

#pragma warning disable 420, 1420
                // The lock is released only while this monitor is held, and signal needs the same
                // monitor, so a signal cannot fall between the release and Monitor.Wait, which
                // frees the monitor as it starts waiting.
                lock (this)
                {
                    for (i = holdCount; i > 0; --i)
                    {
                        Lock.unlock();
                    }
                    try
                    {
                        System.Threading.Monitor.Wait(this);
                    }
                    catch (ThreadInterruptedException ie)
                    {
                        // Passes a pulse on to another waiter, so a signal this thread may already
                        // have received is not lost, then rethrows.
                        System.Threading.Monitor.Pulse(this);
                        throw ie;
                    }
                }
#pragma warning restore 420, 1420
            }
            finally
            {
                // reacquire
                for (i = holdCount; i > 0; --i)
                {
                    Lock.Lock();
                }
            }
        }

        /// <summary>
        /// Implements timed await that throws ThreadInterruptedException on interruption.
        /// It is not possible to directly call wait(timeout, nanoTime) from here, since
        /// there is post processing, depending on the mode.
        /// </summary>
        public virtual bool Await(long timeout, TimeUnit unit)
        {
            int holdCount = Lock.getHoldCount();
            if (holdCount == 0)
                throw new IllegalMonitorStateException();

            // A timeout of zero or less skips waiting and returns false.
            long nanos = unit.toNanos(timeout);
            try
            {
                bool tookTime = false;
                long then;
                int round;
#pragma warning disable 420, 1420
                lock (this)
                {
                    for (round = holdCount; round > 0; --round)
                    {
                        Lock.unlock();
                    }
                    try
                    {
                        if (nanos > 0)
                        {
                            then = edu.pelsaro.mathcs.backport.java.util.concurrent.helpers.Utils.nanoTime();
                            TimeUnit.NANOSECONDS.timedWait(this, nanos);
                            // True when the wait ended before the full timeout passed, e.g. a 100
                            // ms timeout ending after 40 ms; a wait that ran the whole time gives
                            // false.
                            tookTime = (edu.pelsaro.mathcs.backport.java.util.concurrent.helpers.Utils.nanoTime() - then) < nanos;
                        }
                    }
                    catch (ThreadInterruptedException ie)
                    {
                        System.Threading.Monitor.Pulse(this);
                        throw ie;
                    }

                    // Returning here still runs the finally block, so the lock is reacquired
                    // before the caller sees the result.
                    return tookTime;
                }
#pragma warning restore 420, 1420
            }
            finally
            {
                // reacquire
                for (int round = holdCount; round > 0; --round)
                {
                    Lock.Lock();
                }
            }
        }

        public virtual void awaitUninterruptibly()
        {
            int holdCount = Lock.getHoldCount();
            if (holdCount == 0)
                throw new IllegalMonitorStateException();

            int i;
            try
            {

#pragma warning disable 420, 1420
                lock (this)
                {
                    for (i = holdCount; i > 0; --i)
                    {
                        Lock.unlock();
                    }
                    try
                    {
                        // An interruption is caught and dropped, so this returns as if woken,
                        // without waiting again.
                        Monitor.Wait(this);
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                }
#pragma warning restore 420, 1420
            }
            finally
            {
                // reacquire
                for (i = holdCount; i > 0; --i)
                {
                    Lock.Lock();
                }
            }
        }

        public virtual bool awaitUntil(DateTime deadline)
        {
            int holdCount = Lock.getHoldCount();
            if (holdCount == 0)
                throw new IllegalMonitorStateException();

            // Deadline as milliseconds since the Unix epoch in UTC, the same scale as
            // millisecondsSinceEpoch.
            long abs = (deadline.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / TimeSpan.TicksPerMillisecond;
            int i;
            try
            {
                bool tookTime = false;
                long then;
                long delta;
#pragma warning disable 420, 1420
                lock (this)
                {
                    for (i = holdCount; i > 0; --i)
                    {
                        Lock.unlock();
                    }
                    try
                    {
                        then = com.amazon.winphone.util.DateTimeUtilities.millisecondsSinceEpoch();
                        delta = abs - then;
                        // A deadline already past gives a delta of zero or less, so there is no
                        // wait and the result is false.
                        if (delta > 0)
                        {
                            System.Threading.Monitor.Wait(this, (int)(delta));
                            tookTime = (com.amazon.winphone.util.DateTimeUtilities.millisecondsSinceEpoch() - then) < delta;
                        }
                    }
                    catch (ThreadInterruptedException iex)
                    {
                        System.Threading.Monitor.Pulse(this);
                        throw iex;
                    }

                    return tookTime;
                }
#pragma warning restore 420, 1420
            }
            finally
            {
                // reacquire
                for (i = holdCount; i > 0; --i)
                {
                    Lock.Lock();
                }
            }
        }

        /// <summary>
        /// Exposes the lock this condition was built on.
        /// </summary>
        protected internal ExclusiveLock getLock()
        {
            return Lock;
        }

        /// <summary>
        /// Inspecting waiters needs an explicit queue, which this monitor-based class does not
        /// keep; FIFOCondVar overrides all three.
        /// </summary>
        protected internal virtual com.amazon.foundation.util.Collection getWaitingThreads()
        {
            throw new com.amazon.foundation.util.Internal.UnsupportedOperationException("Use FAIR version");
        }

        protected internal virtual int getWaitQueueLength()
        {
            throw new com.amazon.foundation.util.Internal.UnsupportedOperationException("Use FAIR version");
        }

        protected internal virtual bool hasWaiters()
        {
            throw new com.amazon.foundation.util.Internal.UnsupportedOperationException("Use FAIR version");
        }

        public virtual void signal()
        {
#pragma warning disable 420, 1420
            lock (this)
            {
                // The ownership check runs inside the monitor, and Pulse then wakes one thread
                // waiting on it, if any.
                if (!Lock.isHeldByCurrentThread())
                {
                    throw new IllegalMonitorStateException();
                }
                Monitor.Pulse(this);
            }
#pragma warning restore 420, 1420
        }

        public virtual void signalAll()
        {
#pragma warning disable 420, 1420
            lock (this)
            {
                if (!Lock.isHeldByCurrentThread())
                {
                    throw new IllegalMonitorStateException();
                }
                // PulseAll wakes every thread currently waiting on this monitor.
                System.Threading.Monitor.PulseAll(this);
            }
#pragma warning restore 420, 1420
        }

    }

}
