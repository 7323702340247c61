/*
 * Static holder for one process-wide override setting, meant to be one of the three constants.
 */
namespace com.amazon.kcp.testing
{
	public sealed class BookTesting
	{
		public const int LPR_OVERRIDE_GO_TO_BEGINNING = 1;
		public const int LPR_OVERRIDE_GO_TO_MIDDLE = 2;
		public const int LPR_OVERRIDE_OFF = 0;
		private static int lprOverride;

		private BookTesting()
		{
		}

		public static int getLPROverride()
		{
			return BookTesting.lprOverride;
		}

		public static void setLPROverride(int lprOverride)
		{
			BookTesting.lprOverride = lprOverride;
		}
	}
}
