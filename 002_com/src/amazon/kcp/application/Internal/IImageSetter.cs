namespace com.amazon.kcp.application.Internal
{
    /// <summary>
    ///  Simple mapping to set an image value.
    /// 
    ///  @noimplements com.amazon.system.drawing.IImageMapping
    ///
    /// </summary>
    public interface IImageSetter
    {
        /// <summary>
        /// Receives the downloadable image wrapper rather than a plain image.
        /// </summary>
        void setImage(IDownloadableImage image);
    }
}
