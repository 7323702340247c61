/*
 * Declares a glyph as an image plus a size rectangle.
 */
using com.amazon.system.drawing;

namespace com.amazon.topaz.Internal.book
{
	public interface Glyph
	{
		IImage getImage();
		
		Rectangle getSize();
	}
}
