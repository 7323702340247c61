/*
 * Downloads the sidecar for one book into a temporary file under the first application path, then
 * attaches that file to the matching book in the local library. execute starts the web request
 * through the command's executor with a callback that runs onRequestFinished once the request
 * ends. That method checks the executor's error state, attaches or deletes the file, and then
 * kills the command.
 */
using System.IO;


using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.library;
using com.amazon.kcp.store.models;
using com.amazon.system.io.Internal;
using com.selvano.common.log;
using com.amazon.system.io;

namespace com.amazon.kcp.application.Internal.commands
{
	public class DownloadSidecarCommand : CCommand
	{
		private readonly string asin;
		private readonly AuthenticationManager authManager;
		private readonly string contentType;
		private readonly IFileConnectionFactory fileConnectionFactory;
		private readonly ILibraryController libraryController;
		private string pathToDownload;
		private ICallback requestFinishedCallback;
		private string sidecarFilename;
		private readonly IStatusTracker statusTracker;
		private readonly SidecarWebservice webserviceClient;

		public DownloadSidecarCommand(ILibraryController libraryController, LightWebConnector webConnector, AuthenticationManager authManager, IFileConnectionFactory fileConnectionFactory, string asin, string contentType, IStatusTracker statusTracker)
		{
			this.webserviceClient = new SidecarWebservice(webConnector);
			this.authManager = authManager;
			this.fileConnectionFactory = fileConnectionFactory;
			this.libraryController = libraryController;
			this.asin = asin;
			this.contentType = contentType;
			this.statusTracker = statusTracker;
			// Built from the ASIN and content type, e.g. ASIN B00X with type EBOK gives
			// B00X_EBOK.mbp before addTemporaryExtension adjusts it.
			this.sidecarFilename = FileSystemHelper.addTemporaryExtension(this.asin + "_" + this.contentType + ".mbp");
			this.requestFinishedCallback = new RequestFinishedCallback(this);
		}

		public override void execute()
		{
			string[] paths = this.fileConnectionFactory.getPathDescriptor().getApplicationPaths();
			// With no path the command returns before any request starts, so onRequestFinished
			// never runs and kill is not called here.
			if (paths == null || paths.Length == 0)
			{
				Log.log(LogLevel.DS_ERROR, "Can't download sidecar because no space where to download");
				return;
			}
			this.pathToDownload = paths[0];
			// The directory and file name are joined with no separator added, so the path must
			// already end in one.
			System.IO.Stream outputStream = FileSystemHelper.outputStreamFromFile(this.fileConnectionFactory, this.pathToDownload + this.sidecarFilename, true);
			IAsynchronousCallback callback = this.webserviceClient.createSidecarRequest(this.authManager, this.asin, this.contentType, new RawFileOutputStream(outputStream), this.statusTracker);
			// The finished callback is what moves the command on; the download itself writes
			// straight into the file through the stream passed above.
			this.executor.execute(callback, this.requestFinishedCallback);
		}

		private void onRequestFinished()
		{
			if (!this.executor.hasError())
			{
				com.amazon.kcp.library.models.ILocalBookItem book = this.libraryController.getLocalLibrary().getBook(this.asin, false);
				if (book != null)
				{
					if (!book.setAnnotationFile(this.pathToDownload + this.sidecarFilename, true))
					{
						// A file the book refuses is flagged as an error, reported as a metric and
						// deleted so the temporary file is not left behind.
						setError(true);

						MetricsManager.getInstance().reportMetric("DownloadSidecarCommand", "SidecarAddToLibraryFailed", MetricType.ERROR);
						FileSystemHelper.deleteFile(this.fileConnectionFactory, this.pathToDownload + this.sidecarFilename);
					}
				}
				else
				{
					// A book missing from the library only logs a warning; the file is deleted but
					// no error flag is set.
					Log.log(LogLevel.WARN, "Couldn't find ASIN " + this.asin + " in the library, can't add sidecar.");
					FileSystemHelper.deleteFile(this.fileConnectionFactory, this.pathToDownload + this.sidecarFilename);
				}
			}
			else
			{
				setError(true);
				MetricsManager.getInstance().reportMetric("DownloadSidecarCommand", "SidecarDownloadFailed", MetricType.ERROR);
				FileSystemHelper.deleteFile(this.fileConnectionFactory, this.pathToDownload + this.sidecarFilename);
			}
			kill();
		}

		/// <summary>
		/// Adapts the private onRequestFinished to the ICallback the executor expects.
		/// </summary>
		private class RequestFinishedCallback : ICallback
		{
			private DownloadSidecarCommand command;
			public RequestFinishedCallback(DownloadSidecarCommand command)
			{
				this.command = command;
			}
			public void execute()
			{
				this.command.onRequestFinished();
			}
		}


	}

}
