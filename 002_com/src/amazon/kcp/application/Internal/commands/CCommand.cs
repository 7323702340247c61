/*
 * Base for commands that adds an idle event and an executor to the asynchronous callback; kill
 * here only fires the kill event, and subclasses fire the idle event through notifyIdleEvent.
 */
using com.amazon.kcp.application.models;
using com.amazon.foundation;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.application.Internal.commands
{
	public abstract class CCommand:CAsynchronousCallback, ICommand
	{
		public virtual IEventProvider getIdleEvent()
		{
			return idleEvent;
		}
		
		protected internal CAsynchronousCallbackExecutor executor = new CAsynchronousCallbackExecutor();
		private EventProvider idleEvent = new EventProvider();
		
		protected CCommand():base()
		{
		}
		
		public abstract override void execute();
		
		public override void kill()
		{
			notifyKillEvent();
		}
		
		protected internal void notifyIdleEvent()
		{
			idleEvent.notifyListeners();
		}
	}//Class
}//Namespace
