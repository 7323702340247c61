/*
 * Converts between absolute positions and 1-based record numbers using a chain of DATP records.
 * Each record holds a 16-bit size per record and a table giving the start position of every group
 * of 2^shift records. The constructor reads every DATP record up front and keeps its raw bytes,
 * because the private getRecordSize reads sizes from them on demand. getNumOfRecord maps a
 * position to a record number, getPosOfrecord maps a number back to its start position, and
 * getRecordSize(int) returns one size. A null mainTable marks an empty or unreadable table.
 */
using System;
using com.selvano.common.filesystem;
using com.selvano.common.library.reader.book;
using com.selvano.common.log;

namespace com.selvano.common.library.reader.bookreader {
	internal class HuffDicDirectAccessTable {
		private const int DATP_HEADER_SIZE = 12;

		private const int REC_TYPE_DATP = unchecked((int)(0x44415450));

		private sbyte[][] datRecords;

		private int[] mainTable;

		/// <summary>
		/// Number of records described by each DATP record, used to turn a global 1-based number
		/// into a DATP record plus a local index.
		/// </summary>
		private int[] nbent;

		private int nbRec;

		/// <summary>
		/// Group size exponent, read only from the first DATP record and applied to all of them.
		/// </summary>
		private int shift;

		private int[][] subTables;

		/// <summary>
		/// absPosTableLength is the count of consecutive DATP records starting at record
		/// absPosTable; below 1, mainTable stays null and getNumOfRecord returns -1.
		/// </summary>
		internal HuffDicDirectAccessTable(ReadPDB book, int absPosTable, int absPosTableLength) {
			if (absPosTableLength < 1) {
				mainTable = null;
				return;
			}
			nbRec = absPosTableLength;
			nbent = new int[nbRec];
			mainTable = new int[nbRec];
			subTables = new int[nbRec][];
			datRecords = new sbyte[nbRec][];
			datRecords[0] = book.getRecord(absPosTable);
			var fdfDataInputStream = new ByteDataInputStream(datRecords[0], true);
			try {
				if (fdfDataInputStream.readInt() != REC_TYPE_DATP || fdfDataInputStream.readInt() != DATP_HEADER_SIZE) {
					throw new Exception("File corrupted OR book not supported");
				}
				fdfDataInputStream.readVoid(1);
				shift = fdfDataInputStream.readByte() & 0xff;
				nbent[0] = fdfDataInputStream.readShort() & 0xffff;
				// The main table has one int per DATP record and appears only in the first record,
				// which is why getRecordSize adds nbRec*4 there.
				for (int i = 0; i < nbRec; i++) {
					mainTable[i] = fdfDataInputStream.readInt();
				}
				// One start position per group, rounded up: nbent 100 and shift 4 give (99>>4)+1 =
				// 7 entries.
				int nbEntries = (((nbent[0] - 1) >> shift) + 1);
				subTables[0] = new int[nbEntries];
				for (int j = 0; j < nbEntries; j++) {
					subTables[0][j] = fdfDataInputStream.readInt();
				}
				for (int i_1 = 1; i_1 < nbRec; i_1++) {
					datRecords[i_1] = book.getRecord(absPosTable + i_1);
					var fdfDataInputStream1 = new ByteDataInputStream(datRecords[i_1], true);
					if (fdfDataInputStream1.readInt() != REC_TYPE_DATP) {
						throw new Exception("File corrupted OR book not supported");
					}
					// Skips the 4-byte header size plus the pad and shift bytes; later records'
					// shift values are not read.
					fdfDataInputStream1.readVoid(6);
					nbent[i_1] = fdfDataInputStream1.readShort() & 0xffff;
					nbEntries = (((nbent[i_1] - 1) >> shift) + 1);
					subTables[i_1] = new int[nbEntries];
					for (int j_1 = 0; j_1 < nbEntries; j_1++) {
						subTables[i_1][j_1] = fdfDataInputStream1.readInt();
					}
				}
			} catch (Exception e) {
				Log.log(Log.ERROR, "read error", e);
				// Any read or format failure leaves the object unusable, signalled by the null
				// main table.
				mainTable = null;
			}
		}

		internal int getNumOfRecord(int abs_position) {
			int recNumber = 0;
			if (mainTable != null) {
				// Takes the first DATP record whose main-table value is not below the position;
				// past the last one, the total record count is returned.
				while (mainTable[recNumber] < abs_position) {
					recNumber++;
					Log.log(Log.ERROR, recNumber >= mainTable.Length, "error (treated)");
					if (recNumber >= mainTable.Length) {
						int result = 0;
						for (int j = 0; j < mainTable.Length; j++) {
							result += nbent[j];
						}
						return result;
					}
				}
				int j_1 = getOffset(subTables[recNumber], abs_position);
				int offset = subTables[recNumber][j_1];
				Log.log(Log.ERROR, (subTables[recNumber][j_1] > abs_position || (j_1 + 1 < subTables[recNumber].Length && subTables[recNumber][j_1 + 1] < abs_position)), "error int getOffset()");
				// Turns the group index into the first local record of that group, then adds sizes
				// until the next record would start beyond the position.
				j_1 = j_1 << shift;
				var temp = j_1;
				int recordSize;
				while ((offset + (recordSize = getRecordSize(recNumber, j_1))) <= abs_position) {
					j_1 += 1;
					offset += recordSize;
					Log.log(Log.ERROR, j_1 - temp > (1 << shift), "this is bad");
					if (j_1 >= nbent[recNumber]) {
						return j_1 + 1;
					}
				}
				int result_1 = 0;
				for (int i = 0; i < recNumber; i++) {
					result_1 += nbent[i];
				}
				// Adds the counts of all earlier DATP records to get a 1-based global number.
				return j_1 + 1 + result_1;
			} else {
				Log.log(Log.ERROR, "HuffdicTable not rightly initialized");
				return -1;
			}
		}

		/// <summary>
		/// Returns the index of the largest entry not above toFind: for [0,40,90] and 50 it ends at
		/// 2, sees 90&gt;50 and returns 1.
		/// </summary>
		private int getOffset(int[] table, int toFind) {
			int middle;
			int low = 0;
			int high = table.Length - 1;
			while (low < high) {
				middle = (low + high) >> 1;
				int current = table[middle];
				if (current < toFind) {
					low = middle + 1;
				} else if (current > toFind) {
					high = middle - 1;
				} else {
					return middle;
				}
			}
			middle = low;
			if (table[middle] > toFind) {
				middle--;
			}
			return middle;
		}

		/// <summary>
		/// For local index 37 with shift 4, starts at group 2's position and adds the sizes of
		/// locals 32 to 36.
		/// </summary>
		internal int getPosOfrecord(int numRecord) {
			int datRecord = 0;
			int dbNumRecord = numRecord - 1;
			while (dbNumRecord >= nbent[datRecord]) {
				dbNumRecord -= nbent[datRecord++];
				Log.log(Log.ERROR, datRecord >= nbRec, "recordNumber too big??");
			}
			int subTable = dbNumRecord >> shift;
			int result = subTables[datRecord][subTable];
			for (int i = (subTable << shift); i < dbNumRecord; i++) {
				result += getRecordSize(datRecord, i);
			}
			return result;
		}

		internal int getRecordSize(int recordNumber) {
			int datRecord = 0;
			int dbRecordNumber = recordNumber - 1;
			while (dbRecordNumber >= nbent[datRecord]) {
				dbRecordNumber -= nbent[datRecord++];
				Log.log(Log.ERROR, datRecord >= nbRec, "recordNumber too big??");
			}
			return getRecordSize(datRecord, dbRecordNumber);
		}

		private int getRecordSize(int datRecordNumber, int subRecordNumber) {
			var datRecord = datRecords[datRecordNumber];
			// Sizes follow the 12-byte header, the 4-byte group entries and, in the first record
			// only, the main table; each size takes 2 bytes.
			int offset = DATP_HEADER_SIZE + ((((nbent[datRecordNumber] - 1) >> (shift & 31)) + 1) << 2) + (subRecordNumber << 1);
			if (datRecordNumber == 0) {
				offset += (nbRec << 2);
			}
			if (offset >= datRecord.Length - 1) {
				Log.log(Log.ERROR, "MUST not be");
				offset = datRecord.Length - 2;
			}
			// Reads the size as an unsigned big-endian 16-bit value.
			return (datRecord[offset++] & 0xff) << 8 | (datRecord[offset++] & 0xff);
		}
	}
}
