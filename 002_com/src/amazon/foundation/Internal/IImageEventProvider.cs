namespace com.amazon.foundation.Internal
{
	/// <summary>
	/// This "interface" should be implemented by classes which provide
	/// an event that is fired with a Image argument. The attribute tags
	/// are used as an additional indicator of how the callback method in the
	/// interface should be called.
	/// 
	/// @category EventCallback
	/// </summary>
	public interface IImageEventProvider
	{
		/// <summary>
		/// @hide
		/// </summary>
		bool isRegistered(IImageCallback callback);

		/// <summary>
		/// @hide
		/// </summary>
		bool register(IImageCallback callback);

		/// <summary>
		/// @hide
		/// </summary>
		bool unregister(IImageCallback callback);
	}
}
