/*
 * Encodes a signed-byte array as a Base64 string.
 */
using System;

namespace com.amazon.system.security
{
	public interface IBase64
	{
		String encodeBytes(sbyte[] data);
	}
}
