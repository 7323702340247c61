/*
 * Adapts a generic callback to IListableBook items, so a book-item event callback can be passed
 * wherever IListableBookItemCallback is expected.
 */
using com.amazon.kcp.library.models;

namespace com.amazon.foundation.Internal
{
	public class ListableBookItemCallback : GenericCallback<IListableBook>, IListableBookItemCallback
	{
		public ListableBookItemCallback(EventProviderCallback<IListableBook> callback) : base(callback)
		{
		}
	}
}
