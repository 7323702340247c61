using System.Threading;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent.helpers
{
    /// <summary>
    /// This is internal data structure for WaitQueue, that represents a queue of threads waiting for a certain condition.
    /// It implements some "low-level" queue functionality, with functionality of iterating over its waiting threads,
    /// inserting, extracting, putting back a certain thread (inserting it in beginning), etc.
    /// Waiting nodes cooperate with a QueuedSync.
    /// </summary>
    public abstract class WaitQueue
    {
        /// <summary>
        /// Insert a Node into the queue
        /// </summary>
        /// <param name="node">- waiting node</param>
        public abstract void insert(WaitNode node);
        /// <summary>
        /// Extract waiting node from the queue
        /// </summary>
        /// <returns>extracted node</returns>
        public abstract WaitNode extract();
        /// <summary>
        /// Returns length of the queue
        /// </summary>
        /// <returns>length</returns>
        public abstract int getLength();
        /// <summary>
        /// Does the queue hold nodes?
        /// </summary>
        /// <returns>true/false</returns>
        public abstract bool hasNodes();
        /// <summary>
        /// Puts the node back to queue (Inserting it in the beginning).
        /// </summary>
        /// <param name="node">- the node to be put back to queue</param>
        public abstract void putBack(WaitNode node);
        /// <summary>
        /// Get queued threads as a collection
        /// </summary>
        /// <returns>collection containing threads</returns>
        public abstract com.amazon.foundation.util.Collection getWaitingThreads();
        /// <summary>
        /// Determines whether a certain thread is waiting
        /// </summary>
        /// <param name="thread">- the thread to be determined</param>
        /// <returns>true/false</returns>
        public abstract bool isWaiting(System.Threading.Thread thread);
        /// <summary>
        /// Base class for queuing threads (nodes)
        /// </summary>
        public class WaitNode
        {
            /// <summary>
            /// Owner thread
            /// </summary>
            internal readonly System.Threading.Thread owner = System.Threading.Thread.CurrentThread;
            /// <summary>
            /// Next node in the queue
            /// </summary>
            internal WaitNode next = null;
            /// <summary>
            /// Whether this thread is waiting
            /// </summary>
            internal bool waiting = true;
            /// <summary>
            /// Performes a timed wait for thread
            /// </summary>
            /// <param name="sync">- synchronizer</param>
            /// <param name="nanos">- time to be waited in nanos</param>
            /// <returns>true/false</returns>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            public bool doTimedWait(QueuedSync sync, long nanos)
            {

                // A node that the recheck satisfies, or that another thread has already signalled,
                // returns at once without blocking.
                if (sync.recheck(this) || !waiting)
                {
                    return true;
                }
                else if (nanos <= 0)
                {
                    // A zero or negative timeout gives up at once. Clearing the flag first means a
                    // later signal passes this node over.
                    waiting = false;
                    return false;
                }
                else
                {
                    // The deadline is fixed once, so early or spurious wakeups only shorten the
                    // next wait and never extend the total.
                    long deadline = Utils.nanoTime() + nanos;
                    try
                    {
                        do {
                            edu.pelsaro.mathcs.backport.java.util.concurrent.TimeUnit.NANOSECONDS.timedWait(this, nanos);
                            if (!waiting)
                                return true;
                            // Remaining time is recomputed after each wakeup. For example, 100 ns
                            // requested with 60 ns already elapsed leaves 40 ns for the next wait.
                            nanos = deadline - Utils.nanoTime();
                        } while (nanos > 0);
                        // The timeout has expired while still waiting. Clearing the flag under the
                        // lock stops a late signal from handing ownership to this thread.
                        waiting = false;
                        return false;
                    }
                    catch (ThreadInterruptedException ie)
                    {
                        // An interrupt that arrives after a signal is ignored and counts as
                        // success, because takeOver has already run for this node. Rethrowing here
                        // would lose that handoff.
                        if (waiting)
                        {
                            waiting = false;
                            throw ie;
                        }
                        else
                            return true;
                    }
                }
            }
            /// <summary>
            /// Performes a wait for thread
            /// </summary>
            /// <param name="sync">- synchronizer</param>
            public void doWait(QueuedSync sync)
            {
                // The check and the wait share this node's monitor, so a signal that lands between
                // them cannot be missed.
                lock (this)
                {
                    if (!sync.recheck(this))
                    {
                        try
                        {
                            // The loop guards against spurious wakeups. It exits only once signal
                            // has cleared the flag.
                            while (waiting)
                                System.Threading.Monitor.Wait(this);
                        }
                        catch (ThreadInterruptedException ie)
                        {
                            // The flag is cleared before rethrowing, so signal returns false for
                            // an abandoned node and does not give it ownership.
                            if (waiting)
                            {
                                waiting = false;
                                throw ie;
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Performes a wait for thread - uninterruptable
            /// </summary>
            /// <param name="sync">- synchronizer</param>
            public void doWaitUninterruptibly(QueuedSync sync)
            {
                lock (this)
                {
                    if (!sync.recheck(this))
                    {
                        // Interrupts are swallowed and the wait resumes. Only a signal, which
                        // clears the flag, ends this loop.
                        while (waiting)
                        {
                            try
                            {
                                System.Threading.Monitor.Wait(this);
                            }
                            catch (ThreadInterruptedException) { }
                        }
                    }
                }
            }
            /// <summary>
            /// Returns the thread
            /// </summary>
            /// <returns>owner thread</returns>
            public Thread getOwner()
            {
                return owner;
            }
            /// <summary>
            /// Signals the thread
            /// </summary>
            /// <param name="sync">- synchronizer</param>
            /// <returns>true/false</returns>
            public bool signal(QueuedSync sync)
            {
                // The test and the clear happen under the node's lock, so at most one signal
                // succeeds for each node.
                lock (this)
                {
                    bool signalled = waiting;
                    if (signalled)
                    {
                        waiting = false;
                        System.Threading.Monitor.Pulse(this);
                        // takeOver runs only for a node that was still waiting. A timed-out or
                        // interrupted node gets false back, and the caller can then try the next
                        // node.
                        sync.takeOver(this);
                    }
                    return signalled;
                }
            }
        }
        /// <summary>
        /// Interface for synchronizers that cooperate with waiting nodes
        /// </summary>
        public interface QueuedSync
        {
            /// <summary>
            /// Rechecks the condition
            /// </summary>
            /// <param name="node">- the waiting Node</param>
            /// <returns>true/false</returns>
            bool recheck(WaitNode node);
            /// <summary>
            /// Performes a "take over" to the waiting thread for accomplishing the condition.
            /// </summary>
            /// <param name="node">- the waiting node</param>
            void takeOver(WaitNode node);
        }
    }
}
