using System;
using System.IO;
using System.Text;

namespace com.amazon.winphone.util
{
    /// <summary>
    /// Writes big-endian primitives to a stream, the counterpart of DataInputStream. Closing or
    /// disposing it closes the underlying stream.
    /// </summary>
    public sealed class DataOutputStream : IDisposable
    {
        private readonly byte[] buffer = new byte[8];
        private bool disposed = false;
        private Stream outputStream;

        public DataOutputStream(Stream output)
        {
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }
            outputStream = output;
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!disposed)
            {
                try
                {
                    outputStream.Flush();
                }
                finally
                {
                    outputStream.Dispose();
                    outputStream = null;
                    disposed = true;
                }
            }
        }

        public void flush()
        {
            throwIfDisposed();
            outputStream.Flush();
        }

        private void throwIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("DataOutputStream");
            }
        }

        public void write(sbyte[] data)
        {
            write(data, 0, data.Length);
        }

        public void write(sbyte[] data, int offset, int length)
        {
            throwIfDisposed();
            outputStream.Write((byte[])(object)data, offset, length);
        }

        public void writeBoolean(bool value)
        {
            writeByte(value ? 1 : 0);
        }

        /// <summary>
        /// Only the low 8 bits of value are written.
        /// </summary>
        public void writeByte(int value)
        {
            throwIfDisposed();
            outputStream.WriteByte((byte)value);
        }

        /// <summary>
        /// The bytes as they are, with no length.
        /// </summary>
        public void writeBytes(sbyte[] data)
        {
            write(data, 0, data.Length);
        }

        /// <summary>
        /// The UTF-16 code unit, 2 bytes.
        /// </summary>
        public void writeChar(int value)
        {
            writeBigEndian(value, 2);
        }

        public void writeChars(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                writeChar(value[i]);
            }
        }

        public void writeInt(int value)
        {
            writeBigEndian(value, 4);
        }

        public void writeLong(long value)
        {
            writeBigEndian(value, 8);
        }

        /// <summary>
        /// Only the low 16 bits of value are written.
        /// </summary>
        public void writeShort(int value)
        {
            writeBigEndian(value, 2);
        }

        /// <summary>
        /// A 2-byte length, then the UTF-8 bytes of the string; DataInputStream.readUTF reads it
        /// back. More than 65535 bytes cannot be written.
        /// </summary>
        public void writeUTF(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length > 65535)
            {
                throw new IOException("encoded string too long: " + bytes.Length + " bytes");
            }
            writeShort(bytes.Length);
            throwIfDisposed();
            outputStream.Write(bytes, 0, bytes.Length);
        }

        private void writeBigEndian(long value, int byteCount)
        {
            throwIfDisposed();
            for (int i = byteCount - 1; i >= 0; i--)
            {
                buffer[i] = (byte)value;
                value >>= 8;
            }
            outputStream.Write(buffer, 0, byteCount);
        }
    }
}
