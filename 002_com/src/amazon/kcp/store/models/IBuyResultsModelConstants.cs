/*
 * Purchase type codes: 0 for a normal purchase and 1 for a sample.
 */
namespace com.amazon.kcp.store.models
{
	public struct IBuyResultsModelConstants
	{
		public const int EBookPurchaseTypeNormal = 0;
		
		public const int EBookPurchaseTypeSample = 1;
	}
}
