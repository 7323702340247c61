/*
 * Adapts an EventProviderCallback over ILocalBookItem to the ILocalBookItemCallback interface by
 * passing it straight to GenericCallback.
 */
using com.amazon.foundation.Internal;
using com.amazon.kcp.library.models;


namespace com.amazon.foundation.Internal
{

public class LocalBookItemCallback : GenericCallback<ILocalBookItem>, ILocalBookItemCallback
{
    public LocalBookItemCallback(EventProviderCallback<ILocalBookItem> callback) : base(callback)
    {
    }
 }

}
