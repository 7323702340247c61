/*
 * Declares an extended image with width, height, a type code and raster access, which creates its
 * own graphics context and transform and can be disposed or notified of recycling.
 */
namespace com.amazon.system.drawing
{
	public interface BufferedImageExtended
	{
		AffineTransform createAffineTransform();

		GraphicsExtended createGraphics();
		
		void dispose();
		
		int getHeight();

		WritableRaster getRaster();
		
		int getType();
		
		int getWidth();
		
		void onRecycled();
	}
}
