namespace com.amazon.kcp.application.Internal
{
    public interface IUpdateManager
	{
		void processUpdateTodoItem(com.amazon.kcp.application.models.Internal.SoftwareUpdateTodoItem todoItem);
		void clearSecureStorage();
		void processStartup();
		long getLatestKnownAppVersion();
		/// <summary>
		/// Takes the storage and the application controller the manager will work with.
		/// </summary>
		void initialize(com.amazon.kcp.application.ISecureStorage secureStorage, IKindleApplicationController appController);
	}
}
