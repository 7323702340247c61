/*
 * Holds five stored strings (cookie, token, private key, user name, device name) in memory,
 * mirrored from secure storage, and passes the token and key to the request signer. The
 * constructor loads all five and counts the user as authenticated when the cookie, token and key
 * are all non-empty; the user name and device name play no part in that test. Each setter writes
 * to storage first and changes its field only when that write reports success.
 * removeAuthentication cancels syncs, clears storage and fields, and raises the log-out event once
 * a credential is gone.
 */
using com.amazon.foundation;
using com.amazon.foundation.util;
using com.amazon.foundation.Internal;
using com.amazon.system.util;
using com.amazon.kcp.util;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.sync.Internal;

namespace com.amazon.kcp.application
{
    public class AuthenticationManager
    {
        protected internal string adpToken;
        protected internal bool authenticated;
        protected internal string cookie;
        protected internal string deviceName;
        protected internal string privateKey;
        protected internal IRequestSigner requestSigner;
        protected internal ISecureStorage secureStorage;
        protected internal SynchronizationManager synchronizationManager;
        protected internal string userName;
        /// <summary>
        /// Storage keys for the five persisted values; renaming one means values already saved
        /// under the old key are no longer loaded.
        /// </summary>
        private static readonly string ADP_TOKEN_KEY = "token";

        private static readonly string COOKIE_KEY = "cookie";

        private static readonly string DEVICE_NAME_KEY = "deviceName";
        private static readonly string PRIVATE_KEY_KEY = "key";
        private static readonly string USER_NAME_KEY = "userName";
        private readonly EventProvider logOutEvent = new EventProvider();

        public AuthenticationManager(SynchronizationManager synchronizationManager, ISecureStorage secureStorage, IRequestSigner requestSigner)
        {
            this.synchronizationManager = synchronizationManager;
            this.secureStorage = secureStorage;
            this.requestSigner = requestSigner;
            this.cookie = this.secureStorage.getValue(COOKIE_KEY);
            this.adpToken = this.secureStorage.getValue(ADP_TOKEN_KEY);
            this.privateKey = this.secureStorage.getValue(PRIVATE_KEY_KEY);
            this.userName = this.secureStorage.getValue(USER_NAME_KEY);
            this.deviceName = this.secureStorage.getValue(DEVICE_NAME_KEY);
            // The signer gets the token and key only when all three credentials were loaded; a
            // partial set leaves the signer untouched and authenticated false.
            if (!Utils.isNullOrEmpty(this.cookie) && !Utils.isNullOrEmpty(this.adpToken) && !Utils.isNullOrEmpty(this.privateKey))
            {
                this.requestSigner.setToken(this.adpToken);
                this.requestSigner.setKey(this.privateKey);
                this.authenticated = true;
            }
        }

        public string getAdpToken()
        {
            return this.adpToken;
        }

        public string getCookie()
        {
            return this.cookie;
        }

        public string getDeviceName()
        {
            return this.deviceName;
        }

        public EventProvider getLogOutEvent()
        {
            return this.logOutEvent;
        }

        public string getPrivateKey()
        {
            return this.privateKey;
        }

        public IRequestSigner getRequestSigner()
        {
            return this.requestSigner;
        }

        public string getUserName()
        {
            return this.userName;
        }

        /// <summary>
        /// Sets the flag lazily once the cookie, key and token are all non-empty, for instance
        /// after setCookie, setPrivateKey and setAdpToken in any order; it never sets the flag back
        /// to false.
        /// </summary>
        public bool isAuthenticated()
        {
            if (!this.authenticated && !Utils.isNullOrEmpty(this.cookie) && !Utils.isNullOrEmpty(this.privateKey) && !Utils.isNullOrEmpty(this.adpToken))
            {
                this.authenticated = true;
            }
            return this.authenticated;
        }

        public void removeAuthentication()
        {
            // Does nothing unless the flag is already true, so credentials set after construction
            // need an isAuthenticated call before this can log out.
            if (this.authenticated)
            {
                this.synchronizationManager.forceCancelAllSyncs();
                // Each field is blanked only when its storage removal reports success; a failed
                // removal keeps the old value in memory.
                if (this.secureStorage.removeItemWithKey(COOKIE_KEY))
                {
                    this.cookie = "";
                }
                if (this.secureStorage.removeItemWithKey(PRIVATE_KEY_KEY))
                {
                    this.privateKey = "";
                }
                if (this.secureStorage.removeItemWithKey(ADP_TOKEN_KEY))
                {
                    this.adpToken = "";
                }
                if (this.secureStorage.removeItemWithKey(USER_NAME_KEY))
                {
                    this.userName = "";
                }
                if (this.secureStorage.removeItemWithKey(DEVICE_NAME_KEY))
                {
                    this.deviceName = "";
                }
                // Logs out if any of the three credentials is now empty; if all three removals
                // failed, the user stays authenticated and no event fires.
                if (Utils.isNullOrEmpty(this.privateKey) || Utils.isNullOrEmpty(this.adpToken) || Utils.isNullOrEmpty(this.cookie))
                {
                    this.requestSigner.removeTokenAndKey();
                    this.authenticated = false;
                    this.logOutEvent.notifyListeners();
                }
            }
        }

        /// <summary>
        /// Also passes the new token to the signer, but only after the storage write succeeded;
        /// authenticated is not changed here.
        /// </summary>
        public void setAdpToken(string token)
        {
            if (this.secureStorage.setValue(ADP_TOKEN_KEY, token))
            {
                this.adpToken = token;
                this.requestSigner.setToken(this.adpToken);
            }
        }

        public void setCookie(string cookie)
        {
            if (this.secureStorage.setValue(COOKIE_KEY, cookie))
            {
                this.cookie = cookie;
            }
        }

        public void setDeviceName(string deviceName)
        {
            if (this.secureStorage.setValue(DEVICE_NAME_KEY, deviceName))
            {
                this.deviceName = deviceName;
            }
        }

        /// <summary>
        /// As with the token, the signer sees the key only once storage has accepted it.
        /// </summary>
        public void setPrivateKey(string key)
        {
            if (this.secureStorage.setValue(PRIVATE_KEY_KEY, key))
            {
                this.privateKey = key;
                this.requestSigner.setKey(this.privateKey);
            }
        }

        public void setUserName(string name)
        {
            if (this.secureStorage.setValue(USER_NAME_KEY, name))
            {
                this.userName = name;
            }
        }
    }
}
