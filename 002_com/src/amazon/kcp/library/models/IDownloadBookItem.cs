using com.amazon.foundation.Internal;
using com.amazon.system.drawing;

namespace com.amazon.kcp.library.models
{
    /// <summary>
    /// Constants for setting the download state.
    /// @noimplements com.amazon.kcp.library.models.IDownloadBookItem
    /// </summary>
    public struct IDownloadBookItemConstants
    {
        /// <summary>
        /// The state of the download is unknown.
        /// </summary>
        public const int DBS_UNKNOWN = 0;

        /// <summary>
        /// No download is in progress.
        /// </summary>
        public const int DBS_NONE = 1;

        /// <summary>
        /// A download is currently in progress.
        /// </summary>
        public const int DBS_DOWNLOADING = 2;

        /// <summary>
        /// A download has failed because of an error.
        /// </summary>
        public const int DBS_ERROR = 3;

        /// <summary>
        /// The item has been downloaded.
        /// </summary>
        public const int DBS_DOWNLOADED = 4;
    }

    /// <summary>
    /// DownloadBookItems are used for representing items known by the download 
    /// manager, they extend ListableBookItems and extend the event which can be 
    /// listened to.
    /// @noimplements com.amazon.kcp.library.ILibList.IDownloadBookItem
    /// </summary>
    public interface IDownloadBookItem : IListableBook
    {
        /// <summary>
        /// Cover fetch state, separate from the download state.
        /// </summary>
        int getCoverState();

        /**
         *  Convenience method to return an event which can be used to notify listeners of a change of state.
         *  <p>Note that only one event is created per IDownloadBookItem no matter how many times
         *  this method is called. This is because it is only necessary to have one event per item, and
         *  libraries only deal with downloads.</p>
         */
        IDownloadBookItemEventProvider getDownloadBookItemChangeEvent();

        /// <summary>
        /// One of the IDownloadBookItemConstants DBS_ values.
        /// </summary>
        int getDownloadState();

        /*
        Returns the error identifier that matches the text displayed to the user
        State should be error.
        */
        string getErrorState();

        /**
         * Returns the error identifier that matches the text displayed to the user
         * when sufficiently detailed to diagnose the reason for the state.
         */
        string getErrorSubstate();

		/// <summary>
		/// Get the cover to display representing current state of cover fetch.
		/// </summary>
		/// <param name="noCoverAvailableImage">The image to return if we know for sure there is no cover available</param>
		/// <param name="loadingCoverImage">The image to return while fetching the cover</param>
		/// <returns>Either an actual cover, or a loading cover, or no cover</returns>
		Image getProcessedCoverImage(Image noCoverAvailableImage, Image loadingCoverImage);
    }
}
