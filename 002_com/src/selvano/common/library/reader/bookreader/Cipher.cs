namespace com.selvano.common.library.reader.bookreader
{
	/// <summary>
	/// The cipher of encrypted text records. EBook reaches it only for a book whose header
	/// MobiFileHeaderSecure.isAccepted refuses, so it decodes nothing: an encrypted book cannot
	/// be read.
	/// </summary>
	public class Cipher
	{
		public void code(sbyte[] key, sbyte[] input, int inputOffset, sbyte[] output, int outputOffset, int length, bool decode)
		{
			throw new InvalidBookException(InvalidBookException.SECURITY_NOT_HANDLED);
		}
	}
}
