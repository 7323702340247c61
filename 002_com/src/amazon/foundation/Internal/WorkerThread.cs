using com.amazon.winphone.util;
namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// Runnable that invokes a given callback when it is run.
    /// </summary>
    public class WorkerThread : Runnable
    {
        /// <summary>
        /// The callback runs on whichever thread calls run, once for each call.
        /// </summary>
        public WorkerThread(RunnableThreadCallback runThread)
        {
            this.runThread = runThread;
        }

        /// <summary>
        /// Invokes the callback given to the constructor.
        /// </summary>
        public void run()
        {
            runThread.Invoke();
        }

        private RunnableThreadCallback runThread;
    }
}
