/*
 * Contracts for tracking annotation changes per book, keeping a serializable annotation journal
 * with a sync on/off status, and identifying a book by ASIN, GUID, type and version.
 */
namespace com.amazon.kcp.application
{
    /**
     * Handles changes of annotations of a book.
     */
    public interface IAnnotationUpdateHandler
    {
        /// <summary>
        /// The cache receives each annotation change together with the book it belongs to.
        /// </summary>
        void annotationChanged(IBookData book, com.amazon.kcp.reader.models.IAnnotationData annotation);
    }

    /**
     * Holds the annotation journal.
     */
    public interface IAnnotationCache : IAnnotationUpdateHandler
    {
        /// <summary>
        /// Compares a journal string with the held one while ignoring the journal timestamp.
        /// </summary>
        bool equalsIgnoreJournalTimestamp(string journal);
        string getJournal();
        bool isEmpty();
        bool isSyncAnnotationsOn();
        void resetJournal();
        void serialize();
        void setAnnotationSyncStatus(bool syncStatus);
    }

    /**
     * Identifies a book.
     */
    public interface IBookData
    {
        IBookData clone();
        string getAsin();
        string getGuid();
        IBookType getType();
        int getVersion();
    }
}
