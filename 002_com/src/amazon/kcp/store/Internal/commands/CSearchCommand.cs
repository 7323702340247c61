/*
 * Runs a keyword search as a store command. The first constructor builds a fresh CSearchModel
 * whose term and title are the keyword. The second continues an existing model and page.
 * launchWebRequest hands the SearchWebservice request to the executor with
 * requestFinishedCallback, and showPage passes the model to the controller's search page.
 */
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.util;
using com.selvano.common.log;

namespace com.amazon.kcp.store.Internal.commands
{
	/// <summary>
	/// Searches the store for a keyword and shows the results on the search page, ten per page;
	/// with an existing model and page it loads the model's next page into them.
	/// </summary>
	public class CSearchCommand : CStoreCommand
	{
		private CSearchModel model;
		private SearchWebservice webserviceClient;

		public CSearchCommand(IStoreController storeController, LightWebConnector webConnector, string searchTerm) : base(storeController)
		{
			this.webserviceClient = new SearchWebservice(webConnector);
			// The search model wraps the browse model of node 0, the top of the store.
			this.model = new CSearchModel(this.storeController.getModelFactory().getBrowseModel(0L));
			this.model.setSearchTerm(searchTerm);
			this.model.setViewTitle(searchTerm);
			this.model.setPageSize(ISearchModelConstants.SEARCH_PAGE_SIZE);
			this.model.setModelType((int)CSearchModel.ModelType.Search);
		}

		public CSearchCommand(IStoreController storeController, LightWebConnector webConnector, CSearchModel model, IBasePage page) : base(storeController, page)
		{
			this.webserviceClient = new SearchWebservice(webConnector);
			// A null model is only logged; it is still stored, and getModel returns it.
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
			// Nothing to search for: the command ends without a request.
			if (Utils.isNullOrEmpty(this.model.getSearchTerm()))
			{
				// kill ends the command before any request is built, so no page is shown for an
				// empty term.
				this.kill();
				return;
			}
			IAsynchronousCallback request = this.webserviceClient.createSearchRequest(this.model, this.getStatusTracker());
			this.executor.execute(request, this.requestFinishedCallback);
			// If hasError is already set right after execute, the error is reported as a metric,
			// and the idle and kill events fire in that order.
			if (this.hasError())
			{
				MetricsManager.getInstance().reportMetric("SearchCommand", "SearchError", MetricType.ERROR);
				this.setError(true);
				this.notifyIdleEvent();
				this.notifyKillEvent();
			}
		}

		protected override IBasePage showPage()
		{
			return this.storeController.showSearchPage(this, this.model);
		}
	}
}
