/*
 * Reviews are paged 10 at a time, the same as the search page size.
 */
namespace com.amazon.kcp.store.models.Internal
{
	public struct IReviewsModelConstants
	{
		public const int REVIEWS_PAGE_SIZE = 10;
	}
}
