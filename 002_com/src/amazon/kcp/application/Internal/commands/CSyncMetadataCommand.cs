/*
 * Runs a metadata sync as an authenticated command. Execution asks the download manager to sync,
 * passing a callback. That callback records an error if the sync failed and then kills the
 * command. Killing cancels the sync only while inProgress is true, so a sync that has already
 * completed is not cancelled.
 */
using com.amazon.foundation.Internal;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.application.metrics.Internal;

namespace com.amazon.kcp.application.Internal.commands
{
    public class CSyncMetadataCommand : CAuthenticatedCommand
    {
        private IDownloadManager downloadManager;
        private IBooleanCallback syncCompleteCallback;
        /// <summary>
        /// True from the sync request until the completion callback runs; kill reads it to decide
        /// whether to cancel.
        /// </summary>
        private bool inProgress;
        private bool throttled;

        public CSyncMetadataCommand(IKindleApplicationController appController, IStatusTracker statusTracker, bool throttled)
            : base(appController, appController.getAuthenticationManager())
        {
            this.downloadManager = appController.getDownloadManager();
            this.throttled = throttled;
            this.inProgress = false;
            this.syncCompleteCallback = new SyncMetadataCompleteBooleanCallback(this);
        }

        protected override void authenticatedExecute()
        {
            // Clears any error from a previous run before starting.
            setError(false);
            this.downloadManager.synchronizeMetadataIfNeeded(this.syncCompleteCallback, null, this.throttled);
            this.inProgress = true;
        }

        /// <summary>
        /// value is true when the sync failed. In that case a metric is reported and the command's
        /// error is set.
        /// </summary>
        private void handleSyncMetadataComplete(bool hasError)
        {
            if (hasError)
            {
                MetricsManager.getInstance().reportMetric("SyncMetadataCommand", "SyncMetadataError", application.metrics.MetricType.ERROR);
                setError(true);
            }
            // Cleared before kill so kill does not cancel a sync that has already finished.
            this.inProgress = false;
            kill();
        }

        /// <summary>
        /// Tell the command it should cancel.
        /// </summary>
        public override void kill()
        {
            // Cancels only an outstanding sync; the base kill runs in every case.
            if (this.inProgress)
            {
                this.downloadManager.cancelMetadataSynchronization(this.syncCompleteCallback);
            }
            base.kill();
        }

        /// <summary>
        /// Encapsulates a boolean completion callback of the SyncMetadataCommand
        /// </summary>
        private class SyncMetadataCompleteBooleanCallback : IBooleanCallback
        {
            private CSyncMetadataCommand command;
            public SyncMetadataCompleteBooleanCallback(CSyncMetadataCommand command)
            {
                this.command = command;
            }
            public void execute(bool value)
            {
                this.command.handleSyncMetadataComplete(value);
            }
        }
    }
}
