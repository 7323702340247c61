/*
 * Sends a deregister request and, when it finishes, can clear local authentication, secure storage
 * and account secrets. execute acts only when authenticated, and does nothing beyond kill if the
 * model is already loading or already has results. Otherwise it marks the model LOADING and passes
 * the request to the executor together with OnRequestFinishedCallback. onRequestFinished reports a
 * success or error metric. After an error, local cleanup runs only if forceDeregister is set.
 * Every path that this code shows ends in kill.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.store;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.selvano.common.log;

namespace com.amazon.kcp.application.Internal.commands {
    public class DeregisterCommand : CCommand {
        private IAccountSecretProvider accountSecretProvider;
        private AuthenticationManager authenticationManager;
        private bool forceDeregister;
        private bool licensedContentRemoved;
        private DeregisterModel model;
        protected ICallback requestFinishedCallback;
        private IStatusTracker statusTracker;
        private IUpdateManager updateManager;
        private DeregisterWebservice webserviceClient;

        /// <summary>
        /// Chains with forceDeregister false, so a failed request leaves local credentials in
        /// place.
        /// </summary>
        public DeregisterCommand(AuthenticationManager authenticationManager, LightWebConnector webConnector, IUpdateManager updateManager, bool licensedContentRemoved, IStatusTracker statusTracker, IAccountSecretProvider accountSecretProvider)
            : this(authenticationManager, webConnector, updateManager, licensedContentRemoved, statusTracker, accountSecretProvider, false) {
        }

        public DeregisterCommand(AuthenticationManager authenticationManager, LightWebConnector webConnector, IUpdateManager updateManager, bool licensedContentRemoved, IStatusTracker statusTracker, IAccountSecretProvider accountSecretProvider, bool forceDeregister) {
            this.authenticationManager = authenticationManager;
            this.webserviceClient = new DeregisterWebservice(webConnector);
            this.model = new DeregisterModel();
            this.statusTracker = statusTracker;
            this.updateManager = updateManager;
            this.licensedContentRemoved = licensedContentRemoved;
            this.accountSecretProvider = accountSecretProvider;
            this.forceDeregister = forceDeregister;
            // Created once per command and wraps this instance, so the executor's completion
            // reaches onRequestFinished.
            this.requestFinishedCallback = new OnRequestFinishedCallback(this);
        }

        public override void execute() {
            if (this.authenticationManager.isAuthenticated()) {
                // LOADING means a request was already sent, so another execute ends without
                // sending a second one.
                if (this.model.getState() == IAsyncModelState.LOADING) {
                    base.kill();
                    return;
                }
                // A model that already has results is marked LOADED and no new request is made.
                if (this.model.hasResults()) {
                    this.model.setState(IAsyncModelState.LOADED);
                    base.kill();
                    return;
                }
                this.model.setState(IAsyncModelState.LOADING);
                IAsynchronousCallback callback = this.webserviceClient.createDeregisterRequest(this.authenticationManager, this.model, this.licensedContentRemoved, this.statusTracker);
                base.executor.execute(callback, this.requestFinishedCallback);
                // If the command already reports an error once the request has been handed off, it
                // flags the error and kills itself.
                if (this.hasError()) {
                    this.setError(true);
                    base.kill();
                }
            }
            else {
                base.kill();
            }
        }

        public DeregisterModel getModel() {
            return this.model;
        }

        /// <summary>
        /// For example, a failed request with forceDeregister true reports DeregisterError and sets
        /// the model to ERROR and the command's error flag. It then still runs the cleanup, which
        /// moves the model to LOADED while the error flag stays set.
        /// </summary>
        public void onRequestFinished() {
            bool localDeregisterShouldProceed = true;
            // Check for error while executing the command.
            if (this.executor.hasError()) {
                MetricsManager.getInstance().reportMetric("DeregisterCommand", "DeregisterError", MetricType.ERROR);
                this.model.setState(IAsyncModelState.ERROR);
                this.setError(true);
                this.notifyIdleEvent();
                localDeregisterShouldProceed = this.forceDeregister;
            }
            else
            {
                MetricsManager.getInstance().reportMetric("DeregisterCommand", "DeregisterSuccess");
            }
            if (localDeregisterShouldProceed)
            {
                // Remove authentication
                Log.log(Log.DEBUG, "Deregistration request completed. Starting local cleanup.");
                // Authentication is removed before secure storage and account secrets are cleared,
                // and each step is logged once it completes.
                this.model.setState(IAsyncModelState.LOADED);
                this.authenticationManager.removeAuthentication();
                Log.log(Log.DEBUG, "Done removing authentication");
                // Clear secure storage
                this.updateManager.clearSecureStorage();
                Log.log(Log.DEBUG, "Done clearing secure storage");
                this.accountSecretProvider.clearSecrets();
                Log.log(Log.DEBUG, "Done clearing account secrets");
            }
            // Runs after success, after a failure and after a forced cleanup alike.
            base.kill();
        }
        
        /// <summary>
        /// Adapts the ICallback interface expected by the executor to this command's
        /// onRequestFinished method.
        /// </summary>
        private class OnRequestFinishedCallback : ICallback {
            private DeregisterCommand command;

            public OnRequestFinishedCallback(DeregisterCommand command) {
                this.command = command;
            }

            public void execute() {
                this.command.onRequestFinished();
            }
        }
    }
}
