using com.amazon.foundation;
using com.amazon.foundation.Internal;

namespace com.amazon.kcp.library.models
{
    /**
     *  Base model for a list of books.
     */
    public interface IBookList
    {
        /**
         *  Get the number of books in this model.
         */
        int getBookCount();

        /**
         *  Gets a listable book from a given index.
         */
        IListableBook getBookFromIndex(int index);
    }
}


namespace com.amazon.kcp.library.models
{
    /**
     *  Interface for an archived book
     *  @noimplements com.amazon.kcp.library.models.ILibListArchivedItemsLibrary
     */
    public interface IArchivedItemsLibrary : IBookList
    {
        /**
        *  Returns True if the archived items cover cache is full and a cover was removed.
        */
        bool cleanupCoverCache();
        /// <summary>
        /// Fires with an int when items are added.
        /// </summary>
        IIntEventProvider getAddEvent();
        
		/**
         *  Returns the metadata for this ASIN if it is valid
         */
        com.amazon.kcp.library.models.Internal.IMetadata getArchivedBookByAsin(string asin, bool isSample);

		/**
         *  Returns the metadata at this index if it is valid
         */
        com.amazon.kcp.library.models.Internal.IMetadata getArchivedBookFromIndex(int index);

		/**
         *  Returns a event on change of the number of books in the archived library
         */
        IIntEventProvider getArchivedItemsCountEvent();

		/**
		*  Event representing deletes in the library
		*/
		IIntEventProvider getDeleteEvent();

		/**
		 * Event fired when the device limit has been reached
		 */
		IIntEventProvider getOnLicenseCountErrorEvent();

		/**
         *  Sort the Archived library based on authors
         */
        int[] sortByAuthor();

		/**
         *  Sort the Archived library based on titles
         */
        int[] sortByTitle();
    }
}
