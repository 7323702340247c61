/*
 * Holds two separate code sets: availability 0 to 3 and orderable 0 to 2. Both start at 0, so 1
 * means preorder in one and yes in the other; keep each value tied to its own set.
 */
namespace com.amazon.kcp.store.models
{
	public struct IBookInfoConstants
	{
		public const int EBookAvailabilityPurchase = 0;
		
		public const int EBookAvailabilityPreorder= 1;
		
		public const int EBookAvailabilityUnavailable = 2;
		
		public const int EBookAvailabilityUnavailableForDevice = 3;
		
		public const int EBookOrderableUnknown = 0;
		
		public const int EBookOrderableYes = 1;
		
		public const int EBookOrderableNo = 2;
	}
}
