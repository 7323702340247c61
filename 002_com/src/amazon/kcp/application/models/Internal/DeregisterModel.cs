/*
 * Async model carrying one status string through plain, unchecked accessors.
 */
namespace com.amazon.kcp.application.models.Internal
{
	using CAsyncModel = com.amazon.kcp.store.models.Internal.CAsyncModel;

	public class DeregisterModel : CAsyncModel
	{
		private string status;

		public string getStatus()
		{
			return status;
		}

		public void setStatus(string status)
		{
			this.status = status;
		}
	}
}
