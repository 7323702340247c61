/*
 * Notifies registered download-item callbacks by wrapping the item in an executor, which the
 * callback manager runs against its registered callbacks. Registration, lookup and removal go
 * straight to the manager. The parameterless constructor supplies a SimpleCallbackManager.
 */
using com.amazon.kcp.library.models;

namespace com.amazon.foundation.Internal
{
	
	public class DownloadBookItemEventProvider : IDownloadBookItemEventProvider
	{
		private class executeValueCallback : ICallbackExecutor
		{
			private IDownloadBookItem value;
			public executeValueCallback(IDownloadBookItem value)
			{
				this.value = value;
			}
			/// <summary>
			/// Receives a callback from the manager and hands it the stored item; the cast fails
			/// for callbacks of any other type.
			/// </summary>
			public virtual void  executeCallback(object callback)
			{
				((IDownloadBookItemCallback) callback).execute(value);
			}
		}
		private CallbackManager manager;
		
		public DownloadBookItemEventProvider():this(new SimpleCallbackManager())
		{
		}
		
		public DownloadBookItemEventProvider(CallbackManager manager)
		{
			this.manager = manager;
		}
		
		public virtual bool isRegistered(IDownloadBookItemCallback callback)
		{
			return manager.isRegistered(callback);
		}
		public virtual void  notifyListeners(IDownloadBookItem value)
		{
			manager.executeCallbacks(new executeValueCallback(value));
		}
		public virtual bool register(IDownloadBookItemCallback callback)
		{
			return manager.register(callback);
		}
		public virtual bool unregister(IDownloadBookItemCallback callback)
		{
			return manager.unregister(callback);
		}
	}
}
