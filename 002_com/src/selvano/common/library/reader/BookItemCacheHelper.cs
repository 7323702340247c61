/*
 * Keeps an in-memory table of BookItem entries and persists it as a record database opened through
 * ReadWritePDB with the factory's cache identifier. loadCache runs once: it checks record 0 for
 * the signature bytes and version number, then turns each later record into a BookItem.
 * getUpdatedList resolves a list of file names against the table, rebuilds entries whose book or
 * settings file changed, and marks the ones it sees as accessed. writeCache then drops entries
 * that were not accessed and that the factory allows to be removed. It rewrites the whole database
 * only when the dirty flag is set, so loadCache must run before writeCache does anything.
 */
namespace com.selvano.common.library.reader
{
    using com.amazon.winphone.util;
    using com.selvano.common.filesystem;
    using com.selvano.common.library.reader.book;
    using com.selvano.common.log;
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class BookItemCacheHelper
    {
        /// <summary>
        /// Static, so every instance that touches the cache database is serialized on the same
        /// lock.
        /// </summary>
        private static readonly object _fileLock = new object();
        /// <summary>
        /// Signature that must open record 0; loadCache compares it byte for byte, and writeCache
        /// writes it at the start of the header record.
        /// </summary>
        private sbyte[] cacheHeader = new sbyte[] { 
            0x4d, 0x4f, 0x42, 0x49, 0x43, 0x41, 0x43, 0x48, 0x45
         };
        /// <summary>
        /// A stored version that differs makes loadCache leave the table empty; getUpdatedList then
        /// rebuilds every item and sets the dirty flag, so the next writeCache rewrites the file at
        /// this version.
        /// </summary>
        private int cacheVersion = 14;
        /// <summary>
        /// Set to false when the factory returns no cache identifier; then insertItemToTable stores
        /// nothing and writeCache writes nothing.
        /// </summary>
        private bool cacheActivated = true;
        private PDBFactory _factory;
        /// <summary>
        /// Makes loadCache one-shot even when it bails out early, and lets writeCache run only
        /// after a load attempt.
        /// </summary>
        private bool _loadCacheDone;
        /// <summary>
        /// Dirty flag: set when an item is created or replaced, when a cached record fails to
        /// parse, or when an entry is pruned. Cleared only after a successful save.
        /// </summary>
        private bool _mushUpdateCacheFile;
        /// <summary>
        /// Entries from getUpdatedList are keyed by file name; entries from loadCache are keyed by
        /// BookItem.getIdentifier(), which writeCache also uses for removal.
        /// </summary>
        private Hashtable<string, BookItem> _table;

        public BookItemCacheHelper(PDBFactory factory)
        {
            this._factory = factory;
            this._table = new Hashtable<string, BookItem>();
        }

        /// <summary>
        /// Returns an array parallel to fileNameList, or null when the list is null. The factory is
        /// queried only for entries already cached, to check whether they are stale.
        /// </summary>
        public BookItem[] getUpdatedList(List<string> fileNameList)
        {
            BookItem[] itemArray = null;
            Log.log(LogLevel.FATAL, fileNameList == null, "Wrong list returned by PDBFactory->listEbooks()");
            if (fileNameList != null)
            {
                // Clears every accessed mark first, so after the loop only the files in this list
                // are marked; writeCache prunes on that basis.
                this.resetAccessedInfo();
                int count = fileNameList.Count;
                itemArray = new BookItem[count];
                Log.log(LogLevel.TRACE, "list Ebooks : length :" + count);
                for (int i = 0; i < count; i++)
                {
                    string fileName = fileNameList[i];
                    // A null result means the file has no cached entry, and a fresh BookItem is
                    // built.
                    itemArray[i] = this._table[fileName];
                    if (itemArray[i] == null)
                    {
                        try
                        {
                            itemArray[i] = new BookItem(fileName, this._factory);
                        }
                        catch (InvalidBookException)
                        {
                            // An invalid book still gets a file-name-only item, so no slot in the
                            // returned array is null and the file is cached as well.
                            itemArray[i] = new BookItem(fileName);
                        }
                        this._mushUpdateCacheFile = true;
                        this.insertItemToTable(fileName, itemArray[i]);
                        continue;
                    }
                    itemArray[i].set_isAccessed(true);
                    // The cache is stale when either stored date differs from the factory's
                    // current value: the book file's date or the date of its settings file from
                    // getBookSettings. For example, if only the settings file changed since
                    // caching, the MBP comparison fails and the item is rebuilt.
                    if ((itemArray[i].getLastPRCModificationDate() != this._factory.getLastModifiedDate(fileName)) || (itemArray[i].getLastMBPModificationDate() != this._factory.getLastModifiedDate(this._factory.getBookSettings(fileName))))
                    {
                        try
                        {
                            itemArray[i] = new BookItem(fileName, this._factory);
                        }
                        catch (InvalidBookException)
                        {
                            itemArray[i] = new BookItem(fileName);
                        }
                        this._mushUpdateCacheFile = true;
                        this.insertItemToTable(fileName, itemArray[i]);
                    }
                }
            }
            return itemArray;
        }

        private void insertItemToTable(string key, BookItem value)
        {
            if (this.cacheActivated)
            {
                this._table.Add(key, value);
            }
        }

        public void loadCache()
        {
            // Runs at most once per instance; a failed or empty load still counts as done.
            if (!this._loadCacheDone)
            {
                Log.log(LogLevel.TRACE, "load cache");
                this._loadCacheDone = true;
                string cacheIdentifier = this._factory.getCacheIdentifier();
                if (string.IsNullOrEmpty(cacheIdentifier))
                {
                    this.cacheActivated = false;
                    return;
                }
                this.cacheActivated = true;
                lock (_fileLock)
                {
                    int index;
                    sbyte[] recordBackup;
                    // Opens the same database that writeCache writes, using the same name and type
                    // strings.
                    ReadWritePDB rwpdb = new ReadWritePDB(this._factory, cacheIdentifier, "cache", "MPAR", null);
                    int recordCount = rwpdb.getRecordCount();
                    Log.log(LogLevel.TRACE, "load cache " + recordCount);
                    // An empty database leaves the table empty, with no header to check.
                    if (recordCount == 0)
                    {
                        return;
                    }
                    sbyte[] src = rwpdb.getRecord(0);
                    ByteDataInputStream stream = new ByteDataInputStream(src, true);
                    bool valid = true;
                    // A record shorter than the signature, or any byte that differs, marks the
                    // cache invalid.
                    for (index = 0; index < this.cacheHeader.Length; index++)
                    {
                        if (index >= src.Length || this.cacheHeader[index] != src[index])
                        {
                            Log.log(LogLevel.ERROR, "load cache invalid header");
                            valid = false;
                            break;
                        }
                    }
                    try
                    {
                        // Reads past the signature so the stream is positioned at the version
                        // integer that follows it.
                        stream.readBytes(this.cacheHeader.Length);
                    }
                    catch (IOException)
                    {
                        valid = false;
                    }
                    if (!valid)
                    {
                        return;
                    }
                    int version = -1;
                    try
                    {
                        version = stream.readInt();
                    }
                    catch (IOException)
                    {
                        valid = false;
                    }
                    if (!valid)
                    {
                        return;
                    }
                    if (this.cacheVersion != version)
                    {
                        Log.log(LogLevel.ERROR, "load cache invalid version");
                        valid = false;
                    }
                    if (!valid)
                    {
                        return;
                    }
                    // Record 0 is the header, so items start at record 1. The first record that
                    // fails to parse stops the load; later records are ignored, and the dirty flag
                    // makes the next writeCache rewrite the file.
                    for (index = 1; index < recordCount; index++)
                    {
                        BookItem item = null;
                        recordBackup = rwpdb.getRecord(index);
                        try
                        {
                            item = new BookItem(recordBackup, this._factory);
                        }
                        catch (Exception)
                        {
                            Log.log(LogLevel.FATAL, "cache error");
                            this._mushUpdateCacheFile = true;
                        }
                        if (item == null)
                        {
                            break;
                        }
                        this.insertItemToTable(item.getIdentifier(), item);
                    }
                }
                Log.log(LogLevel.TRACE, "load cache ok");
            }
        }

        private void resetAccessedInfo()
        {
            foreach (BookItem item in this._table.Values)
            {
                item.set_isAccessed(false);
            }
        }

        public void writeCache()
        {
            string cacheIdentifier;
            bool writeFailed;
            // Does nothing until loadCache has run, so that a write never replaces a cache that
            // was never read.
            if (this._loadCacheDone)
            {
                cacheIdentifier = this._factory.getCacheIdentifier();
                if (this.cacheActivated && !string.IsNullOrEmpty(cacheIdentifier))
                {
                    Log.log(LogLevel.TRACE, "write cache " + cacheIdentifier);
                    List<string> idsToRemove = new List<string>();
                    // Ids are gathered first and removed in a second loop, so the table is not
                    // changed while its values are being enumerated.
                    foreach (BookItem item in this._table.Values)
                    {
                        if (!item.is_isAccessed() && this._factory.canRemoveFromCache(item.getIdentifier()))
                        {
                            idsToRemove.Add(item.getIdentifier());
                            this._mushUpdateCacheFile = true;
                        }
                    }
                    for (int i = 0; i < idsToRemove.Count; i++)
                    {
                        string key = idsToRemove[i];
                        this._table.Remove(key);
                    }
                    if (this._mushUpdateCacheFile)
                    {
                        Log.log(LogLevel.TRACE, "write cache dirty");
                        lock (_fileLock)
                        {
                            ReadWritePDB rwpdb = new ReadWritePDB(this._factory, cacheIdentifier, "cache", "MPAR", null);
                            // The database is rebuilt from scratch: all records are deleted, then
                            // the header and one record per item are added.
                            rwpdb.deleteAll();
                            // The signature bytes plus 4 bytes for the version integer; with the 9
                            // signature bytes that makes a 13-byte record.
                            sbyte[] headerRecord = new sbyte[this.cacheHeader.Length + 4];
                            ByteDataInputStream stream = new ByteDataInputStream(headerRecord, true);
                            writeFailed = false;
                            try
                            {
                                stream.writeBytes(this.cacheHeader);
                                stream.writeInt(this.cacheVersion);
                            }
                            catch (IOException)
                            {
                                writeFailed = true;
                            }
                            if (!writeFailed)
                            {
                                rwpdb.addRecord(headerRecord);
                                // Items are written in table enumeration order. An item whose
                                // serialization throws IOException is logged and left out, and the
                                // rest are still written.
                                foreach (BookItem item in this._table.Values)
                                {
                                    sbyte[] buffer = null;
                                    try
                                    {
                                        buffer = item.serialize();
                                        rwpdb.addRecord(buffer);
                                    }
                                    catch (IOException)
                                    {
                                        Log.log(LogLevel.FATAL, "ERROR during cache WRITE");
                                    }
                                }
                                Log.log(LogLevel.TRACE, "write cache ok");
                                // Save and the flag reset only happen when the header was built; a
                                // failed header write leaves the flag set so a later call retries.
                                rwpdb.save();
                                this._mushUpdateCacheFile = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
