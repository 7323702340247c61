/*
 * Two delegate shapes for event callbacks, one taking a typed argument.
 */
namespace com.amazon.foundation.Internal
{
	public delegate void EventProviderCallback();
    public delegate void EventProviderCallback<T>(T t);
}
