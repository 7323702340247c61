using KCPBuildInfo = com.amazon.kcp.Internal.KCPBuildInfo;

namespace com.amazon.kcp.debug
{
	/// <summary>
	/// Debug switches of the application; they follow the build flags, so a release build has
	/// them off.
	/// </summary>
	public static class Debug
	{
		public static bool isEnabled()
		{
			return KCPBuildInfo.DEBUG;
		}
	}
}
