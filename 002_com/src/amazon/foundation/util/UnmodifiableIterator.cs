/*
 * Wraps another Iterator and forwards hasNext and next to it unchanged; the wrapped iterator is
 * kept in inner.
 */
namespace com.amazon.foundation.util
{
    class UnmodifiableIterator : Iterator
    {
        protected internal Iterator inner;

        public UnmodifiableIterator(Iterator inner_0)
        {
            inner = inner_0;
        }

        public virtual bool hasNext()
        {
            return inner.hasNext();
        }

        public virtual object next()
        {
            return inner.next();
        }
    }
}
