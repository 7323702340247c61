/*
 * Extends the async model with a total count of store books.
 */
namespace com.amazon.kcp.store.models
{
	public interface IStoreInfoModel : IAsyncModel
	{
		int getTotalBookCount();
	}
}
