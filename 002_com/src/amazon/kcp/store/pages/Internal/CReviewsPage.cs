/*
 * Reviews page for one book: the constructor takes the reviews model for the book's ASIN from the
 * store's model factory, and loadMore raises the awaited count, advances the page number and runs
 * a CReviewsCommand to fetch more.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.store;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.store.pages;

namespace com.amazon.kcp.store.pages.Internal
{
	public class CReviewsPage : CAsyncPage, IReviewsPage, IAsyncPage, IBasePage
	{
		private IBookDetails bookDetail;

		// Constructor

		public CReviewsPage(IKindleApplicationController applicationController, IBookDetails bookDetail_0) : base(applicationController, applicationController.kindleStore().getModelFactory().getReviewsModel(bookDetail_0.getAsin(), 10))
		{
			bookDetail = bookDetail_0;
		}

		// Methods

		public virtual bool canLoadMore()
		{
			return getModel().getTotalItems() > getModel().getTotalReceived();
		}

		public virtual IBookDetails getBookDetail()
		{
			return bookDetail;
		}

		public virtual IReviewsModel getModel()
		{
			return (CReviewsModel)getAsyncModel();
		}

		/// <summary>
		/// Asks for at most 10 more: with 37 total and 30 held, remaining is 7 and the awaited
		/// count becomes 37; with 10 held, remaining is capped at 10 and the awaited count becomes
		/// 20.
		/// </summary>
		public virtual void loadMore()
		{
			CReviewsModel model = (CReviewsModel)getAsyncModel();
			int remaining = model.getTotalItems() - model.getResultList().getCount();
			if (remaining > 10)
			{
				remaining = 10;
			}
			model.getResultList().setAwaitedCount(model.getResultList().getCount() + remaining);
			model.setPageNumber(this.getModel().getPageNumber() + 1);
			new CReviewsCommand(applicationController.kindleStore(), applicationController.getWebConnector(), bookDetail, this).execute();
		}

		public virtual void openDetailedReview(IReviewInfo review)
		{
			applicationController.kindleStore().showDetailedReviewPage(review, bookDetail);
		}
	}
}
