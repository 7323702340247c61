/*
 * Abstract Stream that adds size and reset-then-skip operations, with Position a plain stored
 * property.
 */
using System.IO;
namespace com.amazon.system.io
{
    public abstract class IFileInputStream : Stream
    {
        public abstract void resetAndSkip(long n);
        public abstract long size();

        public override long Position
        {
            get;
            set;
        }
    }
}
