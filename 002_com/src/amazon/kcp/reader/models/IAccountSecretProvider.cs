/*
 * Declares a store of account secret strings that are appended one at a time, cleared together, or
 * read back as a list.
 */
using System;
using System.Collections.Generic;

namespace com.amazon.kcp.reader.models
{
	public interface IAccountSecretProvider
	{
		void appendAccountSecret(String accountSecret);

		void clearSecrets();

		List<String> getAccountSecrets();
	}
}
