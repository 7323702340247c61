using System;
using com.amazon.kcp.store.models;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.models.Internal;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.selvano.common.log;

namespace com.amazon.kcp.store.Internal.commands{
    public class UnBuyCommand : CAuthenticatedCommand {
        private IKindleApplicationController appController;
        private IBuyResultsModel buyModel;
        private ICallback requestCallback;
        private IStatusTracker statusTracker;
        private BuyResultsModel unbuyResults;
        private UnBuyWebservice webserviceClient;

        public UnBuyCommand(IKindleApplicationController applicationController, IBuyResultsModel buyModel, com.amazon.kcp.application.Internal.CBasePage previousPage)
            : base(applicationController, applicationController.getAuthenticationManager(), true) {
            // The lambda hands off to onRequestFinished, which the executor reaches through this
            // callback when the request ends.
            requestCallback = new GenericCallback(new EventProviderCallback(() => { onRequestFinished(); }));
            appController = applicationController;
            unbuyResults = new BuyResultsModel();
            this.buyModel = buyModel;
            webserviceClient = new UnBuyWebservice(appController.getWebConnector());
            Log.logAssert(previousPage != null, "previousPage must not be null!");
            // A null page only trips the assert. statusTracker then stays null and is passed on to
            // createUnBuyRequest as null.
            if (previousPage != null) {
                statusTracker = previousPage.getStatusTracker();
                previousPage.connectToCommand(this);
            }
        }

        protected override void authenticatedExecute() {
            Log.logAssert(!executor.isRunning(), "Executor should not be running");
            Log.logAssert(requestCallback != null, "Request callback should not be null");
            Log.logAssert(buyModel != null, "buyModel should not be null");
            Log.logAssert(!com.amazon.kcp.util.Utils.isNullOrEmpty(buyModel.getBookDetails().getAsin()), "ASIN should be valid");
            // The error flag is cleared on each run so that an earlier failure does not carry
            // over.
            setError(false);
            IAsynchronousCallback webserviceCallback = webserviceClient.createUnBuyRequest(buyModel, unbuyResults,
                                        authenticationManager, statusTracker);
            executor.execute(webserviceCallback, requestCallback);
        }

        private void onRequestFinished() {
            if (executor.hasError()) {
                com.amazon.kcp.application.metrics.Internal.MetricsManager.getInstance().reportMetric("UnBuyCommand", "UnBuyError", com.amazon.kcp.application.metrics.MetricType.ERROR);
                setError(true);
                notifyIdleEvent();
                notifyKillEvent();
            }
            else
            {
                String content_cde_type = buyModel.getBookDetails().getAsin();
                appController.kindleStore().showUnBuyPage(content_cde_type, buyModel);
                // Order here: clear the looking-for list, stop all items, then sync a DELETE of
                // this book before the command is killed.
                appController.getTodoManager().clearLookingForList();
                appController.getTodoManager().stopAllItems();
                appController.getTodoManager().syncWithRemoteTodoLookingForContent(content_cde_type, TodoItem.Action.DELETE, TodoItem.Type.BOOK);
                kill();
            }
        }
    }
}
