/*
 * Defines bookmark sign sizes, color mode codes, per-mode default colors and relative page shift
 * codes for book display. Each of the normal, night and sepia modes has seven defaults:
 * background, text, highlight, link, note, note icon and selected note icon, each packed into an
 * int.
 */
using com.amazon.system.drawing;

namespace com.amazon.kcp.reader.models
{
	public static class IBookDisplayConstants
	{
		public const int BOOKMARK_SIGN_MARGIN = 15;
		
		public const int BOOKMARK_SIGN_SIDE = 20;
		
		/// <summary>
		/// -1 lies outside the 0 to 2 range of the real modes, so it can mark an unset mode without
		/// colliding with normal, night or sepia.
		/// </summary>
		public const int COLOR_MODE_INVALID = -1;
		
		public const int COLOR_MODE_NIGHT = 1;
		
		public const int COLOR_MODE_NORMAL = 0;
		
		public const int COLOR_MODE_SEPIA = 2;
		
		/// <summary>
		/// Every default here has 0xFF as its top byte, which puts the literal above int.MaxValue;
		/// unchecked wraps it to a negative int with the same bits. Under the masks in
		/// GraphicsExtendedConstants that top byte is the alpha channel.
		/// </summary>
		public const int DEFAULT_COLOR_NIGHT_MODE_BACKGROUND = unchecked((int)0xFF000000);
		
		public const int DEFAULT_COLOR_NIGHT_MODE_HIGHLIGHT = unchecked((int)0xFF003399);
		
		public const int DEFAULT_COLOR_NIGHT_MODE_LINK = unchecked((int)0xFF8FC0E9);
		
		public const int DEFAULT_COLOR_NIGHT_MODE_NOTE = unchecked((int)0xFF5F5F5F);
		
		public const int DEFAULT_COLOR_NIGHT_MODE_NOTE_ICON = unchecked((int)0xFF81AFEF);
		
		public const int DEFAULT_COLOR_NIGHT_MODE_NOTE_ICON_SELECTED = unchecked((int)0xFF1658AE);
		
		public const int DEFAULT_COLOR_NIGHT_MODE_TEXT = unchecked((int)0xFFA0B2B6);
		
		public const int DEFAULT_COLOR_NORMAL_MODE_BACKGROUND = unchecked((int)0xFFFFFFFF);
		
		public const int DEFAULT_COLOR_NORMAL_MODE_HIGHLIGHT = unchecked((int)0xFFFFFF9B);
		
		public const int DEFAULT_COLOR_NORMAL_MODE_LINK = unchecked((int)0xFF0055AA);
		
		public const int DEFAULT_COLOR_NORMAL_MODE_NOTE = unchecked((int)0xFFD0D0D0);
		
		/// <summary>
		/// Note icon and selected note icon values are identical in all three modes; normal and
		/// sepia also share highlight and link, while background, text and note differ in every
		/// mode.
		/// </summary>
		public const int DEFAULT_COLOR_NORMAL_MODE_NOTE_ICON = unchecked((int)0xFF81AFEF);
		
		public const int DEFAULT_COLOR_NORMAL_MODE_NOTE_ICON_SELECTED = unchecked((int)0xFF1658AE);
		
		public const int DEFAULT_COLOR_NORMAL_MODE_TEXT = unchecked((int)0xFF000000);
		
		public const int DEFAULT_COLOR_SEPIA_MODE_BACKGROUND = unchecked((int)0xFFE9D8BA);
		
		public const int DEFAULT_COLOR_SEPIA_MODE_HIGHLIGHT = unchecked((int)0xFFFFFF9B);
		
		public const int DEFAULT_COLOR_SEPIA_MODE_LINK = unchecked((int)0xFF0055AA);
		
		public const int DEFAULT_COLOR_SEPIA_MODE_NOTE = unchecked((int)0xFFF1E9D9);
		
		public const int DEFAULT_COLOR_SEPIA_MODE_NOTE_ICON = unchecked((int)0xFF81AFEF);
		
		public const int DEFAULT_COLOR_SEPIA_MODE_NOTE_ICON_SELECTED = unchecked((int)0xFF1658AE);
		
		public const int DEFAULT_COLOR_SEPIA_MODE_TEXT = unchecked((int)0xFF625246);
		
		/// <summary>
		/// Relative page shifts are symmetric around REL_NO_SHIFT at 0: next is +2 and previous is
		/// -2, so negating one gives the other.
		/// </summary>
		public const int REL_NEXT_PAGE = 2;
		
		public const int REL_NO_SHIFT = 0;
		
		public const int REL_PREV_PAGE = -2;
	}
}
