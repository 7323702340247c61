namespace com.selvano.common.log
{
	/// <summary>
	/// Other names for the Log types, as some callers write them.
	/// </summary>
	public static class LogLevel
	{
		public const int FATAL = Log.ERROR;
		public const int ERROR = Log.ERROR;
		public const int Error = Log.ERROR;
		public const int DS_ERROR = Log.ERROR;
		public const int WARN = Log.WARNING;
		public const int Warning = Log.WARNING;
		public const int TRACE = Log.DEBUG;
	}
}
