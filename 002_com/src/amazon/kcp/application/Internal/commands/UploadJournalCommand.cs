/*
 * Uploads a journal string as an authenticated command through SidecarWebservice. The constructor
 * builds the request right away, and authenticatedExecute runs it on the executor with a callback
 * that leads to onUploadRequestFinished. That method resets the annotation cache's journal only if
 * the upload succeeded and the cache still matches the uploaded journal, ignoring timestamps.
 * Otherwise it reports a metric and sets the error flag. It always ends by calling kill.
 */
using System;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.store.Internal.commands;
using com.selvano.common.log;

namespace com.amazon.kcp.application.Internal.commands
{
	/// <summary>
	/// This class sends the given journal to CDE.  Once the upload has succeeded and the
	/// annotation cache still holds the same journal, the cache's journal is reset.
	/// </summary>
	public class UploadJournalCommand : CAuthenticatedCommand
	{
		private class UploadRequestFinishedCallBack : ICallback
		{
			private UploadJournalCommand command;
			public UploadRequestFinishedCallBack(UploadJournalCommand command)
			{
				this.command = command;
			}
			public void execute()
			{
				command.onUploadRequestFinished();
			}
		}

		public UploadJournalCommand(IKindleApplicationController appController, String journal, long timeoutInMilliseconds) : base((ILoginUIFactory)appController, appController.getAuthenticationManager(), false)
		{
			this.appController = appController;
			this.journal = journal;
			this.timeout = timeoutInMilliseconds;
			uploadRequestFinishedCallback = new UploadJournalCommand.UploadRequestFinishedCallBack(this);

			Log.log(Log.DEBUG, "Uploading journal: " + this.journal);
			createUploadRequest();
		}

		protected override void authenticatedExecute()
		{
			executor.execute(uploadRequest, uploadRequestFinishedCallback);
		}

		private void createUploadRequest()
		{
			// The response body is not needed, so it is written into a NullOutputStream.
			IDataOutputStream nullStream = new NullOutputStream();

			SidecarWebservice webservice = new SidecarWebservice(appController.getWebConnector());
			uploadRequest = webservice.createUploadJournalRequest(appController.getAuthenticationManager(), journal, nullStream, null);
			// A timeout of zero or less leaves the request's own default timeout in place.
			if (timeout > 0)
			{
				uploadRequest.SetTimeout(timeout);
			}
		}

		/// <summary>
		/// While the request is still running, kill only stops the executor. The base kill runs on
		/// the later call from onUploadRequestFinished or when the executor is idle.
		/// </summary>
		public override void kill()
		{
			if(executor.isRunning())
			{
				executor.stop();
			}
			else
			{
				base.kill();
			}
		}

		private void onUploadRequestFinished()
		{
			if (!executor.hasError())
			{
				IAnnotationCache cache = appController.getAnnotationCache();
				// If the cache changed during the upload, resetting it would drop unsent entries,
				// so it is left alone and the command is marked failed.
				if (cache.equalsIgnoreJournalTimestamp(journal))
				{
					cache.resetJournal();
				}
				else
				{
					MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "UploadJournalError", MetricType.ERROR);
					Log.log(Log.ERROR, "local annotation cache changed during upload, not resetting, good thing CDE is idempotent");
					setError(true);
				}
			}
			else
			{
				MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "UploadJournalError", MetricType.ERROR);
				setError(true);
			}
			kill();
		}

		// param 1
		private IKindleApplicationController appController;

		// extra input data
		private String journal;
		private long timeout;

		// Other stuff
		private WebServiceRequest uploadRequest = null;
		private ICallback uploadRequestFinishedCallback;

		/// <summary>
		///  Used with MetricsManager
		/// </summary>
		private const string METRICS_CLASS_NAME = "UploadJournalCommand";
	}
}
