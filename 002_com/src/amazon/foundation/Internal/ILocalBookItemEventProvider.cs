using com.amazon.kcp.library.models;

namespace com.amazon.foundation.Internal
{
	/**
	 * This "interface" should be implemented by classes which provide
	 * an event that is fired with a LocalBookItem argument. The attribute tags
	 * are used as an additional indicator of how the callback method in the
	 * interface should be called.
	 * 
	 * @category EventCallback
	 */
	public interface ILocalBookItemEventProvider
	{
		/**
		 * @hide
		 */
		bool isRegistered(ILocalBookItemCallback callback);

		/**
		 * @hide
		 */
		bool register(ILocalBookItemCallback callback);

		/**
		 * @hide
		 */
		bool unregister(ILocalBookItemCallback callback);
	}
}
