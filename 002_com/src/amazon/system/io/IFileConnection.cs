/*
 * Declares a handle to one file or directory: existence and size checks, creating a file or
 * directory, deleting and renaming with bool results, listing entries, reading and touching the
 * last-modified time, and streams for reading or for writing from a byte offset with a truncate
 * flag. close ends the handle.
 */
using System;
using System.IO;

namespace com.amazon.system.io
{
	public interface IFileConnection
	{
	
        void close();
        
        void create();
        
        bool delete();
        
        bool exists();
        
        long fileSize();
        
        long lastModified();
        
        String[] list();

        void mkdir();

        Stream openInputStream();

        Stream openOutputStream(long byteOffset, bool truncate);

        bool rename(String newname);
        
        bool setLastModifiedDateAsNow();
    }
}
