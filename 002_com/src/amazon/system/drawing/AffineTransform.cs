/*
 * Declares a 2D transform changed by rotate, scale and translate and read back as scale and
 * translation factors.
 */
namespace com.amazon.system.drawing
{
	public interface AffineTransform
	{
		void rotate(double theta);

		void scale(double sx, double sy);

		void translate(double tx, double ty);

		double getScaleX();

		double getScaleY();

		double getTranslateX();

		double getTranslateY();
	}
}
