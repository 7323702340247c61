/*
 * Stores a sidecar file next to a data file, named by appending ".metabase". It holds a 4-byte
 * format version at offset 0 and an 8-byte modified time in Unix milliseconds at offset 4, both in
 * BitConverter byte order. Each instance opens the sidecar lazily through MetadataStream, creating
 * it, or resetting it to defaults when the stored version differs. Reads and writes go through
 * ExecuteSynchronizedMetadataOperation, which locks a LockObject shared through a static
 * dictionary by every instance with the same base path. Dispose closes the stream and drops the
 * shared entry when its reference count falls to zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;

using com.selvano.common.log;

namespace com.amazon.winphone.util
{
    public sealed class FileMetadata : IDisposable
    {
        /// <summary>
        /// Written at offset 0; a sidecar holding any other value is reset to defaults when opened,
        /// so its time becomes 0.
        /// </summary>
        private const UInt32 CurrentMetadataVersion = 1;
        private const int FileModifiedLength = sizeof(Int64);
        /// <summary>
        /// Evaluates to 0 + 4 = 4, so the time occupies bytes 4 through 11.
        /// </summary>
        private const int FileModifiedOffset = MetadataVersionOffset + MetadataVersionLength;
        private const string MetadataExtension = ".metabase";
        private const int MetadataVersionLength = sizeof(UInt32);
        private const int MetadataVersionOffset = 0;

        #region nested types
        /// <summary>
        /// One per base path; ReferenceCount counts the instances sharing it, starting at 1 for the
        /// instance that created it.
        /// </summary>
        class LockObject
        {
            public long ReferenceCount = 1;
        }

        /// <summary>
        /// The operation receives the opened sidecar stream and runs while the per-path lock is
        /// held.
        /// </summary>
        internal delegate void MetadataOperationDelegate(Stream metadataStream);
        #endregion

        /// <summary>
        /// Keyed by the exact baseFilePath string, so two spellings of one file get separate locks.
        /// The dictionary also serves as the lock guarding its own lookups.
        /// </summary>
        private static Dictionary<string, LockObject> metadataLockObjects = new Dictionary<string, LockObject>();

        private string baseFilePath;
        private bool disposed = false;
        private Stream metadataStream = null;

        /// <summary>
        /// Reading MetadataStream opens or creates the sidecar now. If the base file does not
        /// exist, the stream stays null and later operations silently do nothing.
        /// </summary>
        public FileMetadata(string path) {
            baseFilePath = path;

            // Ensure we have a valid stream to work with
            Stream mdStream = MetadataStream;
        }

        /// <summary>
        /// Returns false when the base file is absent from storage or this instance has no stream,
        /// since the copy then never runs. The copy holds this path's lock but ignores the stream
        /// it is handed.
        /// </summary>
        internal bool CopyMetadata(IsolatedStorageFile storage, string newPath) {
            bool metadataCopied = false;

            if (storage.FileExists(baseFilePath)) {
                string oldMetadataPath = MetadataPath(baseFilePath);
                string newMetadataPath = MetadataPath(newPath);

                ExecuteSynchronizedMetadataOperation(delegate(Stream metadataStream) {
                    metadataCopied = FileHelper.CopyFile(storage, oldMetadataPath, newMetadataPath);
                });
            }

            return metadataCopied;
        }

        private string DebugLastModifiedTime() {
            return DebugLastModifiedTime(baseFilePath);
        }

        /// <summary>
        /// Opens its own stream without the shared lock and reads the time field. A missing file or
        /// a short read yields 0, shown as the epoch; any exception is returned as text instead of
        /// thrown.
        /// </summary>
        private static string DebugLastModifiedTime(string path) {
            try {
                byte[] modifiedTimeBytes = new byte[8];
                Stream metadataStream = null;

                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication()) {
                    string metadataPath = MetadataPath(path);

                    if (storage.FileExists(metadataPath)) {
                        metadataStream = storage.OpenFile(metadataPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    }
                }

                long msSinceEpoch = 0;

                if (metadataStream != null) {
                    // Offset 4 matches FileModifiedOffset.
                    metadataStream.Position = 4;
                    int bytesRead = metadataStream.Read(modifiedTimeBytes, 0, modifiedTimeBytes.Length);

                    if (bytesRead == modifiedTimeBytes.Length) {
                        msSinceEpoch = BitConverter.ToInt64(modifiedTimeBytes, 0);
                    }
                }

                return DateTimeUtilities.ConvertUnixMillisecondsToDateTime(msSinceEpoch).ToLongTimeString();
            }
            catch (Exception e) {
                return String.Format(CultureInfo.InvariantCulture, "Error: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Static and lock-free: deletes the sidecar for the given base path if present and logs
        /// failures rather than throwing.
        /// </summary>
        public static void DeleteMetadata(string path) {
            try {
                string metadataPath = MetadataPath(path);

                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication()) {
                    if (storage.FileExists(metadataPath)) {
                        storage.DeleteFile(metadataPath);
                    }
                }
            }
            catch (Exception e) {
                Log.log(Log.LOG_ERROR, String.Format("FileMetadata.DeleteMetadata failed:\n{0}", e.ToString()));
            }
        }

        /// <summary>
        /// Runs at most once. The shared reference count is lowered only if this instance had
        /// opened a stream; TryGetValue tolerates a missing entry, and errors are logged, not
        /// thrown.
        /// </summary>
        public void Dispose() {
            if (!disposed) {
                disposed = true;

                try {
                    if (metadataStream != null) {
                        try {
                            metadataStream.Dispose();
                            metadataStream = null;
                        }
                        catch (Exception e) {
                            Log.log(Log.LOG_ERROR, String.Format("FileMetadata.Dispose failed disposing metadataStream:\n{0}", e.ToString()));
                        }

                        lock (metadataLockObjects) {
                            LockObject lockObject;
                            metadataLockObjects.TryGetValue(baseFilePath, out lockObject);

                            if (lockObject != null) {
                                if (--lockObject.ReferenceCount == 0) {
                                    metadataLockObjects.Remove(baseFilePath);
                                }
                            }
                        }
                    }
                }
                catch (Exception e) {
                    Log.log(Log.LOG_ERROR, String.Format("FileMetadata.Dispose failed:\n{0}", e.ToString()));
                }
            }
        }

        /// <summary>
        /// The dictionary lock is released before the per-path lock is taken, so the two are never
        /// held together here. The indexer throws KeyNotFoundException if the entry is missing, and
        /// a null stream skips the operation.
        /// </summary>
        internal void ExecuteSynchronizedMetadataOperation(MetadataOperationDelegate operation) {
            Stream mdStream = MetadataStream;

            if (mdStream != null) {
                LockObject lockObject;
                lock (metadataLockObjects) {
                    lockObject = metadataLockObjects[baseFilePath];
                }

                lock (lockObject) {
                    operation(mdStream);
                }
            }
        }

        /// <summary>
        /// Returns 0 when there is no stream, when fewer than 4 bytes are read, or when reading
        /// fails.
        /// </summary>
        public UInt32 GetMetadataVersion() {
            ThrowIfDisposed();

            UInt32 version = 0;

            ExecuteSynchronizedMetadataOperation(delegate(Stream metadataStream) {
                try {
                    byte[] versionBytes = new byte[MetadataVersionLength];
                    metadataStream.Position = MetadataVersionOffset;
                    if (metadataStream.Read(versionBytes, 0, MetadataVersionLength) == MetadataVersionLength) {
                        version = BitConverter.ToUInt32(versionBytes, 0);
                    }
                }
                catch (Exception e) {
                    Log.log(Log.LOG_ERROR, String.Format("FileMetadata.GetMetadataVersion failed:\n{0}", e.ToString()));
                }
            });

            return version;
        }

        /// <summary>
        /// bytesRead stays 0 when there is no stream, so that case, a short file and any exception
        /// all return 0.
        /// </summary>
        public Int64 GetModifiedTimeInUnixMilliseconds() {
            ThrowIfDisposed();

            try {
                int bytesRead = 0;
                byte[] modifiedTimeBytes = new byte[FileModifiedLength];

                ExecuteSynchronizedMetadataOperation(delegate(Stream metadataStream) {
                    metadataStream.Position = FileModifiedOffset;
                    bytesRead = metadataStream.Read(modifiedTimeBytes, 0, modifiedTimeBytes.Length);
                });

                if (bytesRead == modifiedTimeBytes.Length) {
                    return BitConverter.ToInt64(modifiedTimeBytes, 0);
                } else {
                    return 0;
                }
            }
            catch (Exception e) {
                Log.log(Log.LOG_ERROR, String.Format("FileMetadata.GetModifiedTimeInUnixMilliseconds failed:\n{0}", e.ToString()));
                return 0;
            }
        }

        /// <summary>
        /// Compares the extension case-insensitively, so "BOOK.METABASE" also counts.
        /// </summary>
        public static bool IsMetadataPath(string path) {
            return Path.GetExtension(path).ToLowerInvariant() == MetadataExtension;
        }

        /// <summary>
        /// Example: "book.azw" becomes "book.azw.metabase". A path that is already a sidecar throws
        /// rather than gaining a second extension.
        /// </summary>
        private static string MetadataPath(string path) {
            if (IsMetadataPath(path)) {
                throw new ArgumentException("Can't get a metabase path for a metabase file");
            }

            return path + MetadataExtension;
        }

        /// <summary>
        /// Resets the sidecar to the current version and a time of 0.
        /// </summary>
        private void SetMetadataDefaults() {
            SetMetadataVersion();
            SetModifiedTimeInUnixMilliseconds(0);
        }

        public bool SetMetadataVersion() {
            ThrowIfDisposed();
            
            bool returnValue = false;

            ExecuteSynchronizedMetadataOperation(delegate(Stream metadataStream) {
                try {
                    byte[] versionBytes = BitConverter.GetBytes(CurrentMetadataVersion);
                    metadataStream.Position = MetadataVersionOffset;
                    metadataStream.Write(versionBytes, 0, MetadataVersionLength);
                    returnValue = true;
                }
                catch (Exception e) {
                    Log.log(Log.LOG_ERROR, String.Format("FileMetadata.SetMetadataVersion failed:\n{0}", e.ToString()));
                }
            });

            return returnValue;
        }

        /// <summary>
        /// Negative times throw before anything is written. The 8 bytes go at offset 4, and the
        /// result is false when there is no stream or the write fails.
        /// </summary>
        public bool SetModifiedTimeInUnixMilliseconds(long timeInUnixMilliseconds) {
            ThrowIfDisposed();

            if (timeInUnixMilliseconds < 0) {
                throw new ArgumentOutOfRangeException("time");
            }

            bool returnValue = false;

            ExecuteSynchronizedMetadataOperation(delegate(Stream metadataStream) {
                try {
                    byte[] timeBytes = BitConverter.GetBytes(timeInUnixMilliseconds);
                    metadataStream.Position = FileModifiedOffset;
                    metadataStream.Write(timeBytes, 0, FileModifiedLength);
                    returnValue = true;
                }
                catch (Exception e) {
                    Log.log(Log.LOG_ERROR, String.Format("FileMetadata.SetModifiedTimeInUnixMilliseconds failed:\n{0}", e.ToString()));
                }
            });

            return returnValue;
        }

        public void SetModifiedTimeToNow() {
            SetModifiedTimeInUnixMilliseconds(DateTimeUtilities.millisecondsSinceEpoch());
        }

        private void ThrowIfDisposed() {
            if (disposed) {
                throw new ObjectDisposedException("FileMetadata");
            }
        }

        /// <summary>
        /// Joins or creates the shared LockObject, then opens the sidecar under it, but only when
        /// the base file exists; otherwise it returns null. metadataStream is assigned before
        /// GetMetadataVersion runs, so the nested property read returns the cached stream, and the
        /// re-entrant lock on lockObject lets the same thread lock it again.
        /// </summary>
        private Stream MetadataStream {
            get {
                if (metadataStream != null) {
                    return metadataStream;
                }

                LockObject lockObject;
                lock (metadataLockObjects) {
                    metadataLockObjects.TryGetValue(baseFilePath, out lockObject);

                    // When the entry already exists, this instance joins it and raises
                    // ReferenceCount; the creator starts with an initial count of 1.
                    if (lockObject == null) {
                        lockObject = new LockObject();
                        metadataLockObjects[baseFilePath] = lockObject;
                    } else {
                        lockObject.ReferenceCount++;
                    }
                }

                lock (lockObject) {
                    FileInfo file = new FileInfo(baseFilePath);
                    if (file.Exists) {
                        string metadataPath = MetadataPath(baseFilePath);
                        FileInfo metadataFile = new FileInfo(metadataPath);

                        if (metadataFile.Exists) {
                            metadataStream = metadataFile.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                            if (GetMetadataVersion() != CurrentMetadataVersion) {
                                SetMetadataDefaults();
                            }
                        } else {
                            metadataStream = metadataFile.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                            SetMetadataDefaults();
                        }

                        return metadataStream;
                    } else {
                        return null;
                    }
                }
            }
        }
    }
}
