/*
 * Names pixel layout codes, each number from 0 to 13 used exactly once. Declarations are not in
 * numeric order, so check the whole set for a free value before adding one.
 */
namespace com.amazon.system.drawing
{
	public static class BufferedImageExtendedConstants
	{
		public const int TYPE_3BYTE_BGR = 5;
		
		public const int TYPE_4BYTE_ABGR = 6;
		
		public const int TYPE_4BYTE_ABGR_PRE = 7;
		
		public const int TYPE_BYTE_BINARY = 12;

        public const int TYPE_BYTE_GRAY = 10;

        public const int TYPE_BYTE_INDEXED = 13;

        /// <summary>
        /// 0 is the custom layout; the other thirteen codes, 1 to 13, name fixed layouts.
        /// </summary>
        public const int TYPE_CUSTOM = 0;
		
		public const int TYPE_INT_ARGB = 2;
		
		public const int TYPE_INT_ARGB_PRE = 3;
		
		public const int TYPE_INT_BGR = 4;

        public const int TYPE_INT_RGB = 1;

        public const int TYPE_USHORT_555_RGB = 9;

        public const int TYPE_USHORT_565_RGB = 8;

        public const int TYPE_USHORT_GRAY = 11;
	}
}
