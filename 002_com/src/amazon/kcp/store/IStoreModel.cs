using com.amazon.kcp.store.models;

namespace com.amazon.kcp.store
{
	/// <summary>
	/// Model of a store page, loaded from the store web services named in KindleWebServiceURLs.
	/// </summary>
	public interface IStoreModel : IAsyncModel
	{
	}
}
