/*
 * Declares a single action for an item that moves the reader to its own location.
 */
namespace com.amazon.kcp.reader.models
{
	public interface IGoto
	{
		void gotoLocation();
	}
}
