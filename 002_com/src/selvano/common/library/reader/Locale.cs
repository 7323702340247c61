namespace com.selvano.common.library.reader
{
	/// <summary>
	/// Language codes of a book header (the primary language of its locale field) that layout
	/// treats apart: these languages are not hyphenated.
	/// </summary>
	public static class Locale
	{
		public const int CHINESE = 0x04;
		public const int JAPANESE = 0x11;
		public const int KOREAN = 0x12;
	}
}
