using System.IO;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.models.Internal;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// Remembers in secure storage the newest program version a software-update to-do item has
	/// announced, and tells the user when it is newer than the running one. The update itself is
	/// left to the user.
	/// </summary>
	public class UpdateManager : IUpdateManager
	{
		public const string LATEST_VERSION_KEY = "update.latestKnownVersion";

		private IKindleApplicationController appController;
		private readonly TextWriter output;
		private ISecureStorage secureStorage;

		public UpdateManager(TextWriter output)
		{
			this.output = output;
		}

		public void initialize(ISecureStorage secureStorage, IKindleApplicationController appController)
		{
			this.secureStorage = secureStorage;
			this.appController = appController;
		}

		public void clearSecureStorage()
		{
			secureStorage.removeItemWithKey(LATEST_VERSION_KEY);
		}

		/// <summary>
		/// The stored version, or the running one when none is stored.
		/// </summary>
		public long getLatestKnownAppVersion()
		{
			long version;
			if (long.TryParse(secureStorage.getValue(LATEST_VERSION_KEY), out version))
			{
				return version;
			}
			return appController.getInternalVersionNumber();
		}

		public void processStartup()
		{
			long latest = getLatestKnownAppVersion();
			if (latest > appController.getInternalVersionNumber())
			{
				output.WriteLine("Software update: version " + latest + " is available.");
			}
		}

		public void processUpdateTodoItem(SoftwareUpdateTodoItem todoItem)
		{
			long version = todoItem.getSoftwareVersion();
			if (version > getLatestKnownAppVersion())
			{
				secureStorage.setValue(LATEST_VERSION_KEY, version.ToString());
			}
			if (version > appController.getInternalVersionNumber())
			{
				output.WriteLine("Software update: " + todoItem.getDescription() + ", version " + version + (todoItem.isForcedUpdate() ? " (required)" : "") + ".");
			}
		}
	}
}
