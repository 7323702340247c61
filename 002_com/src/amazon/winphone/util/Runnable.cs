/*
 * Declares a parameterless unit of work run through run.
 */
namespace com.amazon.winphone.util
{
	public interface Runnable
	{
		void run();
	}
}
