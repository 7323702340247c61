namespace com.selvano.common.log
{
	/// <summary>
	/// Where Log writes when no Logger is set: the platform's trace output.
	/// </summary>
	public static class Trace
	{
		public static void log(string message)
		{
			System.Diagnostics.Trace.WriteLine(message);
		}
	}
}
