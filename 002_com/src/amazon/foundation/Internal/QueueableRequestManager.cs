using System;
using System.Collections.Generic;
using System.Linq;

namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// QueueableRequestManager is a utility class that makes it easy to limit the number of requests the application has 
    /// open simultaneously versus allowing the application to open as many requests as it sees fit. This may be required
    /// because the underlying OS limits the number of open requests.
    /// </summary>
    public class QueueableRequestManager
    {
        private readonly int maxParallelRequests;
        
        // Used for locking
        private Object loke = new Object();

        // The requests in this queue are requests that were added to the QRM but the execution of the requests was 
        // deferred. Whenever the number of running requests falls below maxParallel requests, QRM will parse this list and
        // kick off a request
        private List<ICallback> pendingQueue = new List<ICallback>();

        // The requests in this queue are requests that are currently running
        private List<ICallback> runningQueue = new List<ICallback>();

        /// <summary>
        /// A value of zero or less lets nothing run; every request stays pending and is never
        /// started.
        /// </summary>
        public QueueableRequestManager(int maxParallelRequests)
        {
            this.maxParallelRequests = maxParallelRequests;
        }

        /// <summary>
        /// Add a request to the request manager. Upon addition, QRM will determine if there is any available space to 
        /// run a new request and immediately kick off request. Otherwise, QRM will defer launching the request.
        /// </summary>
        /// <param name="request">The request to add to the queue</param>
        public void addRequestForExecution(ICallback request)
        {
            bool runRequest = false;
            
            lock (loke)
            {
                // The slot is reserved under the lock, so two threads cannot both take the last
                // free slot.
                if (runningQueue.Count < maxParallelRequests)
                {
                    // There are open slots that this request can occupy
                    runningQueue.Add(request);
                    runRequest = true;
                }
                else 
                {
                    // There aren't open slots. Put the request on hold until slots are available
                    pendingQueue.Add(request);
                }
            }

            if (runRequest)
            {
                // Run the request if needed outside of the lock. This allows denial of access to our private variables
                // while the request is executing
                this.runRequest(request);
            }
        }

        /// <summary>
        /// Tells the queueable request manager that a request is no longer executing and the resources for it can
        /// be recycled
        /// </summary>
        /// <param name="request">The request that is no longer executing</param>
        public void removeRequest(ICallback request)
        {
            bool startRequest = false;
            ICallback reqToRun = null;
            
            lock (loke)
            {
                // Removing an unknown or already removed request changes nothing here, but it can
                // still start a pending request if a slot is free.
                if (!runningQueue.Remove(request))
                {
                    // The request was never started, so it must be on the pending list. Remove it from this queue 
                    // instead
                    pendingQueue.Remove(request);
                }
                // Pending requests are started first in, first out, and at most one starts per
                // removal.
                if ((runningQueue.Count < maxParallelRequests) && (pendingQueue.Count > 0))
                {
                    // There is space and at least one pending request...kick off that pending request and move the
                    // pending request to the running request bucket
                    reqToRun = pendingQueue[0];
                    pendingQueue.RemoveAt(0);
                    runningQueue.Add(reqToRun);
                    startRequest = true;
                }
            }
            if (startRequest)
            {
                runRequest(reqToRun);
            }
        }

        private void runRequest(ICallback request)
        {
            // execute runs on the caller's thread outside the lock, so a request may call back
            // into this manager without deadlocking.
            request.execute();
        }
    }
}
