using com.amazon.foundation;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.foundation.Internal
{
    /**
     * Provides a way of dividing an operation into multiple operations, and 
     * getting an equivalent progress for the aggregate operation. This is 
     * useful for a task group with a variety of tasks where it is impractical
     * to know how to calculate a total amount of work from the start.
     *
     * By appropriately weighting each task of the operation, we can cause 
     * that operations progress to reach 100% at the same time, regardless of
     * the order or individual rates at which the tasks might progress.
	 */
    public class CompositeStatusTrackerAdapter
    {
        /// <summary>
        /// The parent tracker receives the weighted totals of every sub tracker.
        /// </summary>
        public CompositeStatusTrackerAdapter(IStatusTracker statusTracker)
        {
            this.statusTracker = statusTracker;
        }

        /// <summary>
        /// Each sub tracker adds weight times its own value to the parent. With weights 1 and 3 and
        /// maxima 100 and 50, the parent max is 1*100 + 3*50 = 250.
        /// </summary>
        public IStatusTracker getSubTracker(int weight)
        {
            SubTracker newTracker = new SubTracker(this, weight);
            subTrackers.add(newTracker);
            return newTracker;
        }

        /// <summary>
        /// The sub tracker is added to the list before its max is set, so the parent max is
        /// recomputed with it included.
        /// </summary>
        public IStatusTracker getSubTracker(int weight, long max)
        {
            IStatusTracker newTracker = getSubTracker(weight);
            newTracker.setMaxProgress(max);
            return newTracker;
        }

        /// <summary>
        /// Recomputes the whole sum each time, so one sub tracker changing its max stays consistent
        /// with the rest.
        /// </summary>
        internal void onMaxUpdate()
        {
            // When the max is updated, we must update the parent tracker so the
            // progress bar calculation stays accurate
            long result = 0;

            Iterator itr = subTrackers.iterator();
            while (itr.hasNext())
            {
                SubTracker tr = (SubTracker)itr.next();
                // The product is computed in long; a sub tracker with no max set yet contributes
                // whatever its base getMax returns.
                result += tr.progressWeight * tr.getMax();
            }
            this.statusTracker.setMaxProgress(result);
        }

        /// <summary>
        /// Parent progress is the weighted sum of sub tracker progress, on the same scale as
        /// onMaxUpdate. With the weights above, progresses 50 and 50 give 50 + 150 = 200 of 250.
        /// </summary>
        internal void onProgressUpdate()
        {
            long result = 0;

            // Sum of the sub tracker progresses...
            Iterator itr = subTrackers.iterator();
            while (itr.hasNext())
            {
                SubTracker tr = (SubTracker)itr.next();
                result += tr.progressWeight * tr.getProgress();
            }

            statusTracker.reportCurrentProgress(result);
        }
        internal IStatusTracker statusTracker;

        /// <summary>
        /// Sub trackers are only ever added, and they count for the life of the adapter.
        /// </summary>
        private List subTrackers = new LinkedList();

        /// <summary>
        /// Stores its own progress and max through the base class, then asks the adapter to
        /// recompute the aggregate.
        /// </summary>
        internal class SubTracker : AbstractStatusTracker
        {
            /// <summary>
            /// Multiplies both this tracker's max and its progress in the parent totals.
            /// </summary>
            public int progressWeight;

            public SubTracker(CompositeStatusTrackerAdapter adapter, int progressWeight)
            {
                outer_CompositeStatusTrackerAdapter = adapter;

                this.progressWeight = progressWeight;
            }

            public override void reportCurrentProgress(long progress)
            {
                // The base value is stored first, because onProgressUpdate reads it back through
                // getProgress.
                base.reportCurrentProgress(progress);
                outer_CompositeStatusTrackerAdapter.onProgressUpdate();
            }

            public override void reportState(string state, string substate)
            {
                // State is passed straight to the parent without any weighting.
                outer_CompositeStatusTrackerAdapter.statusTracker.reportState(state, substate);
            }

            public override void setMaxProgress(long max)
            {
                // The base max is stored first, because onMaxUpdate reads it back through getMax.
                base.setMaxProgress(max);
                outer_CompositeStatusTrackerAdapter.onMaxUpdate();
            }

            private CompositeStatusTrackerAdapter outer_CompositeStatusTrackerAdapter;
        }
    }
}
