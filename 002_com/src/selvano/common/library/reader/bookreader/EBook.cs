using System;
using System.Collections.Generic;

using com.selvano.common.library.reader.indexes;
using com.selvano.common.log;
using com.selvano.common.library.reader.book;
using com.selvano.common.filesystem;
using com.selvano.common.parser;
using com.amazon.system.security;
using com.selvano.common.util;

/**
* EBook represents the main class to handle all Selvano Books Document files (.prc or .mobi extension).
*/
namespace com.selvano.common.library.reader.bookreader
{
	public class EBook
	{
		/// <summary>
		/// Holds one decompressed text record. File positions are byte offsets in the uncompressed
		/// story, and text positions are indexes into _text. They differ only when a
		/// translationTable is present, which is the UTF-8 case.
		/// </summary>
		public class SBuffer
		{
			/** length : Nb character of _text */
			public int length;
			/** current caracter Position depend of beg_pos */
			public int currentPos;
			/** text content of the buffer in unicode */
			public char[] _text;
			/** file_lenght = binary size uncompressed text in the file beginning at beg_pos */
			internal int file_length;
			/** beg_pos is the beginning position in the file of text : text[0] */
			public int beg_pos;
			internal TranslationTable translationTable = null;
			


			/// <summary>
			/// Converts a character index in _text to an absolute uncompressed file position.
			/// Example: beg_pos 4096 and text index 10 with no translation table gives 4106.
			/// </summary>
			public int getFilePosition(int textPositionInRecord)
			{
				int filePositionInRecord;
				if (hasTranslationTable())
					filePositionInRecord = translationTable.getFilePositionInRecord(textPositionInRecord);
				else
					filePositionInRecord = textPositionInRecord;
				return this.beg_pos + filePositionInRecord;
			}

			public int getTextPositionInRecord(int filePositionInRecord)
			{
				if (hasTranslationTable())
					return translationTable.getTextPositionInRecord(filePositionInRecord);
				else
					return filePositionInRecord;
			}
			public bool hasTranslationTable()
			{
				return translationTable != null;
			}
			/**
			* @param filePositionInRecord position in the file of text in the current record
			* @return currentPos : For a given file position return the character position in the buffer/record
			*/
			public int setCurrentPos(int filePositionInRecord)
			{
				if (translationTable != null)
				{
					currentPos = translationTable.getTextPositionInRecord(filePositionInRecord);
				}
				else
				{
					currentPos = filePositionInRecord;
				}
				return currentPos;
			}
		}
		private class ReadPosInfoItem
		{
			internal int table;
			internal int abs_entry;
			internal int rel_entry;
			internal int runlen;
			internal int breakpoint;
			private ByteDataInputStream inStream;
			internal ReadPosInfoItem(ByteDataInputStream inputStream)
			{
				this.inStream = inputStream;
			}
			/**
			* read and update content of an Entry stored in InStream
			* @param ByteDataInputStream
			* @return new position (0 if no data anymore to read)
			*/
			internal int readPosInfoItem()
			{
				int position = 0;
				if (inStream.getAvailableLength() > 0)
				{
					rel_entry = 0;
					abs_entry = table = breakpoint = -1;
					runlen = 1;

					// Flag bits of v: 2 means an absolute entry, with a table number following and
					// abs_entry = v>>3. Otherwise 8 means a negative relative entry and its
					// absence a positive one, both v>>4. 4 means a runlen byte follows, and 1
					// means a breakpoint follows. Example: v = 38 reads a table, sets abs_entry 4,
					// then reads a runlen byte.
					int v = inStream.readStopEncodedInt();
					if (inStream.getPosition() > 0)
					{
						if ((v & 2) != 0)
						{
							table = inStream.readStopEncodedInt();
							abs_entry = v >> 3;
						}
						else if ((v & 8) != 0)
						{
							rel_entry = -(v >> 4);
						}
						else
						{
							rel_entry = v >> 4;
						}
						if ((v & 4) != 0)
							runlen = inStream.readByte();
						if ((v & 1) != 0)
							breakpoint = inStream.readStopEncodedInt();
					}
					position = inStream.getPosition();
				}
				// Returns the stream position after the entry. 0 means nothing was available, and
				// the caller treats that as the end of the list.
				return position;
			}
			internal void reset()
			{
				rel_entry = 0;
				// -1 marks table, abs_entry and breakpoint as not present. runlen 1 means a single
				// entry.
				abs_entry = table = breakpoint = -1;
				runlen = 1;
			}
		}
		private const int COUNT_BITS = 3;
		private const int DOCSTD_SECURITY_MARGIN = 16;
		// this is temporary value until averageCharPerPage being defined the first time
		private int averageCharPerPage = -1;
		/** The only Pdb. Can be a temporary Pdb */
		private readonly ReadPDB book;
		/** file position whithin the file binary DB */
		private int currentRecord;
		/** Instance of the class MobiFileHeader for the current Book */
		internal readonly MobiFileHeaderSecure fileHeader;
		private HuffDicDecoder huffDicDecoder = null;
		private HuffDicDirectAccessTable huffDicDirectAccessTable = null;
		/** id of the book or temporary doc to be readen */
		private readonly String identifier;
		/** Last decompressed buffer done */
		private SBuffer lastSBuffer;
		//* Max number of record for the book */
		private readonly int nbMaxTextRecord;
		/** second last buffer decompressed */
		private SBuffer secondLastSBuffer;

		private const int MIN_AVERAGE_CHARACTERS_PER_PAGE = 20;
		private const int MIN_MAX_CHARACTERS_PER_PAGE = 100;

		/// <summary>
		/// A rejected book has both its settings PDB and its book PDB deleted before "Expired" is
		/// thrown. Any other failure becomes "Corrupted". closeBook runs in both cases, and it
		/// tolerates book still being null.
		/// </summary>
		public EBook(String name, PDBFactory pdbFactory, Security security)
		{
			try
			{
				identifier = name;
				book = pdbFactory.getReadPDB(identifier);
				// Parse the book header
				sbyte[] header_record = book.getRecord(0);
				fileHeader = new MobiFileHeaderSecure(book.getHeader(), header_record,false);
				if (!fileHeader.isAccepted(header_record,security,identifier))
				{
					pdbFactory.deletePDB(pdbFactory.getBookSettings(identifier));
					pdbFactory.deletePDB(identifier);
					throw new InvalidBookException("Expired");
				}
				// Record 0 is the header, so text records start at 1.
				currentRecord = 1;//*First real record*/
				nbMaxTextRecord = fileHeader.wNumRecs;
				Log.log(Log.DEBUG, "nbMaxTextRecord :" + nbMaxTextRecord);
			}
			catch (InvalidBookException ex)
			{
				closeBook();
				throw;
			}
			catch (System.Exception ex)
			{
				closeBook();
				throw new InvalidBookException("Corrupted");
			}
		}

		public void closeBook()
		{
			Log.log(Log.DEBUG, "Close Book");
			if (book != null)
				book.close();
			lastSBuffer = secondLastSBuffer = null;
		}

		/**
		* PalmDoc decompression
		* @param input compressed bytes
		* @param decompressedBytes output array
		* @param len number of bytes of input to decompress
		* @return number of bytes written in decompressedBytes
		*/
		private static int docstd_uncompress(sbyte[] input, sbyte[] decompressedBytes, int len)
		{
			int inPos = 0;
			int outPos = 0;
			int outLen = decompressedBytes.Length;
			if (len > input.Length)
				len = input.Length;
			while (inPos < len)
			{
				int c = input[inPos++] & 0xFF;
				if (c > 0 && c < 9)
				{
					if (inPos + c > len || outPos + c > outLen)
						break;
					// copy the next c bytes as they are
					while (c-- != 0)
					{
						decompressedBytes[outPos++] = input[inPos++];
					}
				}
				else if (c < 0x80)
				{
					if (outPos >= outLen)
						break;
					decompressedBytes[outPos++] = (sbyte)c;
				}
				else if (c >= 0xC0)
				{
					if (outPos + 2 > outLen)
						break;
					// space followed by a character
					decompressedBytes[outPos++] = 32;
					decompressedBytes[outPos++] = (sbyte)(c ^ 0x80);
				}
				else
				{
					// back reference : distance and length
					if (inPos >= len)
						break;
					c <<= 8;
					c += input[inPos++] & 0xFF;
					// The low 14 bits hold an 11-bit distance and a 3-bit length with 3 added.
					// Example: 0x80 0x4B gives 75, so distance 9 and count 6.
					int distance = (c & 0x3FFF) >> 3;
					int count = (c & 7) + 3;
					if (distance == 0 || distance > outPos || outPos + count > outLen)
						break;
					// The copy goes byte by byte, so a distance shorter than count repeats output
					// that was just written.
					while (count-- != 0)
					{
						decompressedBytes[outPos] = decompressedBytes[outPos - distance];
						outPos++;
					}
				}
			}
			return outPos;
		}
		
		/// <summary>
		/// Reads backward from offset. Each byte carries 7 bits, and the byte nearest the end is
		/// the lowest group. Reading stops at a byte with the high bit set, after 4 bytes, or at
		/// the array start. Example: ...0x81 0x05 encodes 133 in 2 bytes, and this method returns
		/// 2.
		/// </summary>
		private static int getNbBytetoEncodeTrailingBytesSize(sbyte[] src, int offset)
		{
			int shift = 0;
			int val = 0;
			int nb_byte = 0;
			bool finished = false;

			do
			{
				finished = ((src[offset - 1] & 0x80) != 0);
				val = val | ((src[offset - 1] & 0x7F) << shift);
				shift += 7;
				offset -= 1;
				nb_byte++;
			} while (!finished && (shift < 28) && offset > 0);
			return nb_byte;
		}
		/// <summary>
		/// Bit 0 is excluded. Each other set bit, from low to high, is one entry laid out backward
		/// from the record end. Example: types 0b0110 gives two entries, the first ending at the
		/// record end and the second just before it.
		/// </summary>
		private static int getTotalTrailingBytesSpace(sbyte[] src, int tb_types)
		{
			int space = 0;
			int offset = src.Length;
			tb_types &= ~SelvanoConstants.FLAG_TB_MULTIBYTE_OVERLAP; /* bit 0 (LSB) is set to false */
			while (tb_types != 0)
			{
				if ((tb_types & 1) > 0)
				{ /* value is true if entry has this type */
					int entryBytes = getTrailingBytesSpace(src, offset);
					space += entryBytes;
					offset -= entryBytes;
				}
				tb_types >>= 1;
			}
			return space;
		}
		/// <summary>
		/// Same backward decoding, but returns the value. That value is the entry's total size,
		/// including its own size bytes.
		/// </summary>
		private static int getTrailingBytesSpace(sbyte[] src, int offset)
		{
			int shift = 0;
			int val = 0;
			bool finished = false;

			do
			{
				finished = ((src[offset - 1] & 0x80) != 0);
				val = val | ((src[offset - 1] & 0x7F) << shift);
				shift += 7;
				offset -= 1;
			} while (!finished && (shift < 28) && offset > 0);
			return val;
		}
		/**
	    * @param tb_start start offset in src for the specified sequence
	    * @param tb_types mask defining the type of trailing characters
	    * @param sequence_type : SelvanoConstants.TB_xxx constant
	    * @return byte array containing the specified sequence
	    */
		private static sbyte[] getTypedTrailingBytes(sbyte[] tb_start, int tb_types, int sequence_type)
		{
			sbyte[] bytes = null;
			if (tb_start != null && (tb_types & sequence_type) != 0)
			{
				bool found = false;
				int size_N = 0;
				int size_T = 0;
				int offset = tb_start.Length;
				tb_types &= ~SelvanoConstants.FLAG_TB_MULTIBYTE_OVERLAP; /* bit 0 (LSB) is set to false */
				while (tb_types != 0 && !found)
				{
					if ((tb_types & 1) != 0)
					{
						size_N = getTrailingBytesSpace(tb_start, offset);
						size_T = getNbBytetoEncodeTrailingBytesSize(tb_start, offset);
						offset -= size_N;
						if ((sequence_type & 1) != 0)
						{
							found = true;
						}
					}
					tb_types >>= 1;
					sequence_type >>= 1;
				}
				if (!found)
				{
					return bytes;
				} // the desired sequence type is not defined in this set of trailing bytes.

				if (size_N > size_T && tb_start.Length >= (size_N - size_T + offset))
				{
					bytes = new sbyte[size_N - size_T];
					Buffer.BlockCopy(tb_start, offset, bytes, 0, bytes.Length);
				}
				else
				{
					Log.log(Log.ERROR, "Wrong length calculated by getTrailingBytesSpace");
				}
			}
			return bytes;
		}

		/// <summary>
		/// For UTF-8, the byte before offset holds the overlap byte count in its low nibble. One
		/// more is added for that count byte itself. Example: 0x02 reserves 3 bytes. Other
		/// encodings reserve none.
		/// </summary>
		private static int getUTF8TrailingCharsSpace(sbyte[] src, int offset, int encoding)
		{
			// (Open VMS) bug if encoding == UTF8 && ((src[offset - 1] & 0x0F) + 1) > 5, the following shift (offset -
			// ((Hex->Dec)src[offset - 1] + 1)) will be done with an overflow
			// add conditionning if encoding == UTF8 is set to copy the byte even optimized longuer than optimised algo.
			if (encoding == SelvanoCharSubsets.MBP_CODEPAGE_UTF8)
			{
				return ((src[offset - 1] & 0x0F) + 1);
			}
			else
			{
				return 0;
			}
		}

		public bool hasDefaultIndex()
		{
			return fileHeader.idx_dic > 0;
		}
		public bool hasNonCrossable()
		{
			return ((fileHeader.trailingByteTypes & 4) != 0);
		}
		private void initDAT()
		{
			huffDicDirectAccessTable = new HuffDicDirectAccessTable(book, fileHeader.cmp_abspostbl, fileHeader.cmp_abspostbllen);
		}
		/// <summary>
		/// Only files with version 6 or higher carry trailing entries. Returns a copy of the
		/// trailing-entry block at the end of the record holding position, or null.
		/// </summary>
		private sbyte[] lockTrailingBytes(int position)
		{
			sbyte[] trailingBytes = null;

			if (book != null && fileHeader.version >= 6)
			{
				int numRecord = getNumOfRecord(position);
				if (numRecord >= 0)
				{
					sbyte[] rec = book.getRecord(numRecord);
					if (rec != null)
					{
						int size = getTotalTrailingBytesSpace(rec,fileHeader.trailingByteTypes);
						if ((size > 0) && (rec.Length >= size))
						{
							trailingBytes = new sbyte[size];
							Buffer.BlockCopy(rec, rec.Length - size, trailingBytes, 0, size);
						}
					}
				}
			}
			return trailingBytes;
		}
		private void unlockTrailingBytes(sbyte[] trailingBytes)
		{
		}

		/**
	    * @param xout output array at the position offset
	    * @param offset position in xout where to copy the specified sequence
	    * @param src the source to read the specified sequence
	    * @param encoding specify encoding of the buffer
	    * @return number of bytes written
	    */
		private static int writeUTF8TrailingChars(sbyte[] xout, int offset, sbyte[] src, int encoding)
		{
			if (encoding == SelvanoCharSubsets.MBP_CODEPAGE_UTF8)
			{
				int size = (src[src.Length - 1] & 0x0F);
				Buffer.BlockCopy(src, src.Length - size - 1, xout, offset, size);
				return size;
			}
			else
			{
				return 0;
			}
		}

		public String getIdentifier()
		{
			return identifier;
		}
		public sbyte[] getImageBytes(int numImgRecord)
		{
			// Image numbers are 1-based and counted from embed_base. Example: embed_base 120 and
			// image 1 gives record 120. Record 0 and out-of-range records yield null.
			int record = fileHeader.embed_base + numImgRecord - 1;
			if (record < book.getRecordCount() && record > 0)
				return book.getRecord(record);
			return null;
		}
		public int getNextBufferPos(SBuffer buffer)
		{
			int nextPos = buffer.beg_pos + buffer.file_length;
			if (nextPos > this.fileHeader.dwStoryLen)
				nextPos = this.fileHeader.dwStoryLen;
			return nextPos;
		}
		/// <summary>
		/// A two-entry cache. A hit on the second entry swaps it to the front. A hit also moves
		/// currentPos of the returned shared buffer. Positions at or past dwStoryLen are never
		/// served.
		/// </summary>
		public SBuffer getSBuffer(int nb_abs_pos)
		{
			if (lastSBuffer != null && lastSBuffer.beg_pos <= nb_abs_pos &&
				nb_abs_pos < fileHeader.dwStoryLen && lastSBuffer.beg_pos + lastSBuffer.file_length > nb_abs_pos)
			{
				Log.log(Log.DEBUG, "this buffer is cached --> first cached buffer used");
				lastSBuffer.setCurrentPos(nb_abs_pos - lastSBuffer.beg_pos);
				Log.log(Log.DEBUG, "Buffer informations:text nb characters=" + lastSBuffer.length + " ,begin pos="
					+ lastSBuffer.beg_pos + ", current Pos=" + lastSBuffer.currentPos + " ,binary uncompressed length="
					+ lastSBuffer.file_length);
				return lastSBuffer;
			}


			if (secondLastSBuffer != null && secondLastSBuffer.beg_pos <= nb_abs_pos &&
				nb_abs_pos < fileHeader.dwStoryLen && secondLastSBuffer.beg_pos + secondLastSBuffer.file_length > nb_abs_pos)
			{
				Log.log(Log.DEBUG, "this buffer is cached --> second cached buffer used");
				secondLastSBuffer.setCurrentPos(nb_abs_pos - secondLastSBuffer.beg_pos); // on positionne le current caractÃ¨re
				SBuffer swap = lastSBuffer;
				lastSBuffer = secondLastSBuffer;
				secondLastSBuffer = swap;
				Log.log(Log.DEBUG, "Buffer informations:text nb characters=" + lastSBuffer.length + " ,begin pos="
					+ lastSBuffer.beg_pos + ", current Pos=" + lastSBuffer.currentPos + " ,binary uncompressed length="
					+ lastSBuffer.file_length);
				return lastSBuffer;
			}

			SBuffer buffer = new SBuffer();

			currentRecord = getNumOfRecord(nb_abs_pos);
			Log.log(Log.DEBUG, "record " + currentRecord + " is requested");

			if (currentRecord > 0 && currentRecord <= nbMaxTextRecord && nb_abs_pos < fileHeader.dwStoryLen)
			{
				int j;
				sbyte[] record_text = book.getRecord(currentRecord);
				Log.log(Log.DEBUG, "record got from the file, size of this buffer is " + record_text.Length);
				sbyte[] cryptedBytes = new sbyte[record_text.Length];
				Buffer.BlockCopy(record_text, 0, cryptedBytes, 0, record_text.Length);
				record_text = null;
				sbyte[] decompressedBytes = null;
				int decompressedSize = 0;
				int recordSize = fileHeader.wRecSize;

				int totalTrailingsBytesSpace = getTotalTrailingBytesSpace(cryptedBytes, fileHeader.trailingByteTypes);
				// This holds the record minus its trailing entries. j UTF-8 overlap bytes may
				// still remain at its end.
				sbyte[] endUncryptedBytes = new sbyte[cryptedBytes.Length - totalTrailingsBytesSpace];
				if (fileHeader.wSpare2 != 0)
				{
					Cipher cipher = new Cipher();

					// Case of buggy UTF8.mbp or UTF8.prc since v6.2 [tb|utf8|crypted]
					// encryption is processed on the max record size. Based on tb_types and flags for each trailing bytes
					// set, we can identify each sequence (and its size, N and Q) If crypted data is buggy, we have to rebuilded
					// the source data
					if ((fileHeader.wVersion & 0xFF) == 72)
					{ // for HUFFCDIC
						j = getUTF8TrailingCharsSpace(cryptedBytes, cryptedBytes.Length - totalTrailingsBytesSpace, fileHeader.encoding);
						Log.log(Log.ERROR, j > 1, "enfin !!!");
						int end_text = cryptedBytes.Length - totalTrailingsBytesSpace - j;
						cipher.code(fileHeader.getKey(), cryptedBytes, 0, endUncryptedBytes, 0, end_text, true);
						Buffer.BlockCopy(cryptedBytes, end_text, endUncryptedBytes, end_text, j);
					}
					else
					{
						cipher.code(fileHeader.getKey(), cryptedBytes, 0, endUncryptedBytes, 0, cryptedBytes.Length - totalTrailingsBytesSpace, true);
						j = getUTF8TrailingCharsSpace(endUncryptedBytes, endUncryptedBytes.Length, fileHeader.encoding);
					}
				}
				else
				{
					Buffer.BlockCopy(cryptedBytes, 0, endUncryptedBytes, 0, cryptedBytes.Length - totalTrailingsBytesSpace);

					j = getUTF8TrailingCharsSpace(endUncryptedBytes, endUncryptedBytes.Length, fileHeader.encoding);
				}
				cryptedBytes = null;
				// The low byte of wVersion selects compression: 1 none, 2 PalmDoc, or HUFF/CDIC.
				// Any other value leaves decompressedBytes null, so null is returned below.
				switch (fileHeader.wVersion & 0xFF)
				{
				case 1:
					decompressedBytes = endUncryptedBytes;
					decompressedSize = endUncryptedBytes.Length;
					if (fileHeader.encoding == SelvanoCharSubsets.MBP_CODEPAGE_UTF8)
					{
						// Fix File corrupt for uncompressed UTF8 records
						j = 0;
						// For uncompressed UTF-8 records, the final byte is left out of the text
						// and no overlap bytes are added.
						decompressedSize--;
					}
					break;
				case 2:
					Log.log(Log.DEBUG, "Decompress PalmDoc Compression");
					// The margin leaves room to append the overlap bytes after a full wRecSize of
					// output.
					decompressedBytes = new sbyte[fileHeader.wRecSize + DOCSTD_SECURITY_MARGIN];
					// The overlap bytes are not fed to the decompressor. They are appended raw
					// afterwards, and j becomes the count actually written.
					decompressedSize = docstd_uncompress(endUncryptedBytes, decompressedBytes, endUncryptedBytes.Length - j);
					j = writeUTF8TrailingChars(decompressedBytes, decompressedSize, endUncryptedBytes, fileHeader.encoding);
					break;
				case SelvanoConstants.PDB_COMPRESSION_HUFF_CDIC:
					if (huffDicDecoder == null)
					{
						try
						{
							huffDicDecoder = new HuffDicDecoder(book, fileHeader.cmp_hufdic, fileHeader.cmp_hufdiclen);
						}
						catch (System.IO.IOException e)
						{
							Log.log(Log.ERROR, "File corrupt", e);
							huffDicDecoder = null;
						}
						// A failed decoder construction leaves the field null. This call then
						// returns null, and the next call tries again.
						if (huffDicDecoder == null)
						{
							// ^-- break order is important
							break;
						}
					}
					if (huffDicDirectAccessTable == null)
					{
						initDAT();
					}
					// HUFF/CDIC records differ in uncompressed size, so the size comes from the
					// direct access table instead of wRecSize.
					recordSize = huffDicDirectAccessTable.getRecordSize(currentRecord);
					decompressedBytes = new sbyte[recordSize + j];
					decompressedSize = huffDicDecoder.uncompress(
						endUncryptedBytes, decompressedBytes, endUncryptedBytes.Length - j);
					j = writeUTF8TrailingChars(decompressedBytes, decompressedSize, endUncryptedBytes, fileHeader.encoding);
					Log.log(Log.ERROR, recordSize != decompressedSize + j, "EBook.java : error size after huffdic decompression");
					break;
				default:
					j = 0;
					Log.log(Log.ERROR, "Should not be default in decompression");
					break;
				}
				endUncryptedBytes = null;
				// The appended overlap bytes become part of the decoded text.
				decompressedSize += j;
				int offsetTranslationTable = 0;
				if (decompressedBytes == null)
				{
					Log.log(Log.ERROR, "decompressed is null");
					return null;
				}
				if (fileHeader.encoding == SelvanoCharSubsets.MBP_CODEPAGE_UTF8 && decompressedBytes != null)
				{
					// Decoding starts past the number of leading bytes given by
					// getUTF8BeginOffset.
					offsetTranslationTable = TranslationTable.getUTF8BeginOffset(decompressedBytes);
				}
				buffer._text = UnicodeUtils.charFromBuffer(decompressedBytes, offsetTranslationTable, decompressedSize - offsetTranslationTable, fileHeader.encoding);
				if (buffer._text == null)
				{
					Log.log(Log.ERROR, "decoding encoding failed");
					return null;
				}
				buffer.beg_pos = getPosOfrecord(currentRecord);
				if (fileHeader.encoding == SelvanoCharSubsets.MBP_CODEPAGE_UTF8)
					buffer.translationTable = new TranslationTable(decompressedBytes, decompressedSize, nb_abs_pos - buffer.beg_pos);
				// currentPos is relative to the beginning of the record 
				// and positionned to the current nb_abs_pos
				buffer.setCurrentPos(nb_abs_pos - buffer.beg_pos);
				// length is the length of the gotten decompressed buffer
				buffer.length = buffer._text.Length;
				// size of this record in binary uncompressed form
				buffer.file_length = recordSize;
				Log.log(Log.DEBUG, "Buffer created:text nb characters=" + buffer.length + " ,begin pos="
					+ buffer.beg_pos + ", current Pos=" + buffer.currentPos + " ,binary uncompressed length="
					+ buffer.file_length);

				if (buffer._text != null)
				{
					// The new buffer goes to the front, and the older second entry is dropped.
					secondLastSBuffer = lastSBuffer;
					lastSBuffer = buffer;
					return buffer;
				}
				Log.log(Log.ERROR, "current Buffer has no text");
			}
			return null;
		}
		/// <summary>
		/// Example: 480x800 with font height 20 gives (960&lt;&lt;2) + (40&lt;&lt;6) = 6400. The
		/// floor is 100. A font height of 0 throws DivideByZeroException.
		/// </summary>
		public static int getMaxCharPerPage(int ClipWidth, int ClipHeigth, int defaultFontHeight)
		{
			int averCalcPg = (((ClipWidth * ClipHeigth) / (defaultFontHeight * defaultFontHeight)) << 2)
				+ ((ClipHeigth / defaultFontHeight) << 6); // (/8) * 4 min interline + 64 *Clipheigth/defaultfont
			if (averCalcPg < MIN_MAX_CHARACTERS_PER_PAGE)
				averCalcPg = MIN_MAX_CHARACTERS_PER_PAGE;
			return averCalcPg;
		}
		/**
		* For a given position in the text of the Ebook, compute the corresponding page
		* @param position
		* @return the number of page
		*/
		public int pageFromPosition(int position)
		{
			if (averageCharPerPage <= 0) // case averageCharPerPage is not computed
				return 1;
			if (position < 0) // can appear in case of front or back matter
				return 1;
			return position / averageCharPerPage + 1;
		}
		/** 
		* For a given page number, compute the real position where the page should start 
		*@param pageNumber the number of the page (!!!Do not apply for the front or back matter
		* @return real position in the EBook
		*/
		public int positionFromPage(int pageNumber)
		{
			if (pageNumber < 1)
			{
				Log.log(Log.ERROR, "error : pageNumber < 1");
				return 0;
			}
			else
			{
				return (pageNumber - 1) * averageCharPerPage;
			}
		}
		/// <summary>
		/// This allows 14/8 characters per font-height square. Example: 480x800 with font height 20
		/// gives 5376000/400 = 13440, then &gt;&gt;3 = 1680. The floor is 20.
		/// </summary>
		public void setAverageCharPerPage(int ClipWidth, int ClipHeigth, int defaultFontHeight)
		{
			averageCharPerPage = ((((ClipWidth * ClipHeigth) * 14) / (defaultFontHeight * defaultFontHeight)) >> 3);
			if (averageCharPerPage < MIN_AVERAGE_CHARACTERS_PER_PAGE)
				averageCharPerPage = MIN_AVERAGE_CHARACTERS_PER_PAGE;
		}

		internal int getNumOfRecord(int abs_position)
		{
			// Fixed-size records: record = position / wRecSize + 1. Example: wRecSize 4096 and
			// position 5000 gives record 2. HUFF/CDIC uses the lazily built direct access table
			// instead.
			if ((fileHeader.wVersion & 0xFF) != SelvanoConstants.PDB_COMPRESSION_HUFF_CDIC)
			{
				// other values of wVersion than 72 and 2 should not be encountered(Do not use %, for better performances )
				int numRecord = (abs_position / fileHeader.wRecSize + 1);
				Log.log(Log.DEBUG, "num record of absolute position " + abs_position + " is " + numRecord);
				return numRecord;
			}
			else
			{
				if (huffDicDirectAccessTable == null)
				{
					initDAT();
				}
				// DAT is supposed to exist in PDB_COMPRESSION_HUFF_CDIC
				return huffDicDirectAccessTable.getNumOfRecord(abs_position);
			}
		}

		internal int getPosOfrecord(int numRecord)
		{
			if ((fileHeader.wVersion & 0xFF) != SelvanoConstants.PDB_COMPRESSION_HUFF_CDIC)
			{
				// This is the inverse of getNumOfRecord. Example: record 2 with wRecSize 4096
				// starts at 4096.
				return (numRecord - 1) * fileHeader.wRecSize;
			}
			else
			{
				if (huffDicDirectAccessTable == null)
				{
					initDAT();
				}
				// DAT is supposed to exist in PDB_COMPRESSION_HUFF_CDIC
				return huffDicDirectAccessTable.getPosOfrecord(numRecord);
			}
		}
		public ReadPDB getBookReadPDB()
		{
			return this.book;
		}

		// Get beginning position of record is the position is relative to the beginning of a record
		private int getBeginningPositionFromPosition(int absPosition)
		{
			int beginningPosition = -1;
			if (absPosition >= 0)
			{
				int numRecord = getNumOfRecord(absPosition);
				if (numRecord >= 0)
				{
					beginningPosition = getPosOfrecord(numRecord);
				}
			}
			return beginningPosition;
		}

		/// <summary>
		/// Walks the position entries in the record's trailing bytes and collects entries of the
		/// index's master table. It returns the valid candidate whose span contains position,
		/// preferring the shortest span. Consecutive duplicate candidates are checked once.
		/// </summary>
		public IndexState getCurrentEntry(int position, Index index)
		{
			IndexState result = null;

			int count = 0;

			if ((book != null) && (index != null) && (position >= 0))
			{
				sbyte[] trailingBytes = lockTrailingBytes(position);
				if (trailingBytes == null)
				{
					return result;
				}
				sbyte[] cuisses = getTypedTrailingBytes(trailingBytes, 2 /*TYPE_RES0*/, fileHeader.trailingByteTypes);
				if (cuisses != null)
				{
					ByteDataInputStream cuisseStream = new ByteDataInputStream(cuisses, true);
					List<int> candidates = new List<int>();
					int beginningPosFromPos = getBeginningPositionFromPosition(position);

					int old_table = -1;
					int old_rel_entry = -1;
					int old_pos = beginningPosFromPos;
					bool done = false;
					bool _prolog = false;
					ReadPosInfoItem itemCuisse = new ReadPosInfoItem(cuisseStream);
					while (!done)
					{
						itemCuisse.reset();
						if (itemCuisse.readPosInfoItem() > 0)
						{
							if (itemCuisse.breakpoint != -1)
							{
								if (itemCuisse.breakpoint == 0)
								{
									_prolog = true;
								}
								// Breakpoints are stored relative to the record, so the record's
								// start is added. A position in [old_pos, breakpoint) ends the
								// scan.
								itemCuisse.breakpoint += beginningPosFromPos;
								if ((position >= old_pos) && (position < itemCuisse.breakpoint))
								{
									done = true;
								}
							}
							int tag_value;
							// An entry without a table continues the previous table. Its offset is
							// relative to the last entry of the previous run. Example: entry 10
							// with runlen 3, then +2, gives 14.
							if (itemCuisse.table == -1)
							{
								itemCuisse.table = old_table;
								tag_value = old_rel_entry + itemCuisse.rel_entry;
							}
							else
							{
								// Stored table numbers are relative to index_base.
								itemCuisse.table += fileHeader.index_base;
								Log.log(Log.ERROR, itemCuisse.abs_entry == -1, "Table index is found but not the entry");
								tag_value = itemCuisse.abs_entry;
							}
							Log.log(Log.ERROR, itemCuisse.table == -1, "Table index is not found");
							Log.log(Log.ERROR, tag_value == -1, "Entry is not found");

							// Fill the entry list with Link entry of the Link Tag
							if (itemCuisse.table == index.getMasterRecIndex())
							{
								for (int i = 0; i < itemCuisse.runlen; i++)
								{
									candidates.Add(tag_value + i);
								}
							}

							tag_value += (itemCuisse.runlen - 1);
							//if runlen is on (more than 1) a unique item can be choice as immediate link
							if (_prolog)
							{
								count = candidates.Count;
							}
							if ((itemCuisse.breakpoint != -1) && !done)
							{
								for (int i = candidates.Count; i < (candidates.Count - count); i--)
								{
									candidates.RemoveAt(i);
								}
								old_pos = itemCuisse.breakpoint;
							}

							old_table = itemCuisse.table;
							old_rel_entry = tag_value;
							_prolog = false;
						}
						else
						{
							done = true;
						}
					}
					if (candidates.Count > 0)
					{
						int bestSize = -1;
						bool hasBest = false;
						int[] _span = null;
						IndexEntryControl entryControler = new IndexEntryControl(index);
						for (int i = 0; i < candidates.Count; i++)
						{
							int current = candidates[i];
							if ((i <= 0) || (candidates[i] != candidates[i - 1]))
							{
								_span = entryControler.getEntryScope(current);
								if ((_span[0] == 1) && (position >= _span[1]) && (position < _span[1] + _span[2])) // entry //valid
								{
									// <= lets a later candidate of equal size replace an earlier
									// one.
									if ((!hasBest) || (hasBest && _span[2] <= bestSize)) // if possible, keep the shortest link
																						 // corresponding
									{
										hasBest = true;
										bestSize = _span[2];
										result = index.followXlink(current);
									}
								}
							}
						}
					}
				}
				unlockTrailingBytes(trailingBytes);
			}
			return result;
		}

	}
}
