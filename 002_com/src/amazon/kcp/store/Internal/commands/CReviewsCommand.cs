/*
 * Store command that loads customer reviews for one book and shows them. CStoreCommand drives it
 * through the overridden hooks. buildResultsPageModel gets a reviews model for the book's ASIN
 * from the model factory, launchWebRequest starts a reviews request that fills that model, and
 * showPage passes the command, model and book to the store controller. launchWebRequest uses
 * this.model, so buildResultsPageModel must have run before it.
 */
using com.amazon.foundation.Internal;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.util;

namespace com.amazon.kcp.store.Internal.commands{
    public class CReviewsCommand : CStoreCommand
    {
        private IBookDetails bookDetail;
        private CReviewsModel model;
        private CustomerReviewsWebservice webserviceClient;

        public CReviewsCommand(IStoreController storeController, LightWebConnector webConnector, IBookDetails bookDetails)
            : base(storeController)
        {
            this.webserviceClient = new CustomerReviewsWebservice(webConnector);
            this.bookDetail = bookDetails;
        }

        /// <summary>
        /// Same as the first constructor, but also gives the base class a page.
        /// </summary>
        public CReviewsCommand(IStoreController storeController, LightWebConnector webConnector, IBookDetails bookDetails, IBasePage page)
            : base(storeController, page)
        {
            this.webserviceClient = new CustomerReviewsWebservice(webConnector);
            this.bookDetail = bookDetails;
        }

        protected override void buildResultsPageModel()
        {
            // The model created here is the one instance shared by getModel, launchWebRequest and
            // showPage.
            this.model = base.storeController.getModelFactory().getReviewsModel(this.bookDetail.getAsin(), 10);
        }

        public IBookDetails getBookDetails()
        {
            return this.bookDetail;
        }

        protected override CAsyncModel getModel()
        {
            return this.model;
        }

        protected override void launchWebRequest()
        {
            // With no ASIN there is nothing to ask for, so the command is killed without a web
            // call and without setting its error flag.
            if (Utils.isNullOrEmpty(bookDetail.getAsin()))
            {
                kill();
            }
            else
            {
                IAsynchronousCallback webserviceCallback = this.webserviceClient.createCustomerReviewsRequest(this.model, base.getStatusTracker());
                base.executor.execute(webserviceCallback, base.requestFinishedCallback);
                // This checks the error state right after the request is handed to the executor.
                // On error the command reports a metric, marks itself failed and raises idle and
                // kill events.
                if (base.hasError())
                {
                    MetricsManager.getInstance().reportMetric("ReviewsCommand", "ReviewsRequestError", MetricType.ERROR);
                    base.setError(true);
                    base.notifyIdleEvent();
                    base.notifyKillEvent();
                }
            }
        }

        protected override IBasePage showPage()
        {
            return base.storeController.showCustomerReviewsPage(this, this.model, this.bookDetail);
        }
    }
}
