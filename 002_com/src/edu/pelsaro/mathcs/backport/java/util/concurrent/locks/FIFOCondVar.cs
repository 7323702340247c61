/*
 * Condition variable that keeps waiters in an explicit FIFO wait queue instead of the monitor the
 * base class uses. The await methods check the caller's hold count, queue a new WaitNode, release
 * the lock that many times, wait on the node, and reacquire the lock the same number of times in a
 * finally block. signal takes nodes from the queue until one accepts, and signalAll drains it. The
 * queue also answers the inspection methods that the base class rejects.
 */
using System;
using edu.pelsaro.mathcs.backport.java.util.concurrent.helpers;
using edu.pelsaro.mathcs.backport.java.util.concurrent.locks;

using com.amazon.winphone.util;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent.locks
{
    internal class FIFOCondVar : CondVar
    {
        public class QueuedSync : WaitQueue.QueuedSync
        {
            public bool recheck(WaitQueue.WaitNode node)
            {
                return false;
            }

            public void takeOver(WaitQueue.WaitNode node)
            { }
        }

        /// <summary>
        /// recheck always returns false and takeOver does nothing; this one static instance is
        /// shared by every FIFOCondVar and handed to each node wait and signal.
        /// </summary>
        private static WaitQueue.QueuedSync sync = new QueuedSync();

        private WaitQueue wq;

        public FIFOCondVar(ExclusiveLock aLock)
            : base(aLock)
        {
            wq = new FIFOWaitQueue();
        }

        public override void Await()
        {
            int holdCount = Lock.getHoldCount();
            if (holdCount == 0)
                throw new IllegalMonitorStateException();

            WaitQueue.WaitNode node = new WaitQueue.WaitNode();
            // The node is queued before the lock is released, so a signal sent as soon as another
            // thread takes the lock already finds it.
            wq.insert(node);
            for (int i = holdCount; i > 0; --i)
            {
                Lock.unlock();
            }
            try
            {
                node.doWait(sync);
            }
            finally
            {
                for (int i = holdCount; i > 0; --i)
                {
                    Lock.Lock();
                }
            }
        }

        public override bool Await(long timeout, TimeUnit unit)
        {
            int holdCount = Lock.getHoldCount();
            if (holdCount == 0)
                throw new IllegalMonitorStateException();

            long nanos = unit.toNanos(timeout);

            WaitQueue.WaitNode node = new WaitQueue.WaitNode();
            wq.insert(node);
            bool success = false;

            for (int i = holdCount; i > 0; --i)
            {
                Lock.unlock();
            }
            try
            {
                // The result of the node's timed wait is returned only after the lock has been
                // reacquired.
                success = node.doTimedWait(sync, nanos);
            }
            finally
            {
                for (int i = holdCount; i > 0; --i)
                {
                    Lock.Lock();
                }
            }

            return success;
        }

        public override void awaitUninterruptibly()
        {
            int holdCount = Lock.getHoldCount();
            if (holdCount == 0)
                throw new IllegalMonitorStateException();

            WaitQueue.WaitNode node = new WaitQueue.WaitNode();
            wq.insert(node);
            for (int i = holdCount; i > 0; --i)
            {
                Lock.unlock();
            }
            try
            {
                node.doWaitUninterruptibly(sync);
            }
            finally
            {
                for (int i = holdCount; i > 0; --i)
                {
                    Lock.Lock();
                }
            }
        }

        public override bool awaitUntil(DateTime deadline)
        {
            // Converts the deadline to milliseconds since the Unix epoch and waits for the
            // remaining time through the timed Await, which also checks that the lock is held.
            long abs = (deadline.ToUniversalTime().Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks) / TimeSpan.TicksPerMillisecond;
            // The double from getCurrentMilliseconds is truncated to whole milliseconds.
            long now = (long)getCurrentMilliseconds();
            long delta = abs - now;
            return Await(delta, TimeUnit.MILLISECONDS);
        }

        public static double getCurrentMilliseconds()
        {
            return com.amazon.winphone.util.DateTimeUtilities.millisecondsSinceEpoch();
        }

        protected internal override com.amazon.foundation.util.Collection getWaitingThreads()
        {
            // As with the other two inspections, only the thread holding the lock may call this.
            if (!Lock.isHeldByCurrentThread())
            {
                throw new IllegalMonitorStateException();
            }
            return wq.getWaitingThreads();
        }

        protected internal override int getWaitQueueLength()
        {
            if (!Lock.isHeldByCurrentThread())
            {
                throw new IllegalMonitorStateException();
            }
            return wq.getLength();
        }

        protected internal override bool hasWaiters()
        {
            if (!Lock.isHeldByCurrentThread())
            {
                throw new IllegalMonitorStateException();
            }
            return wq.hasNodes();
        }

        public override void signal()
        {
            if (!Lock.isHeldByCurrentThread())
            {
                throw new IllegalMonitorStateException();
            }

            WaitQueue.WaitNode node;
            /*
             * skip timed-out or already released nodes, possibly
             * killing them in the process, so as to avoid fertile
             * loss of signals due to timeouts or interrupts that occur
             * just as we are about to deliver the signal-to-release
             * that would otherwise waste effort.
             */
            do
            {
                // Stops at the first node whose signal returns true, or when extract returns null
                // because the queue is empty.
                node = wq.extract();
            } while (node != null && !node.signal(sync));
        }

        public override void signalAll()
        {
            if (!Lock.isHeldByCurrentThread())
            {
                throw new IllegalMonitorStateException();
            }

            for (; ; )
            {
                WaitQueue.WaitNode w = wq.extract();
                if (w == null)
                    return;
                // The return value is ignored, unlike in signal, because this loop only ends once
                // the queue is empty.
                w.signal(sync);
            }
        }
    }

}
