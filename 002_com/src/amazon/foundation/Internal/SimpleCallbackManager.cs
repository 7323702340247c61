/*
 * Keeps an ordered list of callback objects and runs an executor over them. Unregistering while a
 * notification pass is running only nulls the slot, so the loop's indices stay valid. The pass
 * skips null slots and purges them afterwards. A cached array copy of the list is rebuilt on
 * demand and dropped by every register or successful unregister.
 */
using com.selvano.common.log;
using System.Collections.Generic;
namespace com.amazon.foundation.Internal
{
	internal sealed class SimpleCallbackManager : CallbackManager
	{
		private object[] callbacksArray;
		private bool notifying;
		private List<object> callbacks = new List<object>();
		public void executeCallbacks(ICallbackExecutor executor)
		{
			// A nested call made from inside a callback is refused with an assert log instead of
			// running.
			if (this.notifying)
			{
				Log.logAssert(!this.notifying, "Notifying the same objects multiple times");
				return;
			}
			this.notifying = true;
			// Callbacks registered during the pass land past this count, so they are not run until
			// the next pass.
			int count = this.callbacks.Count;
			try
			{
			for (int i = 0; i < count; i++)
			{
				object obj = this.callbacks[i];
				if (obj != null)
				{
					executor.executeCallback(obj);
				}
			}
			}
			finally
			{
			this.notifying = false;
			// Walks backwards so each RemoveAt leaves the indices still to be checked unchanged.
			for (int i = count - 1; i >= 0; i--)
			{
				if (this.callbacks[i] == null)
				{
					this.callbacks.RemoveAt(i);
				}
			}
			}
		}
		public object[] getCallbacksArray()
		{
			if (this.callbacksArray == null)
			{
				this.callbacksArray = new object[this.callbacks.Count];
				for (int i = 0; i < this.callbacksArray.Length; i++)
				{
					this.callbacksArray[i] = this.callbacks[i];
				}
			}
			return this.callbacksArray;
		}
		private int getRegisteredCallbackIndex(object callback)
		{
			if (callback != null)
			{
				int count = this.callbacks.Count;
				for (int i = 0; i < count; i++)
				{
					// Compares by reference. If the same object was registered more than once, the
					// first match wins, so unregister removes one copy at a time.
					if (this.callbacks[i] == callback)
					{
						return i;
					}
				}
			}
			return -1;
		}
		public bool isRegistered(object callback)
		{
			if (callback != null)
			{
				return this.getRegisteredCallbackIndex(callback) != -1;
			}
			Log.log(Log.ERROR, "Can't check a Null callback is registered!");
			return false;
		}
		public bool register(object callback)
		{
			if (callback != null)
			{
				this.callbacksArray = null;
				this.callbacks.Add(callback);
				return true;
			}
			Log.log(Log.ERROR, "Can't register a Null callback !");
			return false;
		}
		public bool unregister(object callback)
		{
			int registeredCallbackIndex = this.getRegisteredCallbackIndex(callback);
			if (callback != null)
			{
				if (registeredCallbackIndex != -1)
				{
					this.callbacksArray = null;
					if (this.notifying)
					{
						this.callbacks[registeredCallbackIndex] = null;
					}
					else
					{
						this.callbacks.RemoveAt(registeredCallbackIndex);
					}
					return true;
				}
				Log.log(Log.ERROR, "can't unregister a callback because it was never registered");
			}
			else
			{
				Log.log(Log.ERROR, "Can't check a Null callback is registered!");
			}
			return false;
		}
	}
}
