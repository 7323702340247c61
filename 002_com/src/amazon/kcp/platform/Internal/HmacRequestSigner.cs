using System;
using System.Security.Cryptography;
using System.Text;
using com.amazon.kcp.application;

namespace com.amazon.kcp.platform.Internal
{
	/// <summary>
	/// Signs a request with the key and token that registration stored: the digest is
	/// Base64(HMAC-SHA256(key, verb "\n" path "\n" body "\n" token)), all UTF-8. Without a key and
	/// token there is no digest (null), and the request goes unsigned.
	/// </summary>
	public class HmacRequestSigner : IRequestSigner
	{
		private string key;
		private string token;

		public string digestHeaderForRequest(string httpVerb, string urlPath, string body)
		{
			string signedKey = key;
			string signedToken = token;
			if (string.IsNullOrEmpty(signedKey) || string.IsNullOrEmpty(signedToken))
			{
				return null;
			}
			string text = httpVerb + "\n" + urlPath + "\n" + (body ?? "") + "\n" + signedToken;
			using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(signedKey)))
			{
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
			}
		}

		public void removeTokenAndKey()
		{
			key = null;
			token = null;
		}

		public void setKey(string key)
		{
			this.key = key;
		}

		public void setToken(string adpToken)
		{
			token = adpToken;
		}
	}
}
