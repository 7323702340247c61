/*
 * Raised when an element is requested past the end of an enumeration.
 */
using System;

namespace com.amazon.foundation.util.Internal
{
	public class NoSuchElementException : System.Exception
	{
		public NoSuchElementException() : base()
		{
		}
        
		public NoSuchElementException(string s) : base(s)
		{
		}
	}
}
