/*
 * Declares application paths, a persistent path and an event raised when they change.
 */
using System;
using com.amazon.foundation;

namespace com.amazon.system.io
{
	public interface IPathDescriptor
	{
		String[] getApplicationPaths();
		
		IEventProvider getChangedEvent();
		
		String getPersistentPath();
    }
}
