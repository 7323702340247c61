using com.amazon.system.drawing;

namespace com.amazon.kcp.library.models
{
    /**
     *  Base interface object provided when listing books. Add's listing specific information
     *  on top of ILibInfo for use in the IDownloadBookItem and IBookList.
     */
    public interface IListableBook
    {
        /// <summary>
        /// Each getter returns listing data for the book.
        /// </summary>
        string getAsin();
        string getAuthor();
        /**
         *  Asynchronously gets the cover of the book, may return null.  Have a listener on
         * The IBookItem's cover change event to know when it has changed
         */
        Image getCover();
        /// <summary>
        /// URL of the cover image.
        /// </summary>
        string getCoverUrl();

        /**
         *  Gets the date value, suitable for sorting. Represents 'last opened date' for
         *  locally stored items, and 'pending download date' for books in the process of being
         *  downloaded.
         */
        long getDate();
        /// <summary>
        /// Title used when listing and sorting.
        /// </summary>
        string getTitle();
        /// <summary>
        /// True for sample books.
        /// </summary>
        bool isSample();
    }
}
