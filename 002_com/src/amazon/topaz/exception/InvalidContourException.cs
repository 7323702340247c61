/*
 * TopazException subtype that only passes its message to the base class.
 */
namespace com.amazon.topaz.exception
{
	public class InvalidContourException:TopazException
	{
	    new private const long serialVersionUID = 1L;

		public InvalidContourException(string message):base(message)
		{
		}
	}
}
