/*
 * Loads one store browse node and shows it. The constructor parses the node id.
 * buildResultsPageModel takes that node's model from the store's model factory. launchWebRequest
 * runs a request that fills that model. showPage opens the top-level browse page for node 0 and
 * the subcategory page for any other node. These overrides are hooks for CStoreCommand, and
 * getModel and launchWebRequest depend on the model that buildResultsPageModel sets.
 */
using System;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.application;

namespace com.amazon.kcp.store.Internal.commands
{
    public class CGetBrowseNodesCommand : CStoreCommand
    {
        private CBrowseModel model;
        private long nodeId;
        private String parentNodeName;
        private GetBrowseNodesWebservice webserviceClient;

        /// <summary>
        /// Defaults to the root node "0" with no parent name.
        /// </summary>
        public CGetBrowseNodesCommand(IStoreController storeController, LightWebConnector webConnector) :
            this(storeController, webConnector, "0", null)
        {

        }

        public CGetBrowseNodesCommand(IStoreController storeController, LightWebConnector webConnector, String nodeId, String parentNodeName)
            : base(storeController)
        {
            // A null or non-numeric id is swallowed and leaves nodeId at 0. For example, "abc"
            // ends up on the root browse page.
            try
            {
                this.nodeId = long.Parse(nodeId);
            }
            catch (Exception)
            {
                //ignore
            }
            this.parentNodeName = parentNodeName;
            webserviceClient = new GetBrowseNodesWebservice(webConnector);
        }

        protected override void buildResultsPageModel()
        {
            model = storeController.getModelFactory().getBrowseModel(nodeId);
            // A null parent name leaves whatever name the shared model already holds.
            if (parentNodeName != null)
            {
                model.setParentNodeName(parentNodeName);
            }
        }

        protected override CAsyncModel getModel()
        {
            return model;
        }

        protected override void launchWebRequest()
        {
            // The request writes its results into the model chosen by buildResultsPageModel, so
            // that method must have run first.
            IAsynchronousCallback request = webserviceClient.createGetBrowseNodesRequest(model, getStatusTracker());
            executor.execute(request, requestFinishedCallback);
            //If execute did not start the request, set error=true so that results are not displayed in case of no network connection
            if (hasError())
            {
                // On a failed start, the error is recorded, a metric is sent, and the idle then
                // kill events are raised so waiters stop.
                MetricsManager.getInstance().reportMetric("GetBrowseNodesCommand", "GetBrowseNodesError", MetricType.ERROR);
                setError(true);
                notifyIdleEvent();
                notifyKillEvent();
            }
        }

        protected override IBasePage showPage()
        {
            // Node 0 is the root and gets the top-level browse page; any other id is a
            // subcategory.
            if (nodeId != 0)
            {
                return storeController.showBrowseSubcategoryPage(this, model);
            }
            else
            {
                return storeController.showBrowsePage(this, model);
            }
        }
    }
}
