/*
 * Keeps a load state and a from-cache flag for store models. Every update fires the change event,
 * and setting the state to LOADED also fires the finished event.
 */
using System.Linq;
using com.amazon.kcp.Internal.webservices;

namespace com.amazon.kcp.store.models.Internal
{
    public class CAsyncModel : WebServiceModel, IAsyncModel
    {
        /// <summary>
        /// Resets the model to its initial state
        /// </summary>
        public virtual void empty()
        {
            // Resetting notifies change listeners but never the finished event.
            state = IAsyncModelState.NONE;
            fromCache = false;
            changeEvent.notifyListeners();
        }

        public virtual IAsyncModelState getState()
        {
            return state;
        }

        public virtual bool hasResults()
        {
            // The base model always reports that it has no results.
            return false;
        }

        /// <summary>
        /// Return true if the models data is coming from a previous cached request
        /// </summary>
        public bool isFromCache()
        {
            return fromCache;
        }

        public void setIsFromCache(bool cached)
        {
            fromCache = cached;
            changeEvent.notifyListeners();
        }

        public void setState(IAsyncModelState newState)
        {
            state = newState;
            changeEvent.notifyListeners();
            // There is no check for an unchanged state, so setting LOADED a second time fires both
            // events again.
            if (state == IAsyncModelState.LOADED)
            {
                finishedEvent.notifyListeners();
            }
        }

        private IAsyncModelState state = IAsyncModelState.NONE;
        private bool fromCache;
    }
}
