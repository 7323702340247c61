/*
 * Reads the header of an index's master record and supplies key comparison and encoding conversion
 * for that index. init reads header fields starting at offset 28, in up to three layouts chosen by
 * hsize, then checks the type tag at the ligature and sort table offsets and zeroes any offset
 * whose tag is missing. The ligature, map and sort tables are loaded lazily from the record data
 * by the create methods. Each is bounds-checked with tableFits and left null when it does not fit
 * or the data ends early. compare and the conversion methods use these tables, falling back to
 * UnicodeUtils or to raw character values when a table is absent.
 */
using com.selvano.common.parser;
using com.selvano.common.log;
using System.Globalization;
using System.IO;

namespace com.selvano.common.library.reader.indexes
{
    internal class MasterIndexRecord : IndexRecord
    {
        private int cutoff_absolute;
        private int cutoff_relative;
        /// <summary>
        /// An encoding of 0xfdea turns on unicode_collating in readHeaderIFV0Master, and
        /// readHeaderIFV2 maps it to 0xfde9 when decoding the name.
        /// </summary>
        internal int encoding;
        private int exact_mode;
        private int extra0;
        private int extra1;
        private int extra2;
        private int language;
        /// <summary>
        /// Offset of the ligature table's 4-byte type tag within the record data; the entries
        /// follow the tag, and lig_tab_size counts 4-byte entries. init zeroes both when either is
        /// zero or the tag does not match.
        /// </summary>
        internal int lig_tab;
        internal int lig_tab_size;
        internal sbyte[] ligTable;
        internal string name;
        private int name_len;
        private int nb_likeoptim_recs;
        private int nb_string_recs;
        private int phon_indexed_len;
        private int phon_letter_begin_end;
        private int phon_letter_max;
        private int phon_letter_min;
        private int phon_table_access;
        private int phon_table_canon;
        private int phon_table_letter;
        private int phon_table_phon1;
        private int phon_table_phon2;
        private int phon_table_phonetic;
        private int phonetic_table_len;
        /// <summary>
        /// Character map built by createMapTable from unicode_chartab_len 2-byte values at
        /// unicode_maptable + 4; stays null when the table does not fit.
        /// </summary>
        private char[] pMapTable;
        /// <summary>
        /// Offset of the sort table's type tag. init resets it to 0 when the tag does not match or
        /// when fewer than 256 bytes follow the tag.
        /// </summary>
        private int sort_tab;
        /// <summary>
        /// Per-character weights built on first use by createSortTable; a weight of 0 marks a
        /// character that comparisons skip.
        /// </summary>
        private char[] sortTable;
        internal int total_nb_ent;
        private int unicode_chartab_len;
        internal bool unicode_collating;
        private int unicode_extra0;
        private int unicode_maptable;
        internal int unicode_single_byte;
        private int unicode_sortorder;
        private int weight_correction_big;
        private int weight_correction_small;
        private int weight_correction_xsmall;
        private int weight_matched_canon;
        private int weight_matched_phon0;
        private int weight_matched_phon1;
        private int weight_matched_phon2;
        private int weight_matched_spelling;
        private int weight_mismatch_penalty;
        private const int SIZE_SORTORDER = 256;

        internal MasterIndexRecord(sbyte[] record) : base(record)
        {
        }

        /// <summary>
        /// Without unicode collation and without a sort table, keys are compared by raw character
        /// codes. Otherwise they are compared by weight, and a nonzero exact_mode breaks ties by
        /// raw codes. For example, if 'A' and 'a' share a weight, "Ab" vs "ab" gives 0 by weight,
        /// then -1 from standardCompare because 65 &lt; 97.
        /// </summary>
        internal int compare(char[] a, char[] b)
        {
            if (!unicode_collating && (sort_tab == 0))
            {
                return standardCompare(a, b);
            }
            int result = compareUnicode(a, b);
            if ((result == 0) && (exact_mode != 0))
            {
                result = standardCompare(a, b);
            }
            return result;
        }

        /// <summary>
        /// Compares two keys by weight, skipping every character whose weight is 0 both before the
        /// first significant character and after each compared pair. Trailing ignorable characters
        /// therefore never change the result: "ab" and "ab" followed by a zero-weight character
        /// compare equal.
        /// </summary>
        private int compareUnicode(char[] a, char[] b)
        {
            if (sortTable == null)
            {
                createSortTable();
            }
            // Stays 0 when no sort table exists, so sortOrder never indexes the null table and
            // uses UnicodeUtils weights or raw codes instead.
            int tableLength = 0;
            if (sortTable != null)
            {
                tableLength = sortTable.Length;
            }
            int firstLength = a.Length;
            int secondLength = b.Length;
            bool differs = false;
            // Two empty keys fall through and return 0.
            if ((firstLength != 0) || (secondLength != 0))
            {
                int firstIndex = 0;
                for (firstIndex = 0; firstIndex < firstLength; firstIndex++)
                {
                    if (sortOrder(a[firstIndex], tableLength) != 0)
                    {
                        break;
                    }
                }
                int secondIndex = 0;
                for (secondIndex = 0; secondIndex < secondLength; secondIndex++)
                {
                    if (sortOrder(b[secondIndex], tableLength) != 0)
                    {
                        break;
                    }
                }
                char firstChar = '\0';
                char secondChar = '\0';
                int orderFirst = 0;
                int orderSecond = 0;
                // Stops at the first pair whose weights differ; firstChar and secondChar keep that
                // pair for the tie rules below.
                while ((firstIndex < firstLength) && (secondIndex < secondLength) && !differs)
                {
                    firstChar = a[firstIndex];
                    secondChar = b[secondIndex];
                    orderFirst = sortOrder(firstChar, tableLength);
                    orderSecond = sortOrder(secondChar, tableLength);
                    differs = orderFirst != orderSecond;
                    firstIndex++;
                    secondIndex++;
                    while (firstIndex < firstLength)
                    {
                        if (sortOrder(a[firstIndex], tableLength) != 0)
                        {
                            break;
                        }
                        firstIndex++;
                    }
                    while (secondIndex < secondLength)
                    {
                        if (sortOrder(b[secondIndex], tableLength) != 0)
                        {
                            break;
                        }
                        secondIndex++;
                    }
                }
                if (differs)
                {
                    // A character covered by the table sorts before one outside it, whatever their
                    // weights. With a 256-entry table, 'z' (122) against U+03B1 (945) gives -1
                    // even if 945 has the smaller weight. Only when both are on the same side do
                    // the weights decide.
                    if ((firstChar < tableLength) && (secondChar >= tableLength))
                    {
                        return -1;
                    }
                    if ((firstChar >= tableLength) && (secondChar < tableLength))
                    {
                        return 1;
                    }
                    if (orderFirst < orderSecond)
                    {
                        return -1;
                    }
                    return 1;
                }
                // With no differing pair, the side that still has significant characters sorts
                // after the other. The loop only stops with both sides unfinished when differs is
                // set, so the last branch is not reached.
                bool firstDone = firstIndex >= firstLength;
                bool secondDone = secondIndex >= secondLength;
                if (!(firstDone && secondDone))
                {
                    if (firstDone)
                    {
                        return -1;
                    }
                    if (secondDone)
                    {
                        return 1;
                    }
                    Log.log(LogLevel.FATAL, "Must be impossible");
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds the ligature table on first use. When it cannot be built, src is returned as
        /// passed, without applying begin or length.
        /// </summary>
        internal sbyte[] convertFromIndexEncoding(sbyte[] src, int begin, int length)
        {
            if (ligTable == null)
            {
                createLigTable();
                if (ligTable == null)
                {
                    Log.log(LogLevel.FATAL, "Error initializing the ligature table");
                    return src;
                }
            }
            return UnicodeUtils.convertIndexEncodingFromWestern(src, begin, length, this.ligTable, false);
        }

        internal string convertFromUnicodeIndexEncoding(sbyte[] src, int beginIndex, int length)
        {
            if (pMapTable == null)
            {
                createMapTable();
            }
            return UnicodeUtils.convertFromUnicodeIndexEncoding(src, beginIndex, length, pMapTable, unicode_single_byte != 0);
        }

        /// <summary>
        /// Encodes the string with encoding id 0x4e4, applies the ligature conversion, and widens
        /// each byte to a char in 0 to 255 through &amp; 0xff, so sbyte -1 becomes 255. Without a
        /// ligature table the encoded bytes are widened unchanged.
        /// </summary>
        internal char[] convertToIndexEncoding(string str)
        {
            sbyte[] src = UnicodeUtils.stringToEncoding(str, 0x4e4);
            if (ligTable == null)
            {
                createLigTable();
                if (ligTable == null)
                {
                    Log.log(LogLevel.FATAL, "Error initializing the ligature table");
                    char[] chArray2 = new char[src.Length];
                    for (int i = 0; i < src.Length; i++)
                    {
                        chArray2[i] = (char) (src[i] & 0xff);
                    }
                    return chArray2;
                }
            }
            sbyte[] buffer = UnicodeUtils.convertIndexEncodingFromWestern(src, 0, src.Length, this.ligTable, true);
            char[] chArray = new char[buffer.Length];
            for (int j = 0; j < buffer.Length; j++)
            {
                chArray[j] = (char) (buffer[j] & 0xff);
            }
            return chArray;
        }

        internal char[] convertToUnicodeIndexEncoding(string str)
        {
            return UnicodeUtils.convertToUnicodeIndexEncoding(str, unicode_single_byte != 0, null);
        }

        /// <summary>
        /// Reads lig_tab_size entries of 4 bytes from lig_tab + 4, just past the type tag; a size
        /// of 3 reads 12 bytes. The table stays null when it does not fit the record or the data
        /// ends early.
        /// </summary>
        private void createLigTable()
        {
            if ((lig_tab <= 0) || !tableFits(lig_tab, lig_tab_size, 4))
            {
                ligTable = null;
            }
            else
            {
                ligTable = new sbyte[lig_tab_size << 2];
                setPosition(lig_tab + 4);
                try
                {
                    for (int i = 0; i < (lig_tab_size << 2); i++)
                    {
                        ligTable[i] = readByte();
                    }
                }
                catch (EndOfStreamException)
                {
                    ligTable = null;
                }
            }
        }

        /// <summary>
        /// Each entry is a 16-bit value read as a char; reading starts 4 bytes past
        /// unicode_maptable to skip its tag.
        /// </summary>
        private void createMapTable()
        {
            if ((unicode_chartab_len <= 0) || !tableFits(unicode_maptable, unicode_chartab_len, 2))
            {
                pMapTable = null;
            }
            else
            {
                pMapTable = new char[unicode_chartab_len];
                setPosition(unicode_maptable + 4);
                try
                {
                    for (int i = 0; i < unicode_chartab_len; i++)
                    {
                        pMapTable[i] = (char) base.readShort();
                    }
                }
                catch (EndOfStreamException)
                {
                    pMapTable = null;
                }
            }
        }

        /// <summary>
        /// Holds 256 weights, or unicode_chartab_len weights under unicode collation. Entries are 2
        /// bytes only when collating without single-byte mode, and 1 byte otherwise. For example,
        /// collating with a 100-entry table needs sort_tab + 4 + 200 to fit within the data.
        /// </summary>
        private void createSortTable()
        {
            if (sort_tab <= 0)
            {
                sortTable = null;
            }
            else
            {
                int length = 0x100;
                if (unicode_collating)
                {
                    length = unicode_chartab_len;
                }
                int elementSize = (unicode_collating && (unicode_single_byte == 0)) ? 2 : 1;
                if (!tableFits(sort_tab, length, elementSize))
                {
                    sortTable = null;
                    return;
                }
                sortTable = new char[length];
                setPosition(sort_tab + 4);
                if (unicode_collating && (unicode_single_byte == 0))
                {
                    try
                    {
                        for (int i = 0; i < length; i++)
                        {
                            sortTable[i] = (char) base.readShort();
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        sortTable = null;
                    }
                }
                else
                {
                    try
                    {
                        for (int j = 0; j < length; j++)
                        {
                            sortTable[j] = (char) (readByte() & 0xff);
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        sortTable = null;
                    }
                }
            }
        }

        /// <summary>
        /// Reads an unsigned 16-bit count at the position returned by
        /// getEndIdentifierEntryDataIndex for that child; &amp; 0xffff keeps values above 32767
        /// positive.
        /// </summary>
        internal int getChildNBEntry(int childNumber)
        {
            int endIdentifierEntryDataIndex = getEndIdentifierEntryDataIndex(childNumber);
            setPosition(endIdentifierEntryDataIndex);
            return (base.readShort() & 0xffff);
        }

        /// <summary>
        /// Turns raw key bytes into chars in one of three ways. With a ligature table, each byte is
        /// widened. Under unicode collation, single-byte mode maps each byte through pMapTable when
        /// it is in range, while two-byte mode decodes UTF-16BE and maps the first length / 2
        /// chars, so 6 bytes give 3 chars. Otherwise each byte is widened.
        /// </summary>
        public char[] getIndexEncodedString(sbyte[] bytes, int beginIndex, int length)
        {
            if (pMapTable == null)
            {
                createMapTable();
            }
            // The ligature case is checked first, so it wins even when unicode_collating is also
            // set.
            if (lig_tab_size > 0)
            {
                char[] chArray2 = new char[length];
                for (int j = 0; j < length; j++)
                {
                    chArray2[j] = (char) (bytes[j + beginIndex] & 0xff);
                }
                return chArray2;
            }
            if (unicode_collating)
            {
                if (unicode_single_byte != 0)
                {
                    char[] chArray3 = new char[length];
                    for (int k = 0; k < length; k++)
                    {
                        int value = bytes[k + beginIndex] & 0xff;
                        if ((pMapTable != null) && (value < pMapTable.Length))
                        {
                            chArray3[k] = pMapTable[value];
                        }
                        else
                        {
                            chArray3[k] = (char) value;
                        }
                    }
                    return chArray3;
                }
                char[] chArray = UnicodeUtils.stringFromUTF16BE(bytes, beginIndex, length).ToCharArray();
                for (int i = 0; i < (length / 2); i++)
                {
                    if ((pMapTable != null) && (chArray[i] < pMapTable.Length))
                    {
                        chArray[i] = pMapTable[chArray[i]];
                    }
                }
                return chArray;
            }
            char[] chArray4 = new char[length];
            for (int m = 0; m < length; m++)
            {
                chArray4[m] = (char) (bytes[m + beginIndex] & 0xff);
            }
            return chArray4;
        }

        internal int getNumberStringRecord()
        {
            return nb_string_recs;
        }

        /// <summary>
        /// Checks that the 4-byte tag plus count entries of elementSize bytes end within the record
        /// data. The sum uses long so a large offset or count cannot overflow int. For example,
        /// offset 100, count 256 and size 1 need at least 360 bytes.
        /// </summary>
        private bool tableFits(int offset, int count, int elementSize)
        {
            if ((offset < 0) || (count < 0))
            {
                return false;
            }
            long end = ((long) offset) + 4L + (((long) count) * elementSize);
            return end <= getData().Length;
        }

        /// <summary>
        /// Builds a debug string of decimal character codes, each preceded by a space: {'A', 'b'}
        /// gives " 65 98". Invariant culture keeps the digits independent of locale.
        /// </summary>
        internal string getStringFromArray(char[] a)
        {
            string result = string.Empty;
            for (int i = 0; i < a.Length; i++)
            {
                result = result + " " + ((int) a[i]).ToString(CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// The header layouts are laid end to end. Version 0 reads 7 ints from offset 28 and ends
        /// at 56 (0x38), and version 1 adds 27 ints, ending at 164 (0xa4). hsize beyond each end
        /// means the next layout is present. If the data ends early, the fields read so far are
        /// kept and init still succeeds.
        /// </summary>
        protected internal override bool init()
        {
            if (!base.init())
            {
                return false;
            }
            try
            {
                setPosition(28);
                readHeaderIFV0Master();
                if (hsize > 0x38)
                {
                    readHeaderIFV1();
                }
                if (hsize > 0xa4)
                {
                    readHeaderIFV2();
                }
            }
            catch (EndOfStreamException exception)
            {
                Log.log(LogLevel.ERROR, "not very good", exception);
            }
            if ((lig_tab == 0) || (lig_tab_size == 0))
            {
                lig_tab = 0;
                lig_tab_size = 0;
            }
            if (lig_tab != 0)
            {
                setPosition(lig_tab);
                try
                {
                    if (readInt() != IDX_TYPE_LIGTAB)
                    {
                        Log.log(LogLevel.ERROR, "strange..but same comportement as in the C++ code is used");
                        lig_tab = 0;
                        lig_tab_size = 0;
                    }
                }
                catch (EndOfStreamException)
                {
                    Log.log(LogLevel.FATAL, "");
                    lig_tab = 0;
                    lig_tab_size = 0;
                }
            }
            // Requires the tag plus 256 bytes after sort_tab even in collating mode, before the
            // tag itself is checked.
            if (((sort_tab + 4) + 0x100) > getData().Length)
            {
                sort_tab = 0;
            }
            if (sort_tab != 0)
            {
                setPosition(sort_tab);
                try
                {
                    if (readInt() != IDX_TYPE_ORDTAB)
                    {
                        sort_tab = 0;
                    }
                }
                catch (EndOfStreamException)
                {
                    Log.log(LogLevel.FATAL, "");
                    sort_tab = 0;
                }
            }
            return true;
        }

        private void readHeaderIFV0Master()
        {
            encoding = readInt();
            language = readInt();
            total_nb_ent = readInt();
            sort_tab = readInt();
            lig_tab = readInt();
            lig_tab_size = readInt();
            nb_string_recs = readInt();
            // The encoding value alone decides unicode collation; 0xfdea is the only value that
            // turns it on.
            unicode_collating = encoding == 0xfdea;
            Log.log(LogLevel.TRACE, string.Concat(new object[] { "type:", type, "; subsystem:", subsystem, "; version:", version, "; ent_tab:", ent_tab, "; nb_ent:", nb_ent, "; encoding:", encoding, "; language:", language, "; total_nb_ent:", total_nb_ent }));
        }

        private void readHeaderIFV1()
        {
            nb_likeoptim_recs = readInt();
            phon_table_canon = readInt();
            phon_table_letter = readInt();
            phon_table_phon1 = readInt();
            phon_table_phon2 = readInt();
            phon_table_phonetic = readInt();
            phon_table_access = readInt();
            phonetic_table_len = readInt();
            phon_letter_min = readInt();
            phon_letter_max = readInt();
            phon_letter_begin_end = readInt();
            weight_matched_spelling = readInt();
            weight_matched_canon = readInt();
            weight_matched_phon0 = readInt();
            weight_matched_phon1 = readInt();
            weight_matched_phon2 = readInt();
            weight_mismatch_penalty = readInt();
            weight_correction_xsmall = readInt();
            weight_correction_small = readInt();
            weight_correction_big = readInt();
            cutoff_relative = readInt();
            cutoff_absolute = readInt();
            phon_indexed_len = readInt();
            extra0 = readInt();
            extra1 = readInt();
            extra2 = readInt();
            exact_mode = readInt();
        }

        /// <summary>
        /// The name is decoded from its own offset and length within the record, with encoding
        /// 0xfdea replaced by 0xfde9 for that decode only; the stored encoding field is left
        /// unchanged.
        /// </summary>
        private void readHeaderIFV2()
        {
            unicode_single_byte = readInt();
            unicode_chartab_len = readInt();
            unicode_sortorder = readInt();
            unicode_maptable = readInt();
            int beginIndex = readInt();
            name_len = readInt();
            int encodingId = encoding;
            if (encodingId == 0xfdea)
            {
                encodingId = 0xfde9;
            }
            name = readFromEncoding(beginIndex, name_len, encodingId);
            unicode_extra0 = readInt();
        }

        /// <summary>
        /// Returns the length up to and including the last character whose weight is nonzero; with
        /// weights 5, 0, 3, 0, 0 it returns 3. It uses the sort table only if it has already been
        /// loaded, and otherwise uses UnicodeUtils weights or raw codes.
        /// </summary>
        public int significativeLength(char[] src)
        {
            int length = 0;
            for (int i = 0; i < src.Length; i++)
            {
                int weight = 0;
                char c = src[i];
                if ((sortTable != null) && (c < sortTable.Length))
                {
                    weight = sortTable[c];
                }
                else if (UnicodeUtils.isOrdered(c))
                {
                    weight = UnicodeUtils.sortOrder(c);
                }
                else
                {
                    weight = c;
                }
                if (weight != 0)
                {
                    length = i + 1;
                }
            }
            return length;
        }

        /// <summary>
        /// Callers pass the sort table length, or 0 when there is no table, so characters at or
        /// beyond it use UnicodeUtils weights when ordered and their own code otherwise.
        /// </summary>
        internal char sortOrder(char a, int tableLength)
        {
            if (a < tableLength)
            {
                return sortTable[a];
            }
            if (UnicodeUtils.isOrdered(a))
            {
                return UnicodeUtils.sortOrder(a);
            }
            return a;
        }

        /// <summary>
        /// Compares raw UTF-16 code units, with a proper prefix sorting first: "ab" vs "abc" gives
        /// -1, and "b" vs "ab" gives 1.
        /// </summary>
        private int standardCompare(char[] a, char[] b)
        {
            int index = 0;
            int firstLength = a.Length;
            int secondLength = b.Length;
            while ((index < firstLength) && ((index < secondLength) && (a[index] == b[index])))
            {
                index++;
            }
            if ((index >= firstLength) && (index >= secondLength))
            {
                return 0;
            }
            if (index >= firstLength)
            {
                return -1;
            }
            if ((index < secondLength) && (a[index] < b[index]))
            {
                return -1;
            }
            return 1;
        }
    }
}
