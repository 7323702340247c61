/*
 * Declares the shared shape of asynchronous store models: change and finished events, a state
 * object and a check for results.
 */
using com.amazon.foundation;

namespace com.amazon.kcp.store.models
{
	public interface IAsyncModel
	{
		IEventProvider getChangeEvent();
		
		IEventProvider getFinishedEvent();

		IAsyncModelState getState();
		
		bool hasResults();
	}
}
