/*
 * Keeps one process-wide Utilities in a volatile field; setting null throws, and reads before any
 * set return null.
 */
using System;

namespace com.amazon.system
{
	public sealed class SynchronizationUtilities
	{
		private static volatile Utilities utilities;
		public static Utilities getUtilities()
		{
			return utilities;
		}
		public static void setUtilities(Utilities util)
		{
			if (util == null)
			{
				throw new NullReferenceException();
			}
			utilities = util;
		}
	}
}
