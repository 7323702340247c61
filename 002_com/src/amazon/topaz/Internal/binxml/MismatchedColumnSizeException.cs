using com.amazon.topaz.exception;

namespace com.amazon.topaz.Internal.binxml
{
	/// <summary>
	/// Thrown when the columns of a serialized table do not all have the same height.
	/// </summary>
	public class MismatchedColumnSizeException : TopazException
	{
		private const long serialVersionUID = 1L;

		public MismatchedColumnSizeException(string message) : base(message)
		{
		}
	}
}
