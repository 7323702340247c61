/*
 * Holds string constants for recording the last book read and whether it was a sample or a full
 * book. Const values are inlined into callers, so changing the text needs every user recompiled.
 */
using System;


namespace com.amazon.kcp.reader
{
	public static class IReaderControllerConstants
	{
		public const String KEY_LAST_BOOK_IS_SAMPLE = "LAST_BOOK_IS_SAMPLE";
		
		public const String KEY_LAST_BOOK_READ = "LAST_BOOK_READ";
		
		public const String LAST_BOOK_IS_FULL_BOOK = "FULL_BOOK";
		
		public const String LAST_BOOK_IS_SAMPLE = "SAMPLE";
	}
}
