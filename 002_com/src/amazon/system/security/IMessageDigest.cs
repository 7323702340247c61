/*
 * Declares a message digest fed signed bytes through update and read through digest.
 */
namespace com.amazon.system.security
{
	public interface IMessageDigest
	{
		sbyte[] digest();
		
		void update(sbyte[] input); 
	}
}
