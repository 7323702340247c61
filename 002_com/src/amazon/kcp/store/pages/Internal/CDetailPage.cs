/*
 * Backs a store book detail page. It exposes the details model, the store info and a buy-finished
 * event, and it queues covers for the model's results. It also starts store commands for buying,
 * sampling, reviews, similar items, search and opening another detail page. Commands given this
 * page report back through onCommandIdle and onCommandKilled, which raise buyFinishedEvent. On
 * kill, the command's error flag chooses between the failure and success handlers.
 */
namespace com.amazon.kcp.store.pages.Internal
{
	using CAsyncPage = com.amazon.kcp.application.Internal.CAsyncPage;
	using IBasePage = com.amazon.kcp.application.IBasePage;
	using IKindleApplicationController = com.amazon.kcp.application.IKindleApplicationController;
	using CDownloadCoversCommand = com.amazon.kcp.application.Internal.commands.CDownloadCoversCommand;
	using CImageBuilder = com.amazon.kcp.application.Internal.CImageBuilder;
	using EventProvider = com.amazon.foundation.Internal.EventProvider;
	using IEventProvider = com.amazon.foundation.IEventProvider;
	using Log = com.selvano.common.log.Log;
	using CBuyItemCommand = com.amazon.kcp.store.Internal.commands.CBuyItemCommand;
	using CDetailCommand = com.amazon.kcp.store.Internal.commands.CDetailCommand;
	using CReviewsCommand = com.amazon.kcp.store.Internal.commands.CReviewsCommand;
	using CSearchCommand = com.amazon.kcp.store.Internal.commands.CSearchCommand;
	using CSimsCommand = com.amazon.kcp.store.Internal.commands.CSimsCommand;
	using CTryItemCommand = com.amazon.kcp.store.Internal.commands.CTryItemCommand;
	using IDetailsModel = com.amazon.kcp.store.models.IDetailsModel;
	using IReviewInfo = com.amazon.kcp.store.models.IReviewInfo;
	using CDetailsModel = com.amazon.kcp.store.models.Internal.CDetailsModel;
	using Image = com.amazon.system.drawing.Image;
	using Dimension = com.amazon.system.drawing.Dimension;
	using ImageFactory = com.amazon.system.drawing.ImageFactory;

	public class CDetailPage : CAsyncPage, IDetailsPage
	{
		public CDetailPage(IKindleApplicationController applicationController, IDetailsModel model, ImageFactory imageFactory) : base(applicationController, model)
		{
			this.buyFinishedEvent = new EventProvider();
			this.imageFactory = imageFactory;
			// Fetched once at construction; getStoreInfo returns this same instance.
			storeInfo = applicationController.kindleStore().getModelFactory().getStoreInfoModel();
		}

		public virtual void buy()
		{
			(new CBuyItemCommand(applicationController, getModel().getBookDetail(), this)).execute();
		}

		/// <summary>
		/// True when the cover fills maxDimension on one side and fits within it on the other. With
		/// a maximum of 100x150, a 100x140 or 80x150 cover passes, while an 80x140 cover or a null
		/// cover fails.
		/// </summary>
		private static bool coverHasSameMaxDimensions(Image cover, Dimension maxDimension)
		{
			return cover != null && ((cover.getWidth() == maxDimension.width && cover.getHeight() <= maxDimension.height) || (cover.getHeight() == maxDimension.height && cover.getWidth() <= maxDimension.width));
		}

		/// <summary>
		/// Walks every entry in the model's result list and queues a cover when its state is 0 or
		/// the held cover does not already fit maxDimension as checked above. One command then
		/// fetches all the queued covers. The cast requires the model to be a CDetailsModel.
		/// </summary>
		public virtual void downloadCovers(Dimension maxDimension)
		{
			IDetailsModel model = getModel();
			Log.logAssert(model != null, "Details model is null, cannot download covers !");
			if (model != null)
			{
				CDownloadCoversCommand downloadCoversCommand = new CDownloadCoversCommand(applicationController.getWebConnector(), new CImageBuilder(imageFactory), applicationController.getDelayedCallbackFactory(), maxDimension);
				com.amazon.kcp.Internal.webservices.WebServiceObjectList resultsList = ((CDetailsModel)model).getResultList();
				for (int i = 0; i < resultsList.getCount(); i++)
				{
					com.amazon.kcp.store.models.Internal.BookDetails bookDetails = (com.amazon.kcp.store.models.Internal.BookDetails) resultsList.get(i);
					if (bookDetails.getCoverState() == 0 || !coverHasSameMaxDimensions(bookDetails.getCover(), maxDimension))
					{
						downloadCoversCommand.addBookDetailsCoversToDownload(bookDetails);
					}
				}
				downloadCoversCommand.execute();
			}
		}

		public virtual IEventProvider getBuyFinishedEvent()
		{
			return buyFinishedEvent;
		}

		/// <summary>
		/// Casts the async model given to the base constructor, so that model must be a
		/// CDetailsModel.
		/// </summary>
		public virtual IDetailsModel getModel()
		{
			return (CDetailsModel)getAsyncModel();
		}

		public virtual com.amazon.kcp.store.models.IStoreInfoModel getStoreInfo()
		{
			return storeInfo;
		}

		private void onBoughtSuccessfully()
		{
			this.buyFinishedEvent.notifyListeners();
		}

		private void onBuyFailed()
		{
			this.buyFinishedEvent.notifyListeners();
		}

		/// <summary>
		/// buyFinishedEvent is raised here too, before the base idle handling runs.
		/// </summary>
		protected override void onCommandIdle()
		{
			this.buyFinishedEvent.notifyListeners();
			base.onCommandIdle();
		}

		/// <summary>
		/// Base handling runs first, then getCommand().hasError() picks onBuyFailed or
		/// onBoughtSuccessfully. Both of them raise the same buyFinishedEvent.
		/// </summary>
		protected override void onCommandKilled()
		{
			base.onCommandKilled();
			if (getCommand().hasError())
			{
				this.onBuyFailed();
			}
			else
			{
				this.onBoughtSuccessfully();
			}
		}

		public virtual void openCustomerReview(IReviewInfo review)
		{
			applicationController.kindleStore().showDetailedReviewPage(review, getModel().getBookDetail());
		}

		public virtual void openDetailPage(com.amazon.kcp.store.models.IBookInfo book)
		{
			(new CDetailCommand(applicationController.kindleStore(), applicationController.getWebConnector(), book, null)).execute();
		}

		public virtual void search(string searchExpression)
		{
			(new CSearchCommand(applicationController.kindleStore(), applicationController.getWebConnector(), searchExpression)).execute();
		}

		public virtual void showCustomerReviews()
		{
			(new CReviewsCommand(applicationController.kindleStore(), applicationController.getWebConnector(), getModel().getBookDetail())).execute();
		}

		public virtual void showDescription()
		{
			applicationController.kindleStore().showDetailDescriptionPage(getModel().getBookDetail());
		}

		public virtual void showSecondaryTop()
		{
			applicationController.kindleStore().showDetailTopSecondaryPage(getModel().getBookDetail());
		}

		public virtual void showSims()
		{
			(new CSimsCommand(applicationController.kindleStore(), applicationController.getWebConnector(), getModel().getBookDetail())).execute();
		}

		public virtual void trySample()
		{
			(new CTryItemCommand(applicationController, getModel().getBookDetail(), this)).execute();
		}

		private EventProvider buyFinishedEvent;

		private readonly ImageFactory imageFactory;

		private readonly com.amazon.kcp.store.models.IStoreInfoModel storeInfo;
	}
}
