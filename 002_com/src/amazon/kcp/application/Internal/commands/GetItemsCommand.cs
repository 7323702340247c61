using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.Internal.webservices;

namespace com.amazon.kcp.application.Internal.commands
{
	/// <summary>
	/// <para>Command to retrieve items from the web service.</para>
	/// </summary>
	/// <remarks>
	/// <para>Command to retrieve items from the web service.</para>
	/// </remarks>
	public class GetItemsCommand : CAuthenticatedCommand
	{

		protected ICallback requestFinishedCallback;

		private TodoModel todoModel;

		/// <summary>
		/// The constructor replaces this starting value with its reason argument.
		/// </summary>
		private int reason = 1;

		private IUpdateManager updateManager;

		private long version;

		private GetItemsWebservice webserviceClient;

		public GetItemsCommand(AuthenticationManager authenticationManager, IUpdateManager updateManager, LightWebConnector webConnector, long version, TodoModel todoModel, int reason)
            : base(null, authenticationManager, false) // Login UI disabled by default
		{

            
            this.webserviceClient = new GetItemsWebservice(webConnector);
			this.requestFinishedCallback = new GenericCallback(new EventProviderCallback(()=>{onRequestFinished();} ));

            this.todoModel = todoModel;
			this.version = version;
			this.reason = reason;
			this.updateManager = updateManager;
		}

		protected override void authenticatedExecute()
		{
			IAsynchronousCallback request = this.webserviceClient.createGetItemsRequest(this.updateManager, this.authenticationManager, this.todoModel, this.version, null, this.reason);
			this.executor.execute(request, this.requestFinishedCallback);
			// If the executor reports an error right after the request is started, the command
			// fails and ends at once.
			if (this.executor.hasError())
			{
				setError(true);
				kill();
			}
		}

		private void onRequestFinished()
		{
			// On failure, a metric is reported, the error flag is set and idle listeners are
			// notified; kill then runs on success and failure alike.
			if (this.executor.hasError())
			{
				MetricsManager.getInstance().reportMetric("GetItemsCommand", "GetItemsError", MetricType.ERROR);
				setError(true);
                notifyIdleEvent();
			}
			kill();
		}
	}
}
