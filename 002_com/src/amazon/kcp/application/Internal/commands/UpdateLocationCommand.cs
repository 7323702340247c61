/*
 * An authenticated command that fetches a book's annotations from the web service and applies the
 * server's last-read position to the local copy. authenticatedExecute hands the request and a
 * RequestFinishedCallback to the executor. When the callback fires, onRequestFinished checks the
 * executor for an error, updates the book if it is still in the library, sets the error flag and
 * kills the command. Executor errors are reported as an UpdateLocationError metric.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.util;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.library.models;
using MetricType = com.amazon.kcp.application.metrics.MetricType;
using com.amazon.kcp.Internal.webservices;
using Debug = com.amazon.kcp.debug.Debug;

namespace com.amazon.kcp.application.Internal.commands
{
	public class UpdateLocationCommand : CAuthenticatedCommand
	{
		private ILocalBookInfo bookInfo;
		
		private ILibrary localLibrary;
		
		private GetAnnotationsModel model;
		
		protected ICallback requestFinishedCallback;
		private GetAnnotationsWebservice webserviceClient;
		
		public UpdateLocationCommand(ILocalBookInfo bookInfo, ILoginUIFactory registerUIFactory, AuthenticationManager authenticationManager, ILibrary library, LightWebConnector webConnector): base(registerUIFactory, authenticationManager)
		{
			this.bookInfo = bookInfo;
			// The model, keyed by the ASIN, supplies the position and message read in
			// onRequestFinished.
			model = new GetAnnotationsModel(bookInfo.getAsin());
			localLibrary = library;
			webserviceClient = new GetAnnotationsWebservice(webConnector);
			requestFinishedCallback = new RequestFinishedCallback(this);
		}
		
		protected override void authenticatedExecute()
		{
			IAsynchronousCallback request = webserviceClient.createGetAnnotationsRequest(authenticationManager, model, null);
			executor.execute(request, requestFinishedCallback);
			// An error present right after execute ends the command at once.
			if (executor.hasError())
			{
				MetricsManager.getInstance().reportMetric("UpdateLocationCommand", "UpdateLocationError", MetricType.ERROR);
				setError(true);
				kill();
			}
		}

		private void onRequestFinished()
		{
			if (executor.hasError())
			{
				MetricsManager.getInstance().reportMetric("UpdateLocationCommand", "UpdateLocationError", MetricType.ERROR);
				setError(true);
				// On error the idle event is raised before the kill below.
				notifyIdleEvent();
			}
			else
			{
				// If the book is no longer in the local library, succeeded stays true and the command
				// ends with no error.
				ILocalBookItem localBookItem = localLibrary.getBook(bookInfo.getAsin(), false);
				bool succeeded = true;
				if (localBookItem != null)
				{
					// A false result here is what marks the command as failed; the furthest-read
					// proposal runs either way.
					succeeded = localBookItem.updateServerLastPageRead(model.getPosition(), null, 0, model.getMessage());
					localBookItem.proposeFurthestReadLocation(0);
				}
				setError(!succeeded);
			}
			kill();
		}

		/// <summary>
		/// Bridges the executor's ICallback to the private onRequestFinished.
		/// </summary>
		private class RequestFinishedCallback : ICallback
		{
			private UpdateLocationCommand command;

			public RequestFinishedCallback(UpdateLocationCommand command)
			{
				this.command = command;
			}

			public void execute()
			{
				command.onRequestFinished();
			}
		}
	}
}
