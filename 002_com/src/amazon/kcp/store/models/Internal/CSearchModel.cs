/*
 * Holds the state of one paged store listing: the result list, search term, view title, page
 * number and size, running totals and the model type. Every setter except setModelType and
 * setPageSize fires the inherited change event. The constructors wire the result list's own events
 * back into this model: a change to the list fires the same change event through
 * ListModifiedCallback, and a per-item update is passed on with its index to updateEvent through
 * IntCallBack. empty() resets everything except the model type and browse model, then calls the
 * base class.
 */
namespace com.amazon.kcp.store.models.Internal {
    public class CSearchModel : CAsyncModel, ISearchModel {
        /// <summary>
        /// Model types, the values of ISearchModelConstants.
        /// </summary>
        public enum ModelType {
            Search = ISearchModelConstants.enumSearch,
            Similar = ISearchModelConstants.enumSimilarities,
            BestSellers = ISearchModelConstants.enumBestSellers,
            TopSellers = ISearchModelConstants.enumTopSellers,
            NewNoteworthy = ISearchModelConstants.enumNewNoteworthy,
            EditorsPicks = ISearchModelConstants.enumEditorsPicks,
            RecommendedForYou = ISearchModelConstants.enumRecommendedForYou,
            BrowseANode = ISearchModelConstants.enumBrowseANode,
            BrowseSubcategory = ISearchModelConstants.enumBrowseSubcategory
        }

        /// <summary>
        /// Set only by the constructor that takes a browse model. getTotalBooks reads its count
        /// from here, so on a model built with the parameterless constructor this is null and that
        /// call throws NullReferenceException.
        /// </summary>
        private CBrowseModel browseModel;
        private com.amazon.foundation.ICallback listCallback;
        /// <summary>
        /// Holds a ModelType value as a plain int. Both constructors leave it at 0, and empty()
        /// never resets it.
        /// </summary>
        private int modelType;
        private int pageNumber;
        private int pageSize;
        private com.amazon.kcp.Internal.webservices.WebServiceObjectList resultList;
        private string searchTerm;
        private int totalItems;
        private int totalPages;
        /// <summary>
        /// Running count that setTotalReceived adds to rather than replaces. Only empty() sets it
        /// back to zero.
        /// </summary>
        private int totalReceived;
        /// <summary>
        /// Re-raises the result list's per-item updated event with the same item index, through
        /// IntCallBack.
        /// </summary>
        private com.amazon.foundation.Internal.IntEventProvider updateEvent;
        private com.amazon.foundation.IIntCallback updateItemCallback;
        private string viewTitle;

        public CSearchModel() {
            this.resultList = new com.amazon.kcp.Internal.webservices.WebServiceObjectList();
            this.updateEvent = new com.amazon.foundation.Internal.IntEventProvider();
            this.listCallback = new CSearchModel.ListModifiedCallback(this);
            this.updateItemCallback = new CSearchModel.IntCallBack(this);
            // Any change to the list becomes this model's change event, so listeners of the model
            // need not also watch the list.
            this.resultList.getChangeEvent().register(this.listCallback);
            this.resultList.getUpdatedEvent().register(this.updateItemCallback);
            // Sets the starting state: page 1, page size 10 and zero totals.
            this.empty();
        }

        public CSearchModel(CBrowseModel browseModel) : base() {
            this.resultList = new com.amazon.kcp.Internal.webservices.WebServiceObjectList();
            this.updateEvent = new com.amazon.foundation.Internal.IntEventProvider();
            // modelType is set to 0 explicitly here. The other constructor leaves the field's
            // default, which is also 0.
            this.modelType = 0;
            this.browseModel = browseModel;
            this.listCallback = new CSearchModel.ListModifiedCallback(this);
            this.updateItemCallback = new CSearchModel.IntCallBack(this);
            this.resultList.getChangeEvent().register(this.listCallback);
            this.resultList.getUpdatedEvent().register(this.updateItemCallback);
            this.empty();
        }

        /// <summary>
        /// Clears the results and resets paging to page 1 of size 10 with zero totals. modelType
        /// and browseModel are kept, and base.empty() runs last.
        /// </summary>
        public override void empty() {
            this.resultList.empty();
            this.searchTerm = null;
            this.viewTitle = null;
            this.pageSize = 10;
            this.pageNumber = 1;
            this.totalItems = 0;
            this.totalPages = 0;
            this.totalReceived = 0;
            base.empty();
        }

        public int getModelType() {
            return this.modelType;
        }

        public int getPageNumber() {
            return this.pageNumber;
        }

        public int getPageSize() {
            return this.pageSize;
        }

        public com.amazon.kcp.Internal.webservices.WebServiceObjectList getResultList() {
            return this.resultList;
        }

        /// <summary>
        /// Unlike getResultList, this fires the model's change event before returning the same
        /// list.
        /// </summary>
        public com.amazon.kcp.Internal.webservices.WebServiceObjectList getResultListToAdd() {
            this.changeEvent.notifyListeners();
            return this.resultList;
        }

        public string getSearchTerm() {
            return this.searchTerm;
        }

        /// <summary>
        /// Needs the constructor that takes a browse model; otherwise browseModel is null.
        /// </summary>
        public int getTotalBooks() {
            return this.browseModel.getTotalBooksCount();
        }

        public int getTotalItems() {
            return this.totalItems;
        }

        public int getTotalPages() {
            return this.totalPages;
        }

        public int getTotalReceived() {
            return this.totalReceived;
        }

        public com.amazon.foundation.IIntEventProvider getUpdateEvent() {
            return this.updateEvent;
        }

        public string getViewTitle() {
            return this.viewTitle;
        }

        /// <summary>
        /// True when the result list holds at least one item.
        /// </summary>
        public override bool hasResults() {
            return !(this.resultList.getCount() == 0);
        }

        public void listModified() {
            this.changeEvent.notifyListeners();
        }

        /// <summary>
        /// Unlike most setters, this does not fire the change event.
        /// </summary>
        public void setModelType(int type) {
            this.modelType = type;
        }

        public void setPageNumber(int pageNumber) {
            this.pageNumber = pageNumber;
            this.changeEvent.notifyListeners();
        }

        /// <summary>
        /// No change event is fired here either.
        /// </summary>
        public void setPageSize(int pageSize) {
            this.pageSize = pageSize;
        }

        public void setSearchTerm(string searchTerm) {
            this.searchTerm = searchTerm;
            this.changeEvent.notifyListeners();
        }

        public void setTotalItems(int total) {
            this.totalItems = total;
            this.changeEvent.notifyListeners();
        }

        public void setTotalPages(int total) {
            this.totalPages = total;
            this.changeEvent.notifyListeners();
        }

        /// <summary>
        /// Adds to the running total instead of replacing it. For example, setTotalReceived(10)
        /// followed by setTotalReceived(10) makes getTotalReceived return 20, until empty() resets
        /// it.
        /// </summary>
        public void setTotalReceived(int total) {
            this.totalReceived = this.totalReceived + total;
            this.changeEvent.notifyListeners();
        }

        public void setViewTitle(string viewTitle) {
            this.viewTitle = viewTitle;
            this.changeEvent.notifyListeners();
        }
        /// <summary>
        /// Passes the result list's updated event on to updateEvent with the same index.
        /// </summary>
        private class IntCallBack : com.amazon.foundation.IIntCallback {
            private CSearchModel model;

            public IntCallBack(CSearchModel model) {
                this.model = model;
            }

            public void execute(int index) {
                this.model.updateEvent.notifyListeners(index);
            }
        }

        /// <summary>
        /// Turns a change in the result list into a call to listModified, which fires this model's
        /// change event.
        /// </summary>
        private class ListModifiedCallback : com.amazon.foundation.ICallback {
            private CSearchModel model;

            public ListModifiedCallback(CSearchModel model) {
                this.model = model;
            }

            public void execute() {
                this.model.listModified();
            }
        }
    }
}
