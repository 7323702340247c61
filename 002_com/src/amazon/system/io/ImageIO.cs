/*
 * Decodes a signed-byte array into an extended buffered image.
 */
using com.amazon.system.drawing;

namespace com.amazon.system.io
{
	public interface ImageIO
	{
		com.amazon.system.drawing.BufferedImageExtended Read(sbyte[] data);
	}
}
