/*
 * Callback contract that receives the ILocalBookItem affected by an event.
 */
using com.amazon.kcp.library.models;

namespace com.amazon.foundation.Internal
{
	/**
	 * @category EventCallback
	 */
	public interface ILocalBookItemCallback
	{
		void execute(ILocalBookItem book);
	}
}
