/*
 * Reads a PDB container: the header, records by index with a record count, file size, an int
 * modification date and the input stream; close releases it.
 */
using com.amazon.system.io;

namespace com.selvano.common.filesystem
{
	public interface ReadPDB
	{
		void close();

		int fileSize();
		
		sbyte[] getHeader();

		int getLastModificationDate();

		sbyte[] getRecord(int index);

		IFileInputStream GetFileInputStream();
		
		int getRecordCount();
	}
}
