/*
 * Extends the base page with the screen shown after a buy. It exposes its IBuyResultsModel,
 * downloads covers within a maximum dimension, and offers follow-ups: start reading, retry the
 * download, undo the purchase, or go to the library, archived items or store. Events report cancel
 * finished, download complete and download error, and status trackers are added and removed
 * through a register and unregister pair.
 */
using com.amazon.kcp.store.models;
using com.amazon.foundation;
using com.amazon.kcp.application;
using com.amazon.system.drawing;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.store.pages
{
	public interface IBuyResultsPage : IBasePage
	{
		void downloadCovers(Dimension maxDimension);

		IEventProvider getCancelFinishedEvent();
		
		IEventProvider getDownloadCompleteEvent();
		
		IEventProvider getDownloadErrorEvent();
		
		IBuyResultsModel getModel();

		void goToArchivedItems();
		
		void goToLibrary();
		
		void goToStore();

		void registerStatusTracker(IStatusTracker statusTracker);
		
		void retryDownload();
		
		void startReading();
		
		void unBuy();
		
		void unregisterStatusTracker(IStatusTracker statusTracker);
	}
}
