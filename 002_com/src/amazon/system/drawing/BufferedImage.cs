/*
 * Declares an image buffer whose drawing context is obtained with getGraphics and released with
 * disposeGraphics.
 */
namespace com.amazon.system.drawing
{
	public interface BufferedImage
	{
		void disposeGraphics();
		
		Graphics getGraphics();
	}
}
