/*
 * Extends the base page with three model update events: update, failed and finished.
 */
using com.amazon.kcp.application;
using com.amazon.foundation;

namespace com.amazon.kcp.store.pages
{
	public interface IAsyncPage : IBasePage
	{
		IEventProvider getUpdateModelEvent();
		
		IEventProvider getUpdateModelFailedEvent();
		
		IEventProvider getUpdateModelFinishedEvent();
	}
}
