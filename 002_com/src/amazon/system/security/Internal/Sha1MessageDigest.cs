using System.IO;
using System.Security.Cryptography;

namespace com.amazon.system.security.Internal
{
	/// <summary>
	/// SHA-1 over everything given to update since the last digest; digest starts it afresh.
	/// </summary>
	public class Sha1MessageDigest : IMessageDigest
	{
		private MemoryStream input = new MemoryStream();

		public sbyte[] digest()
		{
			byte[] hash;
			using (SHA1 sha1 = SHA1.Create())
			{
				hash = sha1.ComputeHash(input.ToArray());
			}
			input = new MemoryStream();
			return (sbyte[])(object)hash;
		}

		public void update(sbyte[] data)
		{
			input.Write((byte[])(object)data, 0, data.Length);
		}
	}
}
