/*
 * Adapts a .NET Stream to the IDataOutputStream interface and turns I/O failures into return
 * values. close reports failure as false, write reports it as 0 bytes written, and abort swallows
 * it; initialize has nothing to prepare and always succeeds.
 */
using System;
using System.IO;

using com.selvano.common.log;


namespace com.amazon.foundation.Internal
{
	public class RawFileOutputStream : IDataOutputStream
	{
		Stream stream;

		public RawFileOutputStream(Stream stream)
		{
			this.stream = stream;
		}

		/**
		 * @see com.amazon.foundation.Internal.IDataOutputStream#abort()
		 */
		public void abort()
		{
			try
			{
				stream.Close();
			}
			catch (IOException exception)
			{
				/* Ignore exception */
			}
		}

		/**
		 * @see com.amazon.foundation.Internal.IDataOutputStream#close()
		 */
		public bool close()
		{
			bool status = true;
			try
			{
				// Flushing before Close pushes any buffered bytes to the underlying stream while
				// an IOException can still be turned into a false status.
				stream.Flush();
				stream.Close();
			}
			catch (IOException exception)
			{
				status = false;
			}
			
			return status;
		}

		/**
		 * @see com.amazon.foundation.Internal.IDataOutputStream#initialize()
		 */
		public bool initialize()
		{
			return true;
		}

		/**
		 * @see com.amazon.foundation.Internal.IDataOutputStream#write(byte[])
		 */
		public int write(sbyte[] buf)
		{
			return write(buf, 0, buf.Length);
		}

		/**
		 * @see com.amazon.foundation.Internal.IDataOutputStream#write(byte[], int, int)
		 */
		public int write(sbyte[] buf, int offset, int len)
		{
			try
			{
				// The cast relies on the runtime letting an sbyte[] be viewed as a byte[], so the
				// signed buffer is passed to Stream.Write without conversion.
				stream.Write((byte[])(Array)buf, offset, len);
				// A successful write reports the full requested length; a partial write is not
				// tracked.
				return len;
			}
			catch (IOException exception)
			{
				Log.log(Log.ERROR, "Error writing the to the Stream: "+ exception);
				return 0;
			}
		}
	}
}
