/*
 * Extends the util-namespace interface of the same name, written fully qualified to avoid the
 * clash, with checks for an event thread and for running on it.
 */
using com.amazon.system.util;

namespace com.amazon.system
{
	public interface Utilities : com.amazon.system.util.Utilities
	{
		bool hasEventThread();

		bool isEventThread();
	}
}
