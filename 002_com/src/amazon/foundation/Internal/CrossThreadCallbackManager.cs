using System;
using com.amazon.system;
using com.amazon.foundation.util;
using com.amazon.winphone.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.foundation.Internal
{
    /**
     * This class manages a list of callback objects and provides mechanisms
     * for notifying callbacks.  Notification is sent on the UI thread if
     * executeCallbacks is not called on the UI thread and notifyOnUIThread
     * is true.
     * 
     * This class is thread-safe.
     */

    public class CrossThreadCallbackManager : CallbackManager
    {
        /// <summary>
        /// Supplies the UI thread check and the queue used to post work to that thread.
        /// </summary>
        private com.amazon.system.Utilities threadUtilities;

        /**
	     * If true, executeCallbacks calls will only be allowed on the UI thread.
	     */
        private volatile bool triggerOnUIThreadOnly;

        /**
         * If true and executeCallbacks is not called on the UI thread, the UI thread
         * will be used to notify callbacks.
         */
        private volatile bool notifyOnUIThread;

        /**
         * This is the actual CallbackManager that integrates thread
         * protection performed by this class.
         */
        private CallbackManager manager = new SimpleCallbackManager();

        /// <summary>
        /// Both flags start true, so by default executeCallbacks throws off the UI thread until
        /// setTriggerOnUIThreadOnly(false) is called.
        /// </summary>
        public CrossThreadCallbackManager(com.amazon.system.Utilities threadUtilities)
        {
            this.threadUtilities = threadUtilities;
            this.notifyOnUIThread = true;
            this.triggerOnUIThreadOnly = true;
        }

        /// <summary>
        /// Order matters: the UI-thread-only check runs first, so the re-post below is reached only
        /// when triggering off the UI thread is allowed.
        /// </summary>
        public void executeCallbacks(ICallbackExecutor executor)
        {
            bool onEventThread = threadUtilities.isEventThread();
            if (this.triggerOnUIThreadOnly && !onEventThread)
            {
                //Note: Not particularly efficient, but doesn't need to be globally
                throw new IllegalStateException();
            }

            //Kick to UI Thread if story is setup that way and doing now is wrong
            if (this.notifyOnUIThread && !onEventThread)
            {
                // The re-posted runnable calls this method again on the UI thread, where
                // onEventThread is true and the callbacks then run directly.
                threadUtilities.invokeLater(new ExecuteCallbacksRunnable(this, executor));
                return;
            }

            //We have the go ahead
            Object[] callbacks;
            // Only the snapshot is taken under the lock; callbacks run outside it, so they may
            // register or unregister without deadlocking or changing this pass.
            lock (manager)
            {
                callbacks = manager.getCallbacksArray();
            }

            //Call the callbacks
            for (int i = 0; i < callbacks.Length; i++)
            {
                executor.executeCallback(callbacks[i]);
            }
        }

        /// <summary>
        /// Not locked, unlike the other members that touch manager.
        /// </summary>
        public Object[] getCallbacksArray()
        {
            return manager.getCallbacksArray();
        }

        public bool isRegistered(Object callback)
        {
            bool result;
            lock (manager)
            {
                result = manager.isRegistered(callback);
            }
            return result;
        }

        /// <summary>
        /// The lock on manager serialises all changes to the callback list, since
        /// SimpleCallbackManager is not thread-safe.
        /// </summary>
        public bool register(Object callback)
        {
            bool result;
            lock (manager)
            {
                result = manager.register(callback);
            }
            return result;
        }

        public void setNotifyOnUIThread(bool value)
        {
            this.notifyOnUIThread = value;
        }

        public void setTriggerOnUIThreadOnly(bool value)
        {
            this.triggerOnUIThreadOnly = value;
        }



        public bool unregister(Object callback)
        {
            bool result;
            lock (manager)
            {
                result = manager.unregister(callback);
            }
            return result;
        }

        /**
         * This Runnable wraps an execute event so that is runs on the UI
         * thread instead of the current thread.
         */
        private class ExecuteCallbacksRunnable : Runnable
        {
            /// <summary>
            /// Holds the manager and executor until the UI thread runs this runnable.
            /// </summary>
            private CrossThreadCallbackManager callbackManager;
            private ICallbackExecutor executor;

            public ExecuteCallbacksRunnable(CrossThreadCallbackManager callbackManager, ICallbackExecutor executor)
            {
                this.callbackManager = callbackManager;
                this.executor = executor;
            }

            public void run()
            {
                this.callbackManager.executeCallbacks(this.executor);
            }
        }
    }
}
