namespace com.selvano.common.filesystem
{
	/// <summary>
	/// Reads and writes the big-endian fields of a PDB header: 78 fixed bytes (name at 0,
	/// modification date at 40, type at 60, creator at 64, record count at 76), then 8 bytes per
	/// record (data offset, attribute byte, 3-byte unique ID).
	/// </summary>
	public static class PDBUtilities
	{
		public const int FIXED_HEADER_SIZE = 78;
		public const int PER_RECORD_HEADER_SIZE = 8;

		private const int CREATION_DATE_OFFSET = 36;
		private const int MODIFICATION_DATE_OFFSET = 40;
		private const int NAME_SIZE = 32;
		private const int RECORD_COUNT_OFFSET = 76;
		private const int TYPE_OFFSET = 60;
		private const int CREATOR_OFFSET = 64;
		private const int UNIQUE_ID_SEED_OFFSET = 68;

		/// <summary>
		/// A fixed header for a new file: name (cut to 31 bytes, one byte per character), type
		/// and creator of 4 characters, both dates set to date, no records.
		/// </summary>
		public static sbyte[] createFixedHeader(string name, string type, string creator, int date)
		{
			sbyte[] header = new sbyte[FIXED_HEADER_SIZE];
			for (int i = 0; i < name.Length && i < NAME_SIZE - 1; i++)
			{
				header[i] = (sbyte)name[i];
			}
			for (int i = 0; i < 4; i++)
			{
				header[TYPE_OFFSET + i] = (sbyte)type[i];
				header[CREATOR_OFFSET + i] = (sbyte)creator[i];
			}
			writeInt(header, CREATION_DATE_OFFSET, date);
			writeInt(header, MODIFICATION_DATE_OFFSET, date);
			return header;
		}

		public static int getLastModificationDate(sbyte[] header)
		{
			return readInt(header, MODIFICATION_DATE_OFFSET);
		}

		/// <summary>
		/// The file offset of the data of record index.
		/// </summary>
		public static int getOffset(sbyte[] header, int index)
		{
			return readInt(header, FIXED_HEADER_SIZE + index * PER_RECORD_HEADER_SIZE);
		}

		public static int getRecordCount(sbyte[] header)
		{
			return ((header[RECORD_COUNT_OFFSET] & 0xff) << 8) | (header[RECORD_COUNT_OFFSET + 1] & 0xff);
		}

		public static int getUniqueID(sbyte[] header, int index)
		{
			int pos = FIXED_HEADER_SIZE + index * PER_RECORD_HEADER_SIZE + 5;
			return ((header[pos] & 0xff) << 16) | ((header[pos + 1] & 0xff) << 8) | (header[pos + 2] & 0xff);
		}

		public static void setLastModificationDate(sbyte[] header, int date)
		{
			writeInt(header, MODIFICATION_DATE_OFFSET, date);
		}

		public static void setRecordCount(sbyte[] header, int count)
		{
			header[RECORD_COUNT_OFFSET] = (sbyte)(count >> 8);
			header[RECORD_COUNT_OFFSET + 1] = (sbyte)count;
		}

		/// <summary>
		/// Writes the 8-byte entry of record index: its offset, attribute byte 0 and unique ID.
		/// </summary>
		public static void setRecordEntry(sbyte[] header, int index, int offset, int uniqueID)
		{
			int pos = FIXED_HEADER_SIZE + index * PER_RECORD_HEADER_SIZE;
			writeInt(header, pos, offset);
			header[pos + 4] = 0;
			header[pos + 5] = (sbyte)(uniqueID >> 16);
			header[pos + 6] = (sbyte)(uniqueID >> 8);
			header[pos + 7] = (sbyte)uniqueID;
		}

		public static void setUniqueIDSeed(sbyte[] header, int seed)
		{
			writeInt(header, UNIQUE_ID_SEED_OFFSET, seed);
		}

		private static int readInt(sbyte[] data, int offset)
		{
			return ((data[offset] & 0xff) << 24) | ((data[offset + 1] & 0xff) << 16) | ((data[offset + 2] & 0xff) << 8) | (data[offset + 3] & 0xff);
		}

		private static void writeInt(sbyte[] data, int offset, int value)
		{
			data[offset] = (sbyte)(value >> 24);
			data[offset + 1] = (sbyte)(value >> 16);
			data[offset + 2] = (sbyte)(value >> 8);
			data[offset + 3] = (sbyte)value;
		}
	}
}
