namespace com.amazon.topaz.exception
{
	/// <summary>
	/// Thrown when a binary XML node has a type that is not allowed where it was found.
	/// </summary>
	public class InvalidNodeTypeException : TopazException
	{
		private const long serialVersionUID = 1L;

		public InvalidNodeTypeException(string message) : base(message)
		{
		}
	}
}
