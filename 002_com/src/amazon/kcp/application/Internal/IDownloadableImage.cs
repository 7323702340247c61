/*
 * An image whose download state is tracked, along with the integer state codes it can report.
 */
namespace com.amazon.kcp.application.Internal
{
    public interface IDownloadableImage
    {
        int getDownloadState();
        com.amazon.system.drawing.Image getImage();
        void setImage(com.amazon.system.drawing.Image image);
    }

	/// <summary>
	/// @noimplements com.amazon.component.sad.fulfillment.IDownloadableImage
	/// </summary>
    public struct IDownloadableImageConstants
    {
        /// <summary>
        /// The four states are numbered 0 to 3, starting from not yet registered.
        /// </summary>
        public const int NOT_YET_REGISTERED_STATE = 0;
        public const int DOWNLOADING_STATE = 1;
        public const int DOWNLOADED_STATE = 2;
        public const int NOT_AVAILABLE_STATE = 3;
    }
}
