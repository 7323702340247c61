/*
 * Stores a list of account secrets in secure storage under one key, as a single comma-joined
 * string. appendAccountSecret reads the list, skips empty or duplicate input, appends the new
 * secret and writes the whole list back. clearSecrets removes the key. Without a storage object
 * and a non-empty key, reads give an empty list and writes do nothing.
 */
namespace com.amazon.kcp.reader.models.Internal
{
	using com.amazon.kcp.application;
	using System.Collections.Generic;

	using Log = com.selvano.common.log.Log;

	public class AccountSecretProvider : IAccountSecretProvider
	{
		public AccountSecretProvider(ISecureStorage secureStorage, string storageKey)
		{
			this.secureStorage = secureStorage;
			this.storageKey = storageKey;
		}

		public void appendAccountSecret(string accountSecret)
		{
			if (accountSecret != null && accountSecret.Length > 0)
			{
				List<string> accountSecrets = getAccountSecrets();
				// A secret containing a comma would come back as two entries: "a,b" reads back as
				// "a" and "b".
				Log.logAssert(accountSecret.IndexOf(SERIALIZATION_SEPARATOR) == -1, "The account string added to the secure storage contains the separator");

				for (int i = 0; i < accountSecrets.Count; ++i)
				{
					if (accountSecrets[i] == accountSecret)
					{
						return;
					}
				}

				accountSecrets.Add(accountSecret);
				if (secureStorage != null && storageKey != null && storageKey.Length > 0)
				{
					string serializedKeys = serializeSecrets(accountSecrets);
					secureStorage.setValue(storageKey, serializedKeys);
				}
			}
		}

		public void clearSecrets()
		{
			if (secureStorage != null && storageKey != null && storageKey.Length > 0)
			{
				secureStorage.removeItemWithKey(storageKey);
			}
		}

		private List<string> deserializeSecrets(string serializedSecrets)
		{
			List<string> deserializedkeys = new List<string>();
			int currentPos = 0;
			int separatorPos = 0;

			while (separatorPos != -1)
			{
				// Trace for "x,y": the comma is at 1, so "x" is added and currentPos becomes 2. No
				// comma follows, so "y" is added and the loop ends.
				separatorPos = serializedSecrets.IndexOf(SERIALIZATION_SEPARATOR, currentPos);
				if (separatorPos == -1)
				{
					deserializedkeys.Add(serializedSecrets.Substring(currentPos));
				}
				else
				{
					deserializedkeys.Add(serializedSecrets.Substring(currentPos, separatorPos - currentPos));
					currentPos = separatorPos + 1;
				}
			}
			return deserializedkeys;
		}

		public List<string> getAccountSecrets()
		{
			List<string> accountSecrets = new List<string>();

			if (secureStorage != null && storageKey != null && storageKey.Length > 0)
			{
				string serializedAccountSecrets = secureStorage.getValue(storageKey);
				// An empty stored string gives an empty list, not one empty entry.
				if (serializedAccountSecrets.Length > 0)
				{
					accountSecrets = deserializeSecrets(serializedAccountSecrets);
				}
			}

			return accountSecrets;
		}

		private string serializeSecrets(List<string> secrets)
		{
			string result = "";

			for (int i = 0; secrets != null && i < secrets.Count; ++i)
			{
				result = result + secrets[i];

				// The comma goes only between items: ["a","b"] becomes "a,b", and a single item
				// gets no comma.
				if (i < secrets.Count - 1)
				{
				   result = result + SERIALIZATION_SEPARATOR;
				}
			}
			return result;
		}

		private static readonly string SERIALIZATION_SEPARATOR = ",";

		private ISecureStorage secureStorage; // secure storage to employ
		private string storageKey; // key to extract secrets from storage
	}
}
