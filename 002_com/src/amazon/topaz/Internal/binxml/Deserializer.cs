/*
 * Base for binary-XML readers. Subclasses supply readBytes, readInt and skipSentinel, and this
 * class builds UTF-8 strings and delta-coded integer vectors from those primitives. Subclasses
 * throw the two shared end-of-file exceptions declared here.
 */
namespace com.amazon.topaz.Internal.binxml {
    public abstract class Deserializer {
        public abstract sbyte[] readBytes();
        public abstract int readInt();
        public abstract void skipSentinel(int expected);
        protected Deserializer() {
        }
        /// <summary>
        /// The string's byte length comes from readBytes, and the bytes are decoded as UTF-8.
        /// </summary>
        public virtual string readString() {
            sbyte[] bytes = readBytes();
            return System.Text.Encoding.UTF8.GetString((byte[])(object)bytes, 0, bytes.Length);
        }
        /// <summary>
        /// Vector layout: sentinel byte 118, count, flags, a bias only when flag bit 0 is set, then
        /// count ints. Flag bits 1-3 give the number of prefix-sum passes, 0 to 7. Example: flags 3
        /// means a bias is present and there is 1 pass. Values [5,6,7] with bias 5 become [0,1,2],
        /// then [0,1,3].
        /// </summary>
        public int[] readVector() {
            skipSentinel(118);
            int count = readInt();
            int flags = readInt();
            int passes = (flags >> 1) & 7;
            int bias = 0;
            if ((flags & 1) != 0) {
                bias = readInt();
            }
            // The count is checked only after the flags and bias have been consumed, so a negative
            // count throws with those bytes already read.
            if (count < 0) {
                throw new com.amazon.topaz.exception.TopazException("Invalid vector length " + count);
            }
            System.Collections.Generic.List<int> read = new System.Collections.Generic.List<int>();
            for (int i = 0; i < count; i++) {
                read.Add(readInt());
            }
            int[] values = read.ToArray();
            if (bias != 0) {
                for (int i = 0; i < count; i++) {
                    values[i] -= bias;
                }
            }
            // Each pass replaces every value with the running sum up to it, undoing one level of
            // delta coding.
            for (int pass = 0; pass < passes; pass++) {
                for (int j = 1; j < count; j++) {
                    values[j] += values[j - 1];
                }
            }
            return values;
        }
        /// <summary>
        /// One shared instance of each is created and reused for every end-of-file throw.
        /// </summary>
        protected internal static readonly com.amazon.topaz.exception.EndOfFileException readBytesEOF = new com.amazon.topaz.exception.EndOfFileException("readBytes");
        protected internal static readonly com.amazon.topaz.exception.EndOfFileException readIntEOF = new com.amazon.topaz.exception.EndOfFileException("readInt");
    }
}
