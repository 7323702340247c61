/*
 * Routes IImage notifications through a CallbackManager. register, unregister and isRegistered
 * pass straight to the manager, and notifyListeners wraps the image in a CallbackExecutor that the
 * manager runs for its registered callbacks. Without a manager argument a new
 * SimpleCallbackManager is used.
 */
using com.amazon.topaz.Internal.book;
namespace com.amazon.foundation.Internal {
	/// <summary>
	/// An IEventProvider that provides IImage events.
	/// </summary>
	public class ImageEventProvider : IImageEventProvider {

		private class CallbackExecutor : ICallbackExecutor {
			private IImage value;
			
			public CallbackExecutor(IImage value) {
				this.value = value;
			}
			
			/// <summary>
			/// The cast holds for callbacks added through register, which only accepts
			/// IImageCallback.
			/// </summary>
			public void executeCallback(object callback) {
				((IImageCallback) callback).execute(value);
			}
		}
		
		private CallbackManager manager;

		public ImageEventProvider() : this(new SimpleCallbackManager()) {
		}
		
		public ImageEventProvider(CallbackManager manager) {
			this.manager = manager;
		}
		
		public bool isRegistered(IImageCallback callback) {
			return manager.isRegistered(callback);
		}
		
		public void notifyListeners(IImage value) {
			manager.executeCallbacks(new ImageEventProvider.CallbackExecutor(value));
		}
		
		public bool register(IImageCallback callback) {
			return manager.register(callback);
		}
		
		public bool unregister(IImageCallback callback) {
			return manager.unregister(callback);
		}
	}
}
