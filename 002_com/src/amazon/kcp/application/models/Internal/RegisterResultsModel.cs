/*
 * Async model holding five strings: private key, user name, token, cookie and user device name.
 * They are reached through unchecked getters and setters. No constructor sets them, so each reads
 * null until its setter runs.
 */
namespace com.amazon.kcp.application.models.Internal
{
	using CAsyncModel = com.amazon.kcp.store.models.Internal.CAsyncModel;

	public class RegisterResultsModel : CAsyncModel
	{
		public string getCookie()
		{
			return cookie;
		}

		public string getPrivateKey()
		{
			return privateKey;
		}

		public string getToken()
		{
			return token;
		}

		public string getUserDeviceName()
		{
			return userDeviceName;
		}

		public string getUserName()
		{
			return userName;
		}

		public void setCookie(string cookie)
		{
			this.cookie = cookie;
		}

		public void setPrivateKey(string privateKey)
		{
			this.privateKey = privateKey;
		}

		public void setToken(string token)
		{
			this.token = token;
		}

		public void setUserDeviceName(string userDeviceName)
		{
			this.userDeviceName = userDeviceName;
		}

		public void setUserName(string userName)
		{
			this.userName = userName;
		}

		private string privateKey;
		private string userName;
		private string token;
		private string cookie;
		private string userDeviceName;
	}
}
