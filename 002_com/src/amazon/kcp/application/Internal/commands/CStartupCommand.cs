/*
 * Store command run at startup. Its results model is browse model 0, and its web request fetches
 * browse nodes through the executor with requestFinishedCallback. execute runs the base command
 * first, then queues a LAUNCH sync unless an equal request is already queued, and then has the
 * update manager process startup. showPage returns null.
 */
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.sync.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.foundation.Internal;
using com.amazon.kcp.library.models;
using System;
namespace com.amazon.kcp.application.Internal.commands
{
	public class CStartupCommand : CStoreCommand
	{
		private CBrowseModel model;
		private SynchronizationManager synchronizationManager;
		private IUpdateManager updateManager;
		private GetBrowseNodesWebservice webserviceClient;
		public CStartupCommand(SynchronizationManager synchronizationManager, IUpdateManager updateManager, IStoreController store, LightWebConnector webConnector) : base(store)
		{
			this.updateManager = updateManager;
			this.webserviceClient = new GetBrowseNodesWebservice(webConnector);
			this.synchronizationManager = synchronizationManager;
		}
		protected override void buildResultsPageModel()
		{
			this.model = this.storeController.getModelFactory().getBrowseModel(0L);
		}
		public override void execute()
		{
			base.execute();

            // Add a sync to the queue to ensure that we sync on app start up
			SyncParameters syncParameters = new SyncParameters(SyncType.LAUNCH, null, System.DateTime.MinValue, null);

	        // The hasRequestFor check keeps repeated startups from queueing a second identical
	        // launch sync.
	        if (!synchronizationManager.hasRequestFor(syncParameters)) 
	        {
	            synchronizationManager.sync(syncParameters);
	        }

			// Called whether or not a sync was queued.
			this.updateManager.processStartup();
		}
		protected override CAsyncModel getModel()
		{
			return this.model;
		}
		/// <summary>
		/// Reads this.model, which stays null until buildResultsPageModel has run.
		/// </summary>
		protected override void launchWebRequest()
		{
			IAsynchronousCallback callback = this.webserviceClient.createGetBrowseNodesRequest(this.model, base.getStatusTracker());
			base.executor.execute(callback, this.requestFinishedCallback);
		}
        protected override IBasePage showPage()
		{
			return null;
		}
	}
}
