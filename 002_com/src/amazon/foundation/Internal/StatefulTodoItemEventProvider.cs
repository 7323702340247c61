/*
 * Passes StatefulTodoItemWrapper values to registered IStatefulTodoItemCallback objects, leaving
 * registration and dispatch to a CallbackManager, which is a SimpleCallbackManager unless one is
 * supplied.
 */
using com.amazon.kcp.application.models.Internal;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation;

namespace com.amazon.foundation.Internal
{
	public class StatefulTodoItemEventProvider : IStatefulTodoItemEventProvider
	{
		private CallbackManager manager;

		public StatefulTodoItemEventProvider() : this(new SimpleCallbackManager())
		{
		}
		public StatefulTodoItemEventProvider(CallbackManager manager)
		{
			this.manager = manager;
		}
		public bool isRegistered(IStatefulTodoItemCallback callback)
		{
			return this.manager.isRegistered(callback);
		}
		public void notifyListeners(StatefulTodoItemWrapper value)
		{
			// One executor carries the value, so every callback it is used on receives the same
			// wrapper object.
			this.manager.executeCallbacks(new StatefulTodoItemEventProvider.ExecuteCallback(value));
		}
		public bool register(IStatefulTodoItemCallback callback)
		{
			return this.manager.register(callback);
		}
		public bool unregister(IStatefulTodoItemCallback callback)
		{
			return this.manager.unregister(callback);
		}
		private class ExecuteCallback : ICallbackExecutor
		{
			private StatefulTodoItemWrapper value;

			public ExecuteCallback(StatefulTodoItemWrapper value)
			{
				this.value = value;
			}
			/// <summary>
			/// The cast is unchecked, so an object in the manager that is not an
			/// IStatefulTodoItemCallback makes this throw InvalidCastException.
			/// </summary>
			public void executeCallback(object callback)
			{
				((IStatefulTodoItemCallback)callback).execute(this.value);
			}
		}
	}
}
