namespace com.amazon.foundation.Internal
{
    /// <summary>
    /// Class represents a progress/status message
    /// which can be seen in the user interface.
    /// It holds a type and a message string.
    /// </summary>
    public class ProgressMessage
    {
        /// <summary>
        /// These are ints, but the type is stored as a string; this class does no conversion
        /// between them.
        /// </summary>
        public const int PGT_INFO = 0;
        public const int PGT_WARNING = 1;
        public const int PGT_ERROR = 2;
        public const int PGT_DEBUGLOG = 3;
        public const int PTG_CRITICAL = 4;

        private string message = "";
        private string type = "";

        /// <summary>
        /// Puts the object back into its new state, with both fields "" rather than null.
        /// </summary>
        public void empty()
        {
            type = "";
            message = "";
        }
        public string getMessage()
        {
            return this.message;
        }
        public string getType()
        {
            return this.type;
        }
        public void setMessage(string message)
        {
            this.message = message;
        }
        public void setType(string type)
        {
            this.type = type;
        }
    }
}
