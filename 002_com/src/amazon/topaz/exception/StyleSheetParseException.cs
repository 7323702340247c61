namespace com.amazon.topaz.exception
{
	/// <summary>
	/// Thrown when an XML style sheet cannot be parsed; the parser's error is kept as the cause.
	/// </summary>
	public class StyleSheetParseException : TopazException
	{
		private const long serialVersionUID = 1L;

		public StyleSheetParseException(string message, System.Exception cause) : base(message, cause)
		{
		}
	}
}
