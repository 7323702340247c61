using System;
using com.amazon.topaz;

namespace com.amazon.winphone.util
{
    using System.Text;

    using com.selvano.common.parser;

    /**
     * EncodingConversion class abstracts the encoding mechanisms
     * for the supported charsets.
     */
    public static class EncodingConversion
    {

        /**
         * Converts the byte array to String using a specified charset encoding
         * 
         * @param source - byte array that is to be converted to String
         * @param charsetToEncodeWith- Encoding to be used for converting the
         *            string.
         * @return An encoded string
         */
        public static string bytesToString(sbyte[] source, string charsetToEncodeWith)
        {
            // Only "UTF-8", "WINDOWS-1252" and "ISO-8859-1" are accepted, compared without regard
            // to case; any other name throws UnsupportedEncodingException.
            if (String.Compare(charsetToEncodeWith, "UTF-8", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // sbyte[] and byte[] share a layout, so the array cast reinterprets the bytes in
                // place of copying them.
                return Encoding.UTF8.GetString((byte[])(Array)source, 0, source.Length);
            }
            else if (String.Compare(charsetToEncodeWith, "WINDOWS-1252", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(charsetToEncodeWith, "ISO-8859-1", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // ISO-8859-1 is decoded with code page 1252 as well, so bytes 0x80–0x9F come out
                // as Windows-1252 characters.
                return UnicodeUtils.stringFromEncoding(source, 0, source.Length, 1252);
            }
            throw new UnsupportedEncodingException("EncodingConversion", "charsetToEncodeWith");
        }

        public static string bytesToString(sbyte[] source, int index, int count)
        {
            return UnicodeUtils.stringFromWestern(source, index, count);
        }

        public static string charsToString(char[] source)
        {
            return new string(source);
        }

        /// <summary>
        /// Ordinal, culture-independent equality; two nulls compare as equal.
        /// </summary>
        public static bool equals(string string1, string string2)
        {
            return (String.CompareOrdinal(string1, string2) == 0);
        }

        public static bool equalsIgnoreCase(string string1, string string2)
        {
            return String.Equals(string1, string2, StringComparison.OrdinalIgnoreCase);
        }

        public static sbyte[] stringToBytes(string aString)
        {
            return UnicodeWestern.convert(aString);
        }

        /**
         * Converts the inputString to a byte array encoded with specified
         * encoding
         * 
         * @param inputString - String that has to be converted to byte array
         * @param charsetToEncodeWith - Encoding that has to be used
         * @return A byte array.
         */
        public static sbyte[] stringToBytes(string inputString, string charsetToEncodeWith)
        {
            // Null or empty input gives null, never an empty array, so callers have to check for
            // null.
            if (String.IsNullOrEmpty(inputString))
            {
                return null;
            }

            if (String.Compare(charsetToEncodeWith, "UTF-8", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Same in-place reinterpretation as above, from byte[] to sbyte[].
                return (sbyte[])(Array)Encoding.UTF8.GetBytes(inputString);
            }
            else if (String.Compare(charsetToEncodeWith, "WINDOWS-1252", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(charsetToEncodeWith, "ISO-8859-1", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return UnicodeWestern.convert(inputString);
            }
            throw new UnsupportedEncodingException("EncodingConversion", "charsetToEncodeWith");
        }
    }
}
