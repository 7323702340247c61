/*
 * Declares a parameterless event callback.
 */
namespace com.selvano.common.library.historizer
{
	public interface EventListener
	{
		void onEvent();
	}
}
