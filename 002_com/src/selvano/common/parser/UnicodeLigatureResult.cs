/*
 * Pairs one or two output chars with a count of input chars, all set at construction and read-only
 * afterwards. The indexer reads xout directly, so an index outside 0 to Length − 1 throws
 * IndexOutOfRangeException.
 */
namespace com.selvano.common.parser
{
    public class UnicodeLigatureResult
    {
        private int _inSize;
        private char[] xout;

        public UnicodeLigatureResult(int paramInSize, char ch)
        {
            xout = new char[] { ch };

            _inSize = paramInSize;
        }

        public UnicodeLigatureResult(int paramInSize, char first, char second)
        {
            xout = new char[] { first, second };

            _inSize = paramInSize;
        }

        public int inSize
        {
            get
            {
                return _inSize;
            }
        }

        public char this[int i]
        {
            get
            {
                return xout[i];
            }
        }

        public int Length
        {
            get
            {
                return xout.Length;
            }
        }
    }
}
