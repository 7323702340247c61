using com.amazon.kcp.Internal.webservices;
using com.amazon.system.drawing;
using com.amazon.kcp.library.models.Internal;

namespace com.amazon.kcp.library.models.Internal
{
    /**
     *  Interface for the collection of book data currently known by the download manager.
     */
    public interface ISyncMetadata
    {
        /// <summary>
        /// Loads metadata from path, using imageFactory for images.
        /// </summary>
        void deSerializeMetaData(string path, ImageFactory imageFactory);
        /// <summary>
        /// Empties the metadata stored at path.
        /// </summary>
        void empty(string path);
        bool getAnnotationSyncStatus();

        // Minimum sync metadata request interval in minutes.
        int getMinSyncMetadataRequestIntervalMinutes();

        // Minimum todo item request interval in minutes
        int getMinTodoItemRequestIntervalMinutes();
        /// <summary>
        /// Results of the last sync.
        /// </summary>
        WebServiceObjectList getResultList();
        /// <summary>
        /// Stored sync time, as a string.
        /// </summary>
        string getSyncTime();
        /// <summary>
        /// True once the metadata has been loaded.
        /// </summary>
        bool isLoaded();
        void remove(IMetadata metadata);
        void serializeMetaData(string path);
        /// <summary>
        /// Takes the sync status as an int.
        /// </summary>
        void setAnnotationSyncStatus(int status);
        void setMinSyncMetadataRequestInterval(int intervalInMinutes);
        void setMinTodoItemRequestInterval(int intervalInMinutes);
        void setSyncTime(string syncTime);
    }
}
