using System.Net;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.application.models.Internal;
using com.selvano.common.log;
using com.amazon.foundation;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal;
using com.amazon.kcp.store.models;
using com.amazon.winphone;
using com.amazon.kcp.application.metrics.Internal;

namespace com.amazon.kcp.application.Internal.commands
{
    public class RemoveTodoCommand : CAuthenticatedCommand
    {
        private const string METRICS_CLASS_NAME = "RemoveTodoCommand";

        private RemoveTodoWebservice webserviceClient;
        protected ICallback requestFinishedCallback;
        private StatefulTodoItemWrapper todoItem;

        public RemoveTodoCommand(AuthenticationManager authenticationManager, LightWebConnector webConnector, StatefulTodoItemWrapper todoItem)
            : base(null, authenticationManager)
        {
            this.webserviceClient = new RemoveTodoWebservice(webConnector);
            this.todoItem = todoItem;
            // The callback is created once and passed to the executor on each run.
            this.requestFinishedCallback = new RequestFinisedCallback(this);
        }

        #region Overriden methods

        protected override void authenticatedExecute()
        {
            IAsynchronousCallback request;
            request = webserviceClient.createRemoveTodoRequest(this.authenticationManager, this.todoItem);

            executor.execute(request, requestFinishedCallback);

            // Catches a request that fails as soon as it is started, before any completion
            // callback.
            if (executor.hasError())
            {
                MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "RemoveTodoError", application.metrics.MetricType.ERROR);
                setError(true);
                kill();
            }
        }

        #endregion

        private void onRequestFinished()
        {
            // On failure, the idle event is notified before kill.
            if (executor.hasError())
            {
                MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "RemoveTodoError", application.metrics.MetricType.ERROR);
                setError(true);
                notifyIdleEvent();
            }

            // kill ends the command whether or not the request succeeded.
            kill();
        }

        /// <summary>
        /// LocalCommand callback
        /// </summary>
        private class RequestFinisedCallback : ICallback
        {
            private RemoveTodoCommand command;
            public RequestFinisedCallback(RemoveTodoCommand command)
            {
                this.command = command;
            }
            public void execute()
            {
                this.command.onRequestFinished();
            }
        }
    }
}
