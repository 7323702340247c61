/*
 * Runs a store list request (best sellers, top sellers, new and noteworthy, editors' picks or
 * recommendations) for a paged search model. Each constructor ends up with a CSearchModel and a
 * webservice client that matches the model's type. The first constructor builds a fresh model from
 * a list-type constant, and the second adopts an existing model. launchWebRequest later casts that
 * client back using the same model type, builds the request and hands it to the executor with
 * requestFinishedCallback. showPage then asks the store controller for a list page on the model,
 * so the model type has to stay in step with the client.
 */
namespace com.amazon.kcp.store.Internal.commands
{
	using IBasePage = com.amazon.kcp.application.IBasePage;
	using MetricsManager = com.amazon.kcp.application.metrics.Internal.MetricsManager;
	using MetricType = com.amazon.kcp.application.metrics.MetricType;
	using NewAndNoteworthyWebservice = com.amazon.kcp.Internal.webservices.NewAndNoteworthyWebservice;
	using EditorsPicksWebservice = com.amazon.kcp.Internal.webservices.EditorsPicksWebservice;
	using RecommendedForYouWebservice = com.amazon.kcp.Internal.webservices.RecommendedForYouWebservice;
	using TopSellersWebservice = com.amazon.kcp.Internal.webservices.TopSellersWebservice;
	using BestSellersWebservice = com.amazon.kcp.Internal.webservices.BestSellersWebservice;
	using KindleStoreWebServiceClient = com.amazon.kcp.Internal.webservices.KindleStoreWebServiceClient;
	using IAsynchronousCallback = com.amazon.foundation.Internal.IAsynchronousCallback;
	using IStatusTracker = com.amazon.foundation.Internal.IStatusTracker;
	using LightWebConnector = com.amazon.foundation.Internal.net.LightWebConnector;
	using CAsyncModel = com.amazon.kcp.store.models.Internal.CAsyncModel;
	using CSearchModel = com.amazon.kcp.store.models.Internal.CSearchModel;
	using Log = com.selvano.common.log.Log;

	public class CListsCommand : CStoreCommand
	{
		/// <summary>
		/// Builds a new model from browse model 0 with an empty search term and 10 results per
		/// page. The listType constant decides the model type, title and client; for example,
		/// EListTypeTopSellers (1) gives model type 3, the title "Kindle Top Sellers" and a
		/// TopSellersWebservice.
		/// </summary>
		public CListsCommand(IStoreController storeController, LightWebConnector webConnector, int listType) : base(storeController)
		{
			model = new CSearchModel(storeController.getModelFactory().getBrowseModel(0L));
			model.setSearchTerm("");
			model.setPageSize(10);
			switch (listType)
			{
			case EListTypeBestSellers:
				model.setModelType(2);
				model.setViewTitle("New York Times Best Sellers");
				webserviceClient = new BestSellersWebservice(webConnector);
				break;
			case EListTypeTopSellers:
				model.setModelType(3);
				model.setViewTitle("Kindle Top Sellers");
				webserviceClient = new TopSellersWebservice(webConnector);
				break;
			case EListTypeNewNoteworthy:
				model.setModelType(4);
				model.setViewTitle("New & Noteworthy Books");
				webserviceClient = new NewAndNoteworthyWebservice(webConnector);
				break;
			case EListTypeEditorsPicks:
				model.setModelType(5);
				model.setViewTitle("Editors' Picks");
				webserviceClient = new EditorsPicksWebservice(webConnector);
				break;
			case EListTypeRecommendedForYou:
				model.setModelType(6);
				model.setViewTitle("Recommended for You");
				webserviceClient = new RecommendedForYouWebservice(webConnector);
				break;
			default:
				Log.log(Log.ERROR, "Using unknown list command type");
				break;
			}
		}

		/// <summary>
		/// Reuses the given model and page instead of building a model. The client is chosen from
		/// the model's stored type, following the same type-to-client pairs as the first
		/// constructor.
		/// </summary>
		public CListsCommand(IStoreController storeController, LightWebConnector webConnector, CSearchModel model, IBasePage page) : base(storeController, page)
		{
			Log.log(Log.ERROR, model == null, "Model shouldn't be null!");
			this.model = model;
			switch (this.model.getModelType())
			{
			case 2:
				webserviceClient = new BestSellersWebservice(webConnector);
				break;
			case 3:
				webserviceClient = new TopSellersWebservice(webConnector);
				break;
			case 4:
				webserviceClient = new NewAndNoteworthyWebservice(webConnector);
				break;
			case 5:
				webserviceClient = new EditorsPicksWebservice(webConnector);
				break;
			case 6:
				webserviceClient = new RecommendedForYouWebservice(webConnector);
				break;
			default:
				Log.log(Log.ERROR, "Got invalid model type");
				break;
			}
		}

		/// <summary>
		/// Nothing extra is built for lists; showPage passes model straight to the store
		/// controller.
		/// </summary>
		protected override void buildResultsPageModel()
		{
		}

		protected override CAsyncModel getModel()
		{
			return model;
		}

		protected override void launchWebRequest()
		{
			IAsynchronousCallback webRequest;

			// Each cast relies on the constructor having chosen the client for the same model
			// type; a mismatch throws InvalidCastException. Model type 6 is not handled here, and
			// RecommendCommand overrides this method for it.
			switch (model.getModelType())
			{
				case 2:
					webRequest = ((BestSellersWebservice) webserviceClient).createBestSellersRequest(model, getStatusTracker());
					break;
				case 3:
					webRequest = ((TopSellersWebservice) webserviceClient).createTopSellersRequest(model, getStatusTracker());
					break;
				case 4:
					webRequest = ((NewAndNoteworthyWebservice) webserviceClient).createNewAndNoteworthyRequest(model, getStatusTracker());
					break;
				case 5:
					webRequest = ((EditorsPicksWebservice) webserviceClient).createEditorsPicksRequest(model, getStatusTracker());
					break;
				default:
					webRequest = null;
					Log.log(Log.ERROR, "Forgot to add a new list type to LaunchWebRequest?");
					break;
			}

			executor.execute(webRequest, requestFinishedCallback);

			// On a failed execute, an error metric is reported, the command is marked as failed,
			// and idle and kill events are raised so that listeners stop waiting.
			if (hasError())
			{
				MetricsManager.getInstance().reportMetric("ListsCommand", "ListsRequestError", MetricType.ERROR);
				setError(true);

				notifyIdleEvent();
				notifyKillEvent();
			}
		}

		protected override com.amazon.kcp.application.IBasePage showPage()
		{
			return storeController.showListPage(this, model);
		}

		/// <summary>
		/// These list-type constants are accepted only by the first constructor; each maps to the
		/// model type equal to its value plus 2 (0 gives 2, and so on up to 4 giving 6).
		/// </summary>
		public const int EListTypeBestSellers = 0;

		public const int EListTypeEditorsPicks = 3;

		public const int EListTypeNewNoteworthy = 2;

		public const int EListTypeRecommendedForYou = 4;

		public const int EListTypeTopSellers = 1;

		/// <summary>
		/// Shared with subclasses; its model type decides which client cast launchWebRequest uses.
		/// </summary>
		protected internal CSearchModel model;

		protected internal KindleStoreWebServiceClient webserviceClient;
	}
}
