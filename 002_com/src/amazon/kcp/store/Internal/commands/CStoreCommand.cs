/*
 * Template for store commands that load a model and show it on a page. execute asks the subclass
 * to build its model, then uses either the stored page or a new one from showPage. It then
 * finishes at once, or it sets the model to LOADING and calls launchWebRequest. A private callback
 * routes the request's completion to onRequestFinished, which sets the model to ERROR or LOADED.
 * The second constructor marks the command as reusing an existing page and model.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
namespace com.amazon.kcp.store.Internal.commands
{

    /// <summary>
    /// Command that loads Store data, and displays Store pages, such as search, browse, newsstand, similarities
    /// </summary>
    public abstract class CStoreCommand : CLoadMoreCommand
    {
        /// <summary>
        /// True only when the command was built with an existing page; it decides both the page
        /// source and whether cached results are reloaded.
        /// </summary>
        private bool _isReusingModel;
        private IBasePage existingPage;
        /// <summary>
        /// Created once per command, and subclasses pass it to the executor so that completion
        /// calls onRequestFinished.
        /// </summary>
        protected ICallback requestFinishedCallback;
        /// <summary>
        /// Taken from the page in execute; null before that, or when there is no page.
        /// </summary>
        private IStatusTracker statusTracker;
        protected IStoreController storeController;
        public CStoreCommand(IStoreController storeController)
        {
            this.storeController = storeController;
            this._isReusingModel = false;
            this.requestFinishedCallback = new CStoreCommand.RequestFinishedCallback(this);
        }

        public CStoreCommand(IStoreController storeController, IBasePage existingPage)
            : this(storeController)
        {
            this._isReusingModel = true;
            this.existingPage = existingPage;
        }

        protected abstract void buildResultsPageModel();

        public override void execute()
        {
            // The error flag is cleared first so that a repeated execute does not keep a stale
            // error.
            this.setError(false);
            this.buildResultsPageModel();
            if (this.getModel() == null)
            {
                this.setError(true);
                this.notifyIdleEvent();
                return;
            }
            // A reusing command never calls showPage and takes the stored page, which may be null;
            // then no status tracker is set.
            IBasePage page = this.isReusingModel() ? this.existingPage : this.showPage();
            if (page != null)
            {
                page.connectToCommand(this);
                this.statusTracker = page.getStatusTracker();
            }
            // A model that is already LOADING ends this command without starting a second request.
            if (this.getModel().getState() == IAsyncModelState.LOADING)
            {
                this.kill();
                return;
            }
            // Cached results end a fresh command at once. A reusing command still sends a request
            // even when results exist.
            if (this.getModel().hasResults() && !this._isReusingModel)
            {
                this.getModel().setState(IAsyncModelState.LOADED);
                this.kill();
                return;
            }
            // The state is set before launchWebRequest, so subclasses start their request with the
            // model already LOADING.
            this.getModel().setState(IAsyncModelState.LOADING);
            this.launchWebRequest();
        }
        protected abstract CAsyncModel getModel();
        public IStatusTracker getStatusTracker()
        {
            return this.statusTracker;
        }

        public override bool isReusingModel()
        {
            return this._isReusingModel;
        }

        protected abstract void launchWebRequest();
        protected virtual void onRequestFinished()
        {
            // An executor error marks the model ERROR and ends with idle and kill events.
            // Otherwise the model becomes LOADED and the command is killed.
            if (this.executor.hasError())
            {
                this.getModel().setState(IAsyncModelState.ERROR);
                this.setError(true);
                this.notifyIdleEvent();
                this.notifyKillEvent();
                return;
            }
            this.getModel().setState(IAsyncModelState.LOADED);
            this.kill();
        }

        protected abstract IBasePage showPage();
        private class RequestFinishedCallback : ICallback
        {
            private CStoreCommand command;
            public RequestFinishedCallback(CStoreCommand command)
            {
                this.command = command;
            }
            public void execute()
            {
                this.command.onRequestFinished();
            }
        }
    }
}
