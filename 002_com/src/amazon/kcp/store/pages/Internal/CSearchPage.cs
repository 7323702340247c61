/*
 * Drives a store results page, turning user actions into store commands that are built with the
 * application controller's store and web connector and run immediately. Paging and cover state are
 * read from the CSearchModel behind the async base page. loadMore raises the result list's awaited
 * count by up to ten items, moves to the next page number, then picks a command from the model's
 * type code. downloadCovers gathers every result whose cover is not ready into one download
 * command. canLoadMore and hasSubcategory only read the model.
 */
using System;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.store.models;
using com.amazon.kcp.store.models.Internal;
using com.amazon.system.drawing;
using com.selvano.common.log;

namespace com.amazon.kcp.store.pages.Internal
{
    public class CSearchPage : CAsyncPage, ISearchPage
    {
        /// <summary>
        /// Model type codes compared with getModel().getModelType(); loadMore maps each code to a
        /// command, and hasSubcategory tests for code 7.
        /// </summary>
        private const int BROWSE_ITEMS_SEARCH_RESULTS = 0;

        private const int BROWSE_ITEMS_SIMILARITIES = 1;

        private const int BROWSE_ITEMS_CUSTOMER_EXCLUDES_LIST = 2;

        private const int BROWSE_ITEMS_WANT_TO_READ = 3;

        private const int BROWSE_ITEMS_IS_READING_LIST = 4;

        private const int BROWSE_ITEMS_INCLUDING_PURCHASED = 5;

        private const int BROWSE_ITEMS_TOP_RECOMMENDATIONS = 6;

        private const int BROWSE_ITEMS_BROWSE_NODES = 7;

        private const int BROWSE_ITEMS_BROWSE_ITEMS = 8;

        /// <summary>
        /// Upper bound on how many extra items a single loadMore call asks for.
        /// </summary>
        private const int MAX_ITEM_COUNT = 10;

        /// <summary>
        /// Cover state that marks a result whose cover still has to be fetched; downloadCovers
        /// queues only results in this state.
        /// </summary>
        private const int COVER_STATE_NOT_READY = 0;

        public CSearchPage(IKindleApplicationController appController, CSearchModel model,
                           ImageFactory imageFactory_0) : base(appController, model)
        {
            imageFactory = imageFactory_0;
        }

        public virtual void browseSubcategory()
        {
            // The node request is built from the model's current search term and view title, not
            // from any argument.
            new CGetBrowseNodesCommand(applicationController.kindleStore(), applicationController.getWebConnector(),
                                       getModel().getSearchTerm(), getModel().getViewTitle()).execute();
        }

        public virtual bool canLoadMore()
        {
            // True while the server-side total exceeds what has arrived; for example 25 total and
            // 20 received gives true, and 20 and 20 gives false.
            return getModel().getTotalItems() > getModel().getTotalReceived();
        }

        public virtual void downloadCovers(Dimension maxDimension)
        {
            // With no model, no command is built or executed.
            if (getModel() != null)
            {
                // All pending covers are added to this one command, so a single execute fetches
                // them together; it is executed even when no book was added.
                CDownloadCoversCommand downloadCommand = new CDownloadCoversCommand(applicationController.getWebConnector(),
                                                                                    new CImageBuilder(imageFactory),
                                                                                    applicationController.
                                                                                        getDelayedCallbackFactory(),
                                                                                    maxDimension);
                for (int i = 0; i < getModel().getResultList().getCount(); i++)
                {
                    // The cast expects every result entry to be a BookDetails; any other type
                    // throws InvalidCastException.
                    BookDetails bookDetails = (BookDetails) getModel().getResultList().get(i);
                    if (bookDetails.getCoverState() == COVER_STATE_NOT_READY)
                    {
                        downloadCommand.addBookDetailsCoversToDownload(bookDetails);
                    }
                }
                downloadCommand.execute();
            }
        }

        public virtual CSearchModel getModel()
        {
            // The base class holds the model as its async model, and the constructor passes a
            // CSearchModel, so this cast recovers that type.
            return (CSearchModel) getAsyncModel();
        }

        public virtual bool hasSubcategory()
        {
            return getModel().getModelType() == BROWSE_ITEMS_BROWSE_NODES;
        }

        public virtual void loadMore()
        {
            // The gap is measured against the list's current count, not getTotalReceived; for
            // example total 37 with 20 listed gives 17, capped to 10, so the awaited count becomes
            // 30.
            int extraItemsToLoad = getModel().getTotalItems() - getModel().getResultList().getCount();
            if (extraItemsToLoad > MAX_ITEM_COUNT)
            {
                extraItemsToLoad = MAX_ITEM_COUNT;
            }
            getModel().getResultList().setAwaitedCount(getModel().getResultList().getCount() + extraItemsToLoad);
            // The page number is advanced before the command is built, so the command works from
            // the new page.
            getModel().setPageNumber(getModel().getPageNumber() + 1);
            CCommand commandToExecute;
            switch (getModel().getModelType())
            {
                case BROWSE_ITEMS_SEARCH_RESULTS:
                    commandToExecute = new CSearchCommand(applicationController.kindleStore(),
                                                          applicationController.getWebConnector(), getModel(), this);
                    break;

                case BROWSE_ITEMS_SIMILARITIES:
                    commandToExecute = new CSimsCommand(applicationController.kindleStore(),
                                                        applicationController.getWebConnector(), getModel(), this);
                    break;

                // The three list codes, and code 5 below, all use CListsCommand; the model's type
                // tells the lists apart.
                case BROWSE_ITEMS_CUSTOMER_EXCLUDES_LIST:
                case BROWSE_ITEMS_WANT_TO_READ:
                case BROWSE_ITEMS_IS_READING_LIST:
                    commandToExecute = new CListsCommand(applicationController.kindleStore(),
                                                         applicationController.getWebConnector(), getModel(), this);
                    break;

                case BROWSE_ITEMS_INCLUDING_PURCHASED:
                    commandToExecute = new CListsCommand(applicationController.kindleStore(),
                                                         applicationController.getWebConnector(), getModel(), this);
                    break;

                // Recommendations are the only case that also needs the authentication manager.
                case BROWSE_ITEMS_TOP_RECOMMENDATIONS:
                    commandToExecute = new RecommendCommand(applicationController.getAuthenticationManager(),
                                                            applicationController.kindleStore(),
                                                            applicationController.getWebConnector(), getModel(), this);
                    break;

                // Node and item browsing share one command.
                case BROWSE_ITEMS_BROWSE_NODES:
                case BROWSE_ITEMS_BROWSE_ITEMS:
                    commandToExecute = new CBrowseNodeCommand(applicationController.kindleStore(),
                                                              applicationController.getWebConnector(), getModel(),
                                                              this);
                    break;

                // An unknown code logs an error and runs nothing, but the awaited count and page
                // number have already been changed above.
                default:
                    commandToExecute = null;
                    Log.log(Log.ERROR, "Unknown command type");
                    break;
            }
            if (commandToExecute != null)
            {
                commandToExecute.execute();
            }
        }

        public virtual void openDetailPage(IBookInfo bookInfo, Image cachedCover)
        {
            CDetailCommand command = new CDetailCommand(applicationController.kindleStore(),
                                                        applicationController.getWebConnector(), bookInfo,
                                                        cachedCover);
            command.execute();
        }

        public virtual void search(String searchTerm)
        {
            // Builds a fresh search from the term alone, unlike the CSearchCommand in loadMore,
            // which continues with this page's model.
            CSearchCommand searchCommand = new CSearchCommand(applicationController.kindleStore(),
                                                              applicationController.getWebConnector(),
                                                              searchTerm);
            searchCommand.execute();
        }

        private ImageFactory imageFactory;
    }
}
