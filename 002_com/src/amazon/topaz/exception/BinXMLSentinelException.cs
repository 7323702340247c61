namespace com.amazon.topaz.exception
{
	/// <summary>
	/// Thrown when a binary XML stream does not hold the marker byte expected at that point.
	/// </summary>
	public class BinXMLSentinelException : TopazException
	{
		private const long serialVersionUID = 1L;

		public BinXMLSentinelException(string message) : base(message)
		{
		}
	}
}
