/*
 * Reads big-endian binary values from a wrapped Stream. Fixed-width integers go through
 * readSignedData, which fills a shared 8-byte buffer and sign-extends the result in
 * decodeTheBuffer. Byte reads return -1 at end of stream, and readFully and readUTF are built on
 * them. Exceptions from the stream other than IOException are rethrown as IOException. Disposing
 * closes the underlying stream, after which the integer reads throw ObjectDisposedException.
 */
using System;
using System.IO;
using System.Text;

namespace com.amazon.winphone.util
{
    public sealed class DataInputStream : IDisposable
    {
        /// <summary>
        /// Parameterless body run by readFromStream, so that every stream call inside it gets the
        /// same exception translation.
        /// </summary>
        private delegate void StreamWriterDelegate();
        
        /// <summary>
        /// Scratch space reused by every readSignedData call; eight bytes holds the widest value, a
        /// long.
        /// </summary>
        private sbyte[] byteBuffer = new sbyte[8];
        private long bytesRead;

        private bool disposed = false;
        private Stream inputStream;

        public DataInputStream(Stream input)
        {
            inputStream = input;
        }

        public int available()
        {
            // Only a seekable stream can report how many bytes remain; any other stream reports 0,
            // which does not mean the data has ended.
            if (inputStream.CanSeek)
            {
                return (int)(inputStream.Length - inputStream.Position);            
            }
            else
            {
                return 0;
            }
        }

        public void Close()
        {
            Dispose();
        }

        private long decodeTheBuffer(sbyte[] buffer, int byteCount)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("DataInputStream");
            }
            if (byteCount > 8 || byteCount < 0 || buffer == null)
            {
                throw new ArgumentOutOfRangeException("DataInputStream");
            }

            long value = 0L;
            for (int i = 0; i < byteCount; i++)
            {
                // Bytes are folded in most significant first, so 0x01 then 0x02 yields 0x0102.
                value = value << 8;
                value = value | ((byte)buffer[i]);
            }
            // Shifting left and then arithmetic-right by the unused bits sign-extends the value.
            // For 2 bytes 0xFF 0xFE, 0xFFFE is moved up 48 bits and back down, giving -2; with 8
            // bytes the shift is 0.
            int unusedBits = (8 - byteCount) * 8;
            value = value << unusedBits;
            return value >> unusedBits;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                if (inputStream != null)
                {
                    inputStream.Dispose();
                    inputStream = null;
                }
                disposed = true;
            }
        }

        public bool EndOfStream
        {
            get
            {
                return (inputStream.Length == inputStream.Position);
            }
        }

        /// <summary>
        /// Returns the next byte as 0 to 255, or -1 at end of stream.
        /// </summary>
        public int read()
        {
            try
            {
                return inputStream.ReadByte();
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new IOException("Error serializing data", exception);
            }
        }

        public int read(sbyte[] buffer)
        {
            return read(buffer, 0, buffer.Length);
        }

        public int read(sbyte[] buffer, int offset, int bytesToRead)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (offset < 0)
            {
                throw new IndexOutOfRangeException("offset is negative");
            }
            if (bytesToRead < 0)
            {
                throw new IndexOutOfRangeException("length is negative");
            }
            // Example: offset 3 and bytesToRead 5 need 8 slots, so a 7-element buffer is rejected.
            if ((bytesToRead + offset) > buffer.Length)
            {
                throw new IndexOutOfRangeException("buffer is too small");
            }
            int bytesRead = 0;

            if (bytesToRead > 0)
            {
                readFromStream(delegate()
                    {
                        // Casting through object lets the CLR treat the sbyte array as byte[], so
                        // the stream writes straight into the caller's buffer.
                        int count = this.inputStream.Read((byte[])(object)buffer, offset, bytesToRead);
                        bytesRead += count;
                        // A zero-byte read means end of stream and is reported as -1, which
                        // readFully and skipBytes treat as no more data.
                        if (count == 0)
                        {
                            bytesRead = -1;
                        }
                    }
                );
            }
            return bytesRead;
        }

        public bool readBoolean()
        {
            // Any nonzero byte is true; 0x80 sign-extends to -128 and still counts as true.
            return (readSignedData(1) != 0L);
        }

        /// <summary>
        /// An IOException passes through unchanged; any other exception is wrapped in an
        /// IOException that keeps the original as its inner exception.
        /// </summary>
        private static void readFromStream(StreamWriterDelegate function)
        {
            try
            {
                function();
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new IOException("Error serializing data", exception);
            }
        }

        public void readFully(sbyte[] buffer)
        {
            int total = 0;
            // Reads until the buffer is full; reaching end of stream first throws.
            while (total < buffer.Length)
            {
                int count = read(buffer, total, buffer.Length - total);
                if (count <= 0)
                {
                    throw new EndOfStreamException();
                }
                total += count;
            }
        }

        public int readInt()
        {
            return (int)readSignedData(4);
        }

        public long readLong()
        {
            return readSignedData(8);
        }

        public short readShort()
        {
            return (short)readSignedData(2);
        }

        private long readSignedData(int byteCount)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("DataInputStream");
            }
            
            // The loop keeps reading because Stream.Read may return fewer bytes than were asked
            // for.
            readFromStream(delegate()
                {
                    int total = 0;
                    while (total < byteCount)
                    {
                        int bytes = this.inputStream.Read((byte[])(object)byteBuffer, total, byteCount - total);
                        bytesRead += bytes;

                        // Reaching end of stream within a fixed-size value throws, so a caller never
                        // gets a partly filled value.
                        if (bytes <= 0)
                        {
                            throw new EndOfStreamException();
                        }
                        total += bytes;
                    }
                }
            );
            return decodeTheBuffer(byteBuffer, byteCount);
        }

        /// <summary>
        /// Return a .NET version of UTF-8
        /// </summary>
        /// <returns>A String representation</returns>
        public string readUTF()
        {
            // The 2-byte length is read as unsigned, so lengths up to 65535 are supported.
            int length = readShort() & 0xFFFF;
            // A zero length gives an empty buffer, so readFully reads nothing and the result is an
            // empty string.
            sbyte[] buffer = new sbyte[length];
            readFully(buffer);
            return System.Text.Encoding.UTF8.GetString((byte[])(object)buffer, 0, length);
        }

        /// <summary>
        /// Skips by reading one byte at a time. Returns how many bytes were skipped, which is fewer
        /// than n if the stream ends first and 0 when n is zero or negative.
        /// </summary>
        public int skipBytes(int n)
        {
            sbyte[] buffer = new sbyte[1];

            int i;
            for (i = 0; i < n; i++)
            {
                if (read(buffer, 0 /* offset */, 1 /* count */) <= 0)
                {
                    return i;
                }
            }

            return i;
        }
    }
 }
