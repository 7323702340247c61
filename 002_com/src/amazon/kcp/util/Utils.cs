using System;
using System.Text;

namespace com.amazon.kcp.util
{
	/// <summary>
	/// Small string, URL and time helpers shared by the application layer.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Name of the query parameter that addNonceToURL appends.
		/// </summary>
		public const string NONCE_PARAMETER = "nonce";

		private static readonly Random nonceGenerator = new Random();

		/// <summary>
		/// Appends a random nonce parameter, with "?" or "&amp;" as the query needs: "a" gives
		/// "a?nonce=N" and "a?b=1" gives "a?b=1&amp;nonce=N".
		/// </summary>
		public static string addNonceToURL(string url)
		{
			long nonce;
			lock (nonceGenerator)
			{
				nonce = ((long)nonceGenerator.Next() << 31) | (long)nonceGenerator.Next();
			}
			return url + (url.IndexOf('?') > -1 ? "&" : "?") + NONCE_PARAMETER + "=" + nonce;
		}

		/// <summary>
		/// Null-safe equality: two nulls are equal, a null and a value are not.
		/// </summary>
		public static bool areEqual(object a, object b)
		{
			if (a == null)
			{
				return b == null;
			}
			return a.Equals(b);
		}

		/// <summary>
		/// Upper-cases the first letter and lower-cases the rest, so "SUCCESS" gives "Success".
		/// </summary>
		public static string capitalize(string value)
		{
			if (isNullOrEmpty(value))
			{
				return value;
			}
			return value.Substring(0, 1).ToUpperInvariant() + value.Substring(1).ToLowerInvariant();
		}

		/// <summary>
		/// Offset of local time from GMT in minutes, e.g. -300 for five hours west of Greenwich.
		/// </summary>
		public static int getGMTOffsetInMinutes()
		{
			return (int)TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalMinutes;
		}

		/// <summary>
		/// The type name without its namespace, e.g. "IOException".
		/// </summary>
		public static string getSimpleClassName(Type type)
		{
			return type.Name;
		}

		public static bool isNullOrEmpty(string value)
		{
			return value == null || value.Length == 0;
		}

		/// <summary>
		/// Left-pads the decimal value with zeros to the given width: (7, 2) gives "07".
		/// </summary>
		public static string padWithZeros(int value, int width)
		{
			return value.ToString().PadLeft(width, '0');
		}

		/// <summary>
		/// Keeps letters, digits, '.', '-' and '_' and turns every other character into '_', so
		/// the value cannot break the separators of a metrics line or a query. Null gives "".
		/// </summary>
		public static string sanitizeURLParameterForDMSMetricsReporting(string value)
		{
			if (value == null)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				bool keep = (c < 128 && char.IsLetterOrDigit(c)) || c == '.' || c == '-' || c == '_';
				sb.Append(keep ? c : '_');
			}
			return sb.ToString();
		}
	}
}
