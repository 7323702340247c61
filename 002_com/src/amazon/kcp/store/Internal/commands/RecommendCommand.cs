/*
 * Specialises the list command for the Recommended for You list, whose request also carries the
 * user's authentication. Both constructors leave model and client setup to CListsCommand and then
 * keep the AuthenticationManager. launchWebRequest is overridden because the base switch has no
 * branch for model type 6.
 */
namespace com.amazon.kcp.store.Internal.commands
{
	using AuthenticationManager = com.amazon.kcp.application.AuthenticationManager;
	using IBasePage = com.amazon.kcp.application.IBasePage;
	using RecommendedForYouWebservice = com.amazon.kcp.Internal.webservices.RecommendedForYouWebservice;
	using IAsynchronousCallback = com.amazon.foundation.Internal.IAsynchronousCallback;
	using IStatusTracker = com.amazon.foundation.Internal.IStatusTracker;
	using LightWebConnector = com.amazon.foundation.Internal.net.LightWebConnector;
	using CSearchModel = com.amazon.kcp.store.models.Internal.CSearchModel;
	using Log = com.selvano.common.log.Log;

	public class RecommendCommand : CListsCommand
	{
		public RecommendCommand(AuthenticationManager authenticationManager, IStoreController storeController, LightWebConnector webConnector) : base(storeController, webConnector, EListTypeRecommendedForYou)
		{
			this.authenticationManager = authenticationManager;
		}

		/// <summary>
		/// The base constructor picks the client from the model type, so the model passed here
		/// needs type 6 for the cast in launchWebRequest to succeed.
		/// </summary>
		public RecommendCommand(AuthenticationManager authenticationManager, IStoreController storeController, LightWebConnector webConnector, CSearchModel model, IBasePage page) : base(storeController, webConnector, model, page)
		{
			Log.logAssert(this.model.getModelType() == 6, "The recommended command is launched with a non recommended model!");
			this.authenticationManager = authenticationManager;
		}

		protected override void launchWebRequest()
		{
			Log.logAssert(model.getModelType() == 6, "The recommended command is launched with a non recommended model!");
			// The request is built with authenticationManager in addition to the model and the
			// status tracker. Unlike the base class, this failure path reports no error metric.
			IAsynchronousCallback webRequest = ((RecommendedForYouWebservice) webserviceClient).createRecommendedForYouRequest(authenticationManager, model, getStatusTracker());
			this.executor.execute(webRequest, requestFinishedCallback);
			if (this.executor.hasError())
			{
				setError(true);
				notifyIdleEvent();
				notifyKillEvent();
			}
		}

		protected internal AuthenticationManager authenticationManager;
	}
}
