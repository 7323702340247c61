using com.amazon.foundation;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.application.metrics;

namespace com.amazon.kcp.application.Internal.commands
{
    /// <summary>
    /// The command for sending metrics to the service.
    /// </summary>
    public class SendMetricsCommand : CAuthenticatedCommand
    {
        private string key;
        protected ICallback requestFinishedCallback;
        private IStatusTracker statusTracker;
        private SendMetricsWebservice webserviceClient;

        /// <summary>
        /// Creates a new <code>SendMetricsCommand</code>.
        /// </summary>
        /// <param name="registerUIFactory"> Factory for creating login UIs. </param>
        /// <param name="authenticationManager"> Authentication manager to use for authenticating the request. </param>
        /// <param name="key"> key from MAP token for this device.  </param>
        public SendMetricsCommand(ILoginUIFactory registerUIFactory, AuthenticationManager authenticationManager, string key, LightWebConnector webConnector,IStatusTracker statusTracker)
            : base(registerUIFactory, authenticationManager, false)
        {
            this.webserviceClient = new SendMetricsWebservice(webConnector);
            this.key = key;
            this.statusTracker = statusTracker;
            
            // Created once and bound to this command, so each finished request ends this instance.
            requestFinishedCallback = new RequestFinishedCallback(this);
        }

        #region SendMetricsCommand Implementation Methods

        /// <summary>
        /// Executes the command. This should only be ran in a separate thread.
        /// @postconditions ran in new thread
        /// </summary>
        protected override void authenticatedExecute()
        {
            MetricsManager manager = MetricsManager.getInstance();
            // With nothing to send the command ends without a request, so onRequestFinished never
            // runs and no reset happens.
            if (manager.isEmpty())
            {
                kill();
                return;
            }

            // The response body is discarded; only the executor's error state decides the outcome.
            IDataOutputStream outputStream = new NullOutputStream();
            string metricsBody = manager.formatForTransfer();
            IAsynchronousCallback requestMetrics = webserviceClient.createUploadMetricsRequest(authenticationManager, metricsBody, key, outputStream,statusTracker);

            // Completion is handled asynchronously by requestFinishedCallback, not by this method.
            executor.execute(requestMetrics, requestFinishedCallback);

        }

        /// <summary>
        /// Called when the request is finished. Checks for errors and kills this command.
        /// @postconditions request is complete and command is dead
        /// </summary>
        private void onRequestFinished()
        {
            // On failure the metrics are kept for a later send, and an error metric is added to
            // them; only a success clears the manager.
            if (executor.hasError())
            {
                MetricsManager.getInstance().reportMetric("SendMetricsCommand", "SendMetricsCommandError",MetricType.ERROR);
                setError(true);
            }
            else
            {
                MetricsManager.getInstance().resetMetrics();
            }
            // The command is killed on both paths.
            kill();
        }

        #endregion SendMetricsCommand Implementation Methods

        #region SendMetricsCommand Methods

        /// <summary>
        /// Called when an request is finished.
        /// </summary>
        private class RequestFinishedCallback : ICallback
        {
            private SendMetricsCommand command;

            /// <summary>
            /// Creates a new RequestFinishedCallback
            /// </summary>
            public RequestFinishedCallback(SendMetricsCommand command)
            {
                this.command = command;
            }

            public void execute()
            {
                this.command.onRequestFinished();
            }
        }

        #endregion SendMetricsCommand Methods
    }
}
