using com.amazon.winphone.util;
using System;
using System.Globalization;

namespace com.amazon.winphone.util
{
	
	/// <summary>
	/// Exception thrown for an unsupported encoding. The two-string constructor formats the reason
	/// and the encoding name into the message.
	/// </summary>
	public class UnsupportedEncodingException:System.Exception
	{
		/// <summary>
		/// Creates a new instance of UnsupportedEncodingException with no detail message.
		/// </summary>
		public UnsupportedEncodingException():base()
		{
		}
		
		/// <summary>
		/// Creates a new instance of UnsupportedEncodingException with
		/// the specified detail message.
		/// </summary>
		/// <param name="reason">
		/// The reason for the exception.
		/// </param>
		public UnsupportedEncodingException(string reason):base(reason)
		{
		}
		
		/// <summary>
		/// Creates a new instance of UnsupportedEncodingException with
		/// the specified detail message and underlying cause.
		/// </summary>
		/// <param name="reason">
		/// The reason for the exception.
		/// </param>
		/// <param name="innerException">
		/// The underlying cause.
		/// </param>
		public UnsupportedEncodingException(string reason, System.Exception innerException):base(reason, innerException)
		{
		}
		
		/// <summary>
		/// Creates a new instance of UnsupportedEncodingException with
		/// the specified detail message and encoding name
		/// </summary>
		/// <param name="reason">
		/// The reason for the exception.
		/// </param>
		/// <param name="encoding">
		/// The string name of the unsupported encoding.
		/// </param>
		public UnsupportedEncodingException(string reason, string encoding):base(string.Format(CultureInfo.InvariantCulture, "Reason {0}\nEncoding: {1}", reason, encoding))
		{
		}
	}
}
