namespace com.amazon.foundation.Internal
{
    /**
     * Simple mapping to set a string value.
     */
    public interface IStringValueMapping
    {
        /// <summary>
        /// Stores the given string value.
        /// </summary>
        void setValue(string value);
    }
}
