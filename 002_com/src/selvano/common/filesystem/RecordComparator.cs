/*
 * Compares two signed-byte records, giving an int result.
 */
namespace com.selvano.common.filesystem
{
	public interface RecordComparator
	{
		int compare(sbyte[] record1, sbyte[] record2);
	}
}
