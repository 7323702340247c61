namespace com.selvano.common.library.reader.bookreader
{
	/// <summary>
	/// The code pages a book header names for its text.
	/// </summary>
	public static class SelvanoCharSubsets
	{
		public const int MBP_CODEPAGE_WESTERN = 1252;
		public const int MBP_CODEPAGE_UTF8 = 65001;
	}
}
