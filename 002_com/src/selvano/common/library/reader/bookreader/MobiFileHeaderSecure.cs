using com.amazon.system.security;
using com.selvano.common.library.reader.book;

namespace com.selvano.common.library.reader.bookreader
{
	/// <summary>
	/// The header of record 0 as EBook reads it, with the check of whether the book may be
	/// opened: only a book whose text is not encrypted is accepted. No key is made for an
	/// encrypted book.
	/// </summary>
	public class MobiFileHeaderSecure : MobiFileHeader
	{
		public MobiFileHeaderSecure(sbyte[] pdbHeader, sbyte[] rc0, bool readAllData)
			: base(pdbHeader, rc0, readAllData)
		{
		}

		/// <summary>
		/// Whether the book may be read: its text records are not encrypted (wSpare2, the
		/// encryption of the text, is 0).
		/// </summary>
		public bool isAccepted(sbyte[] record0, Security security, string identifier)
		{
			return wSpare2 == 0;
		}

		/// <summary>
		/// The key of the text records: there is none, since encrypted books are refused.
		/// </summary>
		public sbyte[] getKey()
		{
			return null;
		}
	}
}
