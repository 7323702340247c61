/*
 * Sends the local library's watermark and ASIN lists to an upload URL as one web service request,
 * then ends itself. The constructor reads the library and builds both the request and its finish
 * callback up front, so execute only hands the stored request to the command's executor. When the
 * executor finishes, the nested callback calls onRequestFinished, which copies the executor's
 * error state onto the command and kills it.
 */
using System.Collections.Generic;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.Internal.webservices;
using com.amazon.kcp.library.models;
using com.amazon.kcp.application.Internal.commands;
using com.selvano.common.log;

namespace com.amazon.kcp.library.Internal.commands
{
    /**
     * This command will gather the asin and watermark string data from the local library
     * and use that to call the bulk upload webservice.
     */
    public class UploadWatermarkSnapshotCommand : CCommand
    {
        /// <summary>
        /// Gives the executor an ICallback that leads back into the owning command's private finish
        /// handler.
        /// </summary>
        private class RequestFinshedCallback : ICallback
        {
            private UploadWatermarkSnapshotCommand command;

            public RequestFinshedCallback(UploadWatermarkSnapshotCommand command)
            {
                this.command = command;
            }

            /// <inheritDoc/>
            public void execute()
            {
                command.onRequestFinished();
            }
        }

        private ICallback onRequestFinishedCallback;
        private WebServiceRequest request;

        public UploadWatermarkSnapshotCommand(CLibrary localLibrary,  string uploadURL,
                                              LightWebConnector webConnector,  AuthenticationManager authManager)
        {
            UploadWatermarkSnapshotWebservice webservice = new UploadWatermarkSnapshotWebservice(webConnector);

            List<string> watermarks = new List<string>();
            List<string> asins = new List<string>();

            // Both lists start empty and are filled here, so the request carries the library's
            // contents as they are when the command is built, not when it is executed.
            localLibrary.getWatermarkAndAsinData(watermarks, asins);

            // The post body is written as UTF-8 into an in-memory string stream that the
            // webservice receives.
            IDataOutputStream binaryPostData = new CharOutputStreamWriter(new CStringOutputStream (), "UTF-8");

            this.request = (WebServiceRequest)webservice.createUploadWatermarkSnapshotRequest(uploadURL, watermarks, asins, binaryPostData,
                    authManager, null);

            onRequestFinishedCallback = new RequestFinshedCallback(this);
        }

        /// <inheritDoc/>
        override
        public     void execute()
        {
            Log.logAssert(request != null, "The request we are trying to execute is null.");
            // A null request marks the command as failed and kills it instead of passing null to
            // the executor.
            if (request == null)
            {
                setError(true);
                kill();
                return;
            }
            this.executor.execute(request, onRequestFinishedCallback);
        }

        private     void onRequestFinished()
        {
            // The error flag comes from the executor, so a failed upload is visible on the command
            // before kill.
            this.setError(this.executor.hasError());

            this.kill();
        }

    }
}
