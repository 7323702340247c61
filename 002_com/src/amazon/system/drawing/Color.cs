/*
 * Wraps one packed 32-bit ARGB int, with alpha in the top byte, then red, green and blue.
 * Constructors mask each component to 8 bits and shift it into place, and the getters shift and
 * mask it back out. Equality and hashing depend only on the packed value.
 */
namespace com.amazon.@system.drawing
{
	public class Color
	{
		public static readonly Color BLACK = new Color(unchecked((int)0xFF000000));
		public static readonly Color BLUE = new Color(unchecked((int)0xFF0000FF));
		public static readonly Color CYAN = new Color(unchecked((int)0xFF00FFFF));
		public static readonly Color GREEN = new Color(unchecked((int)0xFF00FF00));
		public static readonly Color MAGENTA = new Color(unchecked((int)0xFFFF00FF));
		public static readonly Color RED = new Color(unchecked((int)0xFFFF0000));
		public static readonly Color WHITE = new Color(unchecked((int)0xFFFFFFFF));
		public static readonly Color YELLOW = new Color(unchecked((int)0xFFFFFF00));

		public int color;

		public static readonly Color black = BLACK;
		public static readonly Color blue = BLUE;
		public static readonly Color cyan = CYAN;
		public static readonly Color green = GREEN;
		public static readonly Color magenta = MAGENTA;
		public static readonly Color red = RED;
		public static readonly Color white = WHITE;
		public static readonly Color yellow = YELLOW;

		public Color()
		{
			color = WHITE.getRGB();
		}

		public Color(int color)
		{
			this.color = color;
		}

		/// <summary>
		/// Alpha is forced to 0xFF, and out-of-range components wrap: red 300 &amp; 0xFF gives 44,
		/// not 255.
		/// </summary>
		public Color(int red, int green, int blue)
		{
			color = unchecked((int)0xFF000000) | ((red & 0xFF) << 16) | ((green & 0xFF) << 8) | (blue & 0xFF);
		}

		/// <summary>
		/// Each float is scaled by 255 and truncated, so 0.5 becomes 127, not 128.
		/// </summary>
		public Color(float red, float green, float blue) : this((int)(red * 255.0), (int)(green * 255.0), (int)(blue * 255.0))
		{
			// inefficient. convert floats to ints.
		}

		public Color(int red, int green, int blue, int alpha)
		{
			color = ((alpha & 0xFF) << 24) | ((red & 0xFF) << 16) | ((green & 0xFF) << 8) | (blue & 0xFF);
		}

		public Color(float red, float green, float blue, float alpha) : this((int)(red * 255.0), (int)(green * 255.0), (int)(blue * 255.0), (int)(alpha * 255.0))
		{
			// inefficient. convert floats to ints.
		}

		/// <summary>
		/// The same reference is equal. Otherwise both the exact runtime type and the packed int
		/// must match, so a subclass instance never equals a plain Color.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this != obj)
			{
				if (obj == null)
				{
					return false;
				}
				if (this.GetType() != obj.GetType())
				{
					return false;
				}
				Color other = (Color)obj;
				if (color != other.color)
				{
					return false;
				}
			}
			return true;
		}

		public int getAlpha()
		{
			// The mask undoes sign extension: for 0xFF000000 the shift yields -1, and & 0xFF turns
			// that into 255.
			return 0xFF & (color >> 24);
		}

		public int getBlue()
		{
			return color & 0xFF;
		}

		public int getGreen()
		{
			return (color >> 8) & 0xFF;
		}

		/// <summary>
		/// Reduces to 31 + color, so equal colours hash equally.
		/// </summary>
		public override int GetHashCode()
		{
			const int prime = 31;
			int result = 1;
			result = prime * result + color;
			return result;
		}

		public int getRed()
		{
			return (color >> 16) & 0xFF;
		}

		/// <returns> the rgba value </returns>
		public int getRGB()
		{
			return color;
		}
	}
}
