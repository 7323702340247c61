namespace com.selvano.common.library.reader.bookreader
{
	/// <summary>
	/// Values of the book header that EBook reads the text records with.
	/// </summary>
	public static class SelvanoConstants
	{
		/// <summary>Text records stored as they are.</summary>
		public const int PDB_COMPRESSION_NONE = 1;
		/// <summary>Text records compressed the PalmDoc way.</summary>
		public const int PDB_COMPRESSION_DOCSTD = 2;
		/// <summary>Text records compressed with the Huffman dictionary (HUFF/CDIC records).</summary>
		public const int PDB_COMPRESSION_HUFF_CDIC = 72;

		/// <summary>
		/// Bit 0 of the trailing byte types: the record ends with the bytes of a UTF-8 char that
		/// overlaps the next record. That sequence is not a sized trailing entry.
		/// </summary>
		public const int FLAG_TB_MULTIBYTE_OVERLAP = 1;
	}
}
