/*
 * Appends records to a PDB being written, each with a bool result, then closes it.
 */
namespace com.selvano.common.filesystem
{
	public interface WritePDB
	{
		bool addRecord(sbyte[] record);
		
		void close();
    }
}
