using com.amazon.foundation;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.reader.models.Internal
{
	/// <summary>
	/// Event carrying a string, such as the link the user followed.
	/// </summary>
	public class StringEventProvider : IStringEventProvider
	{
		private readonly CallbackManager manager;

		public StringEventProvider() : this(new SimpleCallbackManager())
		{
		}

		public StringEventProvider(CallbackManager manager)
		{
			this.manager = manager;
		}

		public bool isRegistered(IStringCallback callback)
		{
			return manager.isRegistered(callback);
		}

		/// <summary>
		/// Calls every registered callback with value, on the calling thread.
		/// </summary>
		public void notifyListeners(string value)
		{
			manager.executeCallbacks(new CallbackExecutor(value));
		}

		public bool register(IStringCallback callback)
		{
			return manager.register(callback);
		}

		public bool unregister(IStringCallback callback)
		{
			return manager.unregister(callback);
		}

		private class CallbackExecutor : ICallbackExecutor
		{
			private readonly string value;

			public CallbackExecutor(string value)
			{
				this.value = value;
			}

			public void executeCallback(object callback)
			{
				((IStringCallback)callback).execute(value);
			}
		}
	}
}
