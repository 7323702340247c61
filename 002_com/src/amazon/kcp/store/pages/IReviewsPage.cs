/*
 * Extends the async page with paged reviews over an IReviewsModel: the book's details, opening one
 * review in full, and loadMore paired with canLoadMore.
 */
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.store.models;

namespace com.amazon.kcp.store.pages
{
	public interface IReviewsPage : IAsyncPage
	{
		bool canLoadMore();
		
		IBookDetails getBookDetail();
		
		
		IReviewsModel getModel();
		
		void loadMore();

		void openDetailedReview(IReviewInfo review);
	}
}
