using System;

namespace edu.pelsaro.mathcs.backport.java.util.concurrent
{
	/// <summary>
	/// Exception thrown when a blocking operation times out. Blocking operations
	/// for which a timeout is specified need a means to indicate that the timeout
	/// has occurred. For many such operations it is possible to return a value that
	/// indicates timeout; when that is not possible or desirable then
	/// {@code TimeoutException} should be declared and thrown.
	/// </summary>
	public class TimeoutException : Exception
	{
		/// <summary>
		/// This type has the same simple name as System.TimeoutException. Code that imports both
		/// namespaces must qualify the name.
		/// </summary>
		private const long serialVersionUID = 1900926677490660714L;

		/// <summary>
		/// Constructs a {@code TimeoutException} with no specified detail message.
		/// </summary>
		public TimeoutException() : base()
		{
		}

		/// <summary>
		/// Constructs a {@code TimeoutException} with the specified detail message.
		/// </summary>
		/// <param name="message"> the detail message </param>
		public TimeoutException(string message) : base(message)
		{
		}

	}

}
