/*
 * Builds an in-memory description of one e-book file, holding its header fields, extended metadata
 * and reading-progress values, and can write title, cover, thumbnail and metadata changes back
 * into it. There are three ways to build one: a placeholder holding only the identifier, restoring
 * from bytes produced by serialize, or parsing record 0 of the file through the PDBFactory. Only
 * the file-parsing constructor sets mfh and data, and SaveBookItem and SaveMetaData depend on
 * them. Cover and thumbnail indexes in the metadata are relative to _embedBase, so every image
 * lookup adds that base first. Reading progress is updated through saveBookState and the MBPFile
 * helper.
 */
using System;
using System.IO;
using com.amazon.system.drawing;
using com.selvano.common.library.reader.book;
using com.selvano.common.util;
using com.selvano.common.filesystem;
using com.amazon.winphone.util;
using com.selvano.common.log;
using com.selvano.common.parser;

namespace com.selvano.common.library.reader
{
    public class BookItem : Comparable
    {
        /// <summary>
        /// Content-type codes compared against _contentType: small values are books (see isEbook),
        /// the 256 to 511 block is news (isEnews) and the 512 to 767 block is edocs (isEdoc).
        /// </summary>
        public const int BOOKTYPE_AUDIO = 4;
        public const int BOOKTYPE_BOOK = 2;
        /// <summary>
        /// Range ends for isEdoc, which excludes both ends, so only 513 through 766 count;
        /// BOOKTYPE_PICS (513) through BOOKTYPE_HTML (518) fall inside.
        /// </summary>
        private const int BOOKTYPE_EDOC_FIRST = 512;
        private const int BOOKTYPE_EDOC_LAST = 767;
        public const int BOOKTYPE_ERROR = -1;
        public const int BOOKTYPE_HTML = 518;
        private const int BOOKTYPE_LISTABLE_FIRST = 0;
        public const int BOOKTYPE_MESSAGE = 6;
        public const int BOOKTYPE_NEWS = 257;
        public const int BOOKTYPE_NEWS_FEED = 258;
        /// <summary>
        /// Range ends for isEnews, which excludes both ends, so 257 through 510 count;
        /// BOOKTYPE_NEWS, BOOKTYPE_NEWS_FEED and BOOKTYPE_NEWS_MAGAZINE fall inside.
        /// </summary>
        private const int BOOKTYPE_NEWS_FIRST = 256;
        private const int BOOKTYPE_NEWS_LAST = 511;
        public const int BOOKTYPE_NEWS_MAGAZINE = 259;
        public const int BOOKTYPE_PALMDOC = 3;
        public const int BOOKTYPE_PICS = 513;
        public const int BOOKTYPE_PPT = 516;
        public const int BOOKTYPE_TEXT = 517;
        public const int BOOKTYPE_WORD = 514;
        public const int BOOKTYPE_XLS = 515;
        /// <summary>
        /// Smallest allowed sum of an image's height and width; GetImage and the image-building
        /// getCover reject anything below it, so a 40x40 image (sum 80) is rejected and a 60x40
        /// image (sum 100) is kept.
        /// </summary>
        private const int COVERART_MIN_SIZE = 90;
        /// <summary>
        /// Byte offset in the record 0 header where SetTitle writes the new title length.
        /// </summary>
        private const int FULL_NAME_OFFSET = 88;

        private int _contentType; //part of PDBHEADER: type

        private readonly int _date; //part of EXTH
        private readonly short _dicLanguages; //part of MOBIHEADER

        /// <summary>
        /// Record index that relative cover and thumbnail indexes are added to. SetThumb or
        /// SetCover replace it when it is 0 and a new image record is appended.
        /// </summary>
        private int _embedBase; /*part of Header Record.*/
        private readonly int _encryptionLevel; //part of MOBIHEADER

        private ExtraHeaderDataItem[] _extraHeaderData;

        private readonly int _fileSize; /*part of GetInfo()*/
        private FullMetaDataCollection _fullMetaData;
        private readonly String _identifier; /*part of BookItem constructor*/
        internal int _idxToc; //part of TL file
        private bool _isAccessed;
        private long _lastMBPModificationDate; /*File last modification date of the PRC or its RBS file*/
        private readonly long _lastPRCModificationDate;

        private int _lastReadPageNumber; //part of MBP file
        private int _lastReadPagePosition; //part of MBP file
        private readonly int _maxPosition; //part of Header Record

        private readonly PDBFactory _pdbFactory; /*part of BookItem constructor*/
        private readonly int _randomID; /*part of Header Record*/
        private readonly int _readingTime; /*in minutes, part of MBP file*/

        private String _pdbName; //part of PDBHEADER

        private String _title; /*part of Header Record*/
        /// <summary>
        /// Parsed record 0 header. Only the file constructor assigns it, and SetTitle and
        /// SaveBookItem read and rewrite its header stream.
        /// </summary>
        private readonly MobiFileHeader mfh;
        /// <summary>
        /// Extended header reader. It stays null unless the file constructor saw header version 4
        /// or later, and SaveMetaData skips writing when it is null.
        /// </summary>
        private readonly ExtraHeaderData data;

        /// <summary>
        /// Reader opened by the file constructor; the constructor's finally block closes it before
        /// the constructor returns.
        /// </summary>
        private ReadPDB dpdb;
        /// <summary>
        /// Pending thumbnail bytes stored by the Thumb setter. Only SetThumb uses them, during
        /// SaveBookItem; the Thumb getter reads from the file instead.
        /// </summary>
        private sbyte[] thumb;
        /// <summary>
        /// Pending cover bytes stored by the Cover setter. Only SetCover uses them, during
        /// SaveBookItem; the Cover getter reads from the file instead.
        /// </summary>
        private sbyte[] cover;

        public String PdbName
        {
            get { return _pdbName; }
            set { _pdbName = value; }
        }

        public String Title
        {
            get { return _title; }
            set { _title = value; }
        }

        /// <summary>
        /// Placeholder constructor: only the identifier is real. Every numeric field becomes -1 and
        /// the collections are empty rather than null, so getters and serialize still work.
        /// _pdbFactory is null, so getCover returns null for this instance.
        /// </summary>
        internal BookItem(String fileName)
        {
            /*The filename is unknown but we must initialize all other
             * attributes in order to avoid exceptions later in the program 
             * execution. */
            _identifier = fileName;
            _pdbName = "";
            _randomID = -1;
            _title = "ERROR";
            _contentType = -1;
            _encryptionLevel = -1;
            _maxPosition = -1;
            _fileSize = -1;
            _embedBase = -1;
            _date = -1;
            _dicLanguages = -1;
            _idxToc = -1;
            _lastReadPageNumber = -1;
            _lastReadPagePosition = -1;
            _readingTime = -1;
            _lastPRCModificationDate = -1;
            _lastMBPModificationDate = -1;
            // An empty array and an empty collection keep getWatermark and the metadata property
            // getters working without null checks.
            _extraHeaderData = new ExtraHeaderDataItem[0];
            _fullMetaData = new FullMetaDataCollection();
            _isAccessed = false;
            _pdbFactory = null;
        }

        /// <summary>
        /// Initializes a BookItem object from serialized data. Note that an instance of a class returned by this constructor
        /// will have no instances of class BookItem, MobiFileHeader or ExtraHeaderData associated with it. Methods that
        /// require these object will most likely NPE or have some exceptional behavior. A BookItem returned by this constructor
        /// should only be used to get access to data (such as book title, bookType) and modifying values will have no effect
        /// on the document
        /// </summary>
        /// <param name="data">the serialized book item</param>
        /// <param name="pdbFactory">the pdb factory (can't be null)</param>
        public BookItem(sbyte[] data, PDBFactory pdbFactory)
        {
            MemoryStream bis = null;
            DataInputStream @in = null;
            try
            {
                // The CLR allows an sbyte[] to be cast through Array to byte[], which reinterprets
                // the same array without copying it.
                byte[] castedData = (byte[])(Array)data;
                bis = new MemoryStream(castedData);

                @in = new DataInputStream(bis);
                // The read order here must match the write order in serialize exactly, field by
                // field and type by type; reordering either side shifts every later value.
                _identifier = @in.readUTF();
                _pdbName = @in.readUTF();
                _randomID = @in.readInt();
                _title = @in.readUTF();
                _contentType = @in.readInt();
                _encryptionLevel = @in.readInt();
                _maxPosition = @in.readInt();
                _fileSize = @in.readInt();
                _embedBase = @in.readInt();
                _date = @in.readInt();
                _dicLanguages = @in.readShort();
                _idxToc = @in.readInt();
                _lastReadPageNumber = @in.readInt();
                _lastReadPagePosition = @in.readInt();
                _readingTime = @in.readInt();
                _lastPRCModificationDate = @in.readLong();
                _lastMBPModificationDate = @in.readLong();
                // The metadata collection is rebuilt from the restored extra header items, because
                // serialize does not store it separately.
                _extraHeaderData = ExtraHeaderData.deserializeExtraHeaderDataItem(@in);

                _fullMetaData = ExtraHeaderData.constructMetaData(_extraHeaderData);
                _pdbFactory = pdbFactory;
            }
            finally
            {
                // Only the outermost stream that was created gets closed: the data stream if it
                // exists, otherwise the memory stream.
                if (@in != null)
                    @in.Close();
                else if (bis != null) bis.Close();
            }
        }

        /// <summary>
        /// Main constructor: opens the book through the factory, checks the header, parses record 0
        /// into mfh, copies fields out of it, and then loads extended metadata when the header
        /// version allows it. Every failure raises InvalidBookException, with "UNKNOWN" for a
        /// missing factory or reader and "Corrupted" for bad content.
        /// </summary>
        public BookItem(String identifier, PDBFactory pdbFactory)
        {
            /*1st stage: get access to the file and check validity*/
            if (pdbFactory == null)
            {
                // A null factory is rejected before anything is assigned, so no reader is opened
                // in this case.
                Log.log(Log.ERROR, "BookItem constructor called with a null pdbFactory");
                throw new InvalidBookException("UNKNOWN");
            }
            _identifier = identifier;
            _pdbFactory = pdbFactory;
            try
            {
                dpdb = pdbFactory.getReadPDB(identifier);
                if (dpdb == null)
                {
                    Log.log(Log.ERROR,
                            "BookItem constructor: getReadPDB(" + _identifier + ")returns null");
                    throw new InvalidBookException("UNKNOWN");
                }

                // The header check happens before record 0 is read, so files that are not valid
                // books never reach MobiFileHeader parsing.
                if (!MobiFileHeader.isValidEbook(dpdb.getHeader()))
                {
                    /* Not even a PRC or a PDB file */
                    initializeErrorBook();
                    if (dpdb != null) dpdb.close();
                    throw new InvalidBookException("Corrupted");
                }
                
                // Record 0 holds the book header that MobiFileHeader and ExtraHeaderData parse;
                // without it nothing else can be filled in.
                sbyte[] record0 = dpdb.getRecord(0);
                /*is record 0 here ?*/
                if (record0 == null)
                {
                    Log.log(Log.ERROR, "GetRecord 0 failed");
                    initializeErrorBook();
                    if (dpdb != null) dpdb.close();
                    throw new InvalidBookException("Corrupted");
                }

                /*2nd stage: fill all fields*/
                mfh = new MobiFileHeader(dpdb.getHeader(), record0, false);
                // From here on the fields are copied out of the parsed header, so later getters do
                // not need the file to be open.
                _pdbName = mfh.pdbName;
                _randomID = mfh.random_id;
                _title = mfh.getTitle();
                _contentType = mfh.content_type;
                _encryptionLevel = mfh.wSpare2;
                _maxPosition = mfh.dwStoryLen;
                // The file size comes from the reader, not from the header.
                _fileSize = dpdb.fileSize();
                _embedBase = mfh.embed_base;
                _date = mfh.modificationDate;
                _dicLanguages = mfh.dic_info;
                _idxToc = mfh.idx_toc;

                /* Let's initialize the locale to the one from the book header */
                Locale = mfh.base_language;


                // The reading time is not stored in the header; getReadingTime works it out from
                // the text length instead.
                _readingTime = -1;
                // Two timestamps are kept: one for the book file itself, and one for the settings
                // file that the factory names for this identifier. getLastModificationDate reports
                // the second.
                _lastPRCModificationDate = pdbFactory.getLastModifiedDate(_identifier);
                _lastMBPModificationDate = pdbFactory.getLastModifiedDate(pdbFactory.getBookSettings(_identifier));

                /*3rd Stage: try to extract the EXTH Header (KF7)*/
                if (mfh.version >= 4)
                {
                    try
                    {
                        // data is assigned before loadFromBookHeader runs, so it stays non-null
                        // even if loading throws. SaveMetaData will therefore still try to write
                        // through it.
                        data = new ExtraHeaderData();
                        data.loadFromBookHeader(mfh, record0);
                        // The collection is taken from the parsed items, and later property
                        // setters edit this object in place.
                        _fullMetaData =
                            (FullMetaDataCollection)
                            data.getAsMetadataCollection();
                        _extraHeaderData = data.getItems();
                        Log.log(Log.DEBUG, data.getItems() == null, "No extra header data in this book.");
                        Log.log(Log.DEBUG, data.getItems() != null,
                                "Metadata now loaded into MetaDataCollection.");
                    }
                    catch (ExtraHeaderDataException e)
                    {
                        /* This case possibly would be a Challenge to the CR0 Validity */
                        /* But nevertheless this problem is possible: Merge of Palm Document + Sonolet Format + 7 char Filename + EXTH header fault */
                        Log.log(Log.ERROR, "ExtraHeaderData exception raised.", e);
                        // A bad extended header does not reject the book: it keeps its basic
                        // header fields and gets empty metadata.
                        _extraHeaderData = new ExtraHeaderDataItem[0];
                        _fullMetaData = new FullMetaDataCollection();
                    }
                }
                else
                {
                    Log.log(Log.DEBUG, "No extra header data in this book. (FFV < 4)");
                    // Headers older than version 4 get empty but non-null metadata, which the
                    // property getters rely on.
                    _extraHeaderData = new ExtraHeaderDataItem[0];
                    _fullMetaData = new FullMetaDataCollection();
                }
            }
            /*The following catch is added because some of the readInt methods may throw out of memory.
             * This is the case for instance when we don't check enough the file at the beginning, and that
             * the 4 first letters give a too high value for the title_offset for instance.
             * This is an honeypoint in regard of the method checkBookValidity, as it shows that BookItem should
             * be more protected against these cases */
            catch (OutOfMemoryException ex)
            {
                // An OutOfMemoryException while parsing is treated as a file that is not a real
                // book: the book is marked as an error book and the failure is rethrown as
                // "Corrupted".
                if (dpdb != null) dpdb.close();
                Log.log(Log.ERROR, "Out of memory--> not a PDB formatted file", ex);
                initializeErrorBook();
                throw new InvalidBookException("Corrupted");
            }
            finally
            {
                // The reader is released on every exit path, and image lookups later reopen the
                // file through getCover.
                if (dpdb != null)
                    dpdb.close();
            }

            // Only reached after a successful parse, so an exception leaves no partly built object
            // marked as accessed.
            _isAccessed = true;
        }

        /// <summary>
        /// Writes the edited title, images and metadata back into the file. It needs an instance
        /// built by the file constructor, because it reads mfh's header stream. The order of steps
        /// matters: SetThumb and SetCover update the relative image indexes and possibly _embedBase
        /// before SaveMetaData writes the metadata into the header. Record 0 is replaced only after
        /// all of that.
        /// </summary>
        public void SaveBookItem()
        {
            // Opens the same identifier for writing under the book's PDB name, with type "BOOK".
            var pdbwrite = new ReadWritePDB(_pdbFactory, _identifier, _pdbName, "BOOK", null);
            // header is the working copy of record 0. SetTitle and SaveMetaData take it by ref
            // because they may replace it with a larger array.
            sbyte[] header = mfh.MobiHeaderInputStream.getData();

            // update title if changed
            SetTitle(ref header);
            // The image steps take the header by value because SetEmbedBase only overwrites bytes
            // in place.
            SetThumb(pdbwrite, header);
            SetCover(pdbwrite, header);

            // Runs after the image steps so that the new coverRecord and coverThumbRecord values
            // go into the saved metadata.
            SaveMetaData(ref header);
            // Record 0 is replaced with the edited header, and save then commits all pending
            // record changes.
            pdbwrite.modifyRecord(header, 0);
            pdbwrite.save();
        }

        /// <summary>
        /// Runs only when _title, set through the Title property, differs in value from the title
        /// parsed from the header. It clears the old title bytes, encodes the new title in the
        /// book's encoding, grows the header if needed, and writes the new length and bytes.
        /// </summary>
        private void SetTitle(ref sbyte[] header)
        {
            if (mfh != null
                    && header != null
                    && mfh.getTitle() != _title)
            {
                // Title must be replaced in the file.
                // (1) Delete the previous title (set null data)
                sbyte[] nullTitle = new sbyte[mfh.title_len];
                // The old title's title_len bytes are zeroed in mfh's header stream at
                // title_offset, so a shorter new title leaves no trailing old characters there.
                mfh.MobiHeaderInputStream.setPosition(mfh.title_offset);
                mfh.MobiHeaderInputStream.writeBytes(nullTitle);

                // (2) get the new title.
                sbyte[] newTitle = UnicodeUtils.stringToEncoding(_title, mfh.encoding);
                // The length is a byte count in the book's encoding, not a character count, so
                // multi-byte characters make it larger than the string length.
                int newTitleLength = newTitle.Length;

                // (3) Write title length to the book header
                int p = mfh.title_offset + newTitleLength;

                // make sure that the newheader has the right size:
                if (header.Length < p)
                {
                    // The array grows to exactly title_offset plus the new length. For example,
                    // with title_offset 300 and a 40-byte title, p is 340, so a 320-byte header
                    // becomes 340 bytes with its first 320 bytes copied over. A header that is
                    // already long enough is never shrunk.
                    sbyte[] newheader = new sbyte[p];
                    Buffer.BlockCopy(header, 0, newheader, 0, header.Length);
                    header = newheader;
                }


                // Wraps the possibly replaced array, so the writes below land in the header that
                // SaveBookItem stores.
                var newFile = new ByteDataInputStream(header, true);
                // Title length (InBook) 88 
                newFile.setPosition(FULL_NAME_OFFSET);
                // The length goes in at FULL_NAME_OFFSET and the bytes at title_offset; the title
                // keeps its old start position.
                newFile.writeInt(newTitleLength);
                newFile.setPosition(mfh.title_offset);
                // (4) Write the new title to the book header
                newFile.writeBytes(newTitle);
            }
        }

        /// <summary>
        /// Merges the edited metadata collection into the extended header and writes it into the
        /// header, which may come back as a new array. Books without an extended header loader are
        /// left unchanged.
        /// </summary>
        private void SaveMetaData(ref sbyte[] newheader)
        {
            // Put metadata in extended header
            if (data == null)
                return;
            data.addMetaDataCollection(_fullMetaData); // add new/modified metadata
            data.writeToBookHeader(ref newheader);
        }

        /// <summary>
        /// The getter reads the stored thumbnail from the file, not the pending bytes; the setter
        /// only queues bytes for SaveBookItem.
        /// </summary>
        public sbyte[] Thumb
        {
            get
            {
                // CoverThumbRecord is relative to end of text
                int recAddr = getFullMetaData().coverThumbRecord + _embedBase;
                // GetImage returns null when the record is missing, out of range or too small to
                // be a cover.
                return GetImage(recAddr);
            }
            set { thumb = value; }
        }


        /// <summary>
        /// Stores the pending thumbnail. If the metadata already points to a thumbnail record, that
        /// record is overwritten. Otherwise the thumbnail is appended and its index relative to
        /// _embedBase is recorded. A base of 0 is treated as having no embedded records yet, so the
        /// new record itself becomes the base.
        /// </summary>
        private void SetThumb(ReadWritePDB pdbwrite, sbyte[] newheader)
        {
            if (thumb != null)
            {
                // The real record number is the relative index plus _embedBase, or -1 when no
                // thumbnail index is defined.
                if (getRealCoverThumbRecordNumber() != -1)
                {
                    // cover is already stored in the file. Just modify the cover.
                    pdbwrite.modifyRecord(thumb, getRealCoverThumbRecordNumber());
                }
                else
                {
                    // cover is not stored in the file -> add it to the file
                    if (_embedBase == 0)
                    {
                        // addRecord's return value becomes the new base and is written into the
                        // header. The relative index is then 0. If a cover is also pending,
                        // SetCover then sees a non-zero base and stores its index relative to this
                        // record.
                        _embedBase = pdbwrite.addRecord(thumb);
                        SetEmbedBase(newheader);
                        // The cover is the first record
                        _fullMetaData.coverThumbRecord = 0;
                    }
                    else
                    {
                        pdbwrite.addRecord(thumb);
                        // The appended record is taken to be the last one, so its number is the
                        // record count minus one.
                        int recordNb = pdbwrite.getRecordCount() - 1;
                        // Relative index is the new last record's index minus base. If the base is
                        // 10 and the count is 15 after adding, the index stored is 4.
                        _fullMetaData.coverThumbRecord = recordNb - _embedBase;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the stored thumbnail record by looking up its record ID. The metadata index is
        /// cleared to -1 only when an ID is found.
        /// </summary>
        private void ResetThumb(ReadWritePDB pdbwrite)
        {
            if (getRealCoverThumbRecordNumber() != -1)
            {
                // A negative ID means no record matched, and nothing is deleted or changed.
                int recID = pdbwrite.getIDOfRecord(getRealCoverThumbRecordNumber());
                if (recID > -1)
                {
                    pdbwrite.deleteRecordOfID(recID);
                    _fullMetaData.coverThumbRecord = -1;
                }
            }
        }

        /// <summary>
        /// Returns the raw bytes of an image record only if they are present and large enough to
        /// count as a cover. The sum of height and width is measured against COVERART_MIN_SIZE.
        /// </summary>
        private sbyte[] GetImage(int coverThumbRecord)
        {
            sbyte[] b = getCover(coverThumbRecord);
            if (b == null)
            {
                return null;
            }
            var dim = new Dimension();
            ImageTools.getImageInfo(b, out dim);

            // The test uses the sum of both sides, so a long, narrow image can pass.
            if (dim.height + dim.width >= COVERART_MIN_SIZE)
            {
                return b;
            }
            return null;
        }

        /// <summary>
        /// The getter reads the stored cover from the file; the setter only queues bytes that
        /// SetCover writes during SaveBookItem.
        /// </summary>
        public sbyte[] Cover
        {
            get
            {
                // CoverRecord is relative to end of text
                int recAddr = getFullMetaData().coverRecord + _embedBase;
                return GetImage(recAddr);
            }
            // Queued bytes stay in memory until SaveBookItem runs.
            set { cover = value; }
        }

        /// <summary>
        /// Works like SetThumb, but uses coverRecord and the pending cover bytes.
        /// </summary>
        private void SetCover(ReadWritePDB pdbwrite, sbyte[] newheader)
        {
            if (cover != null)
            {
                if (getRealBigCoverRecordNumber() != -1)
                {
                    // cover is already stored in the file. Just modify the cover.
                    pdbwrite.modifyRecord(cover, getRealBigCoverRecordNumber());
                }
                else
                {
                    // cover is not stored in the file -> add it to the file
                    if (_embedBase == 0)
                    {
                        // This branch only runs when SetThumb did not already set a base in the
                        // same save.
                        _embedBase = pdbwrite.addRecord(cover);
                        SetEmbedBase(newheader);
                        // The cover is the first record
                        _fullMetaData.coverRecord = 0;
                    }
                    else
                    {
                        pdbwrite.addRecord(cover);
                        int recordNb = pdbwrite.getRecordCount() - 1;
                        // For example, with a base of 10 and 16 records after appending, the cover
                        // is stored as relative index 5.
                        _fullMetaData.coverRecord = recordNb - _embedBase;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the stored cover record by looking up its ID, and clears coverRecord only when
        /// an ID is found.
        /// </summary>
        private void ResetCover(ReadWritePDB pdbwrite)
        {
            if (getRealBigCoverRecordNumber() != -1)
            {
                int recID = pdbwrite.getIDOfRecord(getRealBigCoverRecordNumber());
                if (recID > -1)
                {
                    pdbwrite.deleteRecordOfID(recID);
                    _fullMetaData.coverRecord = -1;
                }
            }
        }

        /// <summary>
        /// Writes the current _embedBase as a 4-byte integer at byte 108 of the header, overwriting
        /// the bytes already there.
        /// </summary>
        private void SetEmbedBase(sbyte[] newheader)
        {
            // embedded records base after a new embedded record was added
            ByteDataInputStream newFile = new ByteDataInputStream(newheader, true);
            newFile.setPosition(108);
            newFile.writeInt(_embedBase);
        }

        /// <summary>
        /// This property and the metadata properties after it pass through to the metadata
        /// collection. Their getters return null and their setters do nothing when there is no
        /// collection.
        /// </summary>
        public String[] Authors
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().authors : null);
            }
            set
            {
                // We could also decide to put the value to null if there is no metadata...
                if (getFullMetaData() != null)
                    _fullMetaData.authors = value;
            }
        }

        /// <summary>
        /// Reads and writes cdetype directly, with no null check on the collection.
        /// </summary>
        public String BookType
        {
            get { return _fullMetaData.cdetype; }
            set { _fullMetaData.cdetype = value; }
        }

        public String Description
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().description : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.description = value;
            }
        }

        public String Publisher
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().publisher : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.publisher = value;
            }
        }

        public String ISBN
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().ISBN_code : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.ISBN_code = value;
            }
        }

        public String Subject
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().subject : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.subject = value;
            }
        }

        public String PublishingDate
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().publishing_date : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.publishing_date = value;
            }
        }

        public String Contributor
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().contributor : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.contributor = value;
            }
        }

        public String Rights
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().rights : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.rights = value;
            }
        }

        public String SubjectCode
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().subject_code : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.subject_code = value;
            }
        }

        public String Type
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().type : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.type = value;
            }
        }

        public String BookTitle
        {
            get
            {
                return ((getFullMetaData() != null) ? getFullMetaData().title : null);
            }
            set
            {
                if (getFullMetaData() != null)
                    _fullMetaData.title = value;
            }
        }

        /// <summary>
        /// Only the file constructor sets this, from the header's base language; the other
        /// constructors leave it at 0.
        /// </summary>
        public int Locale { get; set; }

        /* implementation of the Comparable interface */

        public virtual int compareTo(Object bookItem)
        {
            // Orders books by the title that getTitle returns, lowercased with invariant rules and
            // then compared ordinally, so case differences do not change the order. The argument
            // must be a BookItem.
            return
                string.CompareOrdinal(
                    getTitle().ToLowerInvariant(),
                    ((BookItem)bookItem).getTitle().ToLowerInvariant());
        }

        public String getAsin()
        {
            return ((getFullMetaData() != null) ? getFullMetaData().asin : null);
        }

        /// <summary>
        /// Joins the authors with the separator and no trailing separator, so ["A", "B"] with ", "
        /// gives "A, B". It returns an empty string, not null, when there is no metadata or no
        /// author list.
        /// </summary>
        public String getAuthors(String separator)
        {
            String authors = "";
            if (getMetaData() != null)
            {
                String[] a = getMetaData().authors;
                for (int i = 0; a != null && i < a.Length; i++)
                {
                    if (i > 0)
                        authors = authors + separator;
                    authors = authors + a[i];
                }
            }
            return authors;
        }

        /// <summary>
        /// Builds the cover image in high-resolution mode from the absolute cover record.
        /// </summary>
        public Image getBigCoverArt(ImageFactory imageFactory, Dimension maxDimension)
        {
            return getCover(imageFactory, maxDimension, getRealBigCoverRecordNumber(), true);
        }

        public sbyte[] getBigCoverArtSrc()
        {
            return getCover(getRealBigCoverRecordNumber());
        }

        public int getBookDate()
        {
            return _date;
        }

        /// <summary>
        /// Reads one record by absolute number through a reader opened for this call only. It
        /// returns null for numbers of 0 or less, so record 0 (the header) is never treated as an
        /// image. It also returns null when there is no factory, no reader, or the number is past
        /// the last record.
        /// </summary>
        private sbyte[] getCover(int imgRecordNumber)
        {
            /* If no index returns null */
            if (imgRecordNumber <= 0)
            {
                return null;
            }
            // A new reader is opened on every call because the constructor closed its own.
            ReadPDB tofree = null;
            sbyte[] rec = null;
            if (_pdbFactory != null)
            {
                tofree = _pdbFactory.getReadPDB(_identifier);
            }
            else
            {
                return null;
            }
            if (tofree != null)
            {
                // Out-of-range numbers leave rec null; the reader is still closed below.
                if (imgRecordNumber < tofree.getRecordCount())
                    rec = tofree.getRecord(imgRecordNumber);
            }
            else
            {
                return null;
            }
            if (tofree != null)
            {
                tofree.close();
            }
            return rec;
        }

        /// <summary>
        /// Loads the record, checks its size against COVERART_MIN_SIZE, and asks the image factory
        /// to build it. It returns null when the record is missing or too small.
        /// </summary>
        private Image getCover(ImageFactory imageFactory, Dimension maxDimension, int imgRecordNumber, bool higRes)
        {
            Image img = null;
            sbyte[] src = getCover(imgRecordNumber);
            if (src == null)
            {
                return null;
            }
            var clen = new Dimension();
            ImageTools.getImageInfo(src, out clen);

            if (clen.height + clen.width >= COVERART_MIN_SIZE)
            {
                /*If file is too small it can't be a cover.*/
                int coverMode = higRes ? 3 : 2;
                // higRes selects mode 3 and otherwise mode 2; getBigCoverArt passes true and
                // getCoverArt passes false.
                img = imageFactory.getImage(src, maxDimension, coverMode);
            }
            return img;
        }

        /// <summary>
        /// Picks the thumbnail to show. If no thumbnail index is defined, or the metadata marks it
        /// as fake, the first embedded record (_embedBase) is tried first. The defined thumbnail is
        /// used when that attempt was skipped or produced nothing. For example, with a base of 10,
        /// index 2 and the fake flag set, record 10 is tried, then record 12.
        /// </summary>
        public Image getCoverArt(ImageFactory imageFactory, Dimension maxDimension)
        {
            bool hasFakeCover = getFullMetaData().hasFakeCover == 1;
            int defCoverRecordNumber = getFullMetaData().coverThumbRecord;

            Image img = null;
            if (defCoverRecordNumber < 0 || hasFakeCover)
            {
                Log.log(Log.DEBUG, "no defined Cover in the file or a fake one --> try to find it automatically");
                img =
                    getCover(imageFactory, maxDimension, _embedBase, false /* LowRes */);
            }
            // When no index is defined and the first embedded record is not usable, the result is
            // null.
            if ((defCoverRecordNumber >= 0) && (img == null))
            {
                /* CoverRecord is relative to end of text */
                Log.log(Log.DEBUG, "Return the defined cover");
                Log.log(Log.DEBUG, hasFakeCover, "which is a fake one (no valid other cover has been found)");
                // The stored index is relative, so the base is added before the lookup.
                defCoverRecordNumber += _embedBase;

                img = getCover(imageFactory, maxDimension, defCoverRecordNumber, false /* LowRes */);
            }
            return img;
        }

        public short getDicLanguages()
        {
            return _dicLanguages;
        }

        public ExtraHeaderDataItem[] getExtraHeaderData()
        {
            return _extraHeaderData;
        }

        internal FullMetaDataCollection getFullMetaData()
        {
            return _fullMetaData;
        }

        /// <summary>
        /// The GUID is built from the PDB name and the random ID.
        /// </summary>
        public String getGUID()
        {
            return MobiFileHeader.getGUID(_pdbName, _randomID);
        }

        public String getIdentifier()
        {
            return _identifier;
        }

        internal long getLastMBPModificationDate()
        {
            return _lastMBPModificationDate;
        }

        /// <summary>
        /// Reports the settings file's date, not the book file's, because reading progress is what
        /// changes during use.
        /// </summary>
        public long getLastModificationDate()
        {
            return getLastMBPModificationDate();
        }

        /// <summary>
        /// Each call builds a new MBPFile for this book and reads the stored page stack from it.
        /// </summary>
        public sbyte[] getLastPageStackInformation()
        {
            var pr = new MBPFile(_pdbFactory, _identifier, _pdbName, _randomID);
            return pr.getLastOpenedPageStackInformation();
        }

        internal long getLastPRCModificationDate()
        {
            return _lastPRCModificationDate;
        }

        public int getLastReadPageNumber()
        {
            return _lastReadPageNumber;
        }

        public int getLastReadPosition()
        {
            return _lastReadPagePosition;
        }

        public int getMaxPosition()
        {
            return _maxPosition;
        }

        public MetaDataCollection getMetaData()
        {
            return getFullMetaData();
        }

        public int getRandomID()
        {
            return _randomID;
        }

        /// <summary>
        /// Based on the text length, which is _maxPosition, and not on the stored _readingTime
        /// field.
        /// </summary>
        public int getReadingTime()
        {
            return getReadingTime(getTextBookLength());
        }

        /// <summary>
        /// Adds roughly position/2048 and position/4096, each rounded to the nearest whole number.
        /// For example, 10240 gives (10+1)&gt;&gt;1 = 5 plus (5+1)&gt;&gt;1 = 3, which is 8. A
        /// positive position that rounds to 0 (for example 100) is raised to 1, while 0 or a
        /// negative position gives 0.
        /// </summary>
        public static int getReadingTime(int position)
        {
            int readingTime = ((((position >> 10) + 1) >> 1) + (((position >> 11) + 1) >> 1));
            return readingTime > 0 || position <= 0 ? readingTime : 1;
        }

        /// <summary>
        /// Turns the relative cover index into an absolute record number. For example, index 3 with
        /// a base of 10 gives 13, and any negative index gives -1.
        /// </summary>
        private int getRealBigCoverRecordNumber()
        {
            int defCoverRecordNumber = getFullMetaData().coverRecord;
            if (defCoverRecordNumber < 0)
                return -1;
            return
                defCoverRecordNumber + _embedBase;
        }

        private int getRealCoverThumbRecordNumber()
        {
            int defCoverRecordNumber = getFullMetaData().coverThumbRecord;
            if (defCoverRecordNumber < 0)
                return -1;
            return
                defCoverRecordNumber + _embedBase;
        }

        public int getSize()
        {
            return _fileSize;
        }

        public int getTextBookLength()
        {
            return _maxPosition;
        }

        /// <summary>
        /// The metadata title wins over the header title when it is present, so BookTitle edits
        /// show up here and in compareTo.
        /// </summary>
        public String getTitle()
        {
            if (getFullMetaData() != null && getFullMetaData().title != null)
            {
                return getFullMetaData().title;
            }
            return _title;
        }

        internal int getTocIndex()
        {
            return _idxToc;
        }

        public int getType()
        {
            return _contentType;
        }

        /// <summary>
        /// Returns the string value of the first extra header item with identifier 208, or null if
        /// there is none. Null entries in the array are skipped.
        /// </summary>
        public String getWatermark()
        {
            ExtraHeaderDataItem[] items = getExtraHeaderData();
            for (int i = 0; items != null && i < items.Length; i++)
            {
                if (items[i] != null && (items[i]).getIdentifier() == 208)
                {
                    return items[i].getStringValue();
                }
            }
            return null;
        }

        public bool hasBigCoverArt()
        {
            return getFullMetaData().coverRecord >= 0;
        }

        /// <summary>
        /// Only a positive index counts, so both 0 and the -1 used by the placeholder and error
        /// paths mean there is no table of contents.
        /// </summary>
        public bool hasToc()
        {
            bool toc = false;
            if (_idxToc > 0)
            {
                toc = true;
            }
            return toc;
        }

        /// <summary>
        /// Marks the book as unusable: its type becomes -1, so isEbook, isEdoc and isEnews are all
        /// false, and its metadata is empty but non-null.
        /// </summary>
        private void initializeErrorBook()
        {
            _contentType = -1;
            _extraHeaderData = new ExtraHeaderDataItem[0];
            _fullMetaData = new FullMetaDataCollection();
        }

        internal bool is_isAccessed()
        {
            return _isAccessed;
        }

        /// <summary>
        /// -1 is the placeholder value and 0 means no dictionary languages; any other value marks a
        /// dictionary.
        /// </summary>
        public bool isDictionary()
        {
            return _dicLanguages != -1 && _dicLanguages != 0;
        }

        /// <summary>
        /// Types 1 through 3 inclusive count, so BOOKTYPE_BOOK and BOOKTYPE_PALMDOC match, while
        /// BOOKTYPE_AUDIO (4) and the error value -1 do not.
        /// </summary>
        public bool isEbook()
        {
            return _contentType > 0 && _contentType <= BOOKTYPE_PALMDOC;
        }

        public bool isEdoc()
        {
            return _contentType > BOOKTYPE_EDOC_FIRST && _contentType < BOOKTYPE_EDOC_LAST;
        }

        /// <summary>
        /// Only encryption levels 1 and 2 count as encrypted; -1 from the placeholder and error
        /// paths does not.
        /// </summary>
        public bool isEncrypted()
        {
            return _encryptionLevel == 1 || _encryptionLevel == 2;
        }

        public bool isEnews()
        {
            return _contentType > BOOKTYPE_NEWS_FIRST && _contentType < BOOKTYPE_NEWS_LAST;
        }

        public bool isSample()
        {
            return getFullMetaData().sample == 1;
        }

        /// <summary>
        /// Re-reads the settings file's date through the factory; it needs a non-null _pdbFactory.
        /// </summary>
        public void refreshLastModificationDate()
        {
            // Update lastmodification date for this book
            _lastMBPModificationDate = _pdbFactory.getLastModifiedDate(_pdbFactory.getBookSettings(_identifier));
        }

        /// <summary>
        /// Stores the new page and position in memory, then refreshes the settings file date so the
        /// cached date matches what was just written.
        /// </summary>
        internal void refreshMBPData(int lastPosition, int pageNumber)
        {
            _lastReadPageNumber = pageNumber;
            _lastReadPagePosition = lastPosition;
            refreshLastModificationDate();
        }

        /// <summary>
        /// MBPFile.close writes the position, page and parser state. Only when it returns true are
        /// the in-memory progress values and the date refreshed, and that same flag is returned.
        /// </summary>
        public bool saveBookState(int position, int pageNumber, sbyte[] parserState)
        {
            bool hasToSaveLastModificationDate =
                new MBPFile(_pdbFactory, _identifier, _pdbName, _randomID).close(position, pageNumber, parserState);
            if (hasToSaveLastModificationDate)
            {
                refreshMBPData(position, pageNumber);
            }
            return hasToSaveLastModificationDate;
        }

        /// <summary>
        /// Writes the fields in exactly the order and types that the byte-array constructor reads
        /// them. Adding or reordering a field requires the same change on both sides, or restored
        /// books will read shifted values.
        /// </summary>
        public sbyte[] serialize()
        {
            MemoryStream byteArrayOutputStream = null;
            DataOutputStream dataOutputStream = null;
            sbyte[] finaldata;
            try
            {
                byteArrayOutputStream = new MemoryStream();
                dataOutputStream = new DataOutputStream(byteArrayOutputStream);
                // The identifier goes first, so restored items keep the key that getCover uses to
                // reopen the file.
                dataOutputStream.writeUTF(_identifier);
                dataOutputStream.writeUTF(_pdbName);
                dataOutputStream.writeInt(_randomID);
                dataOutputStream.writeUTF(_title);
                dataOutputStream.writeInt(_contentType);
                dataOutputStream.writeInt(_encryptionLevel);
                dataOutputStream.writeInt(_maxPosition);
                dataOutputStream.writeInt(_fileSize);
                dataOutputStream.writeInt(_embedBase);
                dataOutputStream.writeInt(_date);
                dataOutputStream.writeShort(_dicLanguages);
                dataOutputStream.writeInt(_idxToc);
                dataOutputStream.writeInt(_lastReadPageNumber);
                dataOutputStream.writeInt(_lastReadPagePosition);
                dataOutputStream.writeInt(_readingTime);
                dataOutputStream.writeLong(_lastPRCModificationDate);
                dataOutputStream.writeLong(_lastMBPModificationDate);

                // Only the raw extra header items are written; the byte-array constructor rebuilds
                // the metadata collection from them.
                ExtraHeaderData.serializeExtraHeaderDataItem(dataOutputStream, _extraHeaderData);

                // The bytes are copied into a new sbyte[] of the same length; each element is one
                // byte, so BlockCopy's byte count equals the element count.
                byte[] toconvert = byteArrayOutputStream.ToArray();
                sbyte[] tmpdata = new sbyte[toconvert.Length];
                Buffer.BlockCopy(toconvert, 0, tmpdata, 0, toconvert.Length);
                finaldata = tmpdata;
            }
            finally
            {
                // Only the outermost stream that was created gets closed, as in the restoring
                // constructor.
                if (dataOutputStream != null)
                    dataOutputStream.Close();
                else if (byteArrayOutputStream != null) byteArrayOutputStream.Close();
            }

            return finaldata;
        }

        internal void set_isAccessed(bool accessed)
        {
            _isAccessed = accessed;
        }

        /// <summary>
        /// Returns the value just assigned, so callers can use the call as an expression.
        /// </summary>
        internal int setTocIndex(int newIndex)
        {
            return _idxToc = newIndex;
        }
    }
}
