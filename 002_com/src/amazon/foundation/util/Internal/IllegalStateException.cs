using System;

namespace com.amazon.foundation.util.Internal
{
	/// <summary>
	/// Thrown when a method is called at a time the object's state does not allow.
	/// </summary>
	public class IllegalStateException : Exception
	{
		public IllegalStateException() : base()
		{
		}
		public IllegalStateException(string message) : base(message)
		{
		}
	}
}
