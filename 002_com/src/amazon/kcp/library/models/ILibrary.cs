using com.amazon.system.drawing;

using com.amazon.foundation;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.library.models
{
    /**
     *  Constants for DataSource and BitFlags.
     * @hide
     */
    public struct ILibraryConstants
    {
        /**
         *  Indicates that the local data source should be querried as well.
         */
        public const int BIT_LOCAL = 0;

        /**
         *  Indicates that the downloading data source should be querried as well 
         */
        public const int BIT_DOWNLOADING = 1;
    }

    /**
     *  This class manages a list of Local and Downloading
     *  books combining them into a single unified view of the library.
     *  @hide
     */
    public interface ILibrary : IBookList
    {
        /// <summary>
        /// Adds a book from temporary book and annotation files together with its cover image and
        /// data.
        /// </summary>
        bool addBookFiles(string temporaryBookFileName, string temporaryAnnotationFileName, Image cover, sbyte[] coverData);
        /// <summary>
        /// True when the book was deleted.
        /// </summary>
        bool deleteBook(ILocalBookItem bookItem);
        /*
        * Deletes all encrypted content on the device. This will stop any playing book.
        */
        void deleteEncryptedContent();
        /*
        * Deletes all licensed content on the device. This will stop any playing book.
        */
        void deleteLicensedContent();
        /// <summary>
        /// Int events fire for additions and, below, deletions.
        /// </summary>
        IIntEventProvider getAddEvent();
        ILocalBookItem getBook(string asin, bool sample);

        /**
         * Gets the book item type for a given index. This is an efficienct way to get the type of the
         * type from IBookList directly
         */
        int getBookItemTypeFromIndex(int index);
        /// <summary>
        /// Fires when the library changes.
        /// </summary>
        IEventProvider getChangeEvent();
        IIntEventProvider getDeleteEvent();
        IDownloadBookItem getDownloadBookItemFromIndex(int index);
        /// <summary>
        /// Fires when the library view has been invalidated.
        /// </summary>
        IEventProvider getInvalidatedEvent();
        ILocalBookItem getLocalBookItemFromIndex(int index);
        /// <summary>
        /// Preferred size for library items.
        /// </summary>
        Dimension getPreferredDimension();
        /// <summary>
        /// Each sort returns an array of book indexes.
        /// </summary>
        int[] sortByAuthor();
        int[] sortByRecent();
        int[] sortByTitle();
    }
}
