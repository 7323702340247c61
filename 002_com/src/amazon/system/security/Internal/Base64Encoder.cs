namespace com.amazon.system.security.Internal
{
	/// <summary>
	/// Standard Base64 with padding.
	/// </summary>
	public class Base64Encoder : IBase64
	{
		public string encodeBytes(sbyte[] data)
		{
			return System.Convert.ToBase64String((byte[])(object)data);
		}
	}
}
