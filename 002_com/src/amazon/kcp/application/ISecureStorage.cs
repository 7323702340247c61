namespace com.amazon.kcp.application
{
    /**
     * Key value storage for secure data.
     */
    public interface ISecureStorage
    {
        string getValue(string key);
        bool removeItemWithKey(string key);
        /// <summary>
        /// The bool results report whether the store or remove succeeded.
        /// </summary>
        bool setValue(string key, string value);
    }
}
