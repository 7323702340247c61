namespace com.selvano.common.parser
{
	/// <summary>
	/// The Western code page (cp1252) and the per-character classes the hyphenation and search
	/// code split words on.
	/// </summary>
	public static class UnicodeWestern
	{
		/// <summary>
		/// Classes returned by getHyphenationClass.
		/// </summary>
		public static class HyphenationClass
		{
			/// <summary>Letters, digits and every char not listed in another class.</summary>
			public const int NORMAL = 0;
			/// <summary>Punctuation that sticks to its word: no break on either side.</summary>
			public const int PUNCTUATION = 1;
			/// <summary>Chars that join the chars around them, such as the no-break space.</summary>
			public const int NO_BREAK = 2;
			/// <summary>Dashes, hyphens and slashes: a line may break after them.</summary>
			public const int BEFORE_BREAK = 3;
			/// <summary>Blanks: a line may break before them, and they separate words.</summary>
			public const int AFTER_BREAK = 4;
		}

		/// <summary>
		/// Unicode values of the cp1252 bytes 0x80 to 0x9F; the five bytes cp1252 leaves undefined
		/// keep their own value.
		/// </summary>
		private static readonly char[] kgWestern80To9F = new char[] {
			'\u20AC', '\u0081', '\u201A', '\u0192', '\u201E', '\u2026', '\u2020', '\u2021',
			'\u02C6', '\u2030', '\u0160', '\u2039', '\u0152', '\u008D', '\u017D', '\u008F',
			'\u0090', '\u2018', '\u2019', '\u201C', '\u201D', '\u2022', '\u2013', '\u2014',
			'\u02DC', '\u2122', '\u0161', '\u203A', '\u0153', '\u009D', '\u017E', '\u0178'
		};

		/// <summary>
		/// The Unicode value of a cp1252 byte (0..255).
		/// </summary>
		public static int w2u(int western)
		{
			if (western >= 0x80 && western < 0xA0)
				return kgWestern80To9F[western - 0x80];
			return western;
		}

		/// <summary>
		/// The cp1252 byte of a char, or -1 when cp1252 has none.
		/// </summary>
		public static int u2w(char c)
		{
			if (c < 0x80 || (c >= 0xA0 && c <= 0xFF))
				return c;
			for (int i = 0; i < kgWestern80To9F.Length; i++)
			{
				if (kgWestern80To9F[i] == c)
					return 0x80 + i;
			}
			return -1;
		}

		/// <summary>
		/// Encodes a string in cp1252; chars cp1252 lacks become '?'.
		/// </summary>
		public static sbyte[] convert(string text)
		{
			sbyte[] result = new sbyte[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				int w = u2w(text[i]);
				result[i] = (sbyte)(w < 0 ? '?' : w);
			}
			return result;
		}

		/// <summary>
		/// The value of a hexadecimal digit, or -1.
		/// </summary>
		public static int charToHex(char c)
		{
			if (c >= '0' && c <= '9')
				return c - '0';
			if (c >= 'a' && c <= 'f')
				return c - 'a' + 10;
			if (c >= 'A' && c <= 'F')
				return c - 'A' + 10;
			return -1;
		}

		public static int getHyphenationClass(char c)
		{
			switch (c)
			{
				case ' ':
				case '\t':
				case '\r':
				case '\n':
				case '\u2002':
				case '\u2003':
				case '\u2009':
				case '\u200B':
					return HyphenationClass.AFTER_BREAK;
				case '-':
				case '/':
				case '\u00AD':
				case '\u2010':
				case '\u2013':
				case '\u2014':
					return HyphenationClass.BEFORE_BREAK;
				case '\u00A0':
				case '\u200D':
				case '\u2011':
					return HyphenationClass.NO_BREAK;
				case '.':
				case ',':
				case ';':
				case ':':
				case '!':
				case '?':
				case '"':
				case '\'':
				case '(':
				case ')':
				case '[':
				case ']':
				case '\u00AB':
				case '\u00BB':
				case '\u2018':
				case '\u2019':
				case '\u201C':
				case '\u201D':
				case '\u2026':
					return HyphenationClass.PUNCTUATION;
				default:
					return HyphenationClass.NORMAL;
			}
		}
	}
}
