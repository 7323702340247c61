using com.amazon.kcp.application.models.Internal;
using com.amazon.foundation.Internal;
namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// Callback that can be used within class structures. This implements IStatefulTodoItemCallback a custom type.
    /// </summary>
    public class StatefulTodoItemCallback : GenericCallback<StatefulTodoItemWrapper>, IStatefulTodoItemCallback
    {
        ///
        /// <param name="callback"> The callback providing the actual IStatefulTodoItemCallback capability. </param>
        public StatefulTodoItemCallback(EventProviderCallback<StatefulTodoItemWrapper> callback) : base(callback)
        {
        }
    }
}
