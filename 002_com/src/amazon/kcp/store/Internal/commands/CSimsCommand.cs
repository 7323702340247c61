/*
 * Store command that fetches items similar to one book and shows them on the similarities page.
 * The first constructor builds a new search model from the book's ASIN and title. The second takes
 * a model and page that already exist, so the base execute reuses that page instead of calling
 * showPage. CStoreCommand.execute drives the steps: getModel, then showPage or the reused page,
 * then launchWebRequest. The request's completion reaches the base onRequestFinished through
 * requestFinishedCallback.
 */
using com.amazon.kcp.store.models;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.application;
using com.amazon.kcp.util;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.selvano.common.log;
namespace com.amazon.kcp.store.Internal.commands
{

    /// <summary>
    /// Command that loads Store data, and displays Similarities page
    /// </summary>
    public class CSimsCommand : CStoreCommand
    {
        private CSearchModel model;
        private SimilaritiesWebservice webserviceClient;

        public CSimsCommand(IStoreController storeController, LightWebConnector webConnector, IBookDetails details) : base(storeController)
        {
            this.webserviceClient = new SimilaritiesWebservice(webConnector);
            // The search model wraps a browse model from the controller's factory, and the ASIN
            // becomes the search term that launchWebRequest checks.
            this.model = new CSearchModel(this.storeController.getModelFactory().getBrowseModel(0L));
            this.model.setSearchTerm(details.getAsin());
            this.model.setViewTitle(details.getTitle());
            this.model.setPageSize(10);
            this.model.setModelType((int)CSearchModel.ModelType.Similar);
        }

        public CSimsCommand(IStoreController storeController, LightWebConnector webConnector, CSearchModel model, IBasePage page) : base(storeController, page)
        {
            this.webserviceClient = new SimilaritiesWebservice(webConnector);
            // A null model is still stored, and CStoreCommand.execute then sees getModel() return
            // null and ends with an error.
            Log.log(Log.ERROR, model == null, "Model shouldn't be null!");
            this.model = model;
        }

        /// <summary>
        /// The model is already complete from a constructor, so there is nothing to build here.
        /// </summary>
        protected override void buildResultsPageModel()
        {
            // Do nothing
        }

        protected override CAsyncModel getModel()
        {
            return this.model;
        }

        protected override void launchWebRequest()
        {
            // Without an ASIN the command ends without a request, even though the base execute has
            // already set the model to LOADING.
            if (Utils.isNullOrEmpty(this.model.getSearchTerm()))
            {
                this.kill();
                return;
            }
            IAsynchronousCallback request = this.webserviceClient.createSimilaritiesRequest(this.model, this.getStatusTracker());
            this.executor.execute(request, this.requestFinishedCallback);
            // If the error flag is set once the executor call returns, the command reports a
            // metric and ends with idle and kill events.
            if (this.hasError())
            {
                MetricsManager.getInstance().reportMetric("SimsCommand", "SimsError", MetricType.ERROR);
                this.setError(true);
                this.notifyIdleEvent();
                this.notifyKillEvent();
            }
        }
        protected override IBasePage showPage()
        {
            return this.storeController.showSimilaritiesPage(this, this.model);
        }
    }
}
