namespace com.amazon.foundation.Internal
{
    /**
     * Base interface that all character output streams should extend.
     */
    public interface ICharOutputStream
    {
        /**
        * Frees up any resources being held by the output stream, stops any
        * outstanding IO, i.e. do not allow any callbacks to be triggered.
        */
        void abort();

        /**
         * This function is called once a method is completed or if there is an
         * error while attempting to initialize. This function shouldn't crash if
         * it is called with out an corresponding constructor. Returns false if an
         * error occured.
         * 
         * @hide
         */
        bool close();

        /**
         * This function can be used to observe success and failure of construction
         * like operations.
         * 
         * @return True if the initialization was successful, otherwise false..
         * @hide
         */
        bool initialize();

        /**
         * Writes data from an array to the current output stream.
         * 
         * @hide
         */
        int write(char[] buf);
    }
}
