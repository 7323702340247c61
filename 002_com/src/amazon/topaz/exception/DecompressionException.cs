/*
 * A TopazException subtype that carries only a message.
 */
namespace com.amazon.topaz.exception
{
	public class DecompressionException : TopazException
	{
		private const long serialVersionUID = 1L;

		public DecompressionException(string message) : base(message)
		{
			//empty constructor
		}
	}
}
