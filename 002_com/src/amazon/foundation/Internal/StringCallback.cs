/*
 * Wraps a string-typed event provider callback as an IStringCallback by handing it to the generic
 * base callback.
 */
using com.amazon.foundation.Internal;

namespace com.amazon.foundation.Internal
{
    public class StringCallback : GenericCallback<string>, IStringCallback
    {
        public StringCallback(EventProviderCallback<string> callback) : base(callback)
        {
        }
    }
}
