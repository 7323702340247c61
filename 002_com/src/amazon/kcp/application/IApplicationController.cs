using com.amazon.foundation;

namespace com.amazon.kcp.application
{
    /**
     * Base controller of the application.
     */
    public interface IApplicationController
    {
        /// <summary>
        /// Returns the sub app that is currently active.
        /// </summary>
        ISubAppController getCurrentSubApp();
    }

    /**
     * Controller of a sub app, such as the library or the store.
     */
    public interface ISubAppController
    {
        /// <summary>
        /// Shows the sub app's current page and returns it.
        /// </summary>
        IBasePage showCurrentPage();
        /// <summary>
        /// Shows the sub app's default page and returns it.
        /// </summary>
        IBasePage showDefaultPage();
    }

    /**
     * Base interface of all pages.
     */
    public interface IBasePage
    {
        /// <summary>
        /// Attaches the page to a running command.
        /// </summary>
        void connectToCommand(com.amazon.kcp.application.Internal.ICommand command);
        void disconnectPage();
        /// <summary>
        /// Tracker the page uses to display progress.
        /// </summary>
        com.amazon.foundation.Internal.IStatusTracker getStatusTracker();
    }

    /**
     * Shows the register and deregister pages.
     */
    public interface ILoginUIFactory
    {
        void showDeregisterPage();
        void showRegisterPage();
        /// <summary>
        /// The callbacks report whether registration succeeded or was cancelled.
        /// </summary>
        void showRegisterPage(ICallback successCallback, ICallback cancelationCallback);
    }

    /**
     * Shows messages to the user.
     */
    public interface IUIMessaging
    {
        void showAlert(string title, string msg);
        /// <summary>
        /// Alert that also carries a link, with its title, URL and the ASIN it relates to.
        /// </summary>
        void showAlertWithDPLink(string title, string msg, string linkTitle, string linkURL, string asin);
    }
}
