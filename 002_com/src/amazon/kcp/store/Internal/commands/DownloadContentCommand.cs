using System;
using System.Linq;
using System.IO;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.Internal.webservices;
using com.amazon.system.io;
using com.amazon.system.io.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.util;
using com.selvano.common.log;

namespace com.amazon.kcp.store.Internal.commands
{
    public class DownloadContentCommand : CCommand
    {
        /// <summary>
        /// A book response with this status is treated as the license-count error and parsed for an
        /// error message.
        /// </summary>
        private const int LICENSE_COUNT_ERROR_STATUS_CODE = 403;
        private const string METRICS_CLASS_NAME = "DownloadContentCommand";
        /// <summary>
        /// The value of the Hint-Sidecar-Download header that marks a sidecar as needed.
        /// </summary>
        private const string NEED_SIDECAR_HEADER = "1";

        private com.amazon.kcp.application.AuthenticationManager authManager;
        private ICallback bookDownloadFinishedCallback;
        /// <summary>
        /// A name relative to pathToDownload, already carrying the temporary extension.
        /// </summary>
        private string bookFilename;
        private System.IO.Stream bookFileStream;
        private WebServiceRequest bookRequest;
        private DownloadBookWebservice bookWebserviceClient;
        private IStringCallback contentLengthCallback;
        private IFileConnectionFactory fileConnectionFactory;
        private com.amazon.foundation.IStringCallback headersSidecarCallback;
        private IIntCallback headersStatusCodeCallback;
        private com.amazon.kcp.library.ILibraryController libraryController;
        private MessageWithOptionalLinks messageDetails;
        /// <summary>
        /// Set only by the header callback during the book request, and read when the book request
        /// finishes.
        /// </summary>
        private bool needSidecar;
        /// <summary>
        /// The first application path, cached by computePathToDownload and reused by the sidecar
        /// download.
        /// </summary>
        private string pathToDownload;
        private com.amazon.foundation.Internal.RawFileOutputStream rawSidecarStream;
        /// <summary>
        /// True only when the sidecar request ended without an executor error.
        /// </summary>
        private bool sidecarDownloaded;
        private ICallback sidecarDownloadFinishedCallback;
        private string sidecarFilename;
        private System.IO.Stream sidecarFileStream;
        private WebServiceRequest sidecarRequest;
        private SidecarWebservice sidecarWebserviceClient;
        private DownloadContentStatusTracker statusTracker;
        /// <summary>
        /// The book request writes through this adapter, so onHttpStatusCodeReceived can switch the
        /// target from the file to the error parser mid-response.
        /// </summary>
        private DataOutputStreamAdapter streamAdapter;
        private StatefulTodoItemWrapper todoItemWrapper;
        private IUIMessaging uiMessaging;

        public DownloadContentCommand(com.amazon.kcp.library.ILibraryController libraryController,
            LightWebConnector webConnector,
            IFileConnectionFactory fileConnectionFactory,
            StatefulTodoItemWrapper todoItemWrapper,            
            AuthenticationManager authManager,
            IUIMessaging uiMessaging)
        {
            this.fileConnectionFactory = fileConnectionFactory;
            this.libraryController = libraryController;
            this.todoItemWrapper = todoItemWrapper;
            statusTracker = new DownloadContentStatusTracker(todoItemWrapper);
            this.authManager = authManager;
            bookWebserviceClient = new DownloadBookWebservice(webConnector);
            sidecarWebserviceClient = new SidecarWebservice(webConnector);
            this.uiMessaging = uiMessaging;
            // Each callback object is created once and reused for every request this command
            // registers.
            bookDownloadFinishedCallback = new DownloadFinishedCallback(this);
            sidecarDownloadFinishedCallback = new DownloadSidecarFinisehdCallback(this);
            headersSidecarCallback = new HTTPHeaderReceivedCallback(this);
            headersStatusCodeCallback = new HTTPStatusCodeCallback(this);
            contentLengthCallback = new HTTPHeaderContentLengthReceivedCallback(this);
        }

        /// <summary>
        /// Closes the streams and, unless an error was recorded, registers the files with the local
        /// library. It always finishes with kill. A failure to close the book file counts as an
        /// error, while a failure to close the sidecar is only reported. sidecarFilename is null
        /// when no sidecar was needed or the sidecar failed, and it is passed on as null.
        /// </summary>
        private void addContentToLibrary()
        {
            if (bookFileStream != null)
            {
                try
                {
                    bookFileStream.Close();
                }
                catch (System.IO.IOException e)
                {
                    setError(true);
                    Log.log(Log.ERROR, "Error closing book file: " + e);
                }
            }
            // After a failed sidecar, onDownloadSidecarFinished has already closed and cleared
            // that stream, so both flags are checked here.
            if (needSidecar && sidecarDownloaded && sidecarFileStream != null)
            {
                try
                {
                    sidecarFileStream.Close();
                }
                catch (System.IO.IOException)
                {
                    MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "SidecarDownloadFailed", MetricType.ERROR);
                    Log.log(Log.ERROR, "Error closing sidecar");
                }
            }

            if (!hasError())
            {
                // The timer is cancelled on this failure as well as in the else branch, so a
                // failed download does not record a completed duration.
                if (!libraryController.getLocalLibrary().addBookFiles(bookFilename, sidecarFilename, null, null))
                {
                    MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "AddBookToLibraryFailed", MetricType.ERROR);
                    MetricsManager.getInstance().cancelMetricTimer("DownloadBook" + todoItemWrapper.getTodoItem().getKey());
                    Log.log(Log.ERROR, "Error adding book download to local library");
                    setError(true);
                }
            }
            else
            {
                MetricsManager.getInstance().cancelMetricTimer("DownloadBook" + todoItemWrapper.getTodoItem().getKey());
            }

            String metricName = "BookDownloaded";
            // Samples are timed under a separate metric name from full books.
            if (todoItemWrapper.getTodoItem().getType() == TodoItem.Type.BOOK_SAMPLE)
            {
                metricName = "SampleDownloaded";
            }
            // This uses the same "DownloadBook" plus key timer that execute started.
            MetricsManager.getInstance().stopMetricTimerIfExists(METRICS_CLASS_NAME, metricName,
                "DownloadBook" + todoItemWrapper.getTodoItem().getKey());
            kill();
        }

        /// <summary>
        /// Picks the first application path on the first call and caches it. It returns false, with
        /// a log and a metric, only while no path is available.
        /// </summary>
        private bool computePathToDownload()
        {
            if (pathToDownload == null)
            {
                String[] applicationPaths = fileConnectionFactory.getPathDescriptor().getApplicationPaths();
                if ((applicationPaths == null) || (applicationPaths.Length == 0))
                {
                    Log.log(Log.ERROR, "No locations for book storage found on file system");
                    MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "NoRootLocation", MetricType.ERROR);
                    return false;
                }
                pathToDownload = applicationPaths[0];
            }
            return true;
        }

        private void downloadBook()
        {
            // If no storage path exists, nothing beyond the log and metric in
            // computePathToDownload happens here.
            if (computePathToDownload())
            {
                String asin = todoItemWrapper.getTodoItem().getKey();
                String type = todoItemWrapper.getTodoItem().getTypeString();
                Log.log(Log.DEV, "Begin download of content with ASIN: " + asin + ", type: " + type);
                // For a key "K1" and type "T" this gives "K1_T.prc" before the temporary extension
                // is added.
                bookFilename = asin + "_" + type + ".prc";
                //Download to temporary file first, then rename when done
                bookFilename = FileSystemHelper.addTemporaryExtension(bookFilename);
                // The status tracker is passed so a failure to open the file records a state,
                // which the NoBookStream metric then includes.
                bookFileStream = FileSystemHelper.outputStreamFromFile(
                    fileConnectionFactory, 
                    pathToDownload + bookFilename, 
                    true, 
                    statusTracker);
                Log.logAssert(bookFileStream != null, "Cannot create output stream from file " + pathToDownload + bookFilename);
                if (bookFileStream == null)
                {
                    MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "NoBookStream", MetricType.ERROR, null, statusTracker.getLatestState()+"_"+statusTracker.getLatestSubstate());
                    MetricsManager.getInstance().cancelMetricTimer("DownloadBook" + asin);
                    setError(true);
                    kill();
                    return;
                }
                // The chain is file stream, then raw stream, then adapter. Only the adapter is
                // given to the request, so its target can be swapped later.
                RawFileOutputStream rawStream = new RawFileOutputStream(bookFileStream);
                streamAdapter = new DataOutputStreamAdapter();
                streamAdapter.setStream(rawStream);
                bookRequest = bookWebserviceClient.createDownloadRequest(
                    authManager, 
                    todoItemWrapper.getTodoItem(), 
                    streamAdapter, 0, 
                    statusTracker);
                // The callbacks are registered before execute, so they are in place when the
                // response headers arrive.
                bookRequest.registerHttpStatusCallback(headersStatusCodeCallback);
                bookRequest.registerHttpHeaderCallback("Hint-Sidecar-Download", headersSidecarCallback);
                bookRequest.registerHttpHeaderCallback("Content-Length", contentLengthCallback);
                // The executor can be null if kill has already run, for example from a header
                // callback.
                if (executor != null)
                    executor.execute(bookRequest, bookDownloadFinishedCallback);
            }
        }

        /// <summary>
        /// Mirrors downloadBook for the sidecar, but registers no status-code callback, so the 403
        /// handling applies only to the book request.
        /// </summary>
        private void downloadSidecar()
        {
            if (!computePathToDownload())
            {
                Log.log(Log.ERROR, "Can't download because no space where to download");
                return;
            }

            String asin = todoItemWrapper.getTodoItem().getKey();
            String type = todoItemWrapper.getTodoItem().getTypeString();

            // For a key "K1" and type "T" this gives "K1_T.mbp" before the temporary extension is
            // added.
            sidecarFilename = asin + "_" + type + ".mbp";
            sidecarFilename = FileSystemHelper.addTemporaryExtension(sidecarFilename);

            sidecarFileStream = FileSystemHelper.outputStreamFromFile(
                fileConnectionFactory, 
                pathToDownload + sidecarFilename, 
                true);
            if (sidecarFileStream == null)
            {
                Log.log(Log.ERROR, "Cannot create output stream from file " + pathToDownload + sidecarFilename);
                MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "SidecarStreamCreationError", MetricType.ERROR);
                setError(true);
                kill();
                return;
            }
            rawSidecarStream = new RawFileOutputStream(sidecarFileStream);
            sidecarRequest = sidecarWebserviceClient.createSidecarRequest(
                authManager, 
                asin, 
                type, 
                rawSidecarStream, 
                statusTracker);
            sidecarRequest.registerHttpHeaderCallback("Content-Length", contentLengthCallback);
            if (executor != null)
                executor.execute(sidecarRequest, sidecarDownloadFinishedCallback);
        }

        public override void execute()
        {
            if (todoItemWrapper.getTodoItem() != null &&
                todoItemWrapper.getTodoItem().getKey() != null)
            {
                MetricsManager.getInstance().startMetricTimer("DownloadBook" + todoItemWrapper.getTodoItem().getKey());
            }
            downloadBook();
        }

        /// <summary>
        /// Closes and deletes the partial book file. Clearing the field makes a second call, and
        /// the close in addContentToLibrary, skip the stream.
        /// </summary>
        private void flushAndDeleteBookFileStream()
        {
            // close the book file
            if (bookFileStream != null)
            {
                try
                {
                    bookFileStream.Close();
                }
                catch (System.IO.IOException e)
                {
                    Log.log(Log.ERROR, "Error closing book file" + e);
                }
                bookFileStream = null;
                FileSystemHelper.deleteFile(fileConnectionFactory, pathToDownload + bookFilename);
            }
        }

        /// <summary>
        /// Downloads are cancelled if the requests are active, which results in subsequent entry to here.  But, those cancels are async, meaning on receipt of the cancel notification there is further processing which results in this being called more than once.
        /// 
        /// This is concurrent with the possibility of cancelling by the app controller, so is sensitive to: removing the request both on cancellation and after.  And check for executor too.
        /// </summary>
        public override void kill()
        {
            // gets around concurrency bugs, kind of ugly because never really cleaned up (WebRequest) objects, but better to be null filled in that case
            // note last one out leaves light, see executor null checks later
            if (bookRequest != null)
            {
                // The field is cleared before calling kill on the request, so a re-entrant kill
                // from the cancel notification finds null and does not kill the same request
                // twice.
                WebServiceRequest tmp = bookRequest;
                bookRequest = null;
                tmp.kill();
            }
            if(sidecarRequest != null)
            {
                WebServiceRequest tmp2 = sidecarRequest;
                sidecarRequest = null;
                tmp2.kill();
            }
            
            // The executor is set to null after cancel so later callbacks and re-entrant kills
            // skip it.
            if (executor != null)
            {
                executor.cancel();
                executor = null;
            }
            base.kill();
        }
        
        private void onDownloadBookFinished()
        {
            // messageDetails exists only after a 403, and its flag is set only when the error
            // describer could be created.
            bool isCDEDownloadError = (messageDetails != null && messageDetails.isCDEDownloadError());
            if ( executor.hasError() || isCDEDownloadError)
            {
                MetricsManager.getInstance().cancelMetricTimer("DownloadBook" + todoItemWrapper.getTodoItem().getKey());
                MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "BookDownloadFailed", MetricType.ERROR);
                MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "BookDownloadFailed_" + statusTracker.getLatestState() + "_" + statusTracker.getLatestSubstate() +
                    (todoItemWrapper.getTodoItem().getServerFailureCode() != null ? "_" + todoItemWrapper.getTodoItem().getServerFailureCode() : ""),
                    MetricType.ERROR);

                if (isCDEDownloadError)
                {
                    // The state goes straight to the wrapper rather than the status tracker, so
                    // the tracker's latest state used in metric names is not changed by it.
                    todoItemWrapper.reportState(StatefulTodoItemWrapper.Error.CDE_ERROR.ToString(), null);
                    if (uiMessaging != null)
                    {
                        // The linked alert is shown only when both the link URL and the link title
                        // are non-empty; otherwise a plain alert is shown.
                        if (!Utils.isNullOrEmpty(messageDetails.getLinkURL()) && !Utils.isNullOrEmpty(messageDetails.getLinkTitle()))
                            uiMessaging.showAlertWithDPLink(messageDetails.getTitle(), messageDetails.getMessage(), messageDetails.getLinkURL(), messageDetails.getLinkTitle(), todoItemWrapper.getTodoItem().getKey());
                        else
                            uiMessaging.showAlert(messageDetails.getTitle(), messageDetails.getMessage());
                    }
                }
                
                // The partial file is removed before the error is set and the command is killed.
                flushAndDeleteBookFileStream();
                setError(true);
                kill();
            }
            else
            {
                //The book file has downloaded now we need to see if we need to download the sidecar
                if (needSidecar)
                {
                    downloadSidecar();
                }
                else
                {
                    addContentToLibrary();
                }
            }
        }

        private void onDownloadSidecarFinished()
        {
            // A sidecar failure does not fail the whole download: the partial sidecar is deleted
            // and its name cleared, so the library receives the book file alone.
            sidecarDownloaded = !(executor.hasError());

            if (!sidecarDownloaded)
            {
                Log.log(Log.ERROR, "Downloading sidecar failed");
                MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "SidecarDownloadError", MetricType.ERROR);
                try
                {
                    sidecarFileStream.Close();
                }
                catch (System.IO.IOException)
                {
                    Log.log(Log.ERROR, "Error closing sidecar");
                }
                sidecarFileStream = null;
                FileSystemHelper.deleteFile(fileConnectionFactory, pathToDownload + sidecarFilename);
                sidecarFilename = null;
            }
            addContentToLibrary();
        }

        /// <summary>
        /// Registered on both the book and the sidecar requests. For example, a header of "5000"
        /// with 4000 bytes free on the first application path reports FILE_SYSTEM_FULL and kills
        /// the command. With no application paths, availableSpace stays at Int64.MaxValue and the
        /// check passes. A header that cannot be parsed is only logged, and the download continues.
        /// </summary>
        private void onHttpHeadersContentLengthReceived(String header)
        {
            try
            {
                Int64 expectedFileLength = Convert.ToInt64(header);
                Int64 availableSpace = Int64.MaxValue;
                String[] pathsArray = fileConnectionFactory.getPathDescriptor().getApplicationPaths();
                // This local value only serves as the substate of the full-disk report and does
                // not change the field of the same name.
                String pathToDownload = null;
                if (pathsArray.Length > 0)
                {
                    pathToDownload = pathsArray[0];
                    availableSpace = fileConnectionFactory.avaliableSizeForPath(pathsArray[0]);
                }
                if (availableSpace < expectedFileLength)
                {
                    MetricsManager.getInstance().reportMetric(METRICS_CLASS_NAME, "FileSystemFull", MetricType.INFO);
                    statusTracker.reportState(StatefulTodoItemWrapper.Error.FILE_SYSTEM_FULL.ToString(), pathToDownload);
                    setError(true);
                    kill();
                }
            }
            catch (System.Exception e)
            {
                Log.log(Log.ERROR, "Error parsing Content-Length header", e);
            }
        }

        private void onHttpHeadersReceived(String header)
        {
            // Any other value leaves needSidecar unchanged.
            if (header.Equals(NEED_SIDECAR_HEADER))
            {
                Log.log(Log.DEBUG, "Sidecar needed for book download");
                needSidecar = true;
            }
        }

        /// <summary>
        /// On 403, the rest of the response body is sent to a SAX parser that fills messageDetails,
        /// instead of the book file. If no describer is returned, the body keeps going to the file,
        /// and failure is decided by the executor error alone.
        /// </summary>
        private void onHttpStatusCodeReceived(int status)
        {
            if (status == LICENSE_COUNT_ERROR_STATUS_CODE)
            {
                messageDetails = new MessageWithOptionalLinks();
                SAXDescriberHandler describer = DownloadBookWebservice.getNewCDEDownloadErrorDescriber(todoItemWrapper.getTodoItem(), messageDetails);
                if (describer != null)
                {
                    messageDetails.setCDEDownloadError(true);
                    SAXParser parser = new SAXParser(describer);
                    CharOutputStreamWriter writer = new CharOutputStreamWriter(parser, "UTF-8");
                    // From here on, the response bytes are decoded as UTF-8 and parsed, so the
                    // book file receives none of the error body.
                    streamAdapter.setStream(writer);
                    Log.log(Log.DEBUG, "Ran out of license counts for book download");
                }
            }
        }

        /// <summary>
        /// Keeps the last state and substate reported while forwarding every call to the wrapped
        /// tracker unchanged.
        /// </summary>
        private class DownloadContentStatusTracker : IStatusTracker
        {
            private String latestState;
            private String latestSubstate;
            private IStatusTracker statusTracker;

            public DownloadContentStatusTracker(IStatusTracker statusTracker)
            {
                this.statusTracker = statusTracker;
            }

            public String getLatestState()
            {
                return latestState;
            }

            public String getLatestSubstate()
            {
                return latestSubstate;
            }

            public void reportCurrentProgress(long progress)
            {
                statusTracker.reportCurrentProgress(progress);
            }

            public void reportState(String state, String substate)
            {
                latestState = state;
                latestSubstate = substate;
                statusTracker.reportState(state, substate);
            }

            public void setMaxProgress(long max)
            {
                statusTracker.setMaxProgress(max);
            }
        }

        /// <summary>
        /// Each nested callback below holds only the owning command and forwards its single call to
        /// the matching private handler.
        /// </summary>
        private class DownloadFinishedCallback : ICallback
        {
            private DownloadContentCommand dcc;

            public DownloadFinishedCallback(DownloadContentCommand dcc)
            {
                this.dcc = dcc;
            }

            public void execute()
            {
                dcc.onDownloadBookFinished();
            }
        }

        /// <summary>
        /// Runs when the sidecar request completes and leads to addContentToLibrary whether or not
        /// the sidecar succeeded.
        /// </summary>
        private class DownloadSidecarFinisehdCallback : ICallback
        {
            private DownloadContentCommand dcc;

            public DownloadSidecarFinisehdCallback(DownloadContentCommand dcc)
            {
                this.dcc = dcc;
            }

            public void execute()
            {
                dcc.onDownloadSidecarFinished();
            }
        }

        private class HTTPHeaderContentLengthReceivedCallback : IStringCallback
        {
            private DownloadContentCommand dcc;

            public HTTPHeaderContentLengthReceivedCallback(DownloadContentCommand dcc)
            {
                this.dcc = dcc;
            }

            public void execute(String header)
            {
                dcc.onHttpHeadersContentLengthReceived(header);
            }
        }

        /// <summary>
        /// Receives only the value of the Hint-Sidecar-Download header it was registered for.
        /// </summary>
        private class HTTPHeaderReceivedCallback : IStringCallback
        {
            private DownloadContentCommand dcc;

            public HTTPHeaderReceivedCallback(DownloadContentCommand dcc)
            {
                this.dcc = dcc;
            }

            public void execute(String header)
            {
                dcc.onHttpHeadersReceived(header);
            }
        }

        /// <summary>
        /// Receives the book response status, which decides whether the body is redirected to the
        /// error parser.
        /// </summary>
        private class HTTPStatusCodeCallback : IIntCallback
        {
            private DownloadContentCommand dcc;

            public HTTPStatusCodeCallback(DownloadContentCommand dcc)
            {
                this.dcc = dcc;
            }

            public void execute(int status)
            {
                dcc.onHttpStatusCodeReceived(status);
            }
        }

        /// <summary>
        /// Filled by the error describer while the 403 body is parsed. The title, message and
        /// optional link are then used for the alert in onDownloadBookFinished.
        /// </summary>
        public class MessageWithOptionalLinks
        {
            private bool _isCDEDownloadError;
            private string linkTitle;
            private string linkURL;
            private string message;
            private string title;

            public string getLinkTitle()
            {
                return linkTitle;
            }

            public string getLinkURL()
            {
                return linkURL;
            }

            public string getMessage()
            {
                return message;
            }

            public string getTitle()
            {
                return title;
            }

            public bool isCDEDownloadError()
            {
                return _isCDEDownloadError;
            }

            public void setCDEDownloadError(bool isCDEDownloadError)
            {
                _isCDEDownloadError = isCDEDownloadError;
            }

            public void setLinkTitle(string linkTitle)
            {
                this.linkTitle = linkTitle;
            }

            public void setLinkURL(string url)
            {
                linkURL = url;
            }

            public void setMessage(string message)
            {
                this.message = message;
            }

            public void setTitle(string title)
            {
                this.title = title;
            }
        }
    }
}
