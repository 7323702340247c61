/*
 * Creates images: an empty buffer of a given size, or an Image from signed bytes within a maximum
 * dimension and source type code, cached or not cached.
 */
namespace com.amazon.system.drawing
{
	public interface ImageFactory
	{
		BufferedImage getBufferedImage(int width, int height);
		
		Image getImage(sbyte[] imageData, Dimension maxDimension, int sourceType);
		
		Image getNotCachedImage(sbyte[] imageData, Dimension maxDimension, int sourceType);
	}
}
