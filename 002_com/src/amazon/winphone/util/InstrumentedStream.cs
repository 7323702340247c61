using com.selvano.common.filesystem;
using com.selvano.common.log;
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace com.amazon.winphone.util
{
    /// <summary>
    /// Class Instrumented Stream, hiding fileMetadata
    /// </summary>
    public sealed class InstrumentedStream : Stream
    {
        private Stream baseStream;
        private bool disposed;
        /// <summary>
        /// Holds the file's modification time; every successful write through this stream sets it
        /// to now.
        /// </summary>
        private FileMetadata metadata;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentedStream"/> class.
        /// </summary>
        private InstrumentedStream()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentedStream"/> class with a specified path, isolated storage, mode, access, and share.
        /// </summary>
        /// <param name="path">The path to the stream.</param>
        /// <param name="storage">The isolated storage file of the file.</param>
        /// <param name="mode">A value of File modes that determines how to open or create the file.</param>
        /// <param name="access">A value of File access that determines the types of operations that can be performed on the file.</param>
        /// <param name="share">A value of the File share enumeration that specifies the access other components will have to the file stream. </param>
        private InstrumentedStream(string path, IsolatedStorageFile storage, FileMode mode, FileAccess access, FileShare share)
        {
            // The file is opened before the metadata object is made, so a failed open creates no
            // metadata.
            this.baseStream = File.Open(path, mode, access, share);
            this.metadata = new FileMetadata(path);
        }

        /// <summary>
        /// Begins the asynchronous read
        /// </summary>
        /// <param name="buffer">The bufer to write data from.</param>
        /// <param name="offset">The byte offset in buffer at which to begin storing data from stream.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <param name="callback">An optional asynchronous callback, to be called when the read is complete.</param>
        /// <param name="state">A user-provided object that distinguishes this particular asynchronous read request from other requests.</param>
        /// <returns>An IAsyncResult that represents the asynchronous read, which could still be pending.</returns>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            this.ThrowIfDisposed();
            return this.baseStream.BeginRead(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// Begins an asynchronous write to a stream
        /// </summary>
        /// <param name="buffer">The buffer that contains the data to write to the file.</param>
        /// <param name="offset">The byte offset in buffer from which to begin writing.</param>
        /// <param name="count">The maximum number of bytes to write.</param>
        /// <param name="callback">An optional asynchronous callback, to be called when the write is complete.</param>
        /// <param name="state">A user-provided object that distinguishes this particular asynchronous write request from other requests.</param>
        /// <returns>An IAsyncResult that represents the asynchronous write, which could still be pending.</returns>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            this.ThrowIfDisposed();
            return this.baseStream.BeginWrite(buffer, offset, count, callback, state);
        }

        /// <summary>
        /// Create a new file.
        /// Does nothing if the file already exists.
        /// </summary>
        /// <param name="path">Path of the file to create</param>
        public static bool CreateFile(string path)
        {
            // Returns false if the file exists; otherwise it creates an empty file and closes it
            // at once.
            if (File.Exists(path)) { return false; }
            bool eval;
            using (File.Create(path))
            {
                eval = true;
            }
            return eval;
        }

        /// <summary>
        /// Deletes the specified path from the IsolatedStorage and deletes any embedded InstrumentFileMetadata.
        /// </summary>
        /// <param name="path">The complete path from the root on its mounted partition.</param>
        public static bool DeleteFile(string path)
        {
            // Deletes the metadata even when deleting the file failed. Returns true only if the
            // file existed and was deleted; a missing file returns false and leaves the metadata
            // untouched.
            return FileHelper.IsolatedStorageOperation<bool>.execute(delegate(IsolatedStorageFile storage)
            {
                try
                {
                    if (storage.FileExists(path))
                    {
                        bool success = false;
                        try
                        {
                            storage.DeleteFile(path);
                            success = true;
                        }
                        catch (IsolatedStorageException ex)
                        {
                            Log.log(LogLevel.FATAL, string.Format("InstrumentedStream.DeleteFile failed:\n{0}", ex.ToString()));
                        }
                        FileMetadata.DeleteMetadata(path);
                        return success;
                    }
                }
                catch (ArgumentException ex)
                {
                    Log.log(LogLevel.FATAL, string.Format("InstrumentedStream.DeleteFile failed:\n{0}", ex.ToString()));
                }
                return false;
            });
        }

        /// <summary>
        /// Releases the unmanaged resources used by the Stream and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases resources only once: the base stream first, then the metadata.
            if (!this.disposed)
            {
                this.disposed = true;
                if (disposing)
                {
                    if (this.baseStream != null)
                    {
                        this.baseStream.Dispose();
                        this.baseStream = null;
                    }
                    if (this.metadata != null)
                    {
                        this.metadata.Dispose();
                        this.metadata = null;
                    }
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Waits for the pending asynchronous read to complete.
        /// </summary>
        /// <param name="asyncResult">The pending asynchronous request.</param>
        /// <returns>The number of bytes read from the stream.</returns>
        public override int EndRead(IAsyncResult asyncResult)
        {
            this.ThrowIfDisposed();
            return this.baseStream.EndRead(asyncResult);
        }

        /// <summary>
        /// Checks all the bytes have been written to the stream
        /// </summary>
        /// <param name="asyncResult">The pending asynchronous request.</param>
        public override void EndWrite(IAsyncResult asyncResult)
        {
            this.ThrowIfDisposed();
            this.baseStream.EndWrite(asyncResult);
            // The time is updated only after the write completes; a write that throws leaves it
            // unchanged.
            this.metadata.SetModifiedTimeToNow();
        }

        /// <summary>
        /// Clears all buffers for this stream and causes any buffered data to be written to the underlying file.
        /// </summary>
        public override void Flush()
        {
            this.ThrowIfDisposed();
            this.baseStream.Flush();
        }

        /// <summary>
        /// Initializes a new instance of the InstrumentedStream class with the specified path, creation mode, read/write permission, and sharing permission.
        /// </summary>
        /// <param name="path">The path to the stream.</param>
        /// <param name="mode">A value of File modes that determines how to open or create the file.</param>
        /// <param name="access">A value of File access that determines the types of operations that can be performed on the file.</param>
        /// <param name="share">A value of the File share enumeration that specifies the access other components will have to the file stream. </param>
        /// <returns>An instrumented stream.</returns>
        public static InstrumentedStream OpenFile(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // If the constructor throws, stream is still null, so nothing is disposed; the
            // exception is logged and rethrown.
            InstrumentedStream stream = null;
            try
            {
                stream = new InstrumentedStream(path, null, mode, access, share);
            }
            catch (Exception ex)
            {
                Log.log(LogLevel.FATAL, string.Format("InstrumentedStream.OpenFile failed:\n{0}", ex.ToString()));
                if (stream != null)
                {
                    stream.Dispose();
                }
                throw;
            }
            return stream;
        }

        /// <summary>
        /// Reads a block of bytes from the stream and writes the data to a buffer.
        /// </summary>
        /// <param name="buffer">A byte array.</param>
        /// <param name="offset">The byte offset in buffer at which to begin writing.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <returns>The number of bytes read from the stream. A return value of 0 (zero) indicates that the end of the stream has been reached</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            this.ThrowIfDisposed();
            return this.baseStream.Read(buffer, offset, count);
        }

        /// <summary>
        /// Reads a byte from the stream and advances the position within the stream by one byte, or returns -1 if at the end of the stream.
        /// </summary>
        /// <returns>The unsigned byte cast to an Int32, or -1 if at the end of the stream.</returns>
        public override int ReadByte()
        {
            this.ThrowIfDisposed();
            return this.baseStream.ReadByte();
        }

        /// <summary>
        /// Rename a specified file
        /// </summary>
        /// <param name="oldPath">the current file name</param>
        /// <param name="newPath">the new file name</param>
        public static bool RenameFile(string oldPath, string newPath)
        {
            // Copies the file, then its metadata, then deletes the source, so the steps are not
            // atomic. If the copy fails, the source is untouched and false is returned.
            if (oldPath == null) throw new ArgumentNullException("oldPath");
            if (newPath == null) throw new ArgumentNullException("newPath");
            return FileHelper.IsolatedStorageOperation<bool>.execute(delegate(IsolatedStorageFile storage)
            {
                if (!FileHelper.CopyFile(storage, oldPath, newPath)) return false;

                using (var sourceMetadata = new FileMetadata(oldPath))
                {
                    sourceMetadata.CopyMetadata(storage, newPath);
                }
                DeleteFile(oldPath);
                FileMetadata.DeleteMetadata(oldPath);
                return true;
            });
        }

        /// <summary>
        /// Sets the position within the current stream.
        /// </summary>
        /// <param name="offset">A byte offset relative to the origin parameter.</param>
        /// <param name="origin">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
        /// <returns>The new position within the current stream.</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            this.ThrowIfDisposed();
            return this.baseStream.Seek(offset, origin);
        }

        /// <summary>
        /// Sets the length of the current stream.
        /// </summary>
        /// <param name="value">The desired length of the current stream in bytes.</param>
        public override void SetLength(long value)
        {
            this.ThrowIfDisposed();
            // Changing the length does not update the modification time.
            this.baseStream.SetLength(value);
        }

        /// <summary>
        /// Every member calls this first, so any use after Dispose throws ObjectDisposedException.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("InstrumentedStream");
            }
        }

        /// <summary>
        /// Writes a block of bytes to the stream.
        /// </summary>
        /// <param name="buffer">The bufer containing the data to write.</param>
        /// <param name="offset">The byte offset in buffer at which to begin writing.</param>
        /// <param name="count">The maximum number of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.ThrowIfDisposed();
            this.baseStream.Write(buffer, offset, count);
            // The time is updated only after the base write succeeds.
            this.metadata.SetModifiedTimeToNow();
        }

        /// <summary>
        /// Writes a byte to the stream.
        /// </summary>
        /// <param name="value">The byte to write to the stream.</param>
        public override void WriteByte(byte value)
        {
            this.ThrowIfDisposed();
            this.baseStream.WriteByte(value);
            this.metadata.SetModifiedTimeToNow();
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports reading.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                this.ThrowIfDisposed();
                return this.baseStream.CanRead;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports seeking.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                this.ThrowIfDisposed();
                return this.baseStream.CanSeek;
            }
        }

        /// <summary>
        /// Gets a value that determines whether the current stream can time out.
        /// </summary>
        public override bool CanTimeout
        {
            get
            {
                this.ThrowIfDisposed();
                return this.baseStream.CanTimeout;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets a value indicating whether the current stream supports writing.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                this.ThrowIfDisposed();
                return this.baseStream.CanWrite;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets the length in bytes of the stream.
        /// </summary>
        public override long Length
        {
            get
            {
                this.ThrowIfDisposed();
                return this.baseStream.Length;
            }
        }

        /// <summary>
        /// When overridden in a derived class, gets or sets the position within the current stream.
        /// </summary>
        public override long Position
        {
            get
            {
                this.ThrowIfDisposed();
                return this.baseStream.Position;
            }
            set
            {
                this.ThrowIfDisposed();
                this.baseStream.Position = value;
            }
        }

        /// <summary>
        /// Gets or sets a value, in miliseconds, that determines how long the stream will attempt to read before timing out.
        /// </summary>
        public override int ReadTimeout
        {
            get
            {
                this.ThrowIfDisposed();
                return this.baseStream.ReadTimeout;
            }
            set
            {
                this.ThrowIfDisposed();
                this.baseStream.ReadTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets a value, in miliseconds, that determines how long the stream will attempt to write before timing out.
        /// </summary>
        public override int WriteTimeout
        {
            get
            {
                this.ThrowIfDisposed();
                return this.baseStream.WriteTimeout;
            }
            set
            {
                this.ThrowIfDisposed();
                this.baseStream.WriteTimeout = value;
            }
        }
    }
}
