/*
 * Deserializer over a System.IO.Stream. An int is written as big-endian 7-bit groups, with a
 * leading 255 byte marking a negative value. A byte array is a length int followed by that many
 * bytes. A sentinel is one byte that must match.
 */
namespace com.amazon.topaz.Internal.binxml {
    public class InputStreamDeserializer : Deserializer {
        private readonly System.IO.Stream input;
        public InputStreamDeserializer(System.IO.Stream input) {
            this.input = input;
        }
        /// <summary>
        /// A negative length is treated as end of file. A seekable stream is checked against the
        /// bytes remaining before anything is allocated. A non-seekable stream is read in chunks of
        /// at most 8192 bytes until the length is reached, and a read returning 0 throws. A length
        /// of 0 returns an empty array on either path.
        /// </summary>
        public override sbyte[] readBytes() {
            int length = readInt();
            if (length < 0) {
                throw Deserializer.readBytesEOF;
            }
            if (input.CanSeek) {
                if (length > input.Length - input.Position) {
                    throw Deserializer.readBytesEOF;
                }
                sbyte[] buffer = new sbyte[length];
                if (input.Read((byte[])(object)buffer, 0, buffer.Length) < length) {
                    throw Deserializer.readBytesEOF;
                }
                return buffer;
            }
            System.IO.MemoryStream collected = new System.IO.MemoryStream();
            byte[] chunk = new byte[System.Math.Min(length, 8192)];
            int remaining = length;
            while (remaining > 0) {
                int n = input.Read(chunk, 0, System.Math.Min(remaining, chunk.Length));
                if (n <= 0) {
                    throw Deserializer.readBytesEOF;
                }
                collected.Write(chunk, 0, n);
                remaining -= n;
            }
            return (sbyte[])(object)collected.ToArray();
        }
        /// <summary>
        /// Each byte adds its low 7 bits, and a set high bit means another byte follows, with
        /// earlier bytes more significant. Example: 0x81 0x05 gives (1&lt;&lt;7)|5 = 133, and 0xFF
        /// 0x03 gives -3. A first byte of 255 is always read as the sign marker, never as a value.
        /// A -1 from ReadByte at any point throws readIntEOF.
        /// </summary>
        public override int readInt() {
            int value = input.ReadByte();
            bool negative = value == 255;
            if (negative) {
                value = input.ReadByte();
            }
            if (value < 0) {
                throw Deserializer.readIntEOF;
            }
            int result = value & 127;
            while ((value & 128) != 0) {
                value = input.ReadByte();
                if (value < 0) {
                    throw Deserializer.readIntEOF;
                }
                result = (result << 7) | (value & 127);
            }
            if (negative) {
                result = -result;
            }
            return result;
        }
        /// <summary>
        /// Reads exactly one byte. A mismatch, including -1 at end of stream, throws
        /// BinXMLSentinelException with both values in the message.
        /// </summary>
        public sealed override void skipSentinel(int expected) {
            int actual = input.ReadByte();
            if (actual != expected) {
                throw new com.amazon.topaz.exception.BinXMLSentinelException("Expected sbyte " + expected + " but read " + actual);
            }
        }
    }
}
