using com.amazon.kcp.store.models;

namespace com.amazon.foundation.Internal
{
	/// <summary>
	/// @category EventCallback
	/// </summary>
	public interface IBookDetailsCallback
	{
		/// <summary>
		/// Called with the book details the event concerns.
		/// </summary>
		void execute(IBookDetails arg);
	}
}
