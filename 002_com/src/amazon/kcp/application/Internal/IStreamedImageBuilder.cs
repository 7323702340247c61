namespace com.amazon.kcp.application.Internal
{
    /// <summary>
    /// Interface for image builders.
    /// </summary>
    public interface IStreamedImageBuilder : com.amazon.foundation.Internal.IDataOutputStream
    {
		/// <summary>
		/// Produce an Image with a Dimension objects corrisponding to the constraints 
		/// desired.
		/// </summary>
        com.amazon.system.drawing.Image getImage(com.amazon.system.drawing.Dimension dimensionMax);

		/// <summary>
		/// Produce an raw data with a Dimension objects corrisponding to the actual
		/// image size. (Used, for example in caching a cover).
		/// </summary>
        sbyte[] getImageData();

		/// <summary>
		/// Release and dispose any resources held by the builder. 
		/// 
		/// Builders should self release after a getImage() call, so this method is not
		/// necessarily required.
		/// </summary>
        void release();
    }
}
