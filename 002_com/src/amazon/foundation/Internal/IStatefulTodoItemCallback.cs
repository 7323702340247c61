/*
 * Callback contract that receives a StatefulTodoItemWrapper argument when executed.
 */
using com.amazon.kcp.application.models.Internal;

namespace com.amazon.foundation.Internal
{
	/// @category EventCallback
	public interface IStatefulTodoItemCallback
	{
		void execute(StatefulTodoItemWrapper arg);
	}
}
