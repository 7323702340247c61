/*
 * A page that registers the device through a RegisterCommand and reports the outcome through three
 * event providers: success, failure and cancelation. register builds the command from the
 * application controller's managers, connects the page to it and runs it. When the command is
 * killed, onCommandKilled notifies failure listeners if the command has an error and success
 * listeners otherwise. cancel notifies cancelation listeners directly. Callbacks passed to the
 * constructor go to the success and cancelation providers.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.winphone.util;

namespace com.amazon.kcp.application.pages.Internal
{
	public class RegisterPage : CBasePage
	{
		public RegisterPage(IKindleApplicationController applicationController) : this(applicationController, null, null)
		{
		}

		public RegisterPage(IKindleApplicationController applicationController, ICallback onSuccessAction, ICallback onCancelAction) : base(applicationController)
		{
			successEventProvider = new EventProvider();
			failureEventProvider = new EventProvider();
			cancelationEventProvider = new EventProvider();
			// Null actions are skipped, so the one-argument constructor starts with no listeners.
			if (onSuccessAction != null)
			{
				successEventProvider.register(onSuccessAction);
			}
			if (onCancelAction != null)
			{
				cancelationEventProvider.register(onCancelAction);
			}
		}

		public void cancel()
		{
			cancelationEventProvider.notifyListeners();
		}

		public IEventProvider getCancelationEventProvider()
		{
			return cancelationEventProvider;
		}

		public IEventProvider getFailureEventProvider()
		{
			return failureEventProvider;
		}

		public IEventProvider getSuccessEventProvider()
		{
			return successEventProvider;
		}

		protected override void onCommandKilled()
		{
			// The base handling runs first, before either event is raised.
			base.onCommandKilled();
			if (getCommand().hasError())
			{
				failureEventProvider.notifyListeners();
				return;
			}
			successEventProvider.notifyListeners();
		}

		public void register(string email, string password, IStatusTracker statusTracker)
		{
			RegisterCommand command = new RegisterCommand(applicationController.getAuthenticationManager(), applicationController.getSynchronizationManager(), applicationController.getWebConnector(), applicationController.getDownloadManager(), applicationController.getInternalVersionNumber(), statusTracker, email, password);
			connectToCommand(command);
			command.execute();
		}

		private EventProvider cancelationEventProvider;

		private EventProvider failureEventProvider;

		private EventProvider successEventProvider;
		
	}
}
