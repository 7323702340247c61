using System.Collections.Generic;
using System.Drawing.Text;
using SD = System.Drawing;

namespace com.amazon.system.drawing.Internal
{
	/// <summary>
	/// Fonts of this machine over System.Drawing, sized in pixels. Fonts are shared: asking twice for
	/// the same family, size and style gives the same font.
	/// </summary>
	public class GdiFontFactory : FontFactory
	{
		public const int DEFAULT_FONT_SIZE = 16;
		private static readonly int[] SIZES = new int[] { 8, 10, 12, 14, 16, 18, 20, 24, 28, 32, 40, 48 };

		private static GdiFontFactory instance;
		private readonly string defaultFamily;
		private readonly Dictionary<string, GdiFont> fonts = new Dictionary<string, GdiFont>();
		private readonly string[] familyNames;

		public GdiFontFactory()
		{
			List<string> names = new List<string>();
			lock (GdiFont.TEXT)
			{
				using (InstalledFontCollection installed = new InstalledFontCollection())
				{
					foreach (SD.FontFamily family in installed.Families)
					{
						if (!names.Contains(family.Name))
						{
							names.Add(family.Name);
						}
					}
				}
			}
			familyNames = names.ToArray();
			defaultFamily = names.Contains("DejaVu Serif") ? "DejaVu Serif" : SD.FontFamily.GenericSerif.Name;
		}

		/// <summary>
		/// The factory's default font, for surfaces that draw text before a font is set.
		/// </summary>
		internal static GdiFont defaultFont()
		{
			lock (typeof(GdiFontFactory))
			{
				if (instance == null)
				{
					instance = new GdiFontFactory();
				}
			}
			return (GdiFont)instance.getFont(instance.getDefaultFamilyName(), DEFAULT_FONT_SIZE, false, false, false);
		}

		internal static int[] availableSizes()
		{
			return (int[])SIZES.Clone();
		}

		public string[] getAvailableFamilyNames()
		{
			return (string[])familyNames.Clone();
		}

		public string getDefaultFamilyName()
		{
			return defaultFamily;
		}

		public int getDefaultFontSize()
		{
			return DEFAULT_FONT_SIZE;
		}

		/// <summary>
		/// A family that is not installed gets the default family.
		/// </summary>
		public Font getFont(string familyName, int size, bool bold, bool italic, bool underlined)
		{
			string family = familyName != null && System.Array.IndexOf(familyNames, familyName.Trim()) >= 0 ? familyName.Trim() : defaultFamily;
			string key = family + "/" + size + "/" + bold + italic + underlined;
			lock (fonts)
			{
				GdiFont font;
				if (!fonts.TryGetValue(key, out font))
				{
					font = new GdiFont(this, family, size, bold, italic, underlined);
					fonts[key] = font;
				}
				return font;
			}
		}

		public string getMonospacedFontFamilyName()
		{
			return SD.FontFamily.GenericMonospace.Name;
		}
	}
}
