/*
 * Reads length-prefixed values from an in-memory byte array through one cursor that every read
 * advances. Integers use a variable-length encoding; byte arrays and strings are an integer length
 * followed by that many bytes.
 */
using System;
using System.Text;
using com.amazon.topaz.exception;

namespace com.amazon.topaz.Internal.binxml {

	public class ByteArrayDeserializer : Deserializer {

		private readonly sbyte[] bytes;

		private int index;

		public ByteArrayDeserializer(sbyte[] bytes) {
			this.bytes = bytes;
			this.index = 0;
		}

		public int getIndex() {
			return index;
		}

		public override sbyte[] readBytes() {
			int length = readInt();

			// The length is checked against the bytes left after the prefix, so a bad length fails
			// before any copy.
			if (length < 0 || bytes.Length - index < length) {
				throw readBytesEOF;
			}

			sbyte[] b = new sbyte[length];

			Buffer.BlockCopy(bytes, index, b, 0, b.Length);

			index += b.Length;

			return b;
		}

		public override int readInt() {
			int rv = 0;
			int b;

			try {
				sbyte[] buffer = bytes;

				b = buffer[index++];

				// A leading 0xFF byte marks a negative value, so bytes FF 05 read as -5.
				bool negative = b == -1;
				if (negative) {
					b = buffer[index++];
				}

				rv = (b & 0x7f);
				// Seven bits are taken per byte, most significant group first, for as long as the
				// high bit is set: 81 05 gives (1 << 7) | 5 = 133.
				for (; (b & 0x80) != 0;) {
					b = buffer[index++];
					rv = (rv << 7) | (b & 0x7f);
				}

				if (negative) {
					rv = -rv;
				}
			} catch (IndexOutOfRangeException) {
				throw readIntEOF;
			}

			return rv;
		}

		public override string readString() {
			int length = readInt();

			if (length < 0 || bytes.Length - index < length) {
				throw readBytesEOF;
			}

			string j = Encoding.UTF8.GetString((byte[]) (object) bytes, index, length);

			index += length;

			return j;
		}

		public void resetAt(int n) {
			if (bytes.Length < n) {
				throw readBytesEOF;
			}

			index = n;
		}

		public void skip(int n) {
			if (bytes.Length - index < n) {
				throw readBytesEOF;
			}

			index += n;
		}

		public override void skipSentinel(int expected) {
			int b = 0xff & bytes[index++];

			if (b != expected) {
				throw new BinXMLSentinelException
				    ("Expected sbyte " + expected + " but read " + b);
			}
		}
	}
}
