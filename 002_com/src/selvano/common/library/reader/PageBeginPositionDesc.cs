using System;

namespace com.selvano.common.library.reader
{

	/// <summary>
	/// Marks where a page starts: position gives the byte offset, and a nonzero yOffset means the
	/// page break splits a block.
	/// </summary>
	public class PageBeginPositionDesc
	{
		/// <summary>
		/// Byte offset of the beginning of the page from the <BODY> tag
		/// </summary>
		public int position;
		/// <summary>
		/// Height of the block containing the page break. This will be 0 is the page break is between two blocks
		/// </summary>
		public int yOffset;
	}
}
