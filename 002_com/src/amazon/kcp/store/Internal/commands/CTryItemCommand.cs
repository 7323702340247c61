/*
 * Requests a sample of a book through the authenticated-command flow and shows the result.
 * authenticatedExecute builds a results model, sends the request asynchronously through the
 * executor, and routes completion through a private callback to onTryRequestFinished. On success
 * it shows the thank-you page and asks the to-do manager to sync for the sample download. On
 * failure it records a metric and marks the command as errored. Both paths end the command.
 */
using System;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.models;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.store;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.store.pages.Internal;
using com.selvano.common.log;

namespace com.amazon.kcp.store.Internal.commands
{
    public class CTryItemCommand : CAuthenticatedCommand
    {
        private const string METRICS_CLASS_NAME = "TryItemCommand";
        private BookDetails bookDetail;
        private BuyResultsModel buyResultsModel;
        private IDownloadManager downloadManager;
        private IStatusTracker statusTracker;
        private IStoreController storeController;
        private LocalTodoManager todoManager;
        private ICallback tryFinishedCallback;
        private TryWebservice webserviceClient;


        /// <summary>
        /// bookDetail must be a BookDetails instance, because the cast below throws
        /// InvalidCastException otherwise. Likewise, applicationController must also implement
        /// ILoginUIFactory.
        /// </summary>
        public CTryItemCommand(IKindleApplicationController applicationController, IBookDetails bookDetail,
                               CDetailPage previousPage) : base((ILoginUIFactory)applicationController, applicationController.getAuthenticationManager())
        {
            webserviceClient = new TryWebservice(applicationController.getWebConnector());
            this.bookDetail = (BookDetails)bookDetail;
            downloadManager = applicationController.getDownloadManager();
            storeController = applicationController.kindleStore();
            todoManager = applicationController.getTodoManager();
            
            // Without a previous page, statusTracker stays null and is passed as null to
            // createTryRequest. With one, the page is also connected to this command.
            if (previousPage != null)
            {
                statusTracker = previousPage.getStatusTracker();
                previousPage.connectToCommand(this);
            }
            // Holds this command so that completion can reach the private handler.
            tryFinishedCallback = new TryRequestFinishedCallback(this);
        }

        protected override void authenticatedExecute()
        {
            buyResultsModel = new BuyResultsModel();
            buyResultsModel.setBookDetails(bookDetail);
            // Type 1 on the model matches the purchase type 1 passed to showThankYouPage on
            // success.
            buyResultsModel.setType(1);
            // Runs before the request is sent, so the download manager has this detail object
            // before any later sample download.
            downloadManager.reuseBookDetailForDownload(bookDetail);
            IAsynchronousCallback call = webserviceClient.createTryRequest(authenticationManager, buyResultsModel, statusTracker);
            // Returns without waiting; the outcome is handled in onTryRequestFinished.
            executor.execute(call, tryFinishedCallback);
        }

        private void onTryRequestFinished()
        {
            // On error the command raises the idle and kill events itself instead of calling kill,
            // after flagging the error.
            if (executor.hasError())
            {
                MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "TryItemError", MetricType.ERROR);
                setError(true);
                notifyIdleEvent();
                notifyKillEvent();
            }
            else
            {
                storeController.showThankYouPage(bookDetail.getAsin(), 1, buyResultsModel);
                // Uses the same asin as the page and requests a DOWNLOAD action for a BOOK_SAMPLE
                // item.
                todoManager.syncWithRemoteTodoLookingForContent(bookDetail.getAsin(),
                                                                    TodoItem.Action.DOWNLOAD,
                                                                    TodoItem.Type.BOOK_SAMPLE);
                kill();
            }
        }


        private class TryRequestFinishedCallback : ICallback
        {
            private CTryItemCommand command;

            public TryRequestFinishedCallback(CTryItemCommand command)
            {
                this.command = command;
            }

            public void execute()
            {
                command.onTryRequestFinished();
            }
        }
    }

}
