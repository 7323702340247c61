using System.Collections.Generic;
using System.Threading;

namespace com.amazon.foundation.Internal
{
	/// <summary>
	/// Keeps track of the long-running background tasks (cover and metadata serialisation, list
	/// downloads). A task marks its start and end through its TaskControl, and calls Yield at the
	/// points where it can give the processor to other work.
	/// </summary>
	public class TaskManager
	{
		private static readonly TaskManager instance = new TaskManager();

		private readonly List<TaskControl> runningTasks = new List<TaskControl>();

		public static TaskManager getInstance()
		{
			return instance;
		}

		/// <summary>
		/// type is one of the TaskType values.
		/// </summary>
		public TaskControl createTaskControl(string name, int type)
		{
			return new TaskControl(this, name, type);
		}

		/// <summary>
		/// The number of tasks started and not yet ended.
		/// </summary>
		public int getRunningTaskCount()
		{
			lock (runningTasks)
			{
				return runningTasks.Count;
			}
		}

		/// <summary>
		/// The kinds of task.
		/// </summary>
		public static class TaskType
		{
			public const int IO = 1;
		}

		/// <summary>
		/// The handle one task uses to report itself; Start and End must come in pairs.
		/// </summary>
		public class TaskControl
		{
			private readonly TaskManager manager;
			private readonly string name;
			private readonly int type;

			internal TaskControl(TaskManager manager, string name, int type)
			{
				this.manager = manager;
				this.name = name;
				this.type = type;
			}

			public override string ToString()
			{
				return name + " (type " + type + ")";
			}

			public void Start()
			{
				lock (manager.runningTasks)
				{
					if (!manager.runningTasks.Contains(this))
					{
						manager.runningTasks.Add(this);
					}
				}
			}

			/// <summary>
			/// Lets other threads run before the task goes on.
			/// </summary>
			public void Yield()
			{
				Thread.Yield();
			}

			public void End()
			{
				lock (manager.runningTasks)
				{
					manager.runningTasks.Remove(this);
				}
			}
		}
	}
}
