/*
 * Model for a book's detail view that keeps its books in a WebServiceObjectList and relays every
 * change of that list as its own change event. The asin and title come from the first list entry
 * once the list is loaded and non-empty, falling back to values set directly. The totals are plain
 * counters set by callers. Every setter, and getResultListToAdd, fires the change event, and empty
 * resets the list and counters before delegating to the base model.
 */
using com.amazon.foundation;
using com.amazon.kcp.Internal.webservices;
using com.selvano.common.log;

namespace com.amazon.kcp.store.models.Internal
{
    public class CDetailsModel : CAsyncModel, IDetailsModel, IAsyncModel
    {
        private string asin;
        private ICallback listCallback;
        private WebServiceObjectList resultList;
        private string title;
        private int totalItems;
        private int totalPages;
        private int totalReceived;

        public CDetailsModel()
        {
            // The list and callback are created before registering, so any later list change
            // reaches listModified and from there this model's listeners.
            resultList = new WebServiceObjectList();
            listCallback = new CallBack(this);
            totalItems = 0;
            totalPages = 0;
            totalReceived = 0;
            resultList.getChangeEvent().register(listCallback);
        }

        public CDetailsModel(IBookDetails bookDetails) : this()
        {
            // Seeds the list with one entry. The argument must be a BookDetails instance or the
            // cast throws.
            resultList.add((BookDetails) bookDetails);
        }

        public override void empty()
        {
            resultList.empty();
            // Cleared so that getAsin and getTitle return null until the list reloads or a setter
            // runs.
            asin = null;
            title = null;
            totalItems = 0;
            totalPages = 0;
            totalReceived = 0;
            base.empty();
        }

        public string getAsin()
        {
            // Overwrites the stored asin with the first entry's value whenever the list is loaded
            // and non-empty. A value from setAsin is therefore visible only while the list is
            // empty or not loaded; getTitle works the same way.
            if (resultList.isLoaded() && resultList.getCount() > 0)
            {
                asin = ((IBookDetails)resultList.get(0)).getAsin();                
            }
            return asin;
        }

        public IBookDetails getBookDetail()
        {
            // The log only records the empty case; the call still reads index 0 afterwards.
            Log.log(Log.ERROR, resultList.getCount() == 0, "getBookDetail called when no book details populated!");
            return (IBookDetails)resultList.get(0);
        }

        public WebServiceObjectList getResultList()
        {
            return resultList;
        }

        public WebServiceObjectList getResultListToAdd()
        {
            // Fires the change event before handing out the list, so listeners are notified even
            // if the caller then adds nothing.
            changeEvent.notifyListeners();
            return resultList;
        }

        public string getTitle()
        {
            if (resultList.isLoaded() && resultList.getCount() > 0)
            {
                title = ((IBookDetails)resultList.get(0)).getTitle();
                
            }
            return title;
        }

        public int getTotalItems()
        {
            return totalItems;
        }

        public int getTotalPages()
        {
            return totalPages;
        }

        public int getTotalReceived()
        {
            return totalReceived;
        }

        public override bool hasResults()
        {
            // True once the list has at least one entry, whether or not it is marked loaded.
            return !(resultList.getCount() == 0);
        }

        public void listModified()
        {
            changeEvent.notifyListeners();
        }

        public void setAsin(string asin)
        {
            this.asin = asin;
            changeEvent.notifyListeners();
        }

        public void setTitle(string title)
        {
            this.title = title;
            changeEvent.notifyListeners();
        }

        public void setTotalItems(int totalItems)
        {
            this.totalItems = totalItems;
            changeEvent.notifyListeners();
        }

        public void setTotalPages(int totalPages)
        {
            this.totalPages = totalPages;
            changeEvent.notifyListeners();
        }

        public void setTotalReceived(int totalReceived)
        {
            this.totalReceived = totalReceived;
            changeEvent.notifyListeners();
        }

        private class CallBack : ICallback
        {
            private CDetailsModel model;

            public CallBack(CDetailsModel model)
            {
                this.model = model;
            }

            /// <summary>
            /// Registered on the result list's change event in the constructor.
            /// </summary>
            public void execute()
            {
                model.listModified();
            }
        }
    }
}
