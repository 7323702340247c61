namespace com.selvano.common.library.reader
{
	/// <summary>
	/// Feature names under which the timing of the reader's background work is logged (see
	/// Log.logFeature).
	/// </summary>
	public static class TimeProfiler
	{
		/// <summary>
		/// Scheduling and running of the layout of the next and previous pages.
		/// </summary>
		public const string PRERENDERING_THREAD = "PRERENDERING_THREAD";
	}
}
