using com.amazon.foundation;

namespace com.amazon.foundation.Internal
{
    /**
     * This class executes a preset callback object at a later time as a sub
     * task.  It is optimized for reuse after initializing through force
     * with the desired callback.
     *
     * This class is not thread-safe.
     */

    public class CAsynchronousCallbackExecutor
    {
        /// <summary>
        /// A single kill callback is created once and reused for every execute, which lets
        /// onExecutionFinished unregister that same instance.
        /// </summary>
        public CAsynchronousCallbackExecutor()
        {
            requestKilledCallback = new RequestKilledCallback(this);
        }

        /**
        * This method is used to cancel an Asynchronous Action. It kills the action and
	    * calls the completion callback, with hasError true.
	    *
        *@hide
	    */

        public void cancel()
        {
            if (actionToExecute != null)
            {
                //Set error true so that hasError will return true if this is queried. Also,
                //There is an unwanted side effect that a running operation in our chain can
                //fall through without or generate an inappropriate error.
                error = true;
                actionToExecute.getKillEvent().unregister(requestKilledCallback);

                //Kill the current execution
                actionToExecute.kill();

                //Erase the action as it has been aborted and initialized to easily force in another command
                actionToExecute = null;
                callCompletionCallbackForCaller();
            }
        }
        
        /**
	    * This method is used to execute a asynchronous action and be notified when
	    * its done.
	    *
        *@hide
	    */

        public void execute(IAsynchronousCallback action, ICallback callback)
        {
            //Can't execute until previous one is killed
            stop();

            // A null action sets error and fires the completion callback at once without running
            // anything.
            error = (action == null);
            // The caller's callback is stored before the action starts, since the action may
            // finish and signal during execute().
            completionCallbackForCaller = callback;

            if (!error)
            {
                // Killing also raises the kill event, which calls onExecutionFinished through
                // requestKilledCallback.
                actionToExecute = action;

                //Set to exception if a registration exception is thrown as it would have been thrown
                //when registered from the caller itself.
                error = !actionToExecute.getKillEvent().register(requestKilledCallback);

                // If registration failed, the action is killed and dropped, and completion is
                // signalled directly because no kill event will arrive.
                if (!error)
                {
                    actionToExecute.execute();
                }
                else
                {
                    //If we couldn't register for the kill event. Go ahead and execute the finished cleanup.
                    actionToExecute.kill();
                    actionToExecute = null;

                    //Fake a signal.
                    callCompletionCallbackForCaller();
                }
            }
            else
            {
                callCompletionCallbackForCaller();
            }
        }

        /**
        * @hide
	    */
        public bool hasError()
        {
            return error;
        }

        /**
        * @hide
	    */
        public bool isRunning()
        {
            return (actionToExecute != null);
        }

        /**
        * @hide
	    */
        public void stop()
        {
            // Killing a running action fires its kill event, so the previous caller's completion
            // callback may run here.
            if (actionToExecute != null)
            {
                actionToExecute.kill();
                actionToExecute = null;
            }
        }

        /// <summary>
        /// The field is cleared before the call, so the completion callback runs at most once even
        /// if it starts another execute.
        /// </summary>
        private void callCompletionCallbackForCaller()
        {
            if (completionCallbackForCaller != null)
            {
                ICallback completionCallback = completionCallbackForCaller;
                completionCallbackForCaller = null;

                completionCallback.execute();
            }
        }

        /*
	    * Clean up internal data structure after execution finished and call any completion callback.
	    */
        private void onExecutionFinished()
        {
            // Error is reset first, so it stays false only when no action is attached.
            error = false;
            if (actionToExecute != null)
            {
                // Unregisters before hasError so that a later reuse of this executor does not get
                // a stale signal from this action.
                actionToExecute.getKillEvent().unregister(requestKilledCallback);
                error = actionToExecute.hasError();
                actionToExecute = null;
            }

            callCompletionCallbackForCaller();
        }


        //This class is used whenever the kill signal arrives
        private class RequestKilledCallback : ICallback
        {
            public RequestKilledCallback(CAsynchronousCallbackExecutor executor)
            {
                this.executor = executor;
            }
            private CAsynchronousCallbackExecutor executor;

            public void execute()
            {
                executor.onExecutionFinished();
            }
        }

        private IAsynchronousCallback actionToExecute;
        private ICallback completionCallbackForCaller;
        private bool error;
        private ICallback requestKilledCallback;
    }
}
