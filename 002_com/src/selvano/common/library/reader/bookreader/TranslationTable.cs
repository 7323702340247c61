/*
 * Maps between character positions and byte offsets in one buffer of UTF-8 text. The constructor
 * scans the bytes once and stores, for each character, its number of extra bytes (0 to 3) in two
 * bits, packing four characters into each table entry. Both lookups walk whole entries, adding the
 * four counts plus 4 for each one. They start from a cached checkpoint of a character position on
 * an entry boundary and its byte offset, or from the first whole character when the target lies
 * before that checkpoint. The constructor sets the checkpoint near bufferFilePosition, and
 * getFilePositionInRecord moves it forward on each call.
 */
using com.selvano.common.log;

namespace com.selvano.common.library.reader.bookreader
{
    class TranslationTable
    {
        private int lastCurrentPosition;

        private int lastFilePosition;

        private sbyte[] translationTable;

        private readonly int utf8BeginOffset;

        internal TranslationTable(sbyte[] src, int srcSize, int bufferFilePosition)
        {
            // One entry holds four characters, so the table is sized for the worst case of one
            // byte per character. For example, 9 bytes give (8 >> 2) + 1 = 3 entries.
            this.translationTable = new sbyte[(src.Length - 1 >> 2) + 1];
            // The buffer may begin partway through a character, so leading continuation bytes are
            // skipped and character 0 starts after them.
            this.utf8BeginOffset = getUTF8BeginOffset(src);
            int x = this.utf8BeginOffset;
            int t = 0;
            int p = 0;
            int i = 0;
            this.lastCurrentPosition = i << 2;
            this.lastFilePosition = x;
            while (x < srcSize)
            {
                t = 0;
                Log.log(Log.TAG_CRITICALERROR, ((src[x] & 192) != 192 ? (src[x] & 128) == 128 : false), "Error : unsynchronized");
                sbyte s;
                // For a lead byte, shifting left until the top two bits read 10 counts the extra
                // bytes. For example, 110xxxxx gives t = 1 and 1110xxxx gives t = 2, and the
                // character then takes t + 1 bytes.
                if (((s = src[x]) & 192) == 192)
                {
                    do
                    {
                        t++;
                        s = (sbyte)((byte)s << 1);
                    }
                    while (((s & 192) != 128 && t < 4));
                    s = (sbyte)((byte)s << 1);
                    Log.log(Log.TAG_CRITICALERROR, ((s & 192) != 128 ? t >= 4 : false), "strange.. more = big error");
                    x += t;
                }
                x++;
                Log.log(Log.TAG_CRITICALERROR, (i >= this.translationTable.Length), "error !!!");
                // Stores t in the p-th two-bit field of entry i, with field 0 in the lowest bits.
                this.translationTable[i] = (sbyte)(this.translationTable[i] | ((byte)(t << (p << 1) & 0xff)));
                p++;
                if (p > 3)
                {
                    p = 0;
                    i++;
                    // Moves the checkpoint forward at each four-character boundary that is still
                    // at or before bufferFilePosition.
                    if (bufferFilePosition >= x)
                    {
                        this.lastCurrentPosition = i << 2;
                        this.lastFilePosition = x;
                    }
                }

            }
        }

        internal int getFilePositionInRecord(int textPositionInRecord)
        {
            sbyte le;
            int x = this.utf8BeginOffset;
            int id = 0;
            Log.log(Log.TAG_PARTLYCRITICALERROR, (textPositionInRecord < this.lastCurrentPosition), "not optimisated");
            if (textPositionInRecord >= this.lastCurrentPosition)
            {
                x = this.lastFilePosition;
                id = this.lastCurrentPosition >> 2;
            }
            // Counts whole entries first. For example, with the first entry's counts 0,1,0,0 and a
            // begin offset of 0, character 5 gives counter 1 and x = 5 after the loop, and if the
            // next entry's low field is 0 the result is 6.
            int counter = textPositionInRecord >> 2;
            if (counter > this.translationTable.Length)
            {
                counter = this.translationTable.Length;
                Log.log(Log.TAG_CRITICALERROR, "The translation table length is invalid. Will generate wrong file positions.");
            }
            
            while (id < counter)
            {
                le = this.translationTable[id];
                x += (le & 3) + (le >> 2 & 3) + (le >> 4 & 3) + (le >> 6 & 3) + 4;
                id++;
            }
            // Only this lookup moves the checkpoint, and it moves it to the last whole entry it
            // reached.
            this.lastFilePosition = x;
            this.lastCurrentPosition = id << 2;
            if (counter < this.translationTable.Length)
            {
                le = (sbyte)(this.translationTable[counter]);
                counter = textPositionInRecord & 3;
                id = 0;
                while (id < counter)
                {
                    // Masking with 3 after each shift reads the correct two bits, even when the
                    // entry is negative and the shift fills with sign bits.
                    x += (le & 3) + 1;
                    le >>= 2;
                    id++;
                }
                return x;
            }
            else
            {
                Log.log(Log.TAG_CRITICALERROR, "The translation table length is invalid. Will generate wrong file positions.");
                return x;
            }
        }

        internal int getTextPositionInRecord(int filePositionInRecord)
        {
            int x = this.utf8BeginOffset;
            int index = 0;
            int offset = 0;
            sbyte le = 0;
            if (filePositionInRecord <= this.utf8BeginOffset)
            {
                // Any byte offset up to the first whole character maps to character 0.
                return 0;
            }
            Log.log(Log.TAG_PARTLYCRITICALERROR, (filePositionInRecord < this.lastFilePosition), "HUFFDIC not optimisated --> normal if a jump");
            if (filePositionInRecord < this.lastFilePosition)
            {
                while (x < filePositionInRecord && index < this.translationTable.Length)
                {
                    le = (sbyte)this.translationTable[index];
                    x += (le & 3) + ((byte)le >> 2 & 3) + ((byte)le >> 4 & 3) + ((byte)le >> 6 & 3) + 4;
                    index++;
                    Log.log(Log.TAG_CRITICALERROR, (index >= this.translationTable.Length), "strange");
                }
            }
            else
            {
                x = this.lastFilePosition;
                Log.log(Log.TAG_CRITICALERROR, ((this.lastCurrentPosition & 3) != 0), "ERROR");
                index = this.lastCurrentPosition >> 2;
                while (x < filePositionInRecord && index < this.translationTable.Length)
                {
                    le = (sbyte)(this.translationTable[index]);
                    x += (le & 3) + ((byte)le >> 2 & 3) + ((byte)le >> 4 & 3) + ((byte)le >> 6 & 3) + 4;
                    index++;
                    Log.log(Log.TAG_CRITICALERROR, (index >= this.translationTable.Length), "strange");
                }
            }
            // The walk can overshoot within the last entry, so its characters are removed from the
            // highest field down. For example, with counts 0,1,0,0 and a target of 3, x goes 5, 4,
            // 3 and the result is 4 - 2 = 2.
            if (x > filePositionInRecord)
            {
                x -= ((byte)le >> 6 & 3) + 1;
                offset = 1;
            }
            if (x > filePositionInRecord)
            {
                x -= ((byte)le >> 4 & 3) + 1;
                offset = 2;
            }
            if (x > filePositionInRecord)
            {
                x -= ((byte)le >> 2 & 3) + 1;
                offset = 3;
            }
            if (x > filePositionInRecord)
            {
                x -= (le & 3) + 1;
                offset = 4;
            }
            Log.log(Log.WARNING, (x != filePositionInRecord), "Position requested is inside a multibytes character: normal only if gotoPage/calculatePreviousPage.");
            // An offset that falls inside a multibyte character gives the character whose bytes
            // start before the offset. This lookup does not move the checkpoint.
            return (index << 2) - offset;
        }

        internal static int getUTF8BeginOffset(sbyte[] src)
        {
            int x = 0;
            // Bytes of the form 10xxxxxx continue a character that began before the buffer.
            while (x < src.Length && (src[x] & 192) == 128)
            {
                x++;
            }
            return x;
        }
    }
}
