/*
 * Shared base for store controllers. Each list-style section method builds a command around the
 * application's web connector and runs it at once, while every page-showing method is left to
 * subclasses. Subclasses also supply the application controller through getApplicationController,
 * which the command-launching methods call on every request. The controller keeps a model factory
 * and the page last recorded through setCurrentPage.
 */
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.store.pages;
using com.amazon.system.drawing;

namespace com.amazon.kcp.store
{
    public abstract class AbstractStoreController : IStoreController, ISubAppController
    {

        /// <summary>
        /// Created once per controller and returned by getModelFactory, which subclasses may
        /// override to hand out a different factory.
        /// </summary>
        protected WebservicesModelFactory modelFactory = new WebservicesModelFactory();
        /// <summary>
        /// Written only through setCurrentPage, so it stays null until a page is recorded.
        /// </summary>
        protected IBasePage currentPage;

        protected AbstractStoreController()
        {
        }

        /// <summary>
        /// Called afresh on every show request, so each command gets the web connector current at
        /// that moment.
        /// </summary>
        protected abstract IKindleApplicationController getApplicationController();

        public IBasePage getCurrentPage()
        {
            return currentPage;
        }

        public virtual WebservicesModelFactory getModelFactory()
        {
            return modelFactory;
        }

        protected internal void setCurrentPage(IBasePage page)
        {
            currentPage = page;
        }

        public virtual void showBestSellers()
        {
            // The four list methods differ only in the integer passed to CListsCommand: 0 here, 1
            // in showTopSellers, 2 in showNewNoteworthy and 3 in showEditorsPicks.
            new CListsCommand((IStoreController)this, getApplicationController().getWebConnector(), 
                              0).execute();
        }

        public virtual void showBrowse()
        {
            new CGetBrowseNodesCommand((IStoreController) this, getApplicationController().getWebConnector()).execute();
        }

        public virtual void showEditorsPicks()
        {
            new CListsCommand((IStoreController)this, getApplicationController().getWebConnector(), 
                              3).execute();
        }

        public virtual void showNewNoteworthy()
        {
            new CListsCommand((IStoreController)this, getApplicationController().getWebConnector(), 
                              2).execute();
        }

        public virtual void showRecommended()
        {
            // When the user is not authenticated, no command is created and only an error is
            // logged, so the caller sees no page change and no exception.
            if (getApplicationController().getAuthenticationManager().isAuthenticated())
            {
                new RecommendCommand(getApplicationController().getAuthenticationManager(), (IStoreController)this, 
                                     getApplicationController().getWebConnector()).execute();
            }
            else
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "Cannot call recommendedForYou without being authenticated");
            }
        }

        public virtual void showTopSellers()
        {
            new CListsCommand((IStoreController)this, getApplicationController().getWebConnector(), 
                              1).execute();
        }

        public abstract IBuyResultsPage showAlreadyOwnPage(string asin, IBuyResultsModel model);

        public abstract ISearchPage showBrowseNodePage(CLoadMoreCommand command, CSearchModel model);

        public abstract IBrowsePage showBrowsePage(ICommand command, CBrowseModel model);

        public abstract IBrowsePage showBrowseSubcategoryPage(ICommand command, CBrowseModel model);

        /// <summary>
        /// Subclasses create and display the actual pages. Commands hold this controller as
        /// IStoreController and can call these methods, as CTryItemCommand does with
        /// showThankYouPage.
        /// </summary>
        public abstract IBasePage showCurrentPage();

        public abstract IReviewsPage showCustomerReviewsPage(CLoadMoreCommand command, CReviewsModel model,
                                                             IBookDetails kindleBookDetailModel);

        public abstract IBasePage showDefaultPage();

        public abstract void showDetailDescriptionPage(IBookDetails detail);

        public abstract void showDetailedReviewPage(IReviewInfo review, IBookDetails bookDetail);

        public abstract IDetailsPage showDetailPage(ICommand command, IDetailsModel model, Image cachedCover);

        public abstract void showDetailTopSecondaryPage(IBookDetails detail);

        public abstract ISearchPage showListPage(CLoadMoreCommand command, CSearchModel model);

        public abstract ISearchPage showSearchPage(CLoadMoreCommand command, CSearchModel model);

        public abstract ISearchPage showSimilaritiesPage(CLoadMoreCommand command, CSearchModel model);

        public abstract IStorefrontPage showStorefrontPage();

        public abstract IBuyResultsPage showThankYouPage(string asin, int purchaseType, IBuyResultsModel model);

        public abstract IBuyResultsPage showUnBuyPage(string asin, IBuyResultsModel model);
    }
}
