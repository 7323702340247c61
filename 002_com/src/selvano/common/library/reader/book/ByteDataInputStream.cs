/*
 * Reads and writes primitive values and strings over one caller-supplied sbyte array, using a
 * cursor p that sequential reads and writes advance by the bytes they handle. Multi-byte integers
 * follow the byte order chosen at construction, and each write lays out bytes the way its matching
 * read expects, so values round-trip. The static helpers and the index-taking string readers work
 * at an explicit offset and leave the cursor alone. Strings are decoded through UnicodeUtils by
 * code page: 1252 is Windows-1252 and 65001 is UTF-8.
 */
using System;
using System.IO;
using com.amazon.winphone.util;
using com.selvano.common.log;
using com.selvano.common.parser;
namespace com.selvano.common.library.reader.book
{
	public class ByteDataInputStream
	{
		private readonly sbyte[] byteBuffer;

		/// <summary>
		/// Fixed at construction; the static readShort overload ignores it and always reads
		/// little-endian.
		/// </summary>
		private bool isBigEndian;

		/// <summary>
		/// Next byte to read or write. setPosition and readVoid move it without any bounds check,
		/// so getAvailableLength can become negative.
		/// </summary>
		private int p;

		public ByteDataInputStream(sbyte[] inBuffer, bool isBigEndian_0)
		{
			this.byteBuffer = inBuffer;
			this.isBigEndian = isBigEndian_0;
		}

		public int getAvailableLength()
		{
			return this.byteBuffer.Length - this.p;
		}

		public sbyte getByte(int index)
		{
			return this.byteBuffer[index];
		}

		/// <summary>
		/// Returns the backing array itself, so writes made through this stream are visible in it.
		/// </summary>
		public sbyte[] getData()
		{
			return this.byteBuffer;
		}

		public int getPosition()
		{
			return this.p;
		}

		public bool readBoolean()
		{
			// No bounds check: reading past the end throws IndexOutOfRangeException from the
			// array. Any nonzero byte is true.
			var s = this.byteBuffer;
			int a;
			return s[a = this.p++] != 0;
		}

		public sbyte readByte()
		{
			if (this.p + 1 > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before reading one sbyte");
			}
			var s = this.byteBuffer;
			int a;
			return s[a = this.p++];
		}

		public sbyte[] readBytes(int length)
		{
			// A negative length means the rest of the buffer: with 10 bytes and p at 4, it copies
			// 6.
			if (length < 0) {
				length = this.byteBuffer.Length - this.p;
			}
			var r = new sbyte[length];
			// Buffer.BlockCopy throws before p moves if length runs past the end.
			Buffer.BlockCopy(this.byteBuffer, this.p, r, 0, length);
			this.p += length;
			return r;
		}

		/// <summary>
		/// Decodes at an absolute index without moving p, as readUTF8String and readWesternString
		/// also do.
		/// </summary>
		public string readFromEncoding(int index, int size, int encoding)
		{
			return UnicodeUtils.stringFromEncoding(this.byteBuffer, index, size, encoding);
		}

		public int readInt()
		{
			if (this.p + 4 > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before reading 4 bytes");
			}
			int result;
			// Every byte except the most significant is masked with 255 so its sign does not
			// spread. Bytes 00 00 01 02 give 258 big-endian and 33619968 little-endian.
			if (this.isBigEndian) {
				result = this.byteBuffer[this.p++] << 24;
				result += (this.byteBuffer[this.p++] & 255) << 16;
				result += (this.byteBuffer[this.p++] & 255) << 8;
				result += this.byteBuffer[this.p++] & 255;
				return result;
			}
			result = this.byteBuffer[this.p++] & 255;
			result += (this.byteBuffer[this.p++] & 255) << 8;
			result += (this.byteBuffer[this.p++] & 255) << 16;
			result += this.byteBuffer[this.p++] << 24;
			return result;
		}

		public static int readInt(sbyte[] src, int index, bool bigEndian)
		{
			Log.log(Log.ERROR, index + 4 > src.Length, "ERROR !");
			// A source that is too short gives -1 instead of an exception.
			if (index + 4 > src.Length) {
				return - 1;
			}
			if (bigEndian) {
				return (src[index++] << 24) + ((src[index++] & 255) << 16) + ((src[index++] & 255) << 8) + (src[index++] & 255);
			}
			return (src[index++] & 255) + ((src[index++] & 255) << 8) + ((src[index++] & 255) << 16) + (src[index++] << 24);
		}

		public long readLong()
		{
			if (this.p + 8 > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before reading 8 bytes");
			}
			long result;
			if (this.isBigEndian) {
				// The 255L masks widen each byte to long before shifting, so shifts of 32 and more
				// keep their bits; only the top byte keeps its sign.
				result = (long)this.byteBuffer[this.p++] << 56;
				result += (this.byteBuffer[this.p++] & 255L) << 48;
				result += (this.byteBuffer[this.p++] & 255L) << 40;
				result += (this.byteBuffer[this.p++] & 255L) << 32;
				result += (this.byteBuffer[this.p++] & 255L) << 24;
				result += (this.byteBuffer[this.p++] & 255L) << 16;
				result += (this.byteBuffer[this.p++] & 255L) << 8;
				result += this.byteBuffer[this.p++] & 255L;
				return result;
			}
			result = this.byteBuffer[this.p++] & 255L;
			result += (this.byteBuffer[this.p++] & 255L) << 8;
			result += (this.byteBuffer[this.p++] & 255L) << 16;
			result += (this.byteBuffer[this.p++] & 255L) << 24;
			result += (this.byteBuffer[this.p++] & 255L) << 32;
			result += (this.byteBuffer[this.p++] & 255L) << 40;
			result += (this.byteBuffer[this.p++] & 255L) << 48;
			result += (long)this.byteBuffer[this.p++] << 56;
			return result;
		}

		public short readShort()
		{
			if (this.p + 2 > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before reading two bytes");
			}
			if (this.isBigEndian) {
				int high = this.byteBuffer[this.p++] << 8;
				// Big-endian bytes FF FE: high is -256, plus 254 gives -2.
				return (short)(high + (this.byteBuffer[this.p++] & 255));
			}
			int low = this.byteBuffer[this.p++] & 255;
			return (short)(low + (this.byteBuffer[this.p++] << 8));
		}

		public static int readShort(sbyte[] data, int offset)
		{
			// Always little-endian and not checked against the array length: bytes 34 12 give 4660
			// (0x1234).
			return (data[offset] & 255) + (data[offset + 1] << 8);
		}

		/// <summary>
		/// Reads 7 bits per byte, most significant group first. A byte with its top bit set ends
		/// the number and contributes its low 7 bits, so bytes 01 85 give 1 &lt;&lt; 7 | 5 = 133.
		/// The loop handles at most 8 groups.
		/// </summary>
		public int readStopEncodedInt()
		{
			int i = 0;
			int maxIterations = 8;
			int b = (int)this.readByte();
			int j = 0;
			while (j < maxIterations) {
				if ((b & 128) == 0) {
					i = i << 7 | b;
					b = (int)this.readByte();
					j++;
				} else {
					// readByte returns a signed value, so a final byte such as 0x85 arrives as
					// -123; the & 128 and & 127 tests still see its bits.
					i = i << 7 | b & 127;
					j++;
					break;
				}
			}
			return i;
		}

		public string readString(int maxSize)
		{
			if (this.p + maxSize > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before reading " + maxSize + " bytes");
			}
			// The whole fixed-width field is skipped even when the string ends earlier at a zero
			// byte.
			this.p += maxSize;
			return ByteDataInputStream.readString(this.byteBuffer, this.p - maxSize, maxSize);
		}

		public static string readString(sbyte[] data, int offset, int maxSize)
		{
			// A negative maxSize sets the scan limit to the array length.
			if (maxSize < 0) {
				maxSize = data.Length;
			}
			int i = offset;
			// Stops at the first zero byte or after maxSize bytes.
			while (((int)data[i]) != 0 && i < offset + maxSize) {
				i++;
			}
			try {
				return UnicodeUtils.stringFromEncoding(data, offset, i, 1252);
			} catch (Exception) {
				// If decoding as Windows-1252 throws, EncodingConversion.bytesToString is used
				// instead.
				Log.log(Log.ERROR, "exception");
				return EncodingConversion.bytesToString(data, offset, i);
			}
		}

		public string readStringUTF16BE(int size)
		{
			// size counts bytes; p moves only after decoding at the old position.
			var str = this.readStringUTF16BE(this.p, size);
			this.p += size;
			return str;
		}

		public string readStringUTF16BE(int offset, int size)
		{
			Log.log(Log.ERROR, offset + size > this.byteBuffer.Length, "this input stream reaches the end before reading UTF16 string");
			return UnicodeUtils.stringFromEncoding(this.byteBuffer, offset, size, 65002);
		}

		public string readUTF8String(int index, int size)
		{
			return UnicodeUtils.stringFromEncoding(this.byteBuffer, index, size, 65001);
		}

		public void readVoid(int size)
		{
			this.p += size;
		}

		public string readWesternString(int index, int size)
		{
			return UnicodeUtils.stringFromEncoding(this.byteBuffer, index, size, 1252);
		}

		public void setPosition(int pos)
		{
			this.p = pos;
		}

		public void writeBoolean(bool value_ren)
		{
			if (value_ren) {
				// No bounds check, unlike the other writers; true is stored as 1.
				this.byteBuffer[this.p] = 1;
			} else {
				this.byteBuffer[this.p] = 0;
			}
			this.p++;
		}

		public void writeBytes(sbyte[] bytes)
		{
			// Checked before copying, so a failed write leaves p and the buffer unchanged.
			if (this.p + bytes.Length > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before writing " + bytes.Length + " bytes");
			}
			Buffer.BlockCopy(bytes, 0, this.byteBuffer, this.p, bytes.Length);
			this.p += bytes.Length;
		}

		public void writeInt(int value)
		{
			if (this.p + 4 > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before writing 4 bytes");
			}
			int a;
			int b;
			int c;
			int d;
			// The unchecked casts keep the low 8 bits of each shifted value. Big-endian 258 is
			// written as 00 00 01 02, the bytes readInt turns back into 258.
			if (this.isBigEndian) {
				var s = this.byteBuffer;
				s[a = this.p++] = unchecked((sbyte)(value >> 24));
				var t = this.byteBuffer;
				t[b = this.p++] = unchecked((sbyte)(value >> 16 & 255));
				var u = this.byteBuffer;
				u[c = this.p++] = unchecked((sbyte)(value >> 8 & 255));
				var v = this.byteBuffer;
				v[d = this.p++] = unchecked((sbyte)(value & 255));
				return;
			}
			var w = this.byteBuffer;
			w[a = this.p++] = unchecked((sbyte)(value & 255));
			var x = this.byteBuffer;
			x[b = this.p++] = unchecked((sbyte)(value >> 8 & 255));
			var y = this.byteBuffer;
			y[c = this.p++] = unchecked((sbyte)(value >> 16 & 255));
			var z = this.byteBuffer;
			z[d = this.p++] = unchecked((sbyte)(value >> 24));
		}

		public static void writeInt(sbyte[] src, int index, bool bigEndian, int value_ren)
		{
			Log.log(Log.ERROR, index + 4 > src.Length, "ERROR !");
			// Returns without writing when fewer than 4 bytes remain at index.
			if (index + 4 > src.Length) {
				return;
			}
			if (bigEndian) {
				src[index++] = unchecked((sbyte)(value_ren >> 24));
				src[index++] = unchecked((sbyte)(value_ren >> 16 & 255));
				src[index++] = unchecked((sbyte)(value_ren >> 8 & 255));
				src[index++] = unchecked((sbyte)(value_ren & 255));
				return;
			}
			src[index++] = unchecked((sbyte)(value_ren & 255));
			src[index++] = unchecked((sbyte)(value_ren >> 8 & 255));
			src[index++] = unchecked((sbyte)(value_ren >> 16 & 255));
			src[index++] = unchecked((sbyte)(value_ren >> 24));
		}

		public void writeLong(long value)
		{
			if (this.p + 8 > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before writing 8 bytes");
			}
			int a;
			int b;
			int c;
			int d;
			int e;
			int g;
			int h;
			int i;
			// Uses the same byte layout as readLong, so a value written here reads back unchanged
			// with the same byte order.
			if (this.isBigEndian) {
				var t = this.byteBuffer;
				t[a = this.p++] = unchecked((sbyte)(value >> 56));
				var u = this.byteBuffer;
				u[b = this.p++] = unchecked((sbyte)(value >> 48 & 255L));
				var v = this.byteBuffer;
				v[c = this.p++] = unchecked((sbyte)(value >> 40 & 255L));
				var w = this.byteBuffer;
				w[d = this.p++] = unchecked((sbyte)(value >> 32 & 255L));
				var x = this.byteBuffer;
				x[e = this.p++] = unchecked((sbyte)(value >> 24 & 255L));
				var y = this.byteBuffer;
				y[g = this.p++] = unchecked((sbyte)(value >> 16 & 255L));
				var z = this.byteBuffer;
				z[h = this.p++] = unchecked((sbyte)(value >> 8 & 255L));
				var aa = this.byteBuffer;
				aa[i = this.p++] = unchecked((sbyte)(value & 255L));
				return;
			}
			var ab = this.byteBuffer;
			ab[a = this.p++] = unchecked((sbyte)(value & 255L));
			var ad = this.byteBuffer;
			ad[b = this.p++] = unchecked((sbyte)(value >> 8 & 255L));
			var ac = this.byteBuffer;
			ac[c = this.p++] = unchecked((sbyte)(value >> 16 & 255L));
			var ch = this.byteBuffer;
			ch[d = this.p++] = unchecked((sbyte)(value >> 24 & 255L));
			var cg = this.byteBuffer;
			cg[e = this.p++] = unchecked((sbyte)(value >> 32 & 255L));
			var cl = this.byteBuffer;
			cl[g = this.p++] = unchecked((sbyte)(value >> 40 & 255L));
			var ck = this.byteBuffer;
			ck[h = this.p++] = unchecked((sbyte)(value >> 48 & 255L));
			var cj = this.byteBuffer;
			cj[i = this.p++] = unchecked((sbyte)(value >> 56));
		}

		public void writeShort(short value)
		{
			if (this.p + 2 > this.byteBuffer.Length) {
				throw new EndOfStreamException("this input stream reaches the end before writing 2 bytes");
			}
			int a;
			int b;
			// Only the low 16 bits are written: high byte first when big-endian, low byte first
			// otherwise.
			if (this.isBigEndian) {
				var d = this.byteBuffer;
				d[a = this.p++] = unchecked((sbyte)(value >> 8 & 255));
				var e = this.byteBuffer;
				e[b = this.p++] = unchecked((sbyte)(value & 255));
				return;
			}
			var f = this.byteBuffer;
			f[a = this.p++] = unchecked((sbyte)(value & 255));
			var g = this.byteBuffer;
			g[b = this.p++] = unchecked((sbyte)(value >> 8 & 255));
		}
	}
}
