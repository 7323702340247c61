using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.selvano.common.log;

namespace com.amazon.kcp.store.Internal.commands
{
	/// <summary>
	/// Lists the books of a store browse node on the browse node page, ten per page. A node opened
	/// from the top of the store has subcategories (model type enumBrowseANode); any other has
	/// only books (enumBrowseSubcategory). With an existing model and page it loads the model's
	/// next page into them.
	/// </summary>
	public class CBrowseNodeCommand : CStoreCommand
	{
		private CSearchModel model;
		private BrowseInBrowseNodeWebservice webserviceClient;

		public CBrowseNodeCommand(IStoreController storeController, LightWebConnector webConnector, string nodeName, long nodeId, bool isTop) : base(storeController)
		{
			this.webserviceClient = new BrowseInBrowseNodeWebservice(webConnector);
			this.model = new CSearchModel(this.storeController.getModelFactory().getBrowseModel(nodeId));
			// The node id is the model's search term, as the request and the subcategory page read
			// it there.
			this.model.setSearchTerm(nodeId.ToString());
			this.model.setViewTitle(nodeName);
			this.model.setPageSize(ISearchModelConstants.SEARCH_PAGE_SIZE);
			this.model.setModelType(isTop ? ISearchModelConstants.enumBrowseANode : ISearchModelConstants.enumBrowseSubcategory);
		}

		public CBrowseNodeCommand(IStoreController storeController, LightWebConnector webConnector, CSearchModel model, IBasePage page) : base(storeController, page)
		{
			this.webserviceClient = new BrowseInBrowseNodeWebservice(webConnector);
			Log.log(Log.ERROR, model == null, "Model shouldn't be null!");
			this.model = model;
		}

		protected override void buildResultsPageModel()
		{
		}

		protected override CAsyncModel getModel()
		{
			return this.model;
		}

		protected override void launchWebRequest()
		{
			IAsynchronousCallback request = this.webserviceClient.createBrowseInBrowseNodeRequest(this.model, this.getStatusTracker());
			this.executor.execute(request, this.requestFinishedCallback);
			if (this.hasError())
			{
				MetricsManager.getInstance().reportMetric("BrowseNodeCommand", "BrowseNodeError", MetricType.ERROR);
				this.setError(true);
				this.notifyIdleEvent();
				this.notifyKillEvent();
			}
		}

		protected override IBasePage showPage()
		{
			return this.storeController.showBrowseNodePage(this, this.model);
		}
	}
}
