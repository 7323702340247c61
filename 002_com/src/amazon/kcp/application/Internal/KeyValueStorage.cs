/*
 * A single in-memory key-value store reached through getInstance. Values of several types share
 * one HashMap, and each typed getter casts whatever get returns.
 */
using System;
using com.amazon.foundation.util.Internal;

namespace com.amazon.kcp.application.Internal
{
    public class KeyValueStorage
    {
        private static readonly KeyValueStorage instance = new KeyValueStorage();

        private HashMap keyValue = new HashMap();

        private KeyValueStorage() { }

        public static KeyValueStorage getInstance()
        {
            return instance;
        }

        public void setString(string key, string value)
        {
            keyValue.put(key, value);
        }

        public string getString(string key)
        {
            return (string)keyValue.get(key);
        }

        public void setInt(string key, int value)
        {
            keyValue.put(key, value);
        }

        /// <summary>
        /// The stored type must match the getter. A key set with setString but read through getInt
        /// throws InvalidCastException. A null from get, which keyExists treats as absent, throws
        /// NullReferenceException on unboxing.
        /// </summary>
        public int getInt(string key)
        {
            return (int)keyValue.get(key);
        }

        public void setBool(string key, bool value)
        {
            keyValue.put(key, value);
        }

        public bool getBool(string key)
        {
            return (bool)keyValue.get(key);
        }

        public void setDate(string key, DateTime value)
        {
            keyValue.put(key, value);
        }

        public DateTime getDate(string key)
        {
            return (DateTime)keyValue.get(key);
        }

        /// <summary>
        /// A key stored with a null string value also reports false here.
        /// </summary>
        public bool keyExists(string key)
        {
            return (keyValue.get(key) != null);
        }

        public void removeItemWithKey(string key)
        {
            keyValue.remove(key);
        }
    }
}
