using System;
using System.Globalization;
using System.Text;

namespace com.selvano.common.parser
{
	/// <summary>
	/// Text decoding and encoding by a book's code page (1252 Western, 65001 UTF-8, 65002
	/// UTF-16BE; any other code page is read as Western), the index encodings of dictionaries and
	/// a few per-character rules of layout and sorting.
	/// </summary>
	public static class UnicodeUtils
	{
		public const int CP_WESTERN = 1252;
		public const int CP_UTF8 = 65001;
		public const int CP_UTF16BE = 65002;

		public static string stringFromEncoding(sbyte[] data, int offset, int length, int encoding)
		{
			switch (encoding)
			{
				case CP_UTF8:
					return Encoding.UTF8.GetString(toBytes(data, offset, length));
				case CP_UTF16BE:
					return stringFromUTF16BE(data, offset, length);
				default:
					return stringFromWestern(data, offset, length);
			}
		}

		public static sbyte[] stringToEncoding(string text, int encoding)
		{
			switch (encoding)
			{
				case CP_UTF8:
					return toSBytes(Encoding.UTF8.GetBytes(text));
				case CP_UTF16BE:
					return toSBytes(Encoding.BigEndianUnicode.GetBytes(text));
				default:
					return UnicodeWestern.convert(text);
			}
		}

		private static byte[] toBytes(sbyte[] data, int offset, int length)
		{
			byte[] bytes = new byte[length];
			Buffer.BlockCopy(data, offset, bytes, 0, length);
			return bytes;
		}

		private static sbyte[] toSBytes(byte[] bytes)
		{
			sbyte[] data = new sbyte[bytes.Length];
			Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
			return data;
		}

		public static string stringFromWestern(sbyte[] data, int offset, int length)
		{
			char[] chars = new char[length];
			for (int i = 0; i < length; i++)
				chars[i] = (char)UnicodeWestern.w2u(data[offset + i] & 0xFF);
			return new string(chars);
		}

		/// <param name="length">the number of bytes, two per char</param>
		public static string stringFromUTF16BE(sbyte[] data, int offset, int length)
		{
			char[] chars = new char[length >> 1];
			for (int i = 0; i < chars.Length; i++)
				chars[i] = (char)(((data[offset + 2 * i] & 0xFF) << 8) | (data[offset + 2 * i + 1] & 0xFF));
			return new string(chars);
		}

		/// <summary>
		/// Decodes a text record. In UTF-8 every sequence gives exactly one char, counted the way
		/// the record's TranslationTable counts them (a lead byte and the continuation bytes its
		/// high bits announce), so text positions and file positions stay in step; what does not
		/// fit in one char becomes U+FFFD.
		/// </summary>
		public static char[] charFromBuffer(sbyte[] data, int offset, int length, int encoding)
		{
			if (encoding != CP_UTF8)
				return stringFromEncoding(data, offset, length, encoding).ToCharArray();

			StringBuilder text = new StringBuilder(length);
			int end = offset + length;
			int x = offset;
			while (x < end)
			{
				int lead = data[x] & 0xFF;
				if (lead < 0x80)
				{
					text.Append((char)lead);
					x++;
					continue;
				}
				if (lead < 0xC0)
				{
					text.Append('\uFFFD');
					x++;
					continue;
				}
				int more = 0;
				int s = lead;
				do
				{
					more++;
					s = (s << 1) & 0xFF;
				}
				while ((s & 0xC0) != 0x80 && more < 4);
				int value = lead & (0x3F >> more);
				bool valid = x + more < end;
				for (int i = 1; valid && i <= more; i++)
				{
					int b = data[x + i] & 0xFF;
					valid = (b & 0xC0) == 0x80;
					value = (value << 6) | (b & 0x3F);
				}
				text.Append(valid && value < 0x10000 ? (char)value : '\uFFFD');
				x += more + 1;
			}
			return text.ToString().ToCharArray();
		}

		/// <summary>
		/// Converts Western index text with the index's ligature table, whose entries are 4 bytes:
		/// the byte used in the index, then the one or two Western bytes it stands for (the second
		/// 0 when one), then a free byte. Reading (toIndex false) expands each ligature byte;
		/// writing (toIndex true) replaces each pair by its ligature byte.
		/// </summary>
		public static sbyte[] convertIndexEncodingFromWestern(sbyte[] src, int begin, int length, sbyte[] ligTable, bool toIndex)
		{
			System.Collections.Generic.List<sbyte> result = new System.Collections.Generic.List<sbyte>(length);
			int end = begin + length;
			int i = begin;
			while (i < end)
			{
				UnicodeLigatureResult lig = findLigature(src, i, end, ligTable, toIndex);
				if (lig == null)
				{
					result.Add(src[i++]);
					continue;
				}
				for (int k = 0; k < lig.Length; k++)
					result.Add((sbyte)lig[k]);
				i += lig.inSize;
			}
			return result.ToArray();
		}

		private static UnicodeLigatureResult findLigature(sbyte[] src, int pos, int end, sbyte[] ligTable, bool toIndex)
		{
			for (int e = 0; e + 3 < ligTable.Length; e += 4)
			{
				sbyte code = ligTable[e];
				sbyte first = ligTable[e + 1];
				sbyte second = ligTable[e + 2];
				if (!toIndex)
				{
					if (src[pos] != code)
						continue;
					if (second == 0)
						return new UnicodeLigatureResult(1, (char)(first & 0xFF));
					return new UnicodeLigatureResult(1, (char)(first & 0xFF), (char)(second & 0xFF));
				}
				if (second == 0)
				{
					if (src[pos] == first)
						return new UnicodeLigatureResult(1, (char)(code & 0xFF));
				}
				else if (pos + 1 < end && src[pos] == first && src[pos + 1] == second)
				{
					return new UnicodeLigatureResult(2, (char)(code & 0xFF));
				}
			}
			return null;
		}

		/// <summary>
		/// Decodes Unicode index text: one byte per char when singleByte, else UTF-16BE; each
		/// value is then looked up in the index's char map when it has an entry.
		/// </summary>
		public static string convertFromUnicodeIndexEncoding(sbyte[] src, int begin, int length, char[] mapTable, bool singleByte)
		{
			char[] chars;
			if (singleByte)
			{
				chars = new char[length];
				for (int i = 0; i < length; i++)
					chars[i] = (char)(src[begin + i] & 0xFF);
			}
			else
			{
				chars = stringFromUTF16BE(src, begin, length).ToCharArray();
			}
			if (mapTable != null)
			{
				for (int i = 0; i < chars.Length; i++)
				{
					if (chars[i] < mapTable.Length)
						chars[i] = mapTable[chars[i]];
				}
			}
			return new string(chars);
		}

		/// <summary>
		/// The reverse of convertFromUnicodeIndexEncoding: each char is replaced by the index of
		/// its entry in the map when it has one. With singleByte, chars that do not fit a byte
		/// become '?'.
		/// </summary>
		public static char[] convertToUnicodeIndexEncoding(string text, bool singleByte, char[] mapTable)
		{
			char[] chars = text.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (mapTable != null)
				{
					int found = Array.IndexOf(mapTable, chars[i]);
					if (found >= 0)
						chars[i] = (char)found;
				}
				if (singleByte && chars[i] > 0xFF)
					chars[i] = '?';
			}
			return chars;
		}

		/// <summary>
		/// True for the letters and digits of the Latin ranges, which sortOrder orders.
		/// </summary>
		public static bool isOrdered(char c)
		{
			return c < 0x250 && char.IsLetterOrDigit(c);
		}

		/// <summary>
		/// The char a letter sorts as: lower case without accent ('\u00C9' sorts as 'e'). Other
		/// chars sort as themselves.
		/// </summary>
		public static char sortOrder(char c)
		{
			if (!isOrdered(c))
				return c;
			string decomposed = c.ToString().Normalize(NormalizationForm.FormD);
			return char.ToLowerInvariant(decomposed[0]);
		}

		public static bool isIdeographic(char c)
		{
			return (c >= '\u2E80' && c <= '\u9FFF') || (c >= '\uAC00' && c <= '\uD7AF') || (c >= '\uF900' && c <= '\uFAFF')
				|| (c >= '\uFF00' && c <= '\uFFEF');
		}

		/// <summary>
		/// Opening brackets and quotes, which must not be the last char of a line.
		/// </summary>
		public static bool cannotEndLine(char c)
		{
			return "([{\u2018\u201C\u3008\u300A\u300C\u300E\u3010\u3014\uFF08\uFF3B\uFF5B".IndexOf(c) >= 0;
		}

		/// <summary>
		/// Closing brackets, quotes and punctuation, which must not begin a line.
		/// </summary>
		public static bool cannotStartLine(char c)
		{
			return ")]}.,;:!?\u2019\u201D\u2026\u3001\u3002\u3009\u300B\u300D\u300F\u3011\u3015\u30FC\uFF01\uFF09\uFF0C\uFF0E\uFF1A\uFF1B\uFF1F\uFF3D\uFF5D".IndexOf(c) >= 0;
		}

		/// <summary>
		/// Removes the blanks (the separators of UnicodeWestern.HyphenationClass.AFTER_BREAK and
		/// no-break spaces) at both ends.
		/// </summary>
		public static string trim(string text)
		{
			if (text == null)
				return null;
			int begin = 0;
			int end = text.Length;
			while (begin < end && isTrimmed(text[begin]))
				begin++;
			while (end > begin && isTrimmed(text[end - 1]))
				end--;
			return text.Substring(begin, end - begin);
		}

		private static bool isTrimmed(char c)
		{
			return c == '\u00A0' || UnicodeWestern.getHyphenationClass(c) == UnicodeWestern.HyphenationClass.AFTER_BREAK;
		}
	}
}
