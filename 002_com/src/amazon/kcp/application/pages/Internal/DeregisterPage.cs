/*
 * Runs device deregistration from a page. It builds a DeregisterCommand from the controller's
 * services and this page's status tracker, optionally deletes licensed content from the local
 * library first, and then connects to and executes the command. When the command's kill event
 * fires, an extra callback cleans the archived items cover cache if there was no error. The page's
 * own kill handler then notifies either the failure listeners or the success listeners.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.library.models;
using com.selvano.common.log;

namespace com.amazon.kcp.application.pages.Internal
{
    public class DeregisterPage : CBasePage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeregisterPage(IKindleApplicationController applicationController)
            : base(applicationController)
        {
            failureEventProvider = new EventProvider();
            successEventProvider = new EventProvider();
            cleanupAICache = new CleanupAICacheCallback(this);
        }

        /// <summary>
        /// Defaults forceDeregister to false.
        /// </summary>
        public void deregister(bool removeLicensedContent)
        {
            deregister(removeLicensedContent, false);
        }

        public void deregister(bool removeLicensedContent, bool forceDeregister)
        {
            DeregisterCommand cmd = new DeregisterCommand(applicationController.getAuthenticationManager(),
                                                          applicationController.getWebConnector(),
                                                          applicationController.getUpdateManager(),
                                                          removeLicensedContent,
                                                          getStatusTracker(),
                                                          applicationController.getAccountSecretProvider(),
                                                          forceDeregister);

            Log.log(Log.LOG_INFORMATION, "Starting deregister action");

            // Licensed content is deleted before the command is connected or executed, so the
            // deletion has already happened even if deregistration later fails.
            if (removeLicensedContent)
            {
                Log.log(Log.LOG_INFORMATION, "Starting removal of licensed content");
                onRemoveLicensedContent();
                Log.log(Log.LOG_INFORMATION, "Done removing licensed content");
            }

            // Connecting registers the base class's idle and kill callbacks. The cleanup callback
            // is then added to the same kill event, and both registrations happen before execute.
            connectToCommand(cmd);
            cmd.getKillEvent().register(cleanupAICache);
            cmd.execute();
        }

        public IEventProvider getFailureEventProvider()
        {
            return failureEventProvider;
        }

        public IEventProvider getSuccessEventProvider()
        {
            return successEventProvider;
        }

        public string getUserName()
        {
            return applicationController.getAuthenticationManager().getUserName();
        }
        private void onCleanupAICache()
        {
            // Skipped when the command has an error. The callback is unregistered only after a
            // cleanup runs, so on error it stays registered.
            if (!getCommand().hasError())
            {
                Log.log(Log.LOG_INFORMATION, "Starting to clean up AI cache");
                IArchivedItemsLibrary archivedItemsLibrary = applicationController.library().getArchivedItems();
                if (archivedItemsLibrary != null)
                {
                    archivedItemsLibrary.cleanupCoverCache();
                    if (getCommand().getKillEvent().isRegistered(cleanupAICache))
                    {
                        getCommand().getKillEvent().unregister(cleanupAICache);
                    }
                    Log.log(Log.LOG_INFORMATION, "Done cleaning up AI cache");
                }
            }
        }

        /// <summary>
        /// Listeners learn the outcome from the command's error flag at kill time; the base
        /// implementation is empty but is still called first.
        /// </summary>
        protected override void onCommandKilled()
        {
            base.onCommandKilled();
            if (getCommand().hasError())
            {
                failureEventProvider.notifyListeners();
            }
            else
            {
                successEventProvider.notifyListeners();
            }
        }

        private void onRemoveLicensedContent()
        {
            // When there is no local library, nothing is deleted and no error is raised.
            ILibrary localLibrary = applicationController.library().getLocalLibrary();
            if (localLibrary != null)
            {
                localLibrary.deleteLicensedContent();
            }
        }

        private class CleanupAICacheCallback : ICallback
        {
            public CleanupAICacheCallback(DeregisterPage page)
            {
                this.page = page;
            }

            public void execute()
            {
                page.onCleanupAICache();
            }

            private DeregisterPage page;
        }

        private EventProvider successEventProvider;
        private EventProvider failureEventProvider;
        private ICallback cleanupAICache;
    }
}
