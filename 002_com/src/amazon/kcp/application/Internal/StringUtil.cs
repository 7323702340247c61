namespace com.amazon.kcp.application.Internal
{
	/// <summary>
	/// String helpers for values received from the server.
	/// </summary>
	public static class StringUtil
	{
		/// <summary>
		/// Splits at every separator and keeps empty parts: "a,,b" gives "a", "", "b". Null gives
		/// null.
		/// </summary>
		public static string[] split(string value, char separator)
		{
			return value == null ? null : value.Split(separator);
		}
	}
}
