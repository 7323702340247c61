using com.amazon.foundation;
using com.amazon.foundation.Internal;

namespace com.amazon.system.io.Internal
{
	/// <summary>
	/// The fixed paths of one data folder. They never change while the program runs, so the changed
	/// event is never raised.
	/// </summary>
	public class PathDescriptor : IPathDescriptor
	{
		private readonly string[] applicationPaths;
		private readonly EventProvider changedEvent = new EventProvider();
		private readonly string persistentPath;

		public PathDescriptor(string[] applicationPaths, string persistentPath)
		{
			this.applicationPaths = applicationPaths;
			this.persistentPath = persistentPath;
		}

		public string[] getApplicationPaths()
		{
			return (string[])applicationPaths.Clone();
		}

		public IEventProvider getChangedEvent()
		{
			return changedEvent;
		}

		public string getPersistentPath()
		{
			return persistentPath;
		}
	}
}
