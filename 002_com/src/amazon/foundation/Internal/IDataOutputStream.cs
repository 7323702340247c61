namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// Base interface that all data output streams should extend.
    /// </summary>
    public interface IDataOutputStream
    {
        /// <summary>
        /// Frees up any resources being held by the output stream, stops any
        /// outstanding IO, i.e. do not allow any callbacks to be triggered.
        /// @hide
        /// </summary>
        void abort();

        /// <summary>
        /// This function is called once a method is completed or if there is an
        /// error while attempting to initialize. This function shouldn't crash if
        /// it is called with out an corresponding constructor. Returns false if an
        /// error occured.
        /// 
        /// @hide
        ///  </summary>
        bool close();

        /// <summary>
        /// This function can be used to observe success and failure of construction
        /// like operations.
        /// 
        /// @return True if the initialization was successful, otherwise false..
        /// @hide
        /// </summary>
        bool initialize();

        /// <summary>
        /// Writes data from an array to the current output stream.
        /// 
        /// @hide
        /// </summary>
        int write(sbyte[] buf);

        /// <summary>
        /// Writes data from an array to the current output stream from a specific
        /// location.
        /// 
        /// @hide
        /// </summary>
        int write(sbyte[] buf, int offset, int len);
    }
}
