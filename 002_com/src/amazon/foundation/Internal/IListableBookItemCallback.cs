/*
 * Callback contract that receives an IListableBook argument when executed.
 */
using com.amazon.kcp.library.models;

namespace com.amazon.foundation.Internal
{
	/**
	 * @category EventCallback
	 */
	public interface IListableBookItemCallback
	{
		void execute(IListableBook book);
	}
}
