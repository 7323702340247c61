/*
 * Reader test action codes: 1 next page, 2 jump, 3 close; 0 is not assigned.
 */
namespace com.amazon.kcp.testing
{
	public static class IReaderTestDriverConstants
	{
		public const int ACTION_CLOSE = 3;
		
		public const int ACTION_JUMP = 2;
		
		public const int ACTION_NEXT_PAGE = 1;
	}
}
