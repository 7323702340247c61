/*
 * Declares a drawable image that paints onto a writable canvas at a scaled position in a color,
 * returns a rectangle, and reports its dimensions, destination rectangle and allocation size.
 */
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.drawing;

namespace com.amazon.topaz.Internal.book
{
	public interface IImage
	{
		Rectangle draw(WritableImage canvas, ScaledRectangle pos, Color color);

		int getAllocSize();

		Rectangle getDestinationRect();

		int getHeight();

		int getWidth();
	}
}
