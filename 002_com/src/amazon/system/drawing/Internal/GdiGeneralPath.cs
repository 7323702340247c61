using System.Drawing.Drawing2D;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// A path of cubic curves over a System.Drawing path. moveTo starts a new closed figure.
	/// </summary>
	public class GdiGeneralPath : GeneralPath
	{
		private SD.PointF current;
		private readonly GraphicsPath path = new GraphicsPath(FillMode.Winding);

		internal GraphicsPath getPath()
		{
			return path;
		}

		public void curveTo(float x1, float y1, float x2, float y2, float x3, float y3)
		{
			path.AddBezier(current, new SD.PointF(x1, y1), new SD.PointF(x2, y2), new SD.PointF(x3, y3));
			current = new SD.PointF(x3, y3);
		}

		/// <summary>
		/// The smallest whole-pixel rectangle that holds the path.
		/// </summary>
		public Rectangle getBounds()
		{
			SD.RectangleF b = path.GetBounds();
			int x = (int)System.Math.Floor(b.X);
			int y = (int)System.Math.Floor(b.Y);
			return new Rectangle(x, y, (int)System.Math.Ceiling(b.Right) - x, (int)System.Math.Ceiling(b.Bottom) - y);
		}

		public void moveTo(float x, float y)
		{
			path.CloseFigure();
			path.StartFigure();
			current = new SD.PointF(x, y);
		}
	}
}
