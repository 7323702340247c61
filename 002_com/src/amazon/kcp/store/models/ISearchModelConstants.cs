/*
 * Sets the search page size to 10 and gives model types the codes 0 to 8 with no gaps, so each
 * type is also a valid array index.
 */
namespace com.amazon.kcp.store.models
{
	public struct ISearchModelConstants
	{
		public const int SEARCH_PAGE_SIZE = 10;
		
		public const int enumSearch = 0;
		
		public const int enumSimilarities = 1;
		
		public const int enumBestSellers = 2;
		
		public const int enumTopSellers = 3;
		
		public const int enumNewNoteworthy = 4;
		
		public const int enumEditorsPicks = 5;
		
		public const int enumRecommendedForYou = 6;
		
		public const int enumBrowseANode = 7;
		
		public const int enumBrowseSubcategory = 8;
		
		/// <summary>
		/// One past the last code: an array sized by 9 has indexes 0 to 8, with 8 being browse
		/// subcategory. A new type would take 9 and this count would rise to 10.
		/// </summary>
		public const int enumModelTypeCount = 9;
	}
}
