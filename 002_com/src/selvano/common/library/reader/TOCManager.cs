/*
 * Binds one book at a time to its table-of-contents index, read from the book's PDB store. openTOC
 * gets a ReadPDB from the factory, reads the TOC index the book item names and passes it to the
 * inherited setIndex. When the header in record 0 names a naming index, it passes that to
 * setNamingTable as well. Opening a different book closes the previous one first, and closeTOC
 * releases the store, which is what isTOCOpened tests.
 */
using System;
using com.selvano.common.log;
using com.selvano.common.parser.styles;
using com.selvano.common.library.reader.indexes;
using com.selvano.common.library.reader.book;
using com.selvano.common.filesystem;

namespace com.selvano.common.library.reader {
    /// <summary>
    /// Selvano index control for eBooks. <br />
    /// </summary>
    public class TOCManager: TOCIndexControl, TOC  {
        //~ Instance fields ----------------------------------------------------------------------------------

        /// <summary>
        /// Current Index BookItem on which we are currently working
        /// </summary>
        private BookItem currentBookItem;

        /// <summary>
        /// The LocalStore where we are currently working
        /// </summary>
        private ReadPDB currentReadPdb;

        /// <summary>
        /// To create ReadPDB object
        /// </summary>
        private readonly PDBFactory pdbFactory;


        /// <summary>
        /// Constructs a TOCManager.
        /// </summary>
        public TOCManager(PDBFactory pdbFactory) {
            Log.log(Log.ERROR, pdbFactory == null, "IndexManager: pdbFactory is null");
            this.pdbFactory = pdbFactory;
        }

        /// <summary>
        /// Notifies the current TOC provider that it is bound to no TOC.
        /// </summary>
        public void closeTOC() {
            // The book is cleared along with the store, so the next openTOC for the same
            // identifier reads everything again.
            currentBookItem = null;
            if (currentReadPdb != null) {
                currentReadPdb.close();
            }
            currentReadPdb = null;
        }
        
        /// <summary>
        /// Gets the current <c>BookItem</c> on which this index works.
        /// </summary>
        public BookItem getCurrentBook() {
            return currentBookItem;
        }


        public bool isTOCOpened()
        {
            bool returnValue = true;
            if (currentReadPdb == null)
                returnValue = false;
            return returnValue;
        }

        public bool openTOC(BookItem bookItem) {
            if (bookItem == null) {
                Log.log(Log.ERROR, "BookItem is null !");
                throw new InvalidBookException("UNKNOWN");
            }

            if (currentBookItem != null) {
                // Matching is by identifier only, and a match returns true without rereading. A
                // book whose open failed or that had no TOC was already cleared, so it is read
                // again.
                if (currentBookItem.getIdentifier().Equals(bookItem.getIdentifier())) {
                    return true;
                } else {
                    closeTOC();
                }
            }

            currentBookItem = bookItem;
            currentReadPdb = pdbFactory.getReadPDB(currentBookItem.getIdentifier());

            if (currentReadPdb == null) {
                // The book is cleared so that a failed open does not count as the current book on
                // a later call.
                currentBookItem = null;
                Log.log(Log.ERROR, "can't read the book. The PDBFactory.getReadPDB failed");
                throw new InvalidBookException("UNKNOWN");
            }


            // The store is opened before this check, so a book without a TOC is closed again here
            // and reports false.
            if (!bookItem.hasToc())
            {
                closeTOC();
                Log.log(Log.DEBUG, "The header of the book :" + bookItem + " does not define TOC");
                return false;
            }

            Index currentIndex = null;

            try {
                // Read index
                currentIndex = new Index(currentReadPdb, bookItem.getTocIndex());
                setIndex(currentIndex, bookItem.getIdentifier());
                // Read naming table if any
                sbyte[] headerData = currentReadPdb.getRecord(0);
                MobiFileHeader headerRecord = new MobiFileHeader(currentReadPdb.getHeader(),headerData, false);

                // A negative idx_names means the header defines no naming table.
                if (headerRecord.idx_names >= 0) {
                    Index namingIndex = new Index(currentReadPdb, headerRecord.idx_names);

                    // The last argument is the TOC index relative to index_base. For example,
                    // idx_toc 12 and index_base 10 give 2.
                    setNamingTable(namingIndex, headerRecord.embed_base, headerRecord.idx_toc - headerRecord.index_base);
                }
            } catch (IndexException) {
                // setIndex may already have run, so the store is closed before the error is
                // rethrown as a corrupted book.
                closeTOC();
                currentIndex = null;
                Log.log(Log.ERROR, "The TOC of the eBook is not valid");
                throw new InvalidBookException("Corrupted");
            }
            return true;
        }

    }
}
