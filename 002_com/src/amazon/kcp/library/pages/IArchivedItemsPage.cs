/*
 * Declares what an archived-items page offers: downloading one book from its listable metadata,
 * fetching covers for the items at given indexes within a maximum dimension, and exposing its
 * model and an update-finished event.
 */
using com.amazon.system.drawing;
using com.amazon.kcp.library.models;
using com.amazon.foundation;

namespace com.amazon.kcp.library.pages
{
    public interface IArchivedItemsPage
    {
        void downloadBook(IListableBook metadata);

        void downloadCovers(int[] indexes, Dimension maxDimension);

        IArchivedItemsLibrary getModel();

        IEventProvider getUpdateModelFinishedEvent();
    }
}
