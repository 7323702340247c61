using System.Drawing.Drawing2D;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// An affine transform over a System.Drawing matrix. Each rotate, scale or translate applies
	/// before the transform built so far, as in java.awt.geom; angles are in radians.
	/// </summary>
	public class GdiAffineTransform : AffineTransform
	{
		private readonly Matrix matrix;

		public GdiAffineTransform() : this(new Matrix())
		{
		}

		public GdiAffineTransform(Matrix matrix)
		{
			this.matrix = matrix;
		}

		internal Matrix getMatrix()
		{
			return matrix;
		}

		public void rotate(double theta)
		{
			matrix.Rotate((float)(theta * 180.0 / System.Math.PI), MatrixOrder.Prepend);
		}

		public void scale(double sx, double sy)
		{
			matrix.Scale((float)sx, (float)sy, MatrixOrder.Prepend);
		}

		public void translate(double tx, double ty)
		{
			matrix.Translate((float)tx, (float)ty, MatrixOrder.Prepend);
		}

		public double getScaleX()
		{
			return matrix.Elements[0];
		}

		public double getScaleY()
		{
			return matrix.Elements[3];
		}

		public double getTranslateX()
		{
			return matrix.OffsetX;
		}

		public double getTranslateY()
		{
			return matrix.OffsetY;
		}
	}
}
