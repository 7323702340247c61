/*
 * Internal exception whose message is the id passed in; the three constants are the ids declared
 * with it.
 */
namespace com.selvano.common.library.historizer
{
    using System;

    internal class RestoreStateException : Exception
    {
        public const string ID_NOT_VALID = "NOT_VALID";
        public const string ID_STATE_CORRUPTED = "STATE_CORRUPTED";
        public const string ID_STATE_NOT_AVAILABLE = "STATE_NOT_AVAILABLE";
        internal RestoreStateException(string id) : base(id)
        {
        }
    }
}
