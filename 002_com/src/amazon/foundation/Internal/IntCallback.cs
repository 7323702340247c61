/*
 * Fixes GenericCallback to int values so it can serve as IIntCallback.
 */
namespace com.amazon.foundation.Internal
{
	
	public class IntCallback : GenericCallback<int>, IIntCallback
	{
		public IntCallback(EventProviderCallback<int> callback):base(callback)
		{
		}
	}
}
