using System;
using System.Collections.Generic;
using System.Linq;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.models;
using com.amazon.kcp.application.sync;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.util;
using com.selvano.common.log;

namespace com.amazon.kcp.application.sync.Internal
{
    /// <summary>
    /// Runs one sync at a time; further requests wait in pendingSyncs in FIFO order, and duplicates
    /// are kept.
    /// </summary>
    public class SynchronizationManager
    {
        public SynchronizationManager(IKindleApplicationController appController)
        {
            // The executor calls this when a command completes, and it moves on to the next queued
            // sync.
            syncCompleteCallback = new GenericCallback(
                        new EventProviderCallback(() =>
                        {
                            handleSyncFinished();
                        }));
            this.appController = appController;
            syncStartedEvent = new EventProvider();
            syncFinishedEvent = new EventProvider();
            executor = new CAsynchronousCallbackExecutor();
            pendingSyncs = new LinkedList();
            currentSync = null;
            autoSyncEnabled = true;
        }

        public void cancelSync()
        {
            Log.logAssert(canUserCancelSync(), "Tried to cancel a sync which is not cancelable!");

            Log.log(Log.LOG_INFORMATION, "Sync cancel requested...");
            if (canUserCancelSync())
            {
                // The CANCELED result is set before stopping, so handleSyncFinished keeps it
                // rather than replacing it with SUCCESS or ERROR.
                currentSync.setResult(SyncResult.CANCELED);

                if (executor.isRunning())
                {
                    Log.log(Log.LOG_INFORMATION, "Asking executor to cancel...");
                    executor.stop();
                }
                else
                {
                    Log.log(Log.LOG_INFORMATION, "Cannot cancel sync since sync not started or already finished");
                }
            }
        }

        public bool canUserCancelSync()
        {
            if (isSyncing() == false)
            {
                return false;
            }

            return currentSync.getType().isUserCancelable();
        }

        /// <summary>
        /// Stops the synchronization process and does not report any error. Use only on the device deregistration use case.
        /// </summary>
        public void forceCancelAllSyncs()
        {
            // Clear out all of the pending syncs
            if (hasPendingSyncs())
            {
                // The queue is cleared first so that handleSyncFinished does not start another
                // sync.
                pendingSyncs.clear();
            }

            if (currentSync != null)
            {
                currentSync.setResult(SyncResult.CANCELED);

                if (executor.isRunning())
                {
                    Log.log(Log.LOG_INFORMATION, "Telling executor to cancel...");
                    // Uses cancel rather than stop, unlike cancelSync.
                    executor.cancel();
                }
                else
                {
                    Log.log(Log.LOG_INFORMATION, "Sync not started or already finished");
                    // With no executor run there is no completion callback, so the finish is
                    // handled here directly.
                    handleSyncFinished();
                }
            }
        }

        public EventProvider getSyncFinishedEvent()
        {
            return syncFinishedEvent;
        }

        public SyncParameters getSyncParameters()
        {
            return currentSync;
        }

        public EventProvider getSyncStartedEvent()
        {
            return syncStartedEvent;
        }

        /// <summary>
        /// Called when a sync is done. Records the result of the sync and
        /// issues the next pending sync, if any.
        /// </summary>
        private void handleSyncFinished()
        {
            // The metric name is read before currentSync is cleared further down.
            string metricName = currentSync.getType().getMetricTimer();

            // Only a sync that was not canceled gets a result from the executor's error state.
            if (currentSync.getResult() != SyncResult.CANCELED)
            {
                if (executor.hasError())
                {
                    currentSync.setResult(SyncResult.ERROR);
                }
                else
                {
                    currentSync.setResult(SyncResult.SUCCESS);
                }
            }

            // If sync was a success, record timestamp
            if (currentSync.getResult() == SyncResult.SUCCESS)
            {
                currentSync.getType().setLastSyncDate(DateTime.Now);
            }

            //If sync as a failure, stop the metric timer
            else if (currentSync.getResult() == SyncResult.ERROR)
            {
                MetricsManager.getInstance().reportMetric("SynchronizationManager", "SyncFailed", MetricType.ERROR);
                // A failed sync's timer is canceled, so the following stop only finds a timer if
                // one still exists.
                MetricsManager.getInstance().cancelMetricTimer(metricName);
            }

            // Stop Timer only if it exists
            string metricNameWithResult = metricName + Utils.capitalize(currentSync.getResult().ToString());
            // The timer name combines the base name and the result, for example base name "X" with
            // SUCCESS gives "XSuccess".
            MetricsManager.getInstance().stopMetricTimerIfExists("SynchronizationManager", metricNameWithResult, metricName);

            syncFinishedEvent.notifyListeners();

            // Kill the old sync
            currentSync = null;

            // If there's any more to do, issue another command
            if (!pendingSyncs.isEmpty())
            {
                // Chains to the next queued sync; currentSync must already be null because
                // issueOneCommand asserts that nothing is syncing.
                issueOneCommand();
            }
        }

        public bool hasPendingSyncs()
        {
            return !pendingSyncs.isEmpty();
        }

        /// <summary>
        /// This should return if a sync request exists in either pending Syncs and currentSync. This function is mostly used while testing
        /// a given request for the existence.
        /// <returns>
        /// Returns true if there is a request - note this does not account for removal of duplicate request
        /// currently we run all duplicate request insteat of removing them.
        /// </returns>
        /// </summary>
        /// <returns>if the Request exists in either the pending or currentSync</returns>
        public bool hasRequestFor(SyncParameters _params)
        {
            // first test current Request

            if (_params.Equals(currentSync))
            {
                return true;
            }

            // Compares with Equals, so a queued copy made through the SyncParameters copy
            // constructor still matches.
            Iterator it = pendingSyncs.iterator();

            while (it.hasNext())
            {
                if (_params.Equals(it.next()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Issue one command of the next type (no error checks...)
        /// </summary>
        private void issueOneCommand()
        {
            Log.logAssert(!isSyncing(), "Tried to issue a command when a sync is already in progress!");
            Log.logAssert(!pendingSyncs.isEmpty(), "Tried to issue a command with no pending syncs!");

            // Create the command
            currentSync = (SyncParameters)pendingSyncs.removeFirst();

            MetricsManager.getInstance().startMetricTimer(currentSync.getType().getMetricTimer());

            // A zero maxTime is passed when no deadline is set.
            long maxTime = 0;
            if (currentSync.isDeadlineValid())
            {
                DateTime currentTime = DateTime.Now;
                TimeSpan deltaTime = currentSync.getDeadline() - currentTime;
                // A deadline 5 s ahead gives 5000 ms; a deadline already passed gives zero or less
                // and the sync is canceled.
                maxTime = (long)deltaTime.TotalMilliseconds;
            }

            syncStartedEvent.notifyListeners();
            Log.log(Log.LOG_INFORMATION, "Starting sync type " + currentSync.getType() + " with flags " + currentSync.getType().getSteps());
            if ((currentSync.isDeadlineValid() == false) || maxTime > 0)
            {
                currentSync.setCommand(new SyncCommand(appController, currentSync.getStatusTracker(), currentSync.getType().getSteps(), 
                     appController.getAnnotationCache(), currentSync.getType().isThrottled(), currentSync.getBookInfo(), maxTime, currentSync.getType().isUserInitiated()));
                currentSync.setResult(SyncResult.IN_PROGRESS);
                executor.execute(currentSync.getCommand(), syncCompleteCallback);
            }
            else
            {
                // The command was never created or executed, so no completion callback comes:
                // the canceled sync is finished here and the queue goes on.
                cancelSync();
                handleSyncFinished();
            }
        }

        public bool isSyncing()
        {
            return (currentSync != null);
        }

        public void setAutoSyncEnabled(bool autoSyncEnabled)
        {
            this.autoSyncEnabled = autoSyncEnabled;
        }

        public void sync(SyncParameters parameters)
        {
            // Requests made while unauthenticated are dropped rather than queued.
            if (appController.getAuthenticationManager().isAuthenticated() == false)
            {
                return;
            }

            Log.logAssert(parameters.isValid(), "Sync parameters are not valid!");
            if (!autoSyncEnabled && parameters.getType() == SyncType.BOOK_EXIT)
            {
                return;
            }

            // The second part of the OR below is a pretty specific quantity. It only prevents the following:
            // 1) A user downloads a sample book
            // 2) A user exits the sample book without flipping any pages
            // 3) Reading state sync is triggered from the call above
            // 4) Since this is the very first sync off of the sample book, nothing can be synced, as it is not a
            //    web securable item, so there is an exception thrown.
            // There is a byproduct of this. If this is a new book, and someone flips only one page, it won't sync,
            // because there is no start position, so no furthest position. Highlights, etc, will still sync, though.
            // By the way, this also prevents Manual syncs from syncing on the store (1st item).  The symptom without
            // this line is that the library gets updates every time they are triggered, instead of just the first time.
            if (!(parameters.getBookInfo() == null ||
                  (parameters.getBookInfo().isSample() == false &&
                   parameters.getBookInfo().getAsin() != null) ||
                  (parameters.getType() != SyncType.BOOK_EXIT && parameters.getType() != SyncType.BOOK_MANUAL)))
            {
                // Drops BOOK_EXIT and BOOK_MANUAL syncs for samples or books without an ASIN.
                return;
            }

            // Add the syncParameters
            pendingSyncs.add(new SyncParameters(parameters));

            // Issue a command if we need to
            if (!isSyncing())
            {
                issueOneCommand();
            }
            else
            {
                Log.log(Log.LOG_INFORMATION, "Another sync already in progress, queued sync for lated.");
            }
        }

        // Declare our state variables
        private readonly EventProvider syncStartedEvent;
        private readonly EventProvider syncFinishedEvent;
        private readonly CAsynchronousCallbackExecutor executor;
        private readonly LinkedList pendingSyncs;
        private readonly IKindleApplicationController appController;
        private SyncParameters currentSync;
        private readonly ICallback syncCompleteCallback;
        private bool autoSyncEnabled;
    }
}
