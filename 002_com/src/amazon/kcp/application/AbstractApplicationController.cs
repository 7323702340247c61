using System;
using com.amazon.foundation;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.info;
using com.amazon.kcp.library;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.kcp.store;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.selvano.common.log;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.application.sync.Internal;

namespace com.amazon.kcp.application
{
    public abstract class AbstractApplicationController : IKindleApplicationController, IApplicationController, ILoginUIFactory, IUIMessaging
    {
        /// <summary>
        /// Each cache file name here is appended directly to the persistent path from the path
        /// descriptor, with no separator added.
        /// </summary>
        private const string ANNOTATION_CACHE = "CAnnotationCache.xml";
        /// <summary>
        /// Seeded into the browse model for node 0 by deserializeCachedModels.
        /// </summary>
        protected const int DEFAULT_TOTAL_BOOKS_COUNT = 390000;
        public const String KEY_BOOK_COUNT = "BOOK_COUNT";
        protected const String KEY_LAST_APPLICATION_MODE = "LAST_APPLICATION_MODE";
        private const string METRICS_MANAGER_CACHE = "MetricsManager.txt";
        protected const String MODE_ARCHIVED_ITEMS = "AI";
        protected const String MODE_HOME = "HOME";
        protected const String MODE_READER = "READER";
        protected const String MODE_STORE = "STORE";
        /// <summary>
        /// Secure storage key under which the account secret provider keeps its data.
        /// </summary>
        private const string SECURE_STORAGE_ACCOUNT_SECRET_KEY = "kindle.account.tokens";
        private const string SYNC_METADATA_CACHE = "KindleSyncMetadataCache.xml";

        private AccountSecretProvider accountSecretProvider;
        protected IAnnotationCache annotationCache;
        private AuthenticationManager authenticationManager;
        /// <summary>
        /// Set once in the constructor. It holds only the number after the last dot of the version
        /// string, or 0 if that cannot be parsed.
        /// </summary>
        protected readonly long currentAppVersionNumber;
        private IDelayedCallbackFactory delayedCallbackFactory;
        protected IDownloadManager downloadManager;
        private IFileConnectionFactory fileConnectionFactory;
        protected ImageFactory imageFactory;
        private String metadataCachePath;
        /// <summary>
        /// Stays null until the first getApplicationSettings call. While it is null,
        /// saveApplicationSettings writes nothing.
        /// </summary>
        private PersistentSettingsHelper persistentSettingsHelper;
        protected ISecureStorage secureStorage;
        protected SynchronizationManager synchronizationManager;
        protected LocalTodoManager todoManager;
        protected IUpdateManager updateManager;
        private LightWebConnector webConnector;

        public AbstractApplicationController(IDelayedCallbackFactory delayedCallbackFactory,
                                             LightWebConnector webConnector,
                                             IFileConnectionFactory fileConnectionFactory,
                                             ISecureStorage secureStorage,
                                             IRequestSigner requestSigner,
                                             ImageFactory imageFactory,
                                             IUpdateManager updateManager,
                                             String currentAppVersionString,
                                             String metricsDomain)
        {
            this.fileConnectionFactory = fileConnectionFactory;
            this.webConnector = webConnector;
            this.secureStorage = secureStorage;
            this.updateManager = updateManager;
            currentAppVersionNumber = getInternalVersionNumber(currentAppVersionString);
            this.imageFactory = imageFactory;
            this.delayedCallbackFactory = delayedCallbackFactory;

            // Metrics are initialised first, so the services created below can report metrics from
            // their own constructors.
            String metricsCachePath = this.fileConnectionFactory.getPathDescriptor().getPersistentPath() + METRICS_MANAGER_CACHE;
            MetricsManager.getInstance().initialize(metricsDomain, metricsCachePath, this.fileConnectionFactory);

            metadataCachePath = this.fileConnectionFactory.getPathDescriptor().getPersistentPath() + SYNC_METADATA_CACHE;

            // Receives this controller while it is still being constructed. In C# the subclass
            // constructor body has not run yet, so a call back into an abstract member here would
            // see unset subclass fields.
            synchronizationManager = new SynchronizationManager(this);

            authenticationManager = new AuthenticationManager(synchronizationManager, this.secureStorage, requestSigner);

            this.updateManager.initialize(secureStorage, this);

            downloadManager = new CDownloadManager(this, this.fileConnectionFactory, this.imageFactory, this.secureStorage, metadataCachePath);
            accountSecretProvider = new AccountSecretProvider(this.secureStorage, SECURE_STORAGE_ACCOUNT_SECRET_KEY);
            todoManager = new LocalTodoManager(this, authenticationManager, secureStorage, this.webConnector, this.delayedCallbackFactory,
                                               accountSecretProvider, updateManager, currentAppVersionNumber);
            String annotationCachePath = this.fileConnectionFactory.getPathDescriptor().getPersistentPath() + ANNOTATION_CACHE;
            // Calling getApplicationSettings here loads the settings from the file system during
            // construction. This works because fileConnectionFactory was assigned at the start of
            // the constructor.
            annotationCache = new AnnotationCache(annotationCachePath, this.fileConnectionFactory, getApplicationSettings());
        }

        public abstract void exit();

        public void deserializeCachedModels()
        {
            // kindleStore is abstract, so this must be called only after the subclass is fully
            // constructed. It fills the root browse model with the default book count.
            kindleStore().getModelFactory().getBrowseModel(0).setTotalBooksCount(DEFAULT_TOTAL_BOOKS_COUNT);
        }

        public void deserializeSyncMetadataCache()
        {
            // Reads the sync metadata from the same file path the download manager was given at
            // construction.
            downloadManager.deserializeSyncMetadataCache(metadataCachePath);
        }

        public virtual IAccountSecretProvider getAccountSecretProvider()
        {
            return accountSecretProvider;
        }

        public virtual IAnnotationCache getAnnotationCache()
        {
            return annotationCache;
        }

        /// <summary>
        /// Creates and loads the settings on first use and returns the same instance afterwards.
        /// There is no locking, so concurrent first calls could each create and load one.
        /// </summary>
        public PersistentSettingsHelper getApplicationSettings()
        {
            if (persistentSettingsHelper == null)
            {
                persistentSettingsHelper = new PersistentSettingsHelper();
                persistentSettingsHelper.load(getFileSystem());
            }

            return persistentSettingsHelper;
        }

        public virtual AuthenticationManager getAuthenticationManager()
        {
            return authenticationManager;
        }

        public virtual IDelayedCallbackFactory getDelayedCallbackFactory()
        {
            return delayedCallbackFactory;
        }

        public virtual IDownloadManager getDownloadManager()
        {
            return downloadManager;
        }

        public virtual IFileConnectionFactory getFileSystem()
        {
            return fileConnectionFactory;
        }

        public virtual ImageFactory getImageFactory()
        {
            return imageFactory;
        }

        public abstract long getInternalVersionNumber();

        /// <summary>
        /// Returns the digits after the last dot, or 0. For "1.2.345", lastPeriod is 3 and "345"
        /// parses to 345. For "1.2." the dot is the last character, so the error is logged and 0 is
        /// returned. For "1.x" the FormatException is logged and 0 is returned. A null argument is
        /// not checked.
        /// </summary>
        public long getInternalVersionNumber(String versionString)
        {
            long versionNumber = 0;
            int lastPeriod = versionString.LastIndexOf('.');
            // The second test rejects a trailing dot, which would leave nothing to parse.
            if (lastPeriod > -1 && lastPeriod < versionString.Length - 1)
            {
                try
                {
                    versionNumber = long.Parse(versionString.Substring(lastPeriod + 1));
                }
                catch (FormatException)
                {
                    Log.log(Log.ERROR, "Number format error, version: " + versionString);
                }
                return versionNumber;
            }
            Log.log(Log.ERROR, "Where is the dot? Error parsing app version: " + versionString);
            return versionNumber;
        }

        public virtual SynchronizationManager getSynchronizationManager()
        {
            return synchronizationManager;
        }

        public virtual LocalTodoManager getTodoManager()
        {
            return todoManager;
        }

        public virtual IUpdateManager getUpdateManager()
        {
            return updateManager;
        }

        public virtual LightWebConnector getWebConnector()
        {
            return webConnector;
        }

        public abstract IInfoController info();

        public abstract ISubAppController getCurrentSubApp();

        public abstract IStoreController kindleStore();

        public abstract ILibraryController library();

        public abstract void openUrl(string url);

        public abstract IReaderController reader();

        public abstract void showAlert(string title, String msg);

        public abstract void showAlertWithDPLink(String title, String msg, String linkTitle, String linkURL, String asin);

        public abstract void showDeregisterPage();

        public abstract void showRegisterPage();

        public abstract void showRegisterPage(ICallback successCallback, ICallback cancelationCallback);

        public abstract void showWelcomePage();

        public abstract void startEmail(string to, string subject, string body);

        /// <summary>
        /// Writes the settings only if they were loaded. An IOException is logged and does not
        /// propagate.
        /// </summary>
        public void saveApplicationSettings()
        {
            try
            {
                if (persistentSettingsHelper != null)
                {
                    persistentSettingsHelper.save();
                }
            }
            catch (System.IO.IOException ex)
            {
                Log.log(Log.ERROR, "Cannot save application settings.", ex);
            }
        }

        /// <summary>
        /// The metrics singleton serializes to the cache path given to it in the constructor.
        /// </summary>
        public void serializeMetrics()
        {
            MetricsManager.getInstance().serialize();
        }
    }
}
