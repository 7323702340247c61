using System;

namespace com.amazon.foundation.Internal
{
	/// This "interface" should be implemented by classes which provide
	/// an event that is fired with a Object argument. The attribute tags
	/// are used as an additional indicator of how the callback method in the
	/// interface should be called.
	/// 	<para>
	/// @category EventCallback
	/// </para>
	public interface IObjectEventProvider
	{
		/// @hide
		bool isRegistered(IObjectCallback callback);

		/// @hide
		bool register(IObjectCallback callback);

		/// @hide
		bool unregister(IObjectCallback callback);
	}
}
