/*
 * Keeps an ordered list of web service models and reports each change by index. Adding an item
 * subscribes a callback to that item's change event, so a change inside any item is passed on as
 * an update event carrying the item's current position. The list and itemUpdateCallbacks stay
 * parallel, index for index, so a removal can unregister exactly the callback added with that
 * item. Each removal sends a before-delete and an after-delete event. add, remove and a
 * non-trivial empty also fire the inherited change event. awaitedCount is -1 when unset and
 * otherwise records how many items are expected, which isLoaded compares with the current size.
 */
using System;
using System.Collections.Generic;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.selvano.common.log;

namespace com.amazon.kcp.Internal.webservices
{
    public class WebServiceObjectList : WebServiceModel
    {
		private List<object> list = new List<object>();
        /// <summary>
        /// -1 means no expected count has been set; empty puts it back to this value.
        /// </summary>
        private int awaitedCount = -1;
        private IntEventProvider itemAddedEvent = new IntEventProvider();
        private IntEventProvider itemBeforeDeletedEvent = new IntEventProvider();
        private IntEventProvider itemAfterDeletedEvent = new IntEventProvider();
        private IntEventProvider itemUpdatedEvent = new IntEventProvider();
        /// <summary>
        /// Holds the callback registered on the change event of list[i] at the same index i, so
        /// entries must be added and removed in both lists together.
        /// </summary>
        private List<object> itemUpdateCallbacks = new List<object>();

        public void add(WebServiceModel item)
        {
            if (item != null)
            {
                // Captures the item rather than its index, so onItemUpdated looks up the position
                // when the event fires and still reports the right index after earlier items have
                // been removed.
                EventProviderCallback  wbCallback = new EventProviderCallback( () => { onItemUpdated(item); });
                
                list.Add(item);
                int addedItemIdx = this.list.Count -1;
                
                ICallback callback = new GenericCallback(wbCallback);
                this.itemUpdateCallbacks.Add(callback);
                item.getChangeEvent().register(callback);
                // Fires only after the item is in the list, so a listener can call get with this
                // index at once.
                this.itemAddedEvent.notifyListeners(addedItemIdx);

                changeEvent.notifyListeners();
            }
            else
            {
                Log.log(Log.LEVEL_ERROR, "Can\'t add null item in WebSiteObjectList!");
            }
        }

        public void clear()
        {
            this.list.Clear();
        }

        public void empty()
        {
            // Runs when there are items or an expected count is set, so emptying an empty list
            // with no count sends no change event.
            if (this.list.Count != 0 || this.awaitedCount != -1)
            {
                // Removes from the end so the remaining items keep their indices; with three items
                // the events carry 2, then 1, then 0.
                while(this.list.Count > 0)
                {
                    int deleteIdx = this.list.Count -1;
                    this.itemBeforeDeletedEvent.notifyListeners( deleteIdx );
                    ((WebServiceModel) this.list[deleteIdx]).getChangeEvent().unregister((ICallback) this.itemUpdateCallbacks[deleteIdx]);
                    this.list.RemoveAt(deleteIdx);                   
                    this.itemUpdateCallbacks.RemoveAt(deleteIdx);
                    this.itemAfterDeletedEvent.notifyListeners(deleteIdx);
                }
                this.awaitedCount = -1;

                changeEvent.notifyListeners();
            }
        }

        public WebServiceModel get(int idx)
        {
            if (idx >= 0 && idx < this.list.Count)
            {
                return (WebServiceModel) this.list[idx];
            }
            return null;
        }

        public IIntEventProvider getAddedEvent()
        {
            return this.itemAddedEvent;
        }

        public IIntEventProvider getAfterDeletedEvent()
        {
            return this.itemAfterDeletedEvent;
        }

        public int getAwaitedCount()
        {
            return this.awaitedCount;
        }

        public IIntEventProvider getBeforeDeletedEvent()
        {
            return this.itemBeforeDeletedEvent;
        }

        public int getCount()
        {
            return this.list.Count;
        }

        public IIntEventProvider getUpdatedEvent()
        {
            return this.itemUpdatedEvent;
        }

        public bool isLoaded()
        {
            // With awaitedCount 3 this is true only while exactly three items are held; an unset
            // count of -1 never counts as loaded, even for an empty list.
            return (this.awaitedCount != -1 && this.awaitedCount == this.list.Count);
        }

        protected void onItemUpdated(WebServiceModel wModel)
        {
            if (wModel != null)
            {
                // IndexOf returns the first matching position, or -1 once the item is gone, in
                // which case no update event fires.
                int idx = this.list.IndexOf(wModel);
                if (idx < this.list.Count && idx >= 0)
                {                    
                    this.itemUpdatedEvent.notifyListeners(idx);
                }
            }
        }

        public void remove(int idx)
        {
            if (idx >= 0 && idx < this.list.Count)
            {
                // Listeners still see the item in place during the before event, and see the
                // shifted list during the after event.
                this.itemBeforeDeletedEvent.notifyListeners(idx);
                ((WebServiceModel) this.list[idx]).getChangeEvent().unregister((ICallback)this.itemUpdateCallbacks[idx]);
                this.list.RemoveAt(idx);
                this.itemUpdateCallbacks.RemoveAt(idx);
                this.itemAfterDeletedEvent.notifyListeners(idx);

                changeEvent.notifyListeners();
            }
            else
            {
                Log.log(Log.LEVEL_ERROR, "Can\'t remove the item index:" + idx + " from WebServiceObjectList!" );
            }
        }

        public void setAwaitedCount(int count)
        {
            this.awaitedCount = count;
        }

        /// <summary>
        /// Marks the list complete at its current size, so isLoaded stays true until the size
        /// changes.
        /// </summary>
        public void setLoaded()
        {
            this.awaitedCount = this.list.Count;
        }
    }
   
}
