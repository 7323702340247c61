/*
 * Assembles an HTML text and its images into a record-based book database through a PDBFactory.
 * Callers register images with addImage and anchors with getNewAnchor, append HTML with
 * appendHtml, place appendImage and appendAnchorLink placeholders whose ten zero digits are
 * remembered by character offset, and mark each anchor's target with appendAnchorLocation.
 * writePRC then runs writeHeader, writeHtml and finalUpdate in that order: placeholders are filled
 * in, the text is encoded as UTF-8, a header goes in as record 0, the text follows in records of
 * up to 4096 bytes, and the header is updated and the images appended before saving. reset must be
 * called before an instance is reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using com.amazon.winphone.util;
using com.selvano.common.filesystem;
using com.selvano.common.log;

namespace com.selvano.common.filesystem
{
    public class PRCGenerator
    {
        private const int BOOKTYPE_BOOK = 2;
        private const int BOOKTYPE_NEWS = 257;
        private const int INTEGER_SIZE = 4;
        /// <summary>
        /// Text is cut into records of at most this many bytes; the header reports the smaller of
        /// this and the text length.
        /// </summary>
        private const int RECORD_SIZE = 4096;
        private const int SHORT_SIZE = 2;
        /// <summary>
        /// Count of text records written by writeHtml; record 0 is the header, so the first image
        /// lands at this count + 1.
        /// </summary>
        private int _blocCount;
        /// <summary>
        /// Offset in the header of the field finalUpdate overwrites once the text record count is
        /// known; 108 with the layout writeHeader uses.
        /// </summary>
        private int _embedBasePositionInHeader;
        private sbyte[] _header;
        private string _html;
        /// <summary>
        /// UTF-8 byte length of all HTML appended since reset; appendAnchorLocation uses it as the
        /// anchor target.
        /// </summary>
        private int _htmlBytePos;
        private sbyte[] _htmlBytes;
        private StringBuilder _htmlStringBuffer;
        /// <summary>
        /// An anchor's or image's ID is its index in these lists.
        /// </summary>
        private List<AnchorEntry> _anchors = new List<AnchorEntry>();
        private List<ImageEntry> _images = new List<ImageEntry>();
        private ReadWritePDB _rwPdb;
        private PDBFactory pdbFactory;
        /// <summary>
        /// Static, so it is shared by every instance; setVerboseMode only ever turns it on.
        /// </summary>
        private static bool privVerboseMode = false;

        /// <summary> 
        /// Constructor.
        /// </summary>
        public PRCGenerator(PDBFactory pPdbFactory)
        {
            pdbFactory = pPdbFactory;
        }

        /// <summary>
        /// Keeps a reference to the bytes and returns the entry's index as the image ID;
        /// finalUpdate writes them as an image record.
        /// </summary>
        public int addImage(sbyte[] pImageBytes)
        {
            ImageEntry imageEntry = new ImageEntry();
            imageEntry.bytes = pImageBytes;
            _images.Add(imageEntry);
            return _images.Count - 1;
        }

        /// <summary>
        /// Adds a image in the generated prc file.
        /// </summary>
        /// <param name="pRessourceName">name of an embedded image ressource</param>
        /// <returns>the return value is then used within <code>appendImage()</code></returns>
        public int addImage(string pRessourceName)
        {
            ImageEntry imageEntry = new ImageEntry();
            imageEntry.ressourceName = pRessourceName;
            _images.Add(imageEntry);
            return _images.Count - 1;
        }

        /// <summary>
        /// Appends an anchor link in the html content.
        /// You must then call appendAnchorLocation to append the
        /// actual destination of the link.
        /// </summary>
        /// <param name="pAnchorID">ID returned from the call to <code>getNewAnchor</code></param>
        public void appendAnchorLink(int pAnchorID)
        {
            AnchorEntry anchorEntry = _anchors[pAnchorID];
            // An ID not returned by getNewAnchor makes the list indexer throw. Offset 12 is where
            // the first zero digit of FILEPOS starts in the tag below; writeHeader later
            // overwrites those ten characters with the anchor's byte position.
            anchorEntry.positionsInHtml.Add(_htmlStringBuffer.Length + 12);
            appendHtml("<A FILEPOS=\"0000000000\">");
        }

        /// <summary>
        /// Appends an anchor location points in the html content,
        /// it will take the current size of the html content as the anchor position.
        /// </summary>
        /// <param name="pAnchorID">ID returned from the call to <code>getNewAnchor</code></param>
        public void appendAnchorLocation(int pAnchorID)
        {
            AnchorEntry anchorEntry = (AnchorEntry)_anchors[pAnchorID];
            // Anchor targets are byte positions in the UTF-8 text, while link fields are character
            // offsets; a later call for the same ID replaces the earlier target.
            anchorEntry.position = _htmlBytePos;
        }

        /// <summary>
        /// Appends html in the content buffer.<br>
        /// Anchors and images added through the method provided are automaticaly anchored in the final document
        /// </summary>
        /// <param name="pHtmlPiece">only way to do so</param>
        public void appendHtml(String pHtmlPiece)
        {
            if (_htmlStringBuffer == null)
            {
                _htmlStringBuffer = new StringBuilder();
            }
            _htmlStringBuffer.Append(pHtmlPiece);
            try
            {
                // Counts UTF-8 bytes, so "é" adds one character to the buffer but two to this
                // position. If conversion fails, the position does not advance.
                _htmlBytePos += EncodingConversion.stringToBytes(pHtmlPiece, "UTF-8").Length;
            }
            catch (UnsupportedEncodingException uee)
            {
                Log.log(Log.ERROR, "writeHeader: Failed converting to UTF-8");
            }
        }

        /// <summary>
        /// append the image in the content buffer
        /// </summary>
        /// <param name="pImageID">ID returned from the call to <code>addImage</code></param>
        public void appendImage(Int32 pImageID)
        {
            ImageEntry imageEntry = _images[pImageID];
            // Offset 15 is where the ten zero digits of recindex start in the tag below.
            imageEntry.positionsInHtml.Add(_htmlStringBuffer.Length + 15);
            appendHtml("<img recindex=\"0000000000\" >");
        }

        private void finalUpdate()
        {
            // Record 0 is the header and records 1 to _blocCount hold the text, so _blocCount + 1
            // is where the first image goes; the updated header then replaces record 0.
            writeSwappedInteger(_header, _embedBasePositionInHeader, _blocCount + 1);
            _rwPdb.modifyRecord(_header, 0);
            // Images are added in ID order, so image i lands at the first image record + i,
            // matching the 1-based recindex that writeHeader filled in.
            for (int i = 0; i < _images.Count; i++)
            {
                ImageEntry imageEntry = _images[i];
                if (imageEntry.ressourceName != null)
                {
                    _rwPdb.addRecord(getRessourceImage(imageEntry.ressourceName));
                    continue;
                }
                _rwPdb.addRecord(imageEntry.bytes);
            }
            _rwPdb.save();
        }

        /// <summary>
        /// Get a new anchor ID to append in the html buffer, you will get the link by
        /// calling <code>appendAnchorLink(getNewAnchor())</code>
        /// </summary>
        public int getNewAnchor()
        {
            _anchors.Add(new AnchorEntry());
            return _anchors.Count - 1;
        }

        /// <summary>
        /// Reads the named manifest resource of this class's assembly one byte at a time; on an
        /// IOException it logs and returns null.
        /// </summary>
        private sbyte[] getRessourceImage(string pLocation)
        {
            try
            {
                // Open resource as stream
                Stream assetStream = GetType().Assembly.GetManifestResourceStream(pLocation);
                StringBuilder sb = new StringBuilder();
                int c;
                char[] dest = new char[1];
                while ((c = assetStream.ReadByte()) != -1)
                {
                    dest[0] = (char)c;
                    sb.Append(EncodingConversion.charsToString(dest));
                }
                // jpeg => array
                sbyte[] jpg = new sbyte[sb.Length];
                for (int i = 0; i < sb.Length; i++)
                {
                    jpg[i] = (sbyte)sb[i];
                }
                // close it
                assetStream.Close();
                return jpg;
            }
            catch (IOException ioe)
            {
                Log.log(Log.DEBUG, "RssPrcGenerator.getRessourceImage: Failed reading ressource image " + pLocation);
            }
            return null;
        }

        protected internal static bool isVerboseEnabled()
        {
            return privVerboseMode;
        }

        /// <summary>
        /// Reset the prc generator state in order to re-use the same instance.
        /// Should be called before writePRC
        /// </summary>
        protected internal void reset()
        {
            // IDs restart at 0 once the lists are cleared; the static verbose flag is left as it
            // is.
            _rwPdb = null;
            _htmlStringBuffer = null;
            _html = null;
            _htmlBytes = null;
            _htmlBytePos = 0;
            _images.Clear();
            _header = null;
            _blocCount = 0;
            _anchors.Clear();
        }

        protected internal static void setVerboseMode()
        {
            privVerboseMode = true;
        }

        /// <summary>
        /// Length of the UTF-8 sequence a lead byte starts; 0 for a continuation byte.
        /// </summary>
        private int unicodeLength(sbyte pByte)
        {
            // Masking makes the byte unsigned. Examples: 0x41 gives 1, 0x82 gives 0, 0xC3 gives 2,
            // 0xE2 gives 3, 0xF0 gives 4.
            int b = pByte & 0xFF;
            return b < 0x80 ? 1 : b < 0xC0 ? 0 : b < 0xE0 ? 2 : b < 0xF0 ? 3 : 4;
        }

        private void writeHeader(String pBookFileName, string pName)
        {
            int j;
            string src;
            int k;
            // Every image must have bytes or a resource name by now; its placeholders get i + 1, a
            // 1-based index.
            for (int i = 0; i < _images.Count; i++)
            {
                ImageEntry imageEntry = _images[i];
                if (imageEntry.ressourceName == null && imageEntry.bytes == null)
                {
                    throw new Exception("Image not set (addImage not called)");
                }
                for (j = 0; j < imageEntry.positionsInHtml.Count; j++)
                {
                    int fieldPosition = imageEntry.positionsInHtml[j];
                    src = (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    for (k = 0; k < src.Length; k++)
                    {
                        // The digits are written right-aligned inside the ten-character field. For
                        // the third image, "3" goes to offset fieldPosition + 9.
                        _htmlStringBuffer[(fieldPosition + 10) - src.Length + k] = src[k];
                    }
                }
            }
            for (int h = 0; h < _anchors.Count; h++)
            {
                AnchorEntry anchorEntry = _anchors[h];
                // Every anchor, linked or not, must have been located, or writeHeader throws
                // before anything is written.
                if (anchorEntry.position == -1)
                {
                    throw new Exception("Anchor location not set (appendAnchorLocation not called)");
                }
                for (j = 0; j < anchorEntry.positionsInHtml.Count; j++)
                {
                    int fieldPosition = anchorEntry.positionsInHtml[j];
                    // An anchor at byte 1234 fills its field as 0000001234; an int has at most ten
                    // digits.
                    src = anchorEntry.position.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    for (k = 0; k < src.Length; k++)
                    {
                        _htmlStringBuffer[(fieldPosition + 10) - src.Length + k] = src[k];
                    }
                }
            }
            // Placeholders are filled before encoding, and each digit replaces a one-byte zero, so
            // byte positions of anchors already recorded do not shift.
            _html = _htmlStringBuffer.ToString();
            _htmlStringBuffer = null;
            try
            {
                _htmlBytes = EncodingConversion.stringToBytes(_html, "UTF-8");
            }
            catch (UnsupportedEncodingException uee)
            {
                Log.log(Log.ERROR, "writeHeader: Failed converting to UTF-8");
            }
            _html = null;
            // Any existing database under that file name is deleted before the new one is created.
            pdbFactory.deletePDB(pBookFileName);
            // The database name is at most 27 characters of pName with colons turned into
            // underscores: "News: Today" gives "News_ Today".
            string databaseName = pName.Substring(0, Math.Min(0x1b, pName.Length)).Replace(':', '_');
            _rwPdb = new ReadWritePDB(pdbFactory, pBookFileName, databaseName, "BOOK", null);
            int htmlLength = _htmlBytes.Length;
            // The fixed header fields end at 0xe0 bytes and the title follows, one byte per
            // character of pName.
            int size = 0xe0 + pName.Length;
            short pNbRecord = 1;
            // The text length is counted in UTF-8 bytes, as the text records hold it.
            int pMobiLength = htmlLength;
            // The record count rounds up: 10000 bytes give 2 full records plus 1808 bytes, so 3,
            // which matches the loop in writeHtml.
            short pHtmlRecNum = (short)(htmlLength / RECORD_SIZE);
            if ((htmlLength - (pHtmlRecNum * RECORD_SIZE)) > 0)
            {
                pHtmlRecNum = (short)(pHtmlRecNum + 1);
            }
            short pHtmlRecSize = (short)Math.Min(htmlLength, RECORD_SIZE);
            // Written where the text's encryption is read; 0 is none.
            short pCompression = 0;
            int pMobiSignature = 0x4d4f4249;
            int pMobiHeaderLen = size;
            int pBookType = BOOKTYPE_BOOK;
            int pCodepage = 0xfde9;
            int pVersion = 1;
            int pMobiUniqueID = 4;
            int pMobiTitleFirstCharPos = -1;
            int pMobiTitleLastCharPos = -1;
            int pMobiLayout1 = -1;
            int pMobiLayout2 = -1;
            int pMobiLayout3 = -1;
            int pMobiLayout4 = -1;
            int pMobiLayout5 = -1;
            int pMobiLayout6 = -1;
            int pMobiLayout7 = -1;
            int pMobiLayout8 = -1;
            int pMobiLayout9 = -1;
            int pMobiRecordSize = 0xe0;
            int pMobiTitleLen = pName.Length;
            int pMobiPreRcrSets = 0;
            int pMobiPostRcrSets = 0;
            int pMobiFlags = 0;
            int pMobiBlockSize = 1;
            int pMobiEmbedPos = 0;
            int pMobiImageRecNum1 = 0;
            int pMobiImageRecNum2 = 0;
            int pMobiImageRecNum3 = 0;
            int pMobiImageRecNum4 = 0;
            int pMobiImageRecNum5 = 0;
            string pMobiAuthorNames = "";
            int pMobiEXTHFlags = -1;
            int pMobiLocale = 0;
            int pMobiInputLanguage = 0;
            int pMobiOutputLanguage = 0;
            int pMobiMinVersion = 0;
            // All values are written big-endian. The first 16 bytes hold the fields through
            // pCompression plus two zero shorts; pMobiSignature starts at offset 16 and the rest
            // follow in four-byte steps.
            int _offset = 0;
            _header = new sbyte[size];
            writeSwappedShort(_header, _offset, pNbRecord);
            _offset += 2;
            writeSwappedShort(_header, _offset, 0);
            _offset += 2;
            writeSwappedInteger(_header, _offset, pMobiLength);
            _offset += 4;
            writeSwappedShort(_header, _offset, pHtmlRecNum);
            _offset += 2;
            writeSwappedShort(_header, _offset, pHtmlRecSize);
            _offset += 2;
            writeSwappedShort(_header, _offset, pCompression);
            _offset += 2;
            writeSwappedShort(_header, _offset, 0);
            _offset += 2;
            writeSwappedInteger(_header, _offset, pMobiSignature);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiHeaderLen);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pBookType);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pCodepage);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pVersion);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiUniqueID);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiTitleFirstCharPos);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiTitleLastCharPos);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout1);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout2);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout3);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout4);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout5);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout6);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout7);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout8);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLayout9);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiRecordSize);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiTitleLen);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiPreRcrSets);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiPostRcrSets);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiFlags);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiBlockSize);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiEmbedPos);
            // Records the offset of the field just written, 108, so finalUpdate can replace its 0.
            _embedBasePositionInHeader = _offset;
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiImageRecNum1);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiImageRecNum2);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiImageRecNum3);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiImageRecNum4);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiImageRecNum5);
            _offset += 4;
            // pMobiAuthorNames is empty, so only a terminating zero is written at offset 132
            // before skipping the 32-byte slot.
            for (int l = 0; l < pMobiAuthorNames.Length; l++)
            {
                _header[_offset + l] = (sbyte)pMobiAuthorNames[l];
            }
            _header[_offset + pMobiAuthorNames.Length] = 0;
            _offset += 0x20;
            writeSwappedInteger(_header, _offset, pMobiEXTHFlags);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiLocale);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiInputLanguage);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiOutputLanguage);
            _offset += 4;
            writeSwappedInteger(_header, _offset, pMobiMinVersion);
            _offset += 4;
            // Ten zero words fill offsets 184 through 220, ending the fixed part at 0xe0.
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            writeSwappedInteger(_header, _offset, 0);
            _offset += 4;
            // Each title character is cast to one byte with no terminator, filling the header
            // exactly to its end.
            for (int m = 0; m < pName.Length; m++)
            {
                _header[_offset + m] = (sbyte)pName[m];
            }
            // Added now so it becomes record 0; finalUpdate replaces it with the updated copy.
            _rwPdb.addRecord(_header);
        }

        private void writeHtml()
        {
            int start = 0;
            int length = _htmlBytes.Length;
            _blocCount = 0;
            while (start < length)
            {
                // Worked cases: if the last byte of a block is ASCII the walk stops at once with
                // index 1, so the record is the whole block plus the zero. If it is the lead byte
                // of a 3-byte character, charLength is 3 and index 1, so blockLength + 2 bytes are
                // copied, reaching 2 bytes into the next block.
                int blockLength = Math.Min(RECORD_SIZE, length - start);
                bool foundLead = false;
                int index = 0;
                int charLength = -1;
                // Ending on the third byte of a 3-byte character gives index 3 and charLength 3,
                // so exactly blockLength bytes are copied.
                while (!foundLead && (index < 6))
                {
                    // Walks back to the lead byte of the last character, so the record ends on
                    // a whole character.
                    charLength = this.unicodeLength(this._htmlBytes[(start + blockLength) - 1 - index]);
                    foundLead = charLength != 0;
                    index++;
                }
                // The record holds the text up to the end of that character, plus one trailing
                // zero byte.
                int recordLength = (blockLength + charLength) - index;
                recordLength++;
                sbyte[] dst = new sbyte[recordLength];
                dst[recordLength - 1] = 0;
                Buffer.BlockCopy(_htmlBytes, start, dst, 0, recordLength - 1);
                _rwPdb.addRecord(dst);
                // The next record always starts blockLength bytes further on, whatever length was
                // copied.
                start += blockLength;
                _blocCount++;
            }
        }

        public void writePRC(String pBookFileName, string pName)
        {
            // Each step needs the one before: writeHeader fills _htmlBytes and creates the
            // database, writeHtml counts the text records, and finalUpdate uses that count.
            writeHeader(pBookFileName, pName);
            writeHtml();
            finalUpdate();
        }

        private void writeSwappedInteger(sbyte[] data, int offset, int value)
        {
            // Big-endian: 0x12345678 is stored as 12 34 56 78, and 4096 as 00 00 10 00.
            data[offset + 3] = (sbyte)(value & 0xff);
            data[offset + 2] = (sbyte)((value >> 8) & 0xff);
            data[offset + 1] = (sbyte)((value >> 0x10) & 0xff);
            data[offset] = (sbyte)((value >> 0x18) & 0xff);
        }

        private void writeSwappedShort(sbyte[] data, int offset, short value)
        {
            // Big-endian: 4096 is stored as 10 00.
            data[offset + 1] = (sbyte)(value & 0xff);
            data[offset] = (sbyte)((value >> 8) & 0xff);
        }

        /// <summary>
        /// position stays -1 until appendAnchorLocation sets it; positionsInHtml holds one
        /// character offset per appendAnchorLink call.
        /// </summary>
        private class AnchorEntry
        {
            public int position = -1;
            public List<int> positionsInHtml = new List<int>();

            public AnchorEntry()
            {
            }
        }

        /// <summary>
        /// addImage sets either bytes or ressourceName; finalUpdate uses the resource when a name
        /// is present.
        /// </summary>
        private class ImageEntry
        {
            public sbyte[] bytes;
            public string ressourceName;
            public List<int> positionsInHtml = new List<int>();

            public ImageEntry()
            {
            }
        }
    }
}
