/*
 * Answers the total book count by asking the browse model supplied at construction, on every call.
 */
namespace com.amazon.kcp.store.models.Internal
{
	public class StoreInfoModel : CAsyncModel, IStoreInfoModel
	{
		private readonly IBrowseModel browseModel;

		public StoreInfoModel(IBrowseModel browseModel)
		{
 			this.browseModel = browseModel;
		}

		public virtual int getTotalBookCount()
		{
			return browseModel.getTotalBooksCount();
		}
	}
}
