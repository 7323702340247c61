/*
 * A Rectangle whose stored coordinates are divided by 2^scaleBits when read back. The integer
 * getters shift right with round-to-nearest, and the double getters multiply by the precomputed
 * factor. Every constructor first resets the scale fields and then sets scaleBits through
 * SetScaleBits, which derives both values.
 */
using System;
using com.amazon.system.drawing;

namespace com.amazon.topaz.Internal.drawing
{

	public class ScaledRectangle : Rectangle
	{
		internal new const long serialVersionUID = 1;
		private int _round;
		private double _scale;
		private int _scaleBits;

		public ScaledRectangle()
		{
			_scaleBits = 0;
			_scale = 1.0;
			_round = 0;
		}

		public ScaledRectangle(ScaledRectangle sr) : base(sr)
		{
			_scaleBits = 0;
			_scale = 1.0;
			_round = 0;
			SetScaleBits(sr._scaleBits);
		}

		public ScaledRectangle(Rectangle r, int scaleBits) : base(r)
		{
			_scaleBits = 0;
			_scale = 1.0;
			_round = 0;
			SetScaleBits(scaleBits);
		}

		public ScaledRectangle(int width, int height, int scaleBits) : base(width, height)
		{
			_scaleBits = 0;
			_scale = 1.0;
			_round = 0;
			SetScaleBits(scaleBits);
		}

		public ScaledRectangle(int x, int y, int width, int height, int scaleBits)
			: base(x, y, width, height)
		{
			_scaleBits = 0;
			_scale = 1.0;
			_round = 0;
			SetScaleBits(scaleBits);
		}

		public int getIntScaledHeight()
		{
			return scale(height);
		}

		public int getIntScaledWidth()
		{
			return scale(width);
		}

		public int getIntScaledX()
		{
			return scale(x);
		}

		public int getIntScaledY()
		{
			return scale(y);
		}

		public double getScaledHeight()
		{
			return scale(getHeight());
		}

		public double getScaledWidth()
		{
			return scale(getWidth());
		}

		public double getScaledX()
		{
			return scale(getX());
		}

		public double getScaledY()
		{
			return scale(getY());
		}

		public double scale(double coordinate)
		{
			return _scale*coordinate;
		}

		/// <summary>
		/// Addition binds before the shift, so this rounds to nearest: with scaleBits 2, _round is
		/// 2, and 7 becomes (7+2)&gt;&gt;2 = 2 where a plain 7/4 truncates to 1.
		/// </summary>
		public int scale(int coordinate)
		{
			return coordinate + _round >> _scaleBits;
		}

		/// <summary>
		/// Accepts 0 to 63 and derives _scale = 1/2^scaleBits and the half-step rounding offset;
		/// scaleBits 0 gives scale 1.0 and offset 0.
		/// </summary>
		public void SetScaleBits(int scaleBits)
		{
			if (scaleBits < 0)
			{
				throw new ArgumentException("Negative scaleBits: " + scaleBits);
			}
			if (scaleBits > 63)
			{
				throw new ArgumentException("Too-large scaleBits: " + scaleBits);
			}
			_scaleBits = scaleBits;
			long ourScale = 1L << scaleBits;
			_scale = 1.0/ourScale;
			_round = 1 << (scaleBits & 31) >> 1;
		}
	}
}
