/*
 * Static helpers over IFileConnectionFactory for everyday file work: opening streams, checking
 * existence, size and date, deleting, renaming, making folders, and splitting paths into directory
 * and name. Most methods open an IFileConnection, act on it and close it in a finally block. They
 * log IOException and other exceptions instead of throwing, so a failure shows up as false, null
 * or -1. The temporary-name helpers add or strip a suffix, and createFileFromTemporaryFile uses
 * rename to move a temporary file onto its final name.
 */
using System;
using com.amazon.kcp.util;
using com.amazon.winphone.util;
using com.selvano.common.log;
using System.IO;

namespace com.amazon.system.io.Internal {

    public class FileSystemHelper {

        /// <summary>
        /// Matched with EndsWith by every temporary-name helper, so it only counts at the very end
        /// of a name.
        /// </summary>
        private static readonly string temporaryExtension = "_temp";

        /// <summary>
        /// The suffix is appended even when the name already ends with it; that case only trips the
        /// assert. For example, "a_temp" gives "a_temp_temp".
        /// </summary>
        public static String addTemporaryExtension(String fileName) {
            String value = fileName;
            if (fileName.EndsWith(temporaryExtension))
            {
                com.selvano.common.log.Log.logAssert(false, "The file name is already a temporary generated file name so can't adding temporary extension");
            }
            value += temporaryExtension;
            return value;
        }

        /// <summary>
        /// Strips the suffix if present and renames the file onto the result, overwriting any file
        /// already there. rename adds the source's directory itself, so only the name part is
        /// passed. Example with separator '/': "dir/book_temp" gives newFileName "dir/book", rename
        /// gets target "book" and moves the file to "dir/book". Returns that full path, or null
        /// when rename fails. A name without the suffix is renamed onto itself.
        /// </summary>
        public static  String createFileFromTemporaryFile(IFileConnectionFactory fileFactory, String fileName) {
            String newFileName = fileName;
            if (fileName.EndsWith(temporaryExtension))
            {
                newFileName = fileName.Substring(0, fileName.Length - temporaryExtension.Length);
            }           

            if (!FileSystemHelper.rename(fileFactory, fileName, FileSystemHelper.selectFileNameWithExtension(fileFactory, newFileName), true))
            {
                newFileName = null;
            }

            return newFileName;
        }

        /// <summary>
        /// Wraps inputStreamFromFile and returns null when the file is missing or could not be
        /// opened.
        /// </summary>
        public static  DataInputStream dataInputStreamFromFile(IFileConnectionFactory fileFactory, string filenamePath){  
            Stream inputfile = FileSystemHelper.inputStreamFromFile(fileFactory, filenamePath);
            DataInputStream dataInput = null;
            if (inputfile != null){
                dataInput = new DataInputStream(inputfile);
            }
            return dataInput;
        }

        /// <summary>
        /// Same pattern for output, with createIfNotExist passed through unchanged.
        /// </summary>
        public static  DataOutputStream dataOutputStreamFromFile(IFileConnectionFactory fileFactory, string filenamePath, bool createIfNotExist) {
            Stream outputfile = FileSystemHelper.outputStreamFromFile(fileFactory, filenamePath, createIfNotExist);
            DataOutputStream dataOutput = null;
            if (outputfile != null){
                dataOutput = new DataOutputStream(outputfile);
            }
            return dataOutput;
        }

        /// <summary>
        /// True only when the file existed and delete reported success. A missing file and any
        /// logged error both give false.
        /// </summary>
        public static  bool deleteFile(IFileConnectionFactory fileFactory, string fileName)
        {
            IFileConnection file = null;
            bool ret = false;
            try{
                file = fileFactory.openFile(fileName);
                if ((file != null) && (file.exists())){
                    ret = file.delete();
                }
            }
            catch (IOException e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_WARNING, e.Message, e);
            }
            catch (Exception e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "File delete error: " + e.Message, e);
            }
            finally{
                if (file != null) {
                    try {
                        file.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }                
            }
            return ret;
        }

        /// <summary>
        /// Deletes every entry that list returns and gives true only if all deletes succeeded. A
        /// missing folder gives false and an empty folder gives true. Entry names are appended
        /// directly to folderPath, so the path must already end with a separator. The returns
        /// inside try still pass through finally, so the folder is closed on those paths too.
        /// </summary>
        public static  bool emptyDirectory(IFileConnectionFactory fileFactory, String folderPath)
        {
            IFileConnection folder = null;
            bool ret = false;
            try{
                folder = fileFactory.openFile(folderPath);
                if (folder == null || !folder.exists()){
                    return ret;
                }
                bool result = true;
                String[] files= folder.list();
                for (int i=0;i<files.Length;i++) {
                    result &= deleteFile(fileFactory, folderPath+files[i]);
                }
                return result;
            }
            catch (IOException e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper:emptyDirectory:IOException: " + e.Message, e);
            }
            catch (Exception e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper:emptyDirectory:RuntimeException: " + e.Message, e);
            }
            finally{
                if (folder != null) {
                    try {
                        folder.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }                
            }
            return ret;
        }

        /// <summary>
        /// Gives false on any error as well as for a missing file, so the two cases look the same
        /// to a caller.
        /// </summary>
        public static  bool exists(IFileConnectionFactory fileFactory, string fileName){
            IFileConnection file = null;
            bool ret = false;
            try{
                file = fileFactory.openFile(fileName);
                if (file != null){
                    ret = file.exists();
                }
            }
            catch (IOException e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_WARNING, e.Message, e);
            }
            catch (Exception e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "File.exists error: " + e.Message, e);
            }
            finally{
                if (file != null) {
                    try {
                        file.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }                
            }
            return ret;
        }

        /// <summary>
        /// Returns -1 when the file is missing or an error was logged; otherwise it returns
        /// whatever fileSize reports.
        /// </summary>
        public static  long fileSize(IFileConnectionFactory fileFactory, string fileName){
            IFileConnection file = null;
            long size = -1;
            try{
                file = fileFactory.openFile(fileName);
                if ((file != null) && (file.exists())){
                    size = file.fileSize();
                }
            }
            catch (IOException e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper:fileSize:IOException " + e.Message, e);
            }
            catch (Exception e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper:fileSize:RuntimeException" + e.Message, e);
            }
            finally{
                if (file != null) {
                    try {
                        file.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }                
            }
            return size;
        }

        /// <summary>
        /// Same -1 convention as fileSize, in the unit that lastModified returns; an IOException is
        /// logged only at info level.
        /// </summary>
        public static  long getLastModifiedDate(IFileConnectionFactory fileFactory, String fileName) {
            IFileConnection file = null;
            long lastModifiedTime = -1;
            try {
                file = fileFactory.openFile(fileName);
                if ((file != null) && (file.exists())) {
                    lastModifiedTime = file.lastModified();
                }
            } catch (IOException e) {
                Log.log(com.selvano.common.log.Log.LOG_INFO, "FileSystemHelper.getLastModifiedDate:IOException", e);
            } catch (Exception e) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper.getLastModifiedDate:RuntimeException: " + e.Message, e);
            } finally {
                if (file != null) {
                    try {
                        file.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }                
            }
            return lastModifiedTime;
        }

        /// <summary>
        /// Returns null when the file is missing or the open fails. Unlike openFileInputStream,
        /// this checks exists before opening and closes the connection in finally on every path.
        /// </summary>
        public static  Stream inputStreamFromFile(IFileConnectionFactory fileFactory, string filenamePath)
        {
            IFileConnection file = null;
            Stream value = null;
            try
            {
                file = fileFactory.openFile(filenamePath);
                if ((file != null) && (file.exists()))
                {
                    value = file.openInputStream();
                }
            }
            catch (IOException e)
            {
                Log.log(Log.LOG_INFO, "FileSystemHelper.getReadPDB:catched ", e);
            }
            catch (Exception e)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper:inputStreamFromFile:RuntimeException: " + e.Message, e);
            }
            finally
            {
                if (file != null)
                {
                    try
                    {
                        file.close();
                    }
                    catch (IOException e)
                    {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Nothing is returned and failures are only logged, so a caller that needs to know must
        /// check with exists afterwards.
        /// </summary>
        public static  void mkdir(IFileConnectionFactory fileFactory, string folderPath){
            IFileConnection folder = null;
            try{
                folder = fileFactory.openFile(folderPath);
                if (folder != null){
                    folder.mkdir();
                }
            }
            catch (IOException e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_INFO, "FileSystemHelper.mkdir.IOException", e);
            }
            catch (Exception e)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper.mkdir.RuntimeException", e);
            }
            finally
            {
                if (folder != null)
                {
                    try
                    {
                        folder.close();
                    }
                    catch (IOException e)
                    {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }                
            }
        }

        /// <summary>
        /// Unlike the other openers, this keeps the connection open on success because the
        /// FileInputStream wraps it; the connection is closed here only when building the stream
        /// fails. There is no exists check before the stream is built.
        /// </summary>
        public static  IFileInputStream openFileInputStream(IFileConnectionFactory fileFactory, string filePath) {
            IFileConnection conn = null;
            IFileInputStream ret = null;
            bool success = false;
            try {
                conn = fileFactory.openFile(filePath);
                ret = new FileInputStream(conn);
                success = true;
            } catch (IOException e) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_INFO, "FileSystemHelper.openFileInputStream.IOException", e);
            } catch (Exception e) {
                Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper:openFileInputStream:RuntimeException", e);
            } finally {
                if ((!success) && (conn != null)) {
                    try {
                        conn.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }                
            }
            return ret;
        }

        /// <summary>
        /// An existing file is opened with openOutputStream(0, true); a missing file is created
        /// first when createIfNotExist is set and opened with (0, false). A null connection, or a
        /// missing file with createIfNotExist false, gives null. The early return inside try still
        /// passes through finally.
        /// </summary>
        public static Stream outputStreamFromFile(IFileConnectionFactory fileFactory, string filenamePath, bool createIfNotExist)
        {
            IFileConnection conn = null;                        
            Stream value = null;
            try
            {
                conn = fileFactory.openFile(filenamePath);
                if (conn != null)
                {
                    if (conn.exists())
                    {
                        return conn.openOutputStream(0, true);
                    }
                    else if (createIfNotExist)
                    {
                        conn.create();
                        value = conn.openOutputStream(0, false);
                    }                    
                }
                return value;
            }
            catch (IOException e)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR,
                        "FileSystemHelper.outputStreamFromFile:IOException", e);
            }
            catch (Exception e)
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR,
                        "FileSystemHelper.outputStreamFromFile:RuntimeException", e);
            }
            finally
            {
                if (conn != null)
                {
                    try
                    {
                        conn.close();
                    }
                    catch (IOException e)
                    {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Same as the overload above, but it also reports failures to statusTracker. A null
        /// connection reports "FileOpenFailed", and an exception reports its simple class name and
        /// message. statusTracker must not be null on these failure paths.
        /// </summary>
        public static Stream outputStreamFromFile(IFileConnectionFactory fileFactory, string filenamePath, bool createIfNotExist, com.amazon.foundation.Internal.IStatusTracker statusTracker)
        {
            IFileConnection conn = null;
            Stream value = null;
            try
            {
                conn = fileFactory.openFile(filenamePath);
                if (conn != null)
                {
                    if (conn.exists())
                    {
                        return conn.openOutputStream(0, true);
                    }
                    else if (createIfNotExist)
                    {
                        conn.create();
                        value = conn.openOutputStream(0, false);
                    }
                    return value;
                }
                else
                {
                    Log.log(Log.LOG_ERROR,
                        "FileSystemHelper.outputStreamFromFile: failed to open file " + filenamePath);
                    statusTracker.reportState("FileOpenFailed", null);
                    return value;
                }
            }
            catch (IOException e)
            {
                Log.log(com.selvano.common.log.Log.LOG_ERROR,
                        "FileSystemHelper.outputStreamFromFile:IOException", e);
                statusTracker.reportState(Utils.getSimpleClassName(e.GetType()), e.Message);
            }
            catch (Exception e)
            {
                Log.log(com.selvano.common.log.Log.LOG_ERROR,
                        "FileSystemHelper.outputStreamFromFile:RuntimeException", e);
                statusTracker.reportState(Utils.getSimpleClassName(e.GetType()), e.Message);
            }
            finally
            {
                if (conn != null)
                {
                    try
                    {
                        conn.close();
                    }
                    catch (IOException e)
                    {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Always cuts off the last suffix-length characters, even when the suffix is absent, which
        /// only trips the assert. For example, "book_temp" gives "book", and a name shorter than
        /// the suffix throws ArgumentOutOfRangeException.
        /// </summary>
        public static String removeTemporaryExtension(String fileName) {
            if (!fileName.EndsWith(temporaryExtension))
            {
                com.selvano.common.log.Log.logAssert(false, "No temporary extensiion found in the file name so can't returning a regular file name");
            }
            return fileName.Substring(0, fileName.Length - temporaryExtension.Length);
        }

        /// <summary>
        /// filename is a bare name that ends up in the same directory as source. With overwrite
        /// set, an existing file at the target is deleted first. Returns rename's result, or false
        /// when the source is missing or an error was logged.
        /// </summary>
        public static  bool rename(IFileConnectionFactory fileFactory, String source, String filename, bool overwrite){
            IFileConnection sourceFile = null;
            IFileConnection destinationFile = null;
            bool ret = false;

            String dirPath = selectDirectoryPath(fileFactory, source);
            if (dirPath == null)
            {
                return false;
            }

            try{
                // Renaming a file onto its own path does nothing and returns whether it exists.
                // With '/', source "d/a.txt" and filename "a.txt" takes this branch.
                if (source.Equals(dirPath+filename)) {
                    return fileFactory.openFile(source).exists();
                }
                sourceFile = fileFactory.openFile(source);
                if ((sourceFile == null)|| (!sourceFile.exists())) {
                    return ret;
                }
                if (overwrite)
                {
                    destinationFile = fileFactory.openFile(dirPath + filename);
                    if ((destinationFile != null) && (destinationFile.exists()))
                    {
                        destinationFile.delete();
                    }
                }
                ret = sourceFile.rename(dirPath + filename);
                return ret;
            }
            catch (IOException e){
                Log.log(com.selvano.common.log.Log.LOG_WARNING, e.Message, e);
            }
            catch (Exception e){
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "File rename error: " + e.Message, e);
            }
            finally{
                if (sourceFile != null) {
                    try {
                        sourceFile.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }
                if (destinationFile != null) {
                    try {
                        destinationFile.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }      
            }
            return ret;
        }

        /// <summary>
        /// Returns everything up to and including the last separator. With '/', "a/b/c.txt" gives
        /// "a/b/". A path already ending in '/' is returned unchanged, and so is a path with no
        /// separator at all.
        /// </summary>
        public static  String selectDirectoryPath(IFileConnectionFactory fileFactory, string filenamePath){
            string dirPath = filenamePath;
            if (!filenamePath.EndsWith(fileFactory.getFileSeparator().ToString())) {
                int index = filenamePath.LastIndexOf(fileFactory.getFileSeparator());
                if (index > -1) {
                    dirPath = filenamePath.Substring(0, index) + fileFactory.getFileSeparator();
                }
            }
            return dirPath;
        }

        /// <summary>
        /// Returns the name between the last separator and the last dot. For example,
        /// "a/b/c.tar.gz" gives "c.tar" and "c.txt" gives "c". Null when there is no dot, or when
        /// the last dot comes before the last separator, as in "a.d/c".
        /// </summary>
        public static string selectFileName(IFileConnectionFactory fileFactory, string filenamePath)
        {
            String ret = null;
            int extensionIndex = filenamePath.LastIndexOf('.');
            if (extensionIndex != -1)
            {
                int directoryIndex = filenamePath.LastIndexOf(fileFactory.getFileSeparator());
                if (directoryIndex < extensionIndex)
                {
                    ret = filenamePath.Substring(directoryIndex + fileFactory.getFileSeparator().ToString().Length, extensionIndex - (directoryIndex + fileFactory.getFileSeparator().ToString().Length));
                }
            }
            return ret;
        }


        /// <summary>
        /// Returns the part after the last separator: "a/b/c.txt" gives "c.txt". A path without a
        /// separator is returned whole, and one ending in the separator gives null.
        /// </summary>
        public static string selectFileNameWithExtension(IFileConnectionFactory fileFactory, string filenamePath)
        {
            String ret = filenamePath;
            if (!filenamePath.EndsWith(fileFactory.getFileSeparator().ToString()))
            {
                int index = filenamePath.LastIndexOf(fileFactory.getFileSeparator());
                if (index > -1)
                {
                    ret = filenamePath.Substring(index + fileFactory.getFileSeparator().ToString().Length, filenamePath.Length - (index + fileFactory.getFileSeparator().ToString().Length)); 
                }
                return ret;
            }
            return null;
        }

        /// <summary>
        /// Touches the file. An existing file has its date set and the result of that call is
        /// returned. A missing file is created and true is returned. A null connection or any
        /// logged error gives false.
        /// </summary>
        public static  bool setLastModifiedDateAsNow(IFileConnectionFactory fileFactory, String fileName) {
            IFileConnection file = null;
            bool ret = false;
            try {
                file = fileFactory.openFile(fileName);
                if (file == null) {
                    return ret;
                }
                if (file.exists()) {
                    return file.setLastModifiedDateAsNow();
                }
                    file.create();
                    return true;
            } catch (IOException e) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_INFO, "FileSystemHelper.setLastUpdateAsNow:IOException", e);
                ret = false;
            } catch (Exception e) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.LOG_ERROR, "FileSystemHelper.setLastUpdateAsNow:RuntimeException", e);
                ret = false;
            } finally {
                if (file != null) {
                    try {
                        file.close();
                    } catch (IOException e) {
                        Log.log(com.selvano.common.log.Log.LOG_WARNING, "close error" + e.Message, e);
                    }
                }                
            }
            return ret;
        }
    }
}
