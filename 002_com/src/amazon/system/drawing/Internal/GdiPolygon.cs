using System.Collections.Generic;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// A closed polygon, its points in the order added.
	/// </summary>
	public class GdiPolygon : Polygon
	{
		private readonly List<SD.Point> points;

		public GdiPolygon(int numVerts)
		{
			points = new List<SD.Point>(System.Math.Max(numVerts, 0));
		}

		internal SD.Point[] getPoints()
		{
			return points.ToArray();
		}

		public void addPoint(int x, int y)
		{
			points.Add(new SD.Point(x, y));
		}
	}
}
