namespace com.amazon.device.utils
{
	/// <summary>
	/// Sort orders of the book lists, as the mode codes ListableBookSorter takes.
	/// </summary>
	public static class CanonicalSortOrder
	{
		public const int BY_AUTHOR = 1;

		public const int BY_RECENT = 2;

		public const int BY_TITLE = 3;
	}
}
