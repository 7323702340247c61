using System;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.application.models.Internal
{

	public class StatefulTodoItemWrapper : IStatusTracker 
	{
		/// <summary>
		/// A string-backed constant set; Equals is not overridden, so instances compare by
		/// reference and getCompletionStatus exposes only their text.
		/// </summary>
		public class CompletionStatus 
		{
			public static readonly CompletionStatus CANCELLED = new CompletionStatus("CANCELLED");
			public static readonly CompletionStatus COMPLETED = new CompletionStatus("COMPLETED");
			public static readonly CompletionStatus FAILED = new CompletionStatus("FAILED");
			public static readonly CompletionStatus UNRECOGNIZED = new CompletionStatus("UNRECOGNIZED");
			private String s;
			public CompletionStatus(String s)
			{
				this.s = s;
			}
			public override String ToString()
			{
				return this.s;
			}
		}

		/// <summary>
		/// The texts of SERVER_ERROR, FILE_SYSTEM_FULL, CDE_ERROR and UNRECOGNIZED_ERROR double as
		/// state strings that reportState recognises; NO_ERROR and TIMEOUT_ERROR are never matched
		/// there.
		/// </summary>
		public class Error 
		{
			public static readonly Error CDE_ERROR = new Error("CDEError");
			public static readonly Error FILE_SYSTEM_FULL = new Error("FileSystemFullError");
			public static readonly Error NO_ERROR = new Error("NoError");
			public static readonly Error SERVER_ERROR = new Error("ServerError");
			public static readonly Error TIMEOUT_ERROR = new Error("TimeoutError");
			public static readonly Error UNRECOGNIZED_ERROR = new Error("UnrecognizedError");
			private String s;
			public Error(String s)
			{
				this.s = s;
			}
			public override String ToString()
			{
				return this.s;
			}
		}

		/// <summary>
		/// No report changes these states; they are assigned only through setState.
		/// </summary>
		public class State 
		{
			public static readonly State FINISHED_STATE = new State("FinishedState");
			public static readonly State NO_STATE = new State("NoState");
			public static readonly State PROCESSING_STATE = new State("ProcessingState");
			public static readonly State QUEUED_STATE = new State("QueuedState");
			public static readonly State REMOVING_FROM_TODO_STATE = new State("RemovingFromTodoState");
			private String s;
			public State(String s)
			{
				this.s = s;
			}
			public override String ToString()
			{
				return this.s;
			}
		}

		private StatefulTodoItemWrapper.CompletionStatus completionStatus = StatefulTodoItemWrapper.CompletionStatus.COMPLETED;
		private readonly MultipleDelegateStatusTracker delegates = new MultipleDelegateStatusTracker();
		private StatefulTodoItemWrapper.Error error = StatefulTodoItemWrapper.Error.NO_ERROR;
		/// <summary>
		/// Taken from the constructor; needsRemoteRemoval returns it except in one case.
		/// </summary>
		private Boolean isFromRemoteQueue;
		private StatefulTodoItemWrapper.State state = StatefulTodoItemWrapper.State.NO_STATE;
		private String substate;
		private TodoItem todoItem;
		public StatefulTodoItemWrapper(TodoItem item, bool isFromRemoteQueue)
		{
			this.todoItem = item;
			this.isFromRemoteQueue = isFromRemoteQueue;
		}
		public String getCompletionStatus()
		{
			return this.completionStatus.ToString();
		}

		public StatefulTodoItemWrapper.Error getError()
		{
			return this.error;
		}

		public StatefulTodoItemWrapper.State getState()
		{
			return this.state;
		}

		public String getSubstate()
		{
			return this.substate;
		}

		public TodoItem getTodoItem()
		{
			return this.todoItem;
		}

		/// <summary>
		/// A download name-update item titled exactly "Deregister" is never removed remotely, even
		/// when it came from the remote queue; all other items follow isFromRemoteQueue.
		/// </summary>
		public bool needsRemoteRemoval()
		{
			if(this.todoItem.getAction().Equals(TodoItem.Action.DOWNLOAD) &&
				this.todoItem.getType().Equals(TodoItem.Type.NAME_UPDATE) &&
				this.todoItem.getTitle().Equals("Deregister"))
			{
				return false;
			}
			return this.isFromRemoteQueue;
		}

		public void registerStatusTracker(IStatusTracker statusTracker)
		{
			this.delegates.registerDelegate(statusTracker);
		}

		public virtual void reportCurrentProgress(long progress)
		{
			this.delegates.reportCurrentProgress(progress);
		}

		/// <summary>
		/// state must not be null. The substate is stored before any matching, even if state
		/// matches no branch. Matching is case-sensitive and ordinal, so both "ServerError" and
		/// "Server Error" yield FAILED with SERVER_ERROR. A string that matches nothing leaves
		/// status and error as they were, so a later report does not clear an earlier failure.
		/// </summary>
		public virtual void reportState(String state, String substate = null)
		{
			this.substate = substate;
			if (state.Equals(StatefulTodoItemWrapper.Error.SERVER_ERROR.ToString()) || state.Equals("Server Error"))
			{
				this.completionStatus = StatefulTodoItemWrapper.CompletionStatus.FAILED;
				this.error = StatefulTodoItemWrapper.Error.SERVER_ERROR;
			}
			else if (state.Equals(StatefulTodoItemWrapper.Error.FILE_SYSTEM_FULL.ToString()))
			{
				this.completionStatus = StatefulTodoItemWrapper.CompletionStatus.FAILED;
				this.error = StatefulTodoItemWrapper.Error.FILE_SYSTEM_FULL;
			}
			else if (state.Equals(StatefulTodoItemWrapper.Error.CDE_ERROR.ToString()))
			{
				this.completionStatus = StatefulTodoItemWrapper.CompletionStatus.FAILED;
				this.error = StatefulTodoItemWrapper.Error.CDE_ERROR;
			}
			else if (state.Equals(StatefulTodoItemWrapper.Error.UNRECOGNIZED_ERROR.ToString()))
			{
				this.completionStatus = StatefulTodoItemWrapper.CompletionStatus.UNRECOGNIZED;
				this.error = StatefulTodoItemWrapper.Error.UNRECOGNIZED_ERROR;
			}
			else if (state.Equals(StatefulTodoItemWrapper.CompletionStatus.CANCELLED.ToString()))
			{
				// Cancellation changes only the completion status; any error recorded earlier
				// stays.
				this.completionStatus = StatefulTodoItemWrapper.CompletionStatus.CANCELLED;
			}
			// Delegates receive the original strings whichever branch ran.
			this.delegates.reportState(state, substate);
		}

		public virtual void setMaxProgress(long max)
		{
			this.delegates.setMaxProgress(max);
		}

		public void setState(StatefulTodoItemWrapper.State state)
		{
			this.state = state;
		}
	}
}
