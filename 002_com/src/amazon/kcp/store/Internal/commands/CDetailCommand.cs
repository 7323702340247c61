/*
 * Loads the store detail page for one book. It builds a details model from the book's ASIN, sends
 * a details web request through the executor, and shows the page with an optional cached cover.
 * The overrides are hooks that CStoreCommand calls. The DPLoadTimer metric started in execute is
 * ended in onRequestFinished: it is cancelled on an executor error and stopped otherwise.
 */
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.system.drawing;
using MetricType = com.amazon.kcp.application.metrics.MetricType;

namespace com.amazon.kcp.store.Internal.commands
{
    public class CDetailCommand : CStoreCommand
    {
        private IBookInfo bookInfo;
        private Image cachedCover;
        private CDetailsModel model;
        private DetailsWebservice webserviceClient;

        /// <summary>
        /// Used when no cover image is at hand; cachedCover stays null and is passed as null to
        /// showDetailPage.
        /// </summary>
        public CDetailCommand(IStoreController storeController, LightWebConnector webConnector, IBookInfo bookInfo) : this(storeController, webConnector, bookInfo, null)
        {
        }

        /// <summary>
        /// Each command gets its own DetailsWebservice over the given connector; bookInfo and
        /// cachedCover are kept for building the model and showing the page.
        /// </summary>
        public CDetailCommand(IStoreController storeController, LightWebConnector webConnector, IBookInfo bookInfo, Image cachedCover) : base(storeController)
        {
            webserviceClient = new DetailsWebservice(webConnector);
            this.bookInfo = bookInfo;
            this.cachedCover = cachedCover;
        }

        protected override void buildResultsPageModel()
        {
            // A null or empty ASIN leaves model null, so getModel and showPage then see null.
            if ((bookInfo.getAsin() != null) && (bookInfo.getAsin().Length > 0))
            {
                model = storeController.getModelFactory().getDetailsModel(bookInfo);
            }
        }

        public override void execute()
        {
            MetricsManager.getInstance().startMetricTimer("DPLoadTimer");
            base.execute();
        }

        public IBookInfo getBookInfo()
        {
            return bookInfo;
        }

        protected override CAsyncModel getModel()
        {
            return model;
        }

        protected override void launchWebRequest()
        {
            // The request is built from the model set in buildResultsPageModel and this command's
            // status tracker, and requestFinishedCallback is handed to the executor along with it.
            var callback = webserviceClient.createDetailsRequest(model, getStatusTracker());
            executor.execute(callback, requestFinishedCallback);
            // If the command is in error once the request is handed off, an error metric is
            // reported, the command is marked failed, and both the idle and kill events are
            // raised.
            if (hasError())
            {
                MetricsManager.getInstance().reportMetric("DetailCommand", "DetailErrorWebRequest", MetricType.ERROR);
                setError(true);
                notifyIdleEvent();
                notifyKillEvent();
            }
        }

        protected override void onRequestFinished()
        {
            // On failure the timer is cancelled rather than stopped, so a failed load records no
            // load time.
            if (executor.hasError())
            {
                MetricsManager.getInstance().cancelMetricTimer("DPLoadTimer");
                MetricsManager.getInstance().reportMetric("DetailCommand", "DetailErrorOnFinished",
                    MetricType.ERROR);
            }
            else
            {
                MetricsManager.getInstance().stopMetricTimer("CDetailCommand", "DPLoadTimer",
                    "DPLoadTimer");
            }
            base.onRequestFinished();
        }

        protected override IBasePage showPage()
        {
            return storeController.showDetailPage(this, model, cachedCover);
        }
    }
}
