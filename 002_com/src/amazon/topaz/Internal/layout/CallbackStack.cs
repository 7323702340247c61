using com.amazon.winphone.util;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.topaz.Internal.layout
{
    /// <remarks>
    /// <p>
    /// CallbackStack contains a stack of lists of callbacks. New lists are
    /// pushed onto the stack when blocks are started, and popped off of the
    /// stack when blocks are ended.
    /// </p>
    /// <p>
    /// Callbacks are then added to the last list pushed onto the stack.
    /// </p>
    /// </remarks>
    sealed class CallbackStack
    {
        private readonly Stack<ArrayList> callbackLists = new Stack<ArrayList>();
        private List cachedAllActiveCallbacks;

        private Block topBlock;

        private List currentList()
        {
            return this.callbackLists.peek();
        }

        public void endBlock(Block toEnd)
        {
            // Blocks must end in reverse order of starting; ending any other block throws and
            // leaves the stack unchanged.
            if (topBlock != toEnd)
                throw new IllegalStateException();

            // Only the list is popped; callbacks still in it are dropped with it.
            this.callbackLists.pop();
            this.topBlock = toEnd.parent;

            cachedAllActiveCallbacks = null;
        }

        public Callback endCallback()
        {
            List currentList = this.currentList();
            int current_size = currentList.size();
            // An empty top list returns null and keeps the cached view.
            if (current_size > 0)
            {
                cachedAllActiveCallbacks = null;
                return (Callback)currentList.remove(current_size - 1);
            }
            else
                return null;
        }

        public List getAllActiveCallbacks()
        {
            if (cachedAllActiveCallbacks == null)
            {
                List cachedAllActiveCallbacksTemp = new ArrayList();
                for (int i = 0; i < this.callbackLists.Count; ++i)
                {
                    List callbackList = this.callbackLists[i];
                    // Lists are appended in the stack's index order, so callbacks from outer and
                    // inner blocks keep that order.
                    cachedAllActiveCallbacksTemp.addAll(callbackList);
                }
                // The view is cached until a push, pop, add or remove of a callback clears it; it
                // is read-only so callers cannot change it.
                cachedAllActiveCallbacks = Collections.unmodifiableList(cachedAllActiveCallbacksTemp);
            }
            return cachedAllActiveCallbacks;
        }

        public void startBlock(Block newBlock)
        {
            // startBlock does not clear the cached view; a new empty list adds no callbacks to it.
            this.callbackLists.push(new ArrayList());
            this.topBlock = newBlock;
        }

        public void startCallback(Callback cb)
        {
            this.currentList().add(cb);

            cachedAllActiveCallbacks = null;
        }
    }
}
