/*
 * Three distinct int codes: nothing done, done with a refresh needed, or done without one.
 */
namespace com.amazon.kcp.reader.models
{
	public struct IObjectSelectorContants
	{
		public const int NO_ACTION_PERFORMED = 0;
		
		public const int ACTION_PERFORMED_REFRESH_REQUIRED = 1;
		
		public const int ACTION_PERFORMED_NO_REFRESH_REQUIRED = 2;
	}
}
