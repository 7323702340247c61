/*
 * Callback contract whose execute method receives one untyped object argument.
 */
namespace com.amazon.foundation.Internal
{
	/// @category EventCallback
	public interface IObjectCallback
	{
		void execute(object o);
	}
}
