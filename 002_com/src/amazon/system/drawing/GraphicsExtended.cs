/*
 * Extends Graphics with transforms, extended images and shapes. It fills paths, polygons and
 * rectangles, blits a color over a rectangle with an operation code, draws extended images through
 * a transform or with position, size and left and top offsets, and reads or sets ARGB color,
 * background, transform, scale and translation. needsRendering and canRenderGlyphs report
 * capabilities. The alias pins Rectangle to this namespace's type.
 */
using Rectangle = com.amazon.system.drawing.Rectangle;

namespace com.amazon.system.drawing
{
	public interface GraphicsExtended : Graphics
	{
		bool canRenderGlyphs();
		
		void clearRect(int x, int y, int width, int height);

		void colorBlit(Rectangle rectangle, int color, int operation);
		
		void drawImage(BufferedImageExtended bufferedImage, AffineTransform transfrom);
		
		void drawImage(BufferedImageExtended bufferedImage, int x, int y, int width, int height, int left, int top);
		
		void fill(GeneralPath path);
		
		void fill(Polygon r);
		
		void fill(Rectangle r);
		
		int getARGBColor();

		AffineTransform getTransform();

		bool needsRendering();

		void scale(double x, double y);
		
		void setAntialias();
		
		void setARGBColor(int color);
		
		void setBackground(int RGB);

		void setTransform(AffineTransform aT);

		/// <summary>
		/// translate has double and int overloads; two int arguments bind to the int one, and any
		/// double argument selects the double one.
		/// </summary>
		void translate(double x, double y);
		
		void translate(int x, int y);
    }
}
