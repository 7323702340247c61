using com.amazon.system.io;
using com.amazon.system.drawing;
using com.amazon.foundation;
using com.amazon.kcp.info;
using com.amazon.kcp.library;
using com.amazon.kcp.store;
using com.amazon.kcp.reader;
using com.amazon.kcp.library.models.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.application.sync.Internal;

namespace com.amazon.kcp.application
{
	/**
     * This interface serves as the controller for the application.
     */
	public interface IKindleApplicationController : IApplicationController, ILoginUIFactory, IUIMessaging
	{   
        /**
         * Frees resources, performs any needed cleanup, and exits the application.
         */
        void exit();

        /*
          Get access to the object that is looking up the account secret.
        */
        IAccountSecretProvider getAccountSecretProvider();

        /**
         * This object handles the access and modification of the 'annotations' element in the kbr file. 
         */
        IAnnotationCache getAnnotationCache();

        /**
         * This class provides authentication and registration-related capabilities
         */
        AuthenticationManager getAuthenticationManager();

        /*
         * Returns reference to the DelayedCallbackFactory
         */
        IDelayedCallbackFactory getDelayedCallbackFactory();

        /**
         * This class provides acces to download functionality
         */
        IDownloadManager getDownloadManager();

        /**
         * Returns the FileSystem to use.
         */
        IFileConnectionFactory getFileSystem();

        /**
         * This function returns the image factory used to create images
         */
        ImageFactory getImageFactory();

        /**
         *  Returns a long representing the version number.
         */
        long getInternalVersionNumber();

        /**
         * Return the SynchronizationManager that implements 
         * ISynchronizationManager.
         */
        com.amazon.kcp.application.sync.Internal.SynchronizationManager getSynchronizationManager();

        /**
         * This class provides access to todo items and server requests which are stored  
         * and maintained on the client.
         */
        LocalTodoManager getTodoManager();

        /**
        * This is the class that controls software updates.
        */
        IUpdateManager getUpdateManager();

        /**
         * This function returns the web connector to use.
         */
        LightWebConnector getWebConnector();

        /// <summary>
        /// Info sub app controller.
        /// </summary>
        IInfoController info();

        /// <summary>
        /// Store sub app controller.
        /// </summary>
        IStoreController kindleStore();

        /// <summary>
        /// Library sub app controller.
        /// </summary>
        ILibraryController library();

        /// <summary>
        /// Opens the given URL.
        /// </summary>
        void openUrl(string url);

        /// <summary>
        /// Reader sub app controller.
        /// </summary>
        IReaderController reader();

        /// <summary>
        /// Shows the welcome page.
        /// </summary>
        void showWelcomePage();
        /*
         * Composes and launches the default email app.  Launched in a background process so the 
         * KCP is not affected.
         */
        void startEmail(string to, string subject, string body);

    }
}
