namespace com.amazon.topaz.exception
{
	/// <summary>
	/// Thrown when a book is protected and none of the PIDs tried opens it, or when its protected
	/// chunks are read before a PID has been accepted.
	/// </summary>
	public class DRMException : TopazException
	{
		private const long serialVersionUID = 1L;

		public DRMException(string message) : base(message)
		{
		}
	}
}
