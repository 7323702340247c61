/*
 * Registers the device with an email and password and turns the response into a signed-in state.
 * The constructor fills the request model with device details from the device information
 * provider. execute sends the request unless one is already loading or results are present.
 * onRequestFinished copies the returned credentials into the AuthenticationManager, then either
 * fires the success event and starts a login sync or marks the results model as failed. Callers
 * follow progress through getResultsModel and getSuccessEventProvider.
 */
using System;

using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.application.sync.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.store.models;
using com.selvano.common.log;

namespace com.amazon.kcp.application.Internal.commands
{
	public class RegisterCommand : CCommand
	{
		private AuthenticationManager authenticationManager;

        private IDownloadManager downloadManager;

		protected ICallback requestFinishedCallback;

		private RegisterRequestModel requestModel;

		private RegisterResultsModel resultsModel;

		private IStatusTracker statusTracker;

		/// <summary>
		/// Listeners here are notified only after a response leaves the authentication manager
		/// authenticated.
		/// </summary>
		private EventProvider successEventProvider;

		private SynchronizationManager syncManager;

		private RegisterWebservice webserviceClient;

        public RegisterCommand(AuthenticationManager authenticationManager, SynchronizationManager syncManager, LightWebConnector webConnector, IDownloadManager downloadManager, long internalVersionNumber, IStatusTracker statusTracker, string email, string password)
		{
			this.successEventProvider = new EventProvider();
			this.authenticationManager = authenticationManager;
			this.syncManager = syncManager;
			this.downloadManager = downloadManager;
			this.statusTracker = statusTracker;
			this.webserviceClient = new RegisterWebservice(webConnector);
			this.requestFinishedCallback = new GenericCallback(new EventProviderCallback(()=>{onRequestFinished();} ));
			IDeviceInformationProvider deviceInfoProvider = DeviceInformationProviderFactory.getProvider();
			this.requestModel = new RegisterRequestModel();
			this.requestModel.setDeviceSerial(deviceInfoProvider.getDeviceId());
			this.requestModel.setPid(deviceInfoProvider.getPid());
			this.requestModel.setDeviceType(deviceInfoProvider.getDeviceTypeId());
			this.requestModel.setDeviceName(deviceInfoProvider.getDeviceName());
			this.requestModel.setEmail(email);
			this.requestModel.setPassword(password);
			this.requestModel.setInternalVersionNumber(internalVersionNumber);
			this.resultsModel = new RegisterResultsModel();
		}

		public override void execute()
		{
			// A request already in flight is not sent twice; the command ends without touching the
			// model.
			if (this.resultsModel.getState() == IAsyncModelState.LOADING)
			{
				kill();
				return;
			}
			// Results already held are reused: the model is marked loaded and no request is made.
			if (this.resultsModel.hasResults())
			{
				this.resultsModel.setState(IAsyncModelState.LOADED);
				kill();
				return;
			}
			// The model is set to loading before sending, so a second execute during the request
			// takes the early exit above.
			this.resultsModel.setState(IAsyncModelState.LOADING);
			IAsynchronousCallback request = this.webserviceClient.createRegisterRequest(this.requestModel, this.resultsModel, this.statusTracker);
			this.executor.execute(request, this.requestFinishedCallback);
			if (hasError())
			{
				setError(true);
				kill();
			}
		}

        public RegisterResultsModel getResultsModel()
		{
			return this.resultsModel;
		}

        public IEventProvider getSuccessEventProvider()
		{
			return this.successEventProvider;
		}

		private void onRequestFinished()
		{
			if (this.executor.hasError())
			{
				MetricsManager.getInstance().reportMetric("RegisterCommand", "LoginError", MetricType.ERROR);
				this.resultsModel.setState(IAsyncModelState.ERROR);
				setError(true);
                notifyIdleEvent();
			}
			else
			{
				// The response's values are copied into the authentication manager first; whether
				// the login succeeded is then decided by isAuthenticated, not by the executor
				// result.
				this.authenticationManager.setPrivateKey(this.resultsModel.getPrivateKey());
				this.authenticationManager.setAdpToken(this.resultsModel.getToken());
				this.authenticationManager.setCookie(this.resultsModel.getCookie());
				this.authenticationManager.setUserName(this.resultsModel.getUserName());
				this.authenticationManager.setDeviceName(this.resultsModel.getUserDeviceName());
				if (this.authenticationManager.isAuthenticated())
				{
					this.resultsModel.setState(IAsyncModelState.LOADED);
					this.successEventProvider.notifyListeners();
					Log.log(Log.DEBUG, "YAY, we are now logged in!");
					// The login sync passes null for both object arguments and DateTime.MinValue
					// as its time value.
					SyncParameters syncParameters = new SyncParameters(SyncType.LOGIN, null, System.DateTime.MinValue, null);
					this.syncManager.sync(syncParameters);
				}
				else
				{
					this.resultsModel.setState(IAsyncModelState.ERROR);
					// The status tracker is optional; without one, the failure shows only through
					// the model state and the error flag.
					if (this.statusTracker != null)
					{
						this.statusTracker.reportState("CustomerNotFound", null);
					}
					setError(true);
                    notifyIdleEvent();
				}
			}
			// Every path reaches this call, so the command ends whether the login succeeded or
			// not.
			kill();
		}
	}
}
