using com.amazon.winphone.util;

namespace com.amazon.foundation.Internal
{
	/// <summary>
	/// The RunnableThreadCallback delegate represents methods
	/// that are invoked on a callback thread such as the UI thread.  Methods
	/// matching this delegate are documented as existing
	/// on the callback thread.
	/// 
	/// @category EventCallback
	/// </summary>
    public delegate void RunnableThreadCallback();
}
