/*
 * Turns strings into URL-safe text. Letters, digits, '-', '_', '.' and '*' pass through, a space
 * becomes '+', and each other character is written as UTF-8 bytes, each byte as '%' plus two
 * uppercase hex digits. A static bit set, built once, marks the characters kept as they are;
 * encode checks it before doing any byte conversion. addParameters2 joins parameters onto a URL
 * without encoding them.
 */
using System;
using System.IO;
using System.Text;
using com.selvano.common.log;

namespace com.selvano.common.util
{
    
    public static class URLEncoder
    {
        internal const int caseDiff = 32;

        public const int MAX_RADIX = 36;

        public const int MIN_RADIX = 2;

        /// <summary>
        /// Bits are set for a–z, A–Z, 0–9, space, '-', '_', '.' and '*'; each other character is
        /// percent-encoded.
        /// </summary>
        internal static BitSet dontNeedEncoding;

        static URLEncoder()
        {
            dontNeedEncoding = new BitSet( 256 );
            int ch = 97;
            for (; ch <= 122; ch++)
            {
                dontNeedEncoding.set( ch );
            }
            ch = 65;
            for (; ch <= 90; ch++)
            {
                dontNeedEncoding.set( ch );
            }
            ch = 48;
            for (; ch <= 57; ch++)
            {
                dontNeedEncoding.set( ch );
            }
            dontNeedEncoding.set( ' ' );
            dontNeedEncoding.set( '-' );
            dontNeedEncoding.set( '_' );
            dontNeedEncoding.set( '.' );
            dontNeedEncoding.set( '*' );
        }

        /// <summary>
        /// Adds '?' when the URL has none and '&amp;' otherwise, then joins the parameters with
        /// '&amp;': "a?x=1" with {"y=2","z=3"} gives "a?x=1&amp;y=2&amp;z=3". An empty array
        /// returns the URL unchanged.
        /// </summary>
        public static String addParameters2(String url, String[] parameters)
        {
            if ( parameters.Length > 0 )
            {
                if ( url.IndexOf( '?' ) < 0 )
                {
                    url += "?";
                } else
                {
                    url += "&";
                }
                for (int index = 0; index < parameters.Length; index++)
                {
                    if ( index != 0 )
                    {
                        url += "&";
                    }
                    url += parameters[index];
                }
            }
            return url;
        }

        /// <summary>
        /// Returns the same string instance when no character needed changing, so "abc" comes back
        /// as is, while "a b" becomes "a+b".
        /// </summary>
        public static String encode(String s)
        {
            String encodingName = "UTF-8";
            bool changed = false;
            int bufferSize = 10;
            StringBuilder result = new StringBuilder( s.Length );
            for (int index = 0; index < s.Length; index++)
            {
                int ch = (int)s[index];
                if ( dontNeedEncoding.get( ch ) )
                {
                    if ( ch == ' ' )
                    {
                        ch = 43;
                        changed = true;
                    }
                    result.Append( (char)ch );
                } else
                {
                    // Each character that needs encoding gets a new stream and writer, and the
                    // finally block disposes them.
                    MemoryStream buffer = null;
                    StreamWriter writer = null;
                    try
                    {
                        buffer = new MemoryStream( bufferSize );
                        int preambleLength = 0;
                        Encoding encoding;
                        try
                        {
                            encoding = Encoding.GetEncoding( encodingName );
                            // The preamble length is kept so that any byte-order-mark bytes the
                            // writer puts at the start of the stream are skipped when copying.
                            preambleLength = encoding.GetPreamble().Length;
                            writer  = new StreamWriter(buffer, encoding);
                        }
                        catch (ArgumentException ex)
                        {
                            Log.log(Log.ERROR, "must not be", ex);
                        }
                        int next;
                        try
                        {
                            writer.Write( (char)ch );
                            // A high surrogate (U+D800–U+DBFF) followed by a low surrogate
                            // (U+DC00–U+DFFF) is written together with it, so the pair becomes one
                            // 4-byte UTF-8 sequence, and index skips the low half.
                            if ( ch >= 55296 && ch <= 56319 && index + 1 < s.Length )
                            {
                                next = (int)s[index + 1];
                                if ( next >= 56320 && next <= 57343 )
                                {
                                    writer.Write( (char)next );
                                    index++;
                                }
                            }
                            writer.Flush();
                        }
                        catch (IOException)
                        {
                            // If writing fails, the character adds nothing to the result and the
                            // loop goes on.
                            buffer.SetLength(0);
                            buffer.Position = 0;
                            continue;
                        }
                        // The bytes are signed here, but masking the shifted value with 15 keeps
                        // the digits right: 'é' (U+00E9) becomes "%C3%A9".
                        sbyte[] bytes = (sbyte[])(Object)buffer.ToArray();
                        for (int byteIndex = preambleLength; byteIndex < bytes.Length; byteIndex++)
                        {
                            result.Append( '%' );
                            char hexDigit = URLEncoder.forDigit( ( bytes[byteIndex] >> 4 ) & 15, 16 );
                            result.Append( hexDigit );
                            hexDigit = URLEncoder.forDigit( bytes[byteIndex] & 15, 16 );
                            result.Append( hexDigit );
                        }
                        buffer.SetLength(0);
                        buffer.Position = 0;
                        changed = true;
                    }
                    finally
                    {
                        // Disposing the writer also disposes the stream it wraps; the stream is
                        // disposed on its own only when the writer was never created.
                        if (writer != null)
                        {
                            writer.Dispose();
                        } else if (buffer != null)
                        {
                            buffer.Dispose();
                        }
                    }
                }
            }
            if ( !changed )
            {
                return s;
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns '\0' for a digit outside 0..radix-1 or a radix outside 2..36. Digits 0–9 map to
        /// '0'–'9', and 10–35 map to uppercase 'A'–'Z' (55 + 10 = 65, 'A').
        /// </summary>
        private static char forDigit(int digit, int radix)
        {
            if ( digit >= radix || digit < 0 )
            {
                return '\0';
            }
            if ( radix < 2 || radix > MAX_RADIX )
            {
                return '\0';
            }
            if ( digit < 10 )
            {
                return (char)( 48 + digit );
            }
            return (char)( 55 + digit );
        }
    }
}
