/*
 * Holds one count constant, 20, named for the number of first words taken from a book view.
 */
using com.amazon.foundation;

namespace com.amazon.kcp.reader.models
{
	public static class IBookAnnotationsManagerConstants
	{
		public const int EBOOKVIEW_GET_FIRST_WORDS_COUNT = 20;
	}
}
