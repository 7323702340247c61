/*
 * Extends ImageFactory with typed buffered images, polygons and paths sized by vertex count, a
 * cached path built from coordinate and contour-end arrays with offsets, and an ImageIO decoder.
 */
using com.amazon.system.io;

namespace com.amazon.system.drawing
{
	public interface ImageFactoryExtended : ImageFactory
	{
		GeneralPath createGeneralPath(int numVerts);

		GeneralPath createGeneralPath(int cacheId, int[] xCoords, int[] yCoords, int coordsOffset, int numCoords, int[] contourEnds, int contourOffset, int numContours);

		ImageIO createImageIO();
		
		Polygon createPolygon(int numVerts);
		
		BufferedImageExtended getBufferedImage(int width, int height, int type);
    }
}
