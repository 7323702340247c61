/*
 * Message-only TopazException subtype that adds no state of its own.
 */
using System;

namespace com.amazon.topaz.exception
{
	public class EndOfFileException : TopazException
	{
		private const long serialVersionUID = 1;

		public EndOfFileException(String message)
			: base(message)
		{
		}
	}
}
