using System;
using System.IO;
using System.IO.IsolatedStorage;
using com.selvano.common.log;

namespace com.amazon.winphone.util
{
    /// <summary>
    /// File operations in the application's isolated storage.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Copies oldPath onto newPath, replacing a file already there. Returns false, after
        /// logging, when the copy fails.
        /// </summary>
        public static bool CopyFile(IsolatedStorageFile storage, string oldPath, string newPath)
        {
            try
            {
                storage.CopyFile(oldPath, newPath, true);
                return true;
            }
            catch (IsolatedStorageException e)
            {
                Log.log(Log.ERROR, "FileHelper.CopyFile failed: " + oldPath + " -> " + newPath, e);
            }
            catch (IOException e)
            {
                Log.log(Log.ERROR, "FileHelper.CopyFile failed: " + oldPath + " -> " + newPath, e);
            }
            return false;
        }

        /// <summary>
        /// Runs an operation on the program's isolated store (the store of this assembly, since
        /// a desktop program has no application identity), opened for it and closed after.
        /// </summary>
        public static class IsolatedStorageOperation<T>
        {
            public static T execute(Func<IsolatedStorageFile, T> operation)
            {
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
                {
                    return operation(storage);
                }
            }
        }
    }
}
