using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.store;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.store.pages;
using com.amazon.kcp.store.pages.Internal;
using com.amazon.system.drawing;

namespace com.amazon.kcp.sample
{
	/// <summary>
	/// Store controller for the sample application. Each store page it is asked for is built over
	/// the command's model, follows the command and becomes the current page; the page before it
	/// is disconnected. There is no storefront page: the store starts at a list, a search or the
	/// browse page.
	/// </summary>
	public class SampleStoreController : AbstractStoreController
	{
		private SampleApplicationController appController;
		private ImageFactory imageFactory;

		public SampleStoreController(SampleApplicationController appController, ImageFactory imageFactory)
		{
			this.appController = appController;
			this.imageFactory = imageFactory;
		}

		protected override IKindleApplicationController getApplicationController()
		{
			return appController;
		}

		/// <summary>
		/// Makes page the current page, disconnecting the one before it from its command and model;
		/// the page follows the command that fills its model, if any.
		/// </summary>
		private T show<T>(T page, ICommand command) where T : IBasePage
		{
			if (currentPage != null && !ReferenceEquals(currentPage, page))
			{
				currentPage.disconnectPage();
			}
			if (command != null)
			{
				page.connectToCommand(command);
			}
			setCurrentPage(page);
			return page;
		}

		public override IBuyResultsPage showAlreadyOwnPage(string asin, IBuyResultsModel model)
		{
			return show(new BuyResultsPage(BuyResultsModel.EBookPurchaseTypeNormal, appController, model, imageFactory), null);
		}

		public override ISearchPage showBrowseNodePage(CLoadMoreCommand command, CSearchModel model)
		{
			return show(new CSearchPage(appController, model, imageFactory), command);
		}

		/// <summary>
		/// The browse page takes the model of its node from the model factory, the one the command
		/// fills.
		/// </summary>
		public override IBrowsePage showBrowsePage(ICommand command, CBrowseModel model)
		{
			return show(new CBrowsePage(appController, model.getNodeId()), command);
		}

		public override IBrowsePage showBrowseSubcategoryPage(ICommand command, CBrowseModel model)
		{
			return show(new CBrowsePage(appController, model.getNodeId()), command);
		}

		/// <summary>
		/// The store page shown last, or null before the first.
		/// </summary>
		public override IBasePage showCurrentPage()
		{
			return currentPage;
		}

		/// <summary>
		/// The reviews page takes the book's reviews model from the model factory, the one the
		/// command fills.
		/// </summary>
		public override IReviewsPage showCustomerReviewsPage(CLoadMoreCommand command, CReviewsModel model, IBookDetails kindleBookDetailModel)
		{
			return show(new CReviewsPage(appController, kindleBookDetailModel), command);
		}

		public override IBasePage showDefaultPage()
		{
			return showCurrentPage();
		}

		/// <summary>
		/// The description is part of the detail page's model, and that page stays current.
		/// </summary>
		public override void showDetailDescriptionPage(IBookDetails detail)
		{
		}

		/// <summary>
		/// The reviews are part of the detail or reviews page's model, and that page stays current.
		/// </summary>
		public override void showDetailedReviewPage(IReviewInfo review, IBookDetails bookDetail)
		{
		}

		/// <summary>
		/// A cover the caller already has is not kept: the detail page downloads the covers at its
		/// own size (downloadCovers).
		/// </summary>
		public override IDetailsPage showDetailPage(ICommand command, IDetailsModel model, Image cachedCover)
		{
			return show(new CDetailPage(appController, model, imageFactory), command);
		}

		/// <summary>
		/// The top of the details is part of the detail page's model, and that page stays current.
		/// </summary>
		public override void showDetailTopSecondaryPage(IBookDetails detail)
		{
		}

		public override ISearchPage showListPage(CLoadMoreCommand command, CSearchModel model)
		{
			return show(new CSearchPage(appController, model, imageFactory), command);
		}

		public override ISearchPage showSearchPage(CLoadMoreCommand command, CSearchModel model)
		{
			return show(new CSearchPage(appController, model, imageFactory), command);
		}

		public override ISearchPage showSimilaritiesPage(CLoadMoreCommand command, CSearchModel model)
		{
			return show(new CSearchPage(appController, model, imageFactory), command);
		}

		/// <summary>
		/// Always returns null; the sample has no storefront page.
		/// </summary>
		public override IStorefrontPage showStorefrontPage()
		{
			return null;
		}

		public override IBuyResultsPage showThankYouPage(string asin, int purchaseType, IBuyResultsModel model)
		{
			return show(new BuyResultsPage(purchaseType, appController, model, imageFactory), null);
		}

		public override IBuyResultsPage showUnBuyPage(string asin, IBuyResultsModel model)
		{
			return show(new BuyResultsPage(model.getType(), appController, model, imageFactory), null);
		}
	}
}
