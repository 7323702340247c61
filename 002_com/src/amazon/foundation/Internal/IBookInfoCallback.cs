/*
 * Callback contract that receives one IBookInfo argument when it is executed.
 */
using com.amazon.kcp.store.models;

namespace com.amazon.foundation.Internal
{
    public interface IBookInfoCallback
    {
        void execute(IBookInfo arg);
    }
}
