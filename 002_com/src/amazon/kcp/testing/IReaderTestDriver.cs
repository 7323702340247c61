/*
 * Drives a scripted reader run: the next action code with its delay, font size and jump target,
 * plus flags and a stop call.
 */
namespace com.amazon.kcp.testing
{
	public interface IReaderTestDriver
	{
		bool exitAfterLastPage();
		
		int getAction();
		
		int getActionDelay();
		
		int getFontSize();
		
		int getJumpTarget();
		
		void next();
		
		bool runningTests();
		
		void stopTests();
	}
}
