using System;
using System.IO;
using System.Runtime.CompilerServices;
using com.amazon.kcp.performance;
using com.selvano.common.log;

namespace com.amazon.system.io.Internal
{
	/// <summary>
	/// Forward-reading file stream that tracks its position as markedPosition plus
	/// positionFromMark, so that mark/reset and absolute seeks work.
	/// </summary>
	public class FileInputStream : IFileInputStream
	{
        private bool alreadyDisposed;
		private IFileConnection connection;
		private System.IO.Stream inputStream;
		private long markedPosition;
		private long positionFromMark;

		public FileInputStream(IFileConnection connection)
		{
			this.connection = connection;
			inputStream = connection.openInputStream();
			positionFromMark = 0;
			markedPosition = 0;
		}

		public int available()
		{
            throwIfDisposed();

			// Always 0; callers should not take it as end of stream.
			return 0;			// at this level, we think that more data is as available as it can get
								// since we're just dealing with raw file data
								// buffering comes into play at a higher layer
		}

		protected override void Dispose (bool disposing)
		{
            // Set before the release steps, so every later call throws even if closing fails.
            alreadyDisposed = true;
			if (disposing)
			{
				try
				{
					positionFromMark = 0;
					markedPosition = 0;
					if (inputStream != null)
					{
						inputStream.Close();
						inputStream = null;
					}
				}
				finally
				{
					if (connection != null)
					{
						try
						{
							connection.close();
							connection = null;
						}
						catch (Exception e)
						{
							Log.log(Log.TAG_CRITICALERROR, "FileInputStream.close() File connection error", e);
						}
					}
				}
			}

			base.Dispose(disposing);
		}

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
		public void mark(int readlimit)
		{
            throwIfDisposed();

			// Mark() sets a position.  If a RESET is done before another
			// mark point is set, then the position will be restored to the original
			// position (i.e. the spot just before the first mark() call.)
			//
			// If future mark() calls are made, then they also can be restored
			// to the position before the call to mark() by calling reset().  This is
			// because future mark() calls are cumulative from the initial one.
			//
			markedPosition += positionFromMark;
			positionFromMark = 0;
		}

		public bool markSupported()
		{
            throwIfDisposed();

            return true;
		}

		public int Read(byte[] b)
		{
            throwIfDisposed();

			return Read(b, 0, b.Length);
		}

		public override int Read(byte[] b, int off, int len)
		{
            throwIfDisposed();

			int read;
			read = inputStream.Read(b, off, len);

			if (read > 0)
			{
				positionFromMark += read;
				KCPPerfCounters.DISK_READ_BYTES.increment(read);
			}
		    // The underlying stream signals end with 0, which is mapped to -1 here.
		    if (read == 0)
		    {
		        return -1;
		    }
		    return read;
		}

		public override int ReadByte()
		{
            throwIfDisposed();

			int ret = inputStream.ReadByte();
			// Incremented even at end of stream, so Position can run one past the end after a -1
			// read.
			positionFromMark++;
			if (ret != -1)
			{
				KCPPerfCounters.DISK_READ_BYTES.increment();
			}
			return ret;
		}

        [MethodImpl(MethodImplOptions.Synchronized)]
		public void reset()
		{
            throwIfDisposed();

			// Seeks to an absolute offset, which assumes the inner stream position matches
			// markedPosition + positionFromMark.
			inputStream.Seek(markedPosition, SeekOrigin.Begin);
			positionFromMark = 0;
		}

		/**
		 * Resets the read point to the passed in position.  This difference from reset
		 * is that it does not look to a marked position.  It is designed for
		 * random access due to an absolute file offset set.
		 * 
		 * @param n the absolute file offset to seek
		 */
		public override void resetAndSkip(long n)
		{
            throwIfDisposed();

			// n is compared against positionFromMark and stored there, so it works as an absolute
			// offset only while the mark is 0.
			if (n != positionFromMark)
			{
				// Going backward first rewinds to the mark, which leaves positionFromMark at 0 so
				// the relative seek below moves forward from the mark.
				if (n < positionFromMark)
				{
					reset();
				}
				inputStream.Seek(n - positionFromMark, SeekOrigin.Current);
				positionFromMark = n;
			}
		}

	    public override long Seek(long offset, SeekOrigin origin)
	    {
            throw new NotSupportedException();
	    }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

	    public override long size()
		{
            throwIfDisposed();
            
            return connection.fileSize();
		}

		public long skip(long n)
		{
            throwIfDisposed();

			// The real distance comes from the stream, so a skip that is clamped is still counted
			// correctly.
			var position = inputStream.Position;
			var skippedBytes = inputStream.Seek(n, SeekOrigin.Current) - position;
			positionFromMark += skippedBytes;
			return skippedBytes;
		}

        private void throwIfDisposed()
        {
            if (alreadyDisposed)
            {
                throw new ObjectDisposedException("FileInputStream");
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead
        {
            get { throw new NotSupportedException(); }
        }

	    public override bool CanSeek
	    {
            get { throw new NotSupportedException(); }
	    }

        public override bool CanWrite
        {
            get { throw new NotSupportedException(); }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
	    {
	        get
	        {
                throwIfDisposed();
		        // Absolute offset, made up of the mark plus the progress since the mark.
		        return positionFromMark + markedPosition;
	        }
	        set
	        {
                throwIfDisposed();
                inputStream.Seek(value, SeekOrigin.Begin);
                // Keeps the mark and stores the new position relative to it.
                positionFromMark = value - markedPosition;
	        }
	    }
	}
}
