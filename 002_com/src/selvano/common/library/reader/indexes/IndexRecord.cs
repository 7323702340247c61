/*
 * Reads one index record from a byte array. The header holds a record tag, the header size, the
 * index type, subsystem, version, entry-table offset and entry count. An entry table of 16-bit
 * offsets to length-prefixed entry strings follows. init must succeed before any other call, since
 * it fills ent_tab, nb_ent and type and checks that the table fits the data. Every entry access
 * goes through getOffsetLength, which moves the shared stream position, and then decodes or
 * compares the entry bytes with help from a MasterIndexRecord; find builds a binary search on
 * those comparisons.
 */
using System;
using com.selvano.common.library.reader.book;
using com.selvano.common.log;
using com.selvano.common.parser;
using System.IO;

namespace com.selvano.common.library.reader.indexes
{
    
    internal class IndexRecord : ByteDataInputStream
    {
        internal const int IDX_ENTRY_STRING_OFFSET = 1;
        internal const int IDX_STRENT_STRING_OFFSET = 2;

        protected internal static int IDX_TYPE_LIGTAB = 1279870804;
        protected internal static int IDX_TYPE_ORDTAB = 1330791508;
        protected internal static int IDX_TYPE_REFTAB = 1229215828;
        protected internal static int REC_TYPE_INDEX = 1229866072;
        protected internal const int SIZE_OF_INDEX_HEADER_VERSION_0 = 56;
        protected internal const int SIZE_OF_INDEX_HEADER_VERSION_0_WITHOUT_MASTER = 28;
        protected internal const int SIZE_OF_INDEX_HEADER_VERSION_1 = 164;
        protected internal const int SIZE_OF_INDEX_HEADER_VERSION_2 = 192;

        /// <summary>
        /// Byte offset of the entry table: a 4-byte tag followed by nb_ent 16-bit entry offsets.
        /// </summary>
        protected internal int ent_tab;
        internal int hsize;
        protected internal int nb_ent;
        protected internal int subsystem;
        internal int type;
        protected internal int version;

        /// <summary>
        /// Start and byte count of one entry's data, just past its length prefix.
        /// </summary>
        private class OffsetLength
        {
            public int length;
            public int offset;

            public OffsetLength( int paramOffset, int paramLength )
            {
                this.offset = paramOffset;
                this.length = paramLength;
            }
        }

        internal IndexRecord(sbyte[] record) : base(record, true)
        {
        }

        /// <summary>
        /// The entry bytes at index are first converted with the master's index encoding, and then
        /// the master compares them with src.
        /// </summary>
        private int compare(char[] src, int index, int dataLength, MasterIndexRecord master)
        {
            char[] encoded = this.getIndexEncodedString(index, dataLength, master);
            return master.compare(src, encoded);
        }

        /// <summary>
        /// master.type picks the size of the length prefix, the same way as in getEntryText and
        /// getEntryString.
        /// </summary>
        public int compareWithEntry(char[] src, int entryIndex, MasterIndexRecord master)
        {
            OffsetLength lenght = this.getOffsetLength(entryIndex, master.type);
            return this.compare(src, lenght.offset, lenght.length, master);
        }
        string convertFromEncoding(sbyte[] data, MasterIndexRecord master )
        {
            return UnicodeUtils.stringFromEncoding(data, 0, data.Length, master.encoding);
        }


        /// <summary>
        /// Binary search with compareWithEntry: a negative result moves high to middle and a
        /// positive one moves low to middle. It returns the matching index if one is found. When no
        /// entry matches it returns 0 if src compares at or below entry 0, nb_ent if src compares
        /// above the last entry, and high otherwise. It returns -1 when there is no data or no
        /// entries.
        /// </summary>
        internal int find(char[] src, MasterIndexRecord master)
        {
            bool done = false;
            if ((base.getData() != null) && (this.nb_ent > 0))
            {
                int low = 0;
                int high = this.nb_ent - 1;
                int middle = (low + high) >> 1;
                while (!done)
                {
                    int comparison = this.compareWithEntry(src, middle, master);
                    if (comparison == 0)
                    {
                        done = true;
                    }
                    else
                    {
                        if (comparison < 0)
                        {
                            high = middle;
                        }
                        else
                        {
                            low = middle;
                        }
                        middle = (low + high) >> 1;
                        // Stops once low and high are adjacent or equal: with 3 entries, a
                        // negative result at middle 1 sets high to 1 and middle to 0, which equals
                        // low; if entry 0 then compares positive, 1 is returned.
                        if ((middle == low) || (middle == high))
                        {
                            done = true;
                            if (low == 0)
                            {
                                if (this.compareWithEntry(src, low, master) <= 0)
                                {
                                    return 0;
                                }
                                if (high < (this.nb_ent - 1)) return high;
                            }
                            // The loop may never have compared the last entry, so it is checked
                            // here; a result above it gives nb_ent.
                            if ((high == (this.nb_ent - 1)) && (this.compareWithEntry(src, high, master) > 0))
                            {
                                return (high + 1);
                            }
                            return high;
                        }
                    }
                }
                return middle;
            }
            return -1;
        }

        /// <summary>
        /// Index just past the bytes of entry entryIndex, using this record's own type for the
        /// length prefix instead of a master's.
        /// </summary>
        internal int getEndIdentifierEntryDataIndex(int entryIndex)
        {
            OffsetLength lenght = this.getOffsetLength(entryIndex, this.type);
            return (lenght.offset + lenght.length);
        }

        /// <summary>
        /// Returns the raw entry bytes with no decoding.
        /// </summary>
        internal sbyte[] getEntryString( int entryIndex, MasterIndexRecord master )
        {
            OffsetLength lenght = this.getOffsetLength( entryIndex, master.type );
            int offset = lenght.offset;
            int length = lenght.length;
            sbyte[] destinationArray = new sbyte[length];
            Buffer.BlockCopy( base.getData(), offset, destinationArray, 0, length );
            return destinationArray;
        }
    
        internal string getEntryText(int entryIndex, MasterIndexRecord master)
        {
            OffsetLength lenght = this.getOffsetLength(entryIndex, master.type);
	        return this.getString( lenght.offset, lenght.length, master );
        }

        /// <summary>
        /// The table slot for entryIndex sits 4 bytes past ent_tab at 2 bytes per entry, so with
        /// ent_tab 60, entry 3 is read at 70. The mask makes the offset unsigned, from 0 to 65535.
        /// entryIndex has to stay within 0..nb_ent-1, the range init checked against the data
        /// length.
        /// </summary>
        private int getFastEntryRecordIndex(int entryIndex)
        {
            int position = (this.ent_tab + 4) + (entryIndex << 1);
            this.setPosition(position);
            return (this.readShort() & 0xFFFF);
        }

        private char[] getIndexEncodedString(int beginIndex, int length, MasterIndexRecord master)
        {
            return master.getIndexEncodedString(this.getData(), beginIndex, length);
        }

        internal int getNBEntries()
        {
            return this.nb_ent;
        }

        private OffsetLength getOffsetLength(int entryIndex, int dataType)
        {
            int length;
            int dataLength = base.getData().Length;
            int fastEntryRecordIndex = this.getFastEntryRecordIndex(entryIndex);
            // Entries of type 3 have a 2-byte length prefix; every other type has 1 byte.
            int lengthFieldSize = (dataType == 3) ? 2 : 1;
            // An offset without room for the prefix gives an empty entry at the end of the data.
            if (fastEntryRecordIndex > dataLength - lengthFieldSize)
            {
                return new OffsetLength(dataLength, 0);
            }
            this.setPosition(fastEntryRecordIndex);
            if (dataType == 3)
            {
                length = this.readShort() & 0xFFFF;
                fastEntryRecordIndex += 2;
            }
            else
            {
                length = this.readByte() & 0xFF;
                fastEntryRecordIndex++;
            }
            // The length is clamped to the bytes left: with data length 100, offset 95 and a
            // 1-byte prefix of 10, the result is offset 96 and length 4.
            length = Math.Max(0, Math.Min(length, dataLength - fastEntryRecordIndex));
            return new OffsetLength(fastEntryRecordIndex, length);
        }

        /// <summary>
        /// The master chooses one of three decodings. If lig_tab_size is above 0, the bytes are
        /// converted from the index encoding and then decoded with master.encoding. Else, if
        /// unicode_collating is set, the master converts them directly. Otherwise the raw bytes are
        /// decoded with master.encoding.
        /// </summary>
        string getString(int beginIndex, int length, MasterIndexRecord master)
        {
            if (master.lig_tab_size > 0)
            {
                sbyte[] data = master.convertFromIndexEncoding(this.getData(), beginIndex, length);
                return this.convertFromEncoding(data, master);
            }
            if (master.unicode_collating)
            {
                return master.convertFromUnicodeIndexEncoding(getData(), beginIndex, length);
            }
            sbyte[] src = new sbyte[length];
            Buffer.BlockCopy(getData(), beginIndex, src, 0, length);
            return this.convertFromEncoding(src, master);
        }

        /// <summary>
        /// Returns false unless the data has at least 8 bytes, starts with REC_TYPE_INDEX, has an
        /// entry table that fits, and that table starts with IDX_TYPE_REFTAB.
        /// </summary>
        protected internal virtual bool init()
        {
            if ((base.getData() == null) || (base.getData().Length < 8))
            {
                return false;
            }
            base.setPosition(0);
            try
            {
                if (base.readInt() != REC_TYPE_INDEX)
                {
                    return false;
                }
                this.hsize = base.readInt();
            }
            catch (EndOfStreamException e)
            {
                // Two ints fit in the 8 bytes checked above, so this is only logged.
                Log.log(Log.ERROR, "impossible", e);
            }
            Log.log(Log.WARNING, this.hsize < SIZE_OF_INDEX_HEADER_VERSION_0, "!exist !");
            try
            {
                // A header cut short is only logged; fields not reached keep their earlier values,
                // and the bounds check below then decides.
                this.readHeaderIFV0();
            }
            catch (EndOfStreamException ieofe)
            {
                Log.log(Log.WARNING, "not very good", ieofe);
            }
            int dataLength = base.getData().Length;
            // ent_tab must leave 4 bytes for the table tag, and nb_ent two-byte offsets must fit
            // after it: data length 100 with ent_tab 60 allows at most (100-60-4)>>1 = 18 entries.
            if ((this.ent_tab < 0) || (this.ent_tab > dataLength - 4) || (this.nb_ent < 0) || (this.nb_ent > ((dataLength - this.ent_tab - 4) >> 1)))
            {
                return false;
            }
            base.setPosition(this.ent_tab);
            try
            {
                return (base.readInt() == IDX_TYPE_REFTAB);
            }
            catch (EndOfStreamException)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads five ints in a row; in init they follow the record tag and hsize, so reading
        /// starts at byte 8 and the read order has to match the header layout.
        /// </summary>
        protected internal void readHeaderIFV0()
        {
            this.type = base.readInt();
            this.subsystem = base.readInt();
            this.version = base.readInt();
            this.ent_tab = base.readInt();
            this.nb_ent = base.readInt();
            Log.log(Log.DEBUG, "type:" + this.type + "; subsystem:" + this.subsystem + "; version:" + this.version + "; ent_tab:" + this.ent_tab + "; nb_ent:" + this.nb_ent);
        }
    }
}
