/*
 * Defines color blit operation codes and the byte layout of a packed 32-bit color: alpha in bits
 * 24 to 31, red 16 to 23, green 8 to 15 and blue 0 to 7.
 */
namespace com.amazon.system.drawing
{
	public static class GraphicsExtendedConstants
	{
		/// <summary>
		/// Mask, then shift: for 0x80FF4020, (c &amp; RED_MASK) &gt;&gt; RED_SHIFT is 0xFF, or 255.
		/// For alpha, C# &gt;&gt; on int keeps the sign, so a top byte of 0x80 shifts to -128
		/// unless masked again with 0xff.
		/// </summary>
		private const int ALPHA_MASK = unchecked((int)0xff000000);
		
		private const int ALPHA_SHIFT = 24;
		
		/// <summary>
		/// OR is 0 and AND is 2; 1 has no name here.
		/// </summary>
		public const int BLIT_AND = 2;
		
		public const int BLIT_OR = 0;
		
		private const int BLUE_MASK = 0xff;
		
		private const int BLUE_SHIFT = 0;
		
		private const int GREEN_MASK = 0xff00;
		
		private const int GREEN_SHIFT = 0x08;
		
		private const int RED_MASK = 0xff0000;
		
		private const int RED_SHIFT = 0x10;
	}
}
