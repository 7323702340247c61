/*
 * Broadcasts an object to registered IObjectCallback listeners. register, unregister and
 * isRegistered pass straight to a CallbackManager. notifyListeners wraps the object in a
 * CallbackExecutor, which the manager runs for each registered callback, handing that object to
 * the callback's execute.
 */
namespace com.amazon.foundation.Internal {
	
	public class ObjectEventProvider : IObjectEventProvider {
		private CallbackManager callbackManager;

		/// <summary>
		/// With no manager given, a SimpleCallbackManager is used.
		/// </summary>
		public ObjectEventProvider() : this(new SimpleCallbackManager()) {
		}

		public ObjectEventProvider(CallbackManager manager) {
			callbackManager = manager;
		}

		public bool isRegistered(IObjectCallback callback) {
			return callbackManager.isRegistered(callback);
		}

		public void notifyListeners(object o) {
			callbackManager.executeCallbacks(new CallbackExecutor(o));
		}

		public bool register(IObjectCallback callback) {
			return callbackManager.register(callback);
		}

		public bool unregister(IObjectCallback callback) {
			return callbackManager.unregister(callback);
		}

		private class CallbackExecutor : ICallbackExecutor {
			private object o;

			public CallbackExecutor(object o) {
				this.o = o;
			}

			/// <summary>
			/// The cast throws InvalidCastException for any callback that is not an
			/// IObjectCallback.
			/// </summary>
			public void executeCallback(object callback) {
				((IObjectCallback)callback).execute(o);
			}
		}
	}
}
