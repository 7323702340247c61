/*
 * Decompresses records encoded with a Huffman code whose symbols index a dictionary. The
 * constructor loads a header record holding two code tables and the dictionary records that follow
 * it, checking their tags and header sizes. uncompress reads codes bit by bit, looks each symbol
 * up and either copies the entry's bytes out or, if the entry is itself compressed, decodes it on
 * an explicit stack of up to 32 levels. Corrupt data is logged and stops decoding early, returning
 * the number of bytes written so far.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using com.selvano.common.filesystem;
using com.selvano.common.library.reader.book;
using com.selvano.common.log;
namespace com.selvano.common.library.reader.bookreader
{
    class HuffDicDecoder
    {
        private const int HUFFDIC_HEADER_SIZE = 24;
        private const int CDIC_HEADER_SIZE = 16;
        private const int REC_TYPE_HUFFMAN = 0x48554646;
        private const int REC_TYPE_COMPDIC = 0x43444943;
        /// <summary>
        /// Depth limit of the decoding stack; the value 32 is also used throughout as the bit width
        /// of an int.
        /// </summary>
        private const int MAX_HUFFDIC_RECURSION_LEVEL = 32;

        /// <summary>
        /// 256 entries indexed by the top 8 bits of pending input. The low 5 bits give a code
        /// length, bit 0x80 marks the code as complete at that length, and the bits above 8 give
        /// the base from which the symbol is derived.
        /// </summary>
        private readonly int[] mainTable;
        /// <summary>
        /// Pairs per code length: entry 2*(len-1) is the smallest code of that length and entry
        /// 2*(len-1)+1 is its symbol base; 64 entries cover lengths 1 to 32.
        /// </summary>
        private readonly int[] secTable;
        private readonly sbyte[][] dicRecords;
        /// <summary>
        /// Power-of-two count of dictionary entries per record: a symbol's high bits pick the
        /// record and its low bits pick the entry within it.
        /// </summary>
        private readonly int log2nbDicEntriesInOneRecord;

        internal HuffDicDecoder(ReadPDB book, int huffDicIndex, int huffDicLength)
        {
            sbyte[] huffdicRecord = book.getRecord(huffDicIndex);
            ByteDataInputStream huffdic = new ByteDataInputStream(huffdicRecord, true);

            // At least one dictionary record is required, because dicRecords[0] is read for its
            // header.
            if (huffDicLength <= 1)
            {
                throw new IOException("File corrupted");
            }
            dicRecords = new sbyte[huffDicLength - 1][];
            for (int i = 1; i < huffDicLength; i++)
            {
                dicRecords[i - 1] = book.getRecord(huffDicIndex + i);
            }

            ByteDataInputStream dicRecord0 = new ByteDataInputStream(dicRecords[0], true);

            try
            {
                if ((huffdic.readInt() != REC_TYPE_HUFFMAN) || (dicRecord0.readInt() != REC_TYPE_COMPDIC) || (huffdic.readInt() != HUFFDIC_HEADER_SIZE) || (dicRecord0.readInt() != CDIC_HEADER_SIZE))
                {
                    throw new IOException("File corrupted OR book not supported");
                }
                int tableOffset1 = huffdic.readInt();
                int tableOffset2 = huffdic.readInt();
                huffdic = null;

                dicRecord0.readVoid(4);
                this.log2nbDicEntriesInOneRecord = dicRecord0.readInt();

                mainTable = initTable(huffdicRecord, tableOffset1, 256);
                secTable = initTable(huffdicRecord, tableOffset2, 64);
            }
            catch (Exception e)
            {
                Log.log(Log.ERROR, "read error", e);
                throw new IOException("File corrupted");
            }
        }

        /// <summary>
        /// Reads size big-endian 32-bit ints, occupying size*4 bytes from beginOffset. The first
        /// byte is not masked because shifting it by 24 pushes its sign-extension bits out; the
        /// constants 24 and 16 serve here only as shift amounts.
        /// </summary>
        internal static int[] initTable(sbyte[] record, int beginOffset, int size)
        {
            int[] table = new int[size];
            for (int i = 0; i < size; i++)
            {
                table[i] = (record[beginOffset++] << HUFFDIC_HEADER_SIZE)
                        + ((record[beginOffset++] & 0xFF) << CDIC_HEADER_SIZE)
                        + ((record[beginOffset++] & 0xFF) << 8)
                        + (record[beginOffset++] & 0xFF);
            }
            return table;
        }

        internal int uncompress(sbyte[] compressedRecord, sbyte[] decompressedRecord, int compressedRecordLength)
        {
            // Each array is indexed by stack level: level 0 is the compressed record and a deeper
            // level is a compressed dictionary entry. bitsStorage holds up to 32 left-aligned bits
            // being decoded, with bitsCount of them valid. bitsBuffer holds the next loaded bits,
            // with bitsBufferSize of them valid. fragment, fragmentIndex and fragmentEnd give the
            // remaining source bytes, and endnloop is set once the last bytes are loaded.
            int nbRecurs = 0;
            int decompressedOffset = 0;
            int[] bitsStorage = new int[MAX_HUFFDIC_RECURSION_LEVEL];
            int[] bitsCount = new int[MAX_HUFFDIC_RECURSION_LEVEL];
            int[] bitsBuffer = new int[MAX_HUFFDIC_RECURSION_LEVEL];
            int[] bitsBufferSize = new int[MAX_HUFFDIC_RECURSION_LEVEL];
            sbyte[][] fragment = new sbyte[MAX_HUFFDIC_RECURSION_LEVEL][];
            fragment[0] = compressedRecord;
            int[] fragmentEnd = new int[MAX_HUFFDIC_RECURSION_LEVEL];
            fragmentEnd[0] = compressedRecordLength;
            int[] fragmentIndex = new int[MAX_HUFFDIC_RECURSION_LEVEL];
            bool[] endnloop = new bool[MAX_HUFFDIC_RECURSION_LEVEL];
            endnloop[0] = false;

            while (true)
            {
                bool refill = true;
                if (bitsBufferSize[nbRecurs] > 0 || endnloop[nbRecurs])
                {
                    bool decode = true;
                    // Empty storage takes over the whole buffer; decoding then waits for a full 32
                    // bits unless the source's tail has been reached.
                    if (bitsCount[nbRecurs] == 0)
                    {
                        bitsStorage[nbRecurs] = bitsBuffer[nbRecurs];
                        bitsCount[nbRecurs] = bitsBufferSize[nbRecurs];

                        bitsBufferSize[nbRecurs] = 0;
                        decode = endnloop[nbRecurs] || bitsCount[nbRecurs] >= MAX_HUFFDIC_RECURSION_LEVEL;
                    }
                    else
                    {
                        Log.log(Log.ERROR, (bitsCount[nbRecurs] >= MAX_HUFFDIC_RECURSION_LEVEL), "ERROR");
                        // Otherwise the buffer's bits are appended below the bitsCount bits
                        // already held, and offset counts how many buffer bits moved across. For
                        // example, with 20 bits held, 12 buffer bits move in and the rest of the
                        // buffer shifts up by 12.
                        bitsStorage[nbRecurs] |= (int)((uint)bitsBuffer[nbRecurs] >> bitsCount[nbRecurs]);
                        int offset = MAX_HUFFDIC_RECURSION_LEVEL - bitsCount[nbRecurs];
                        bitsBuffer[nbRecurs] = bitsBuffer[nbRecurs] << offset;
                        // If the buffer had enough bits, storage is now full. If not, all of the
                        // buffer moves across, and decoding waits for a refill unless no more
                        // bytes remain.
                        if (bitsBufferSize[nbRecurs] >= offset)
                        {
                            Log.log(Log.ERROR, (bitsCount[nbRecurs] + bitsBufferSize[nbRecurs] < MAX_HUFFDIC_RECURSION_LEVEL), "ERROR");
                            bitsBufferSize[nbRecurs] -= offset;
                            bitsCount[nbRecurs] = MAX_HUFFDIC_RECURSION_LEVEL;
                        }
                        else
                        {
                            bitsCount[nbRecurs] += bitsBufferSize[nbRecurs];
                            bitsBufferSize[nbRecurs] = 0;
                            Log.log(Log.ERROR, (bitsCount[nbRecurs] >= MAX_HUFFDIC_RECURSION_LEVEL), "ERROR currentCodeLength[nbRecurs]");
                            decode = endnloop[nbRecurs];
                        }
                    }

                    if (decode)
                    {
                        // The top 8 bits of storage select the main-table entry; bitsStorageCut is
                        // the top codeLength bits, which is the code itself.
                        int codeDecompress = mainTable[(int)((uint)bitsStorage[nbRecurs] >> HUFFDIC_HEADER_SIZE)];
                        int codeLength = codeDecompress & 0x1f;
                        int offsetInDico = codeDecompress >> 8;
                        int bitsStorageCut = (int)((uint)bitsStorage[nbRecurs] >> (MAX_HUFFDIC_RECURSION_LEVEL- codeLength));

                        // Without the 0x80 flag, the length is only a minimum. It grows until the
                        // code reaches the smallest code of that length in secTable, and the
                        // symbol base then comes from that pair; the length check stops it from
                        // reading past secTable.
                        if ((codeDecompress & 0x80) != 0x80)
                        {
                            if (codeLength < 1)
                            {
                                Log.log(Log.ERROR, "File corrupted");
                                return decompressedOffset;
                            }
                            // while bitsStorage received cut is lesser than mincode
                            while (bitsStorageCut < secTable[(codeLength - 1) << 1])
                            {
                                codeLength++;
                                Log.log(Log.ERROR, (codeLength > 31), "error codeLength!!!!");
                                if (((codeLength - 1) << 1) + 1 >= secTable.Length)
                                {
                                    Log.log(Log.ERROR, "File corrupted");
                                    return decompressedOffset;
                                }
                                bitsStorageCut = (int)((uint)bitsStorage[nbRecurs] >> (MAX_HUFFDIC_RECURSION_LEVEL- codeLength));
                            }
                            // get the code Offset
                            offsetInDico = secTable[((codeLength - 1) << 1) + 1];
                        }

                        // A code longer than the bits held cannot be decoded yet, so control falls
                        // through to load more bytes. Otherwise subtracting the code from the base
                        // gives the symbol.
                        if (codeLength <= bitsCount[nbRecurs])
                        {
                            // cut bitsCount Used
                            bitsStorage[nbRecurs] = bitsStorage[nbRecurs] << codeLength;
                            bitsCount[nbRecurs] -= codeLength;
                            offsetInDico -= bitsStorageCut;

                            // reference from the dic
                            int indexInDico= offsetInDico >> log2nbDicEntriesInOneRecord;
                            if (indexInDico < 0 || indexInDico >= dicRecords.Length)
                            {
                                Log.log(Log.ERROR, "File corrupted");
                                return decompressedOffset;
                            }
                            // The entry number is the symbol's low bits, and its 2-byte offset
                            // sits in a table after the 16-byte record header. Example: exponent
                            // 10 and symbol 2053 give record 2, entry 5 and offsetFastAccess 16 +
                            // 10 = 26.
                            int offsetFastAccess = CDIC_HEADER_SIZE + ((offsetInDico - ((offsetInDico >> ( log2nbDicEntriesInOneRecord & 0x1F)) << ( log2nbDicEntriesInOneRecord  & 0x1F))) << 1);
                            if (offsetFastAccess < 0 || offsetFastAccess + 1 >= dicRecords[indexInDico].Length)
                            {
                                Log.log(Log.ERROR, "File corrupted");
                                return decompressedOffset;
                            }

                            // The stored offset counts from the end of the header, so 16 is added;
                            // the entry starts with a 2-byte big-endian length word.
                            int startStringInDico = CDIC_HEADER_SIZE + ((dicRecords[indexInDico][offsetFastAccess++] & 0xFF) << 8)
                                    + (dicRecords[indexInDico][offsetFastAccess] & 0xFF);
                            if (startStringInDico + 1 >= dicRecords[indexInDico].Length)
                            {
                                Log.log(Log.ERROR, "File corrupted");
                                return decompressedOffset;
                            }

                            int decompressedStrLength = ((dicRecords[indexInDico][startStringInDico++] & 0xFF) << 8)
                                    + (dicRecords[indexInDico][startStringInDico++] & 0xFF);

                            // -0x8001 equals ~0x8000, so guard is the length with bit 15 cleared;
                            // that bit decides whether the entry is raw bytes or compressed.
                            int guard = decompressedStrLength & -0x8001;
                            if (startStringInDico + guard > dicRecords[indexInDico].Length)
                            {
                                Log.log(Log.ERROR, "File corrupted");
                                return decompressedOffset;
                            }
                            // Bit 15 set means the entry is raw bytes, which are copied out.
                            // refill is cleared so the stored bits are decoded before any more
                            // input is read.
                            if (decompressedStrLength != guard)
                            {
                                if (decompressedOffset + guard > decompressedRecord.Length)
                                {
                                    Log.log(Log.ERROR, "File corrupted");
                                    return decompressedOffset;
                                }
                                for (int j = 0; j < guard; j++)
                                {
                                    decompressedRecord[decompressedOffset++] = dicRecords[indexInDico][startStringInDico++];
                                }
                                refill = false;
                            }
                            else
                            {
                                // Bit 15 clear means the entry is compressed with the same code. A
                                // new level is pushed over its guard bytes with empty bit state;
                                // since refill stays true, its first bytes are loaded next.
                                nbRecurs++;
                                if (nbRecurs >= MAX_HUFFDIC_RECURSION_LEVEL)
                                {
                                    Log.log(Log.ERROR, "Too many recursion");
                                    return decompressedOffset;
                                }

                                fragment[nbRecurs] = dicRecords[indexInDico];
                                fragmentIndex[nbRecurs] = startStringInDico;
                                fragmentEnd[nbRecurs] = startStringInDico + guard;
                                bitsStorage[nbRecurs] = 0;
                                bitsCount[nbRecurs] = 0;
                                bitsBufferSize[nbRecurs] = 0;
                                endnloop[nbRecurs] = false;
                            }
                        }
                    }
                }

                if (!refill)
                {
                    continue;
                }

                // while our fragment finished
                if (fragmentIndex[nbRecurs] >= fragmentEnd[nbRecurs])
                {
                    // Pops exhausted levels until one still has buffered bits, stored bits left
                    // after its tail, or unread bytes; running out at level 0 ends decoding and
                    // returns the byte count.
                    do
                    {
                        // we stop here
                        if (nbRecurs <= 0)
                        {
                            return decompressedOffset;
                        }
                        // we get back
                        nbRecurs--;
                    }
                    while (bitsBufferSize[nbRecurs] == 0 && !(endnloop[nbRecurs] && bitsCount[nbRecurs] != 0) && fragmentIndex[nbRecurs] >= fragmentEnd[nbRecurs]);
                    continue;
                }

                // More than four bytes remain, so the next 32 bits are loaded big-endian into the
                // buffer.
                if (fragmentEnd[nbRecurs] - fragmentIndex[nbRecurs] > 4)
                {
                    bitsBuffer[nbRecurs] = (fragment[nbRecurs][fragmentIndex[nbRecurs]++] << HUFFDIC_HEADER_SIZE) + ((fragment[nbRecurs][fragmentIndex[nbRecurs]++] & 0xFF) << CDIC_HEADER_SIZE)
                            + ((fragment[nbRecurs][fragmentIndex[nbRecurs]++] & 0xFF) << 8) + (fragment[nbRecurs][fragmentIndex[nbRecurs]++] & 0xFF);

                    bitsBufferSize[nbRecurs] = MAX_HUFFDIC_RECURSION_LEVEL;
                }
                else
                {
                    Log.log(Log.ERROR, (bitsBufferSize[nbRecurs] == 0)?false:true, "error");
                    // Four or fewer bytes remain, so all of them are loaded and left-aligned; for
                    // example, 3 bytes give 24 bits shifted up by 8. endnloop then marks that this
                    // level has no more input.
                    int value = 0;
                    //read from the Fragment what is left
                    while (fragmentEnd[nbRecurs] - fragmentIndex[nbRecurs] > 0)
                    {
                        value = value << 8;
                        value = value + (fragment[nbRecurs][fragmentIndex[nbRecurs]++] & 0xFF);
                        // count the bytes get
                        bitsBufferSize[nbRecurs] += 8;
                    }
                    bitsBuffer[nbRecurs] = value << (MAX_HUFFDIC_RECURSION_LEVEL - bitsBufferSize[nbRecurs]);
                    endnloop[nbRecurs] = true;
                }
            }
        }
        
    }
}
