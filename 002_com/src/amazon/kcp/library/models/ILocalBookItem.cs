using com.amazon.foundation.Internal;
using com.amazon.kcp.reader.models;

namespace com.amazon.kcp.library.models
{
    /// <summary>
    /// Constants for comparing the current furthest read location to the server's last read page information.
    /// Values of 1 and above represent lower priority settings;
    /// Negative values are "better" results than server time compare case
    /// @noimplements com.amazon.kcp.library.ILibList.ILocalBookItem
    /// </summary>
    public struct ILocalBookItemConstants
    {
        /// <summary>
        /// Case 1: Old Kindle IDs or case when device updated only..
        /// The corresponding situation is when the furthest read location and the server time are the same.
        /// Indicates there is nothing we need to ask user, I.e. cannot tell which one is the furthest place read, 
        /// while they are both considered the same.
        /// </summary>
        public const int FRL_None = 0;

        /**
         * Case 2: Cloud and Local place being read is not the same.
         *  The corresponding situation is when the furthest read location and the server time are different.
         *  In this case,FRL returned different URLs.
         *  Indicates we have the opportunity asking the user what they want gotoFurthestReadLocation or gotoDesiredReadLocation.
         */
        public const int FRL_Different = 1;
    }

    /// <summary>
    /// This interface represents all the display content information about a book.
    /// 
    /// @noimplements com.amazon.kcp.library.ILibList.ILocalBookItem
    /// </summary>
    public interface ILocalBookItem : ILocalBookInfo, IListableBook
    {
        /// <summary>
        /// Opens a document for reading this book.
        /// </summary>
        IBookDocument createDocument();
        /// <summary>
        /// Loads the cover saved by serializeCover.
        /// </summary>
        bool deSerializeCover();
        string getCoverPath();

        /// <summary>
        /// Returns the embedded cover of the book, or null.
        /// This method is blocking.
        /// </summary>
        com.amazon.system.drawing.Image getEmbeddedCover(com.amazon.system.drawing.ImageFactoryExtended imageFactory, com.amazon.system.drawing.Dimension maxDimensions);
        /// <summary>
        /// Fires when the cover of this book changes.
        /// </summary>
        ILocalBookItemEventProvider getLocalBookItemCoverChangeEvent();
        /// <summary>
        /// True when the book content is encrypted.
        /// </summary>
        bool isEncrypted();
        /// <summary>
        /// Loads the cover within dimensionMax.
        /// </summary>
        com.amazon.system.drawing.Image loadCover(com.amazon.system.drawing.ImageFactoryExtended imageFactory, com.amazon.system.drawing.Dimension dimensionMax);
        /// <summary>
        /// Takes an ILocalBookItemConstants FRL_ value; FRL_Different lets the user be asked where
        /// to continue.
        /// </summary>
        void proposeFurthestReadLocation(int comparison);
        void serializeCover(sbyte[] coverData);
        /// <summary>
        /// keepLastReadPage controls whether the last read page survives the new annotation file.
        /// </summary>
        bool setAnnotationFile(string sourceFileNamePath, bool keepLastReadPage);
        void setCover(com.amazon.system.drawing.Image cover);
        /// <summary>
        /// Records the current time as the last read date.
        /// </summary>
        bool setNowAsLastReadDate();
        /// <summary>
        /// Stores the server's last read position and state; stateLength gives how many state
        /// values are used.
        /// </summary>
        bool updateServerLastPageRead(int lastPageReadPosition, sbyte[] state, int stateLength, string description);
    }
}
