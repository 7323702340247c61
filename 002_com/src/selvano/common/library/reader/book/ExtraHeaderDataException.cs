using System;

namespace com.selvano.common.library.reader.book
{
	/// <summary>
	/// Thrown when the extra header data (EXTH) of a book header cannot be read or written.
	/// </summary>
	public class ExtraHeaderDataException : Exception
	{
		public ExtraHeaderDataException(string message)
			: base(message)
		{
		}
	}
}
