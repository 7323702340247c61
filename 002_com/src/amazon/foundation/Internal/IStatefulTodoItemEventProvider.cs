namespace com.amazon.foundation.Internal
{
	/// This "interface" should be implemented by classes which provide
	/// an event that is fired with a StatefulTodoItem argument. The attribute tags
	/// are used as an additional indicator of how the callback method in the
	/// interface should be called.
	/// 	<para>
	/// @category EventCallback
	/// </para>
	public interface IStatefulTodoItemEventProvider
	{
		/// @hide
		bool isRegistered(IStatefulTodoItemCallback callback);

		/// @hide
		bool register(IStatefulTodoItemCallback callback);

		/// @hide
		bool unregister(IStatefulTodoItemCallback callback);
	}
}
