/*
 * Base for asynchronous callbacks that keeps an error flag, set by subclasses through setError,
 * and a kill event whose listeners fire on notifyKillEvent; execute and kill stay abstract.
 */
namespace com.amazon.foundation.Internal
{
	public abstract class CAsynchronousCallback : IAsynchronousCallback, ICallback
	{
		protected CAsynchronousCallback() : base()
		{
		}
		
		public IEventProvider getKillEvent()
		{
			return killEvent;
		}
		
		public bool hasError()
		{
			return error;
		}
		
		public abstract void execute();
		
		public abstract void kill();
		
		protected void notifyKillEvent()
		{
			killEvent.notifyListeners();
		}
		
		protected void setError(bool error)
		{
			this.error = error;
		}
		
		private bool error;
		private EventProvider killEvent = new EventProvider();
	}


}
