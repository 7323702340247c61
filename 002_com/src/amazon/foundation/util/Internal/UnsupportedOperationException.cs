/*
 * Exception type with the two standard constructors, one empty and one taking a message, and
 * nothing more.
 */
using System;

namespace com.amazon.foundation.util.Internal
{
	public class UnsupportedOperationException : Exception
	{
		public UnsupportedOperationException() : base()
		{
		}
		public UnsupportedOperationException(string message) : base(message)
		{
		}
	}
}
