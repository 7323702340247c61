/*
 * Keeps registered callbacks in an ArrayList in registration order, with no duplicates, and hands
 * each one to an ICallbackExecutor.
 */
using System;
using System.Collections;


namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// This class manages a list of callback objects and provides mechanisms
    /// for notifying callbacks.
    ///
    /// This class is not thread-safe.
    /// 
    /// @hide
    /// </summary>
    public class SimpleCallbackManager : CallbackManager
    {   
        public void executeCallbacks(ICallbackExecutor executor)
        {
            // Iterating over a copy means a callback that registers or unregisters during
            // notification cannot disturb this loop; such changes apply from the next call.
            Object[] allCallbacks = callbacks.ToArray();

            //Call the callbacks
            for (int i = 0; i < allCallbacks.Length; i++) {
                executor.executeCallback(allCallbacks[i]);
            }
        }

        public Object[] getCallbacksArray()
        {
            return callbacks.ToArray();
        }

        public bool isRegistered(Object callback)
        {
            return callbacks.Contains(callback);
        }

        public bool register(Object callback)
        {
            // Duplicate registration is refused and returns false, so each callback runs at most
            // once per notification.
            if (isRegistered(callback)) {
                return false;
            }

            callbacks.Add(callback);
            return true;
        }

        public bool unregister(Object callback)
        {
            // Membership uses the callbacks' Equals, so false means nothing was removed.
            if (!isRegistered(callback)) {
                return false;
            }

            callbacks.Remove(callback);
            return true;
        }

        private ArrayList callbacks = new ArrayList();
    }
}
