using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.library.models
{

    /**
     * Contains information about a local book
     * @noimplements com.amazon.kcp.library.ILibList.ILocalBookInfo
     */
    public interface ILocalBookInfo : IListableBook
    {
        /// <summary>
        /// Book GUID.
        /// </summary>
        string getAmzGuid();
        /**
         *  Convenience method for getting an IEventProvider that is for an event triggered
         *  after gotoFurthestReadLocation() is called and the current
         *  page is the furthest read page (where there haven't been any more page turns).
         *  
         *  Note: that the corresponding event only gets one event not multiple if the
         *  to the furthest read page is triggered multiple times. Only the first one
         *  from a page turn is triggered in order to let client know they don't have to
         *  hide any control (in case gotoFurthestReadLocation is triggered in the middle
         *  of two distinct page turns.
         *  
         *  @see gotoFurthestRead
         *  @return event object.
         */
        IEventProvider getAtTheFurtherReadLocationEvent();

        /// <summary>
        /// Furthest location reached in the book.
        /// </summary>
        int getBookFurthestLocation();
        string getFileName();
        /**
         *  Convenience method for getting an IEventProvider, which provides an string value that 
         *  represents the local file name of the last page read for user convenience.  
         *  Currently this only gets one event during the lifetime of the BOOK IN MEMORY. 
         *  E.g. the book files must be removed from device or this book object be released, 
         *  before another event gets fired.
         *  @see gotServerLastReadPage
         *  @return event object.
         */
        IStringEventProvider getFurthestReadLocationProposalEvent();

        /// <summary>
        /// Last read page as stored on the server.
        /// </summary>
        ServerLastPageReadDesc getServerLastPageRead();
        /// <summary>
        /// Name of the book's settings file.
        /// </summary>
        string getSettingsFileName();
        /// <summary>
        /// Watermark of the book.
        /// </summary>
        string getWatermark();

        /// <summary>
        /// Goes to the furthest read location; see getAtTheFurtherReadLocationEvent.
        /// </summary>
        void gotoFurthestReadLocation();
        /// <summary>
        /// Clears the stored server last read page.
        /// </summary>
        bool resetServerLastPageRead();
    }
}
