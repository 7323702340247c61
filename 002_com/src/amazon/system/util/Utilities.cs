/*
 * Runs a Runnable through invokeAndWait or invokeLater.
 */
using com.amazon.winphone.util;

namespace com.amazon.system.util
{
	public interface Utilities
	{
		void invokeAndWait(Runnable runnable);

		void invokeLater(Runnable runnable);
	}
}
