/*
 * Authenticated command that shows the archived-items page and then asks the download manager to
 * sync metadata, timing the load with the AILoadTimer metric. authenticatedExecute clears the
 * error flag and stops early when no library was given. Otherwise it restarts the timer, opens the
 * page and passes requestCallback to synchronizeMetadataIfNeeded. onRequestFinished runs through
 * that callback: it unregisters the callback, records an error or stops the timer, and kills the
 * command.
 */
namespace com.amazon.kcp.library.Internal.commands
{
	using com.amazon.kcp.application;
	using com.amazon.kcp.application.Internal.commands;
	using CBasePage = com.amazon.kcp.application.Internal.CBasePage;
	using MetricType = com.amazon.kcp.application.metrics.MetricType;
	using MetricsManager = com.amazon.kcp.application.metrics.Internal.MetricsManager;
	using CArchivedItemsLibrary = com.amazon.kcp.library.models.CArchivedItemsLibrary;
	using IArchivedItemsLibrary = com.amazon.kcp.library.models.IArchivedItemsLibrary;
	using IDownloadManager = com.amazon.kcp.library.models.Internal.IDownloadManager;
	using IArchivedItemsPage = com.amazon.kcp.library.pages.IArchivedItemsPage;
	using BooleanCallback = com.amazon.foundation.Internal.BooleanCallback;
	using TaskControl = com.amazon.foundation.Internal.TaskManager.TaskControl;

	/// <summary>
	/// Command class for fetching and displaying Archived Items
	/// </summary>
	public class CGetArchivedItemsCommand : CAuthenticatedCommand
	{
		private const string METRICS_CLASS_NAME = "GetArchivedItemsCommand";
		public CGetArchivedItemsCommand(ILoginUIFactory registrationFactory, AuthenticationManager authenticationManager, ILibraryController libraryController, IDownloadManager downloadManager, CArchivedItemsLibrary archivedItems) : base(registrationFactory, authenticationManager)
		{
			this.libraryController = libraryController;
			this.downloadManager = downloadManager;
			this.archivedItems = archivedItems;

			// The callback is created once, so the instance given to synchronizeMetadataIfNeeded
			// is the same one later passed to cancelMetadataSynchronization.
			this.requestCallback = new BooleanCallback(new com.amazon.foundation.Internal.EventProviderCallback<bool>(hasError => onRequestFinished(hasError))
			);
		}

		protected override void authenticatedExecute()
		{
			com.selvano.common.log.Log.logAssert(!executor.isRunning(), "");

			setError(false);

			if (this.archivedItems == null)
			{
				setError(true);
				MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "GetArchivedItemsError", MetricType.ERROR);
				notifyIdleEvent();
				return;
			}

			// Cancelling before starting drops any timer left running, so timing begins at this
			// call.
			MetricsManager.getInstance().cancelMetricTimer("AILoadTimer");
			MetricsManager.getInstance().startMetricTimer("AILoadTimer");

			// Shows items right away
			IArchivedItemsPage archivedItemsPage = libraryController.showArchivedItemsPage(this, archivedItems);

			if (archivedItemsPage == null)
			{
				MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "GetArchivedItemsError", MetricType.ERROR);
				setError(true);
			}

			// The flag was cleared on entry, so this branch runs only when the page failed to
			// open. The timer is cancelled and no sync starts.
			if (hasError())
			{
				MetricsManager.getInstance().cancelMetricTimer("AILoadTimer");
				notifyIdleEvent();
				return;
			}

			downloadManager.synchronizeMetadataIfNeeded(requestCallback, archivedItemsPage == null ? null : ((CBasePage)archivedItemsPage).getStatusTracker(), true);
		}

		private void onRequestFinished(bool hasError)
		{
			downloadManager.cancelMetadataSynchronization(requestCallback);
			if (hasError)
			{
				MetricsManager.getInstance().cancelMetricTimer("AILoadTimer");
				MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "GetArchivedItemsError", MetricType.ERROR);
				setError(true);
				notifyIdleEvent();
			}
			else
			{
				// On success the timer is stopped and reported; notifyIdleEvent is called here
				// only on the error path.
				MetricsManager.getInstance().stopMetricTimerIfExists("CGetArchivedItemsCommand", "AILoadTimer", "AILoadTimer");
			}

			kill();

			if (control != null)
			{
				control.End();
				control = null;
			}
		}

		protected internal CArchivedItemsLibrary archivedItems;

		private ILibraryController libraryController;
		private IDownloadManager downloadManager;
		private TaskControl control = null;
		private com.amazon.foundation.Internal.IBooleanCallback requestCallback;
	}
}
