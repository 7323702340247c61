using System;
using System.Globalization;
using com.amazon.system.drawing;

namespace com.amazon.topaz.Internal.layout
{
	/// <summary>
	/// Parses the string values of style attributes.
	/// </summary>
	public static class StyleHelpers
	{
		private const int TWIPS_PER_INCH = 1440;
		private const int TWIPS_PER_POINT = 20;

		/// <summary>
		/// Reads "r g b" or "r g b a" (0 to 255, separated by spaces or commas) or "#rrggbb". Any
		/// other text gives a fully transparent colour, which draws nothing.
		/// </summary>
		public static Color ParseColor(string value)
		{
			if (value != null)
			{
				value = value.Trim();
				int rgb;
				if (value.StartsWith("#") && value.Length == 7 && int.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
				{
					return new Color(unchecked((int)0xFF000000) | rgb);
				}
				string[] parts = value.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 3 || parts.Length == 4)
				{
					int[] c = new int[] { 0, 0, 0, 255 };
					for (int i = 0; i < parts.Length; i++)
					{
						if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out c[i]))
						{
							return new Color(0, 0, 0, 0);
						}
					}
					return new Color(c[0], c[1], c[2], c[3]);
				}
			}
			return new Color(0, 0, 0, 0);
		}

		/// <summary>
		/// A length in twips. A plain number is taken as twips; "pt" and "in" convert from points
		/// and inches; "em" multiplies the base size and "%" takes a percentage of it. For example,
		/// with a base of 200, "1.5em" gives 300 and "50%" gives 100. Empty or unreadable text
		/// gives 0.
		/// </summary>
		public static int parseMetric(string spec, int baseSize)
		{
			if (spec == null)
			{
				return 0;
			}
			spec = spec.Trim();
			double factor = 1;
			if (spec.EndsWith("%"))
			{
				factor = baseSize / 100.0;
				spec = spec.Substring(0, spec.Length - 1);
			}
			else if (spec.EndsWith("em"))
			{
				factor = baseSize;
				spec = spec.Substring(0, spec.Length - 2);
			}
			else if (spec.EndsWith("pt"))
			{
				factor = TWIPS_PER_POINT;
				spec = spec.Substring(0, spec.Length - 2);
			}
			else if (spec.EndsWith("in"))
			{
				factor = TWIPS_PER_INCH;
				spec = spec.Substring(0, spec.Length - 2);
			}
			double number;
			if (!double.TryParse(spec, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return 0;
			}
			return (int)Math.Round(number * factor);
		}

		/// <summary>
		/// "true", "yes" and "1" are true; "false", "no" and "0" are false; anything else,
		/// including an empty value, gives the default.
		/// </summary>
		public static bool StringToBool(string value, bool defaultValue)
		{
			if (value != null)
			{
				switch (value.Trim().ToLowerInvariant())
				{
					case "true":
					case "yes":
					case "1":
						return true;
					case "false":
					case "no":
					case "0":
						return false;
				}
			}
			return defaultValue;
		}
	}
}
