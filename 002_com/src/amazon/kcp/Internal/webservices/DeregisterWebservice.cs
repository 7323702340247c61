using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.util;
using com.amazon.winphone.util;

namespace com.amazon.kcp.Internal.webservices
{
    public class DeregisterWebservice : KindleStoreWebServiceClient
    {
        public DeregisterWebservice(LightWebConnector webConnector)
              : base(webConnector)
        {
        }

        /// <summary>
        /// Create a request to the deregister webservice to deregister the device.
        /// </summary>
        /// <param name="model"> The model to fill with the response. </param>
        /// <param name="licensedContentRemoved"> Whether licensed content has been removed. </param>
        /// <param name="statusTracker"> Tracker for the status of the request. </param>
        /// <returns> An asynchronous web service request to deregister the device. </returns>
        public IAsynchronousCallback createDeregisterRequest(AuthenticationManager authenticationManager, DeregisterModel model, bool licensedContentRemoved, IStatusTracker statusTracker)
        {
            WebserviceURL webserviceURL = KindleWebServiceURLs.getDeregisterURL();
            // The nonce is added after the query string, and the headers below are signed over
            // this same relative URL, so the signed path and the requested path stay identical.
            string deregisterURL = Utils.addNonceToURL(webserviceURL.getPath() + "?contentDeleted=" + (licensedContentRemoved ? "true" : "false"));

            SAXDescriberHandler describer = getNewDeregisterDescriber(model);
            // A null describer returns null before any headers are signed or any request is built.
            if (describer == null)
            {
                return null;
            }
            Hashtable<string, string> headers = generateSignedHeaders(authenticationManager, "GET", deregisterURL, "");
            // The base URL is joined with the signed relative URL, not getFullURL, so the query
            // string and nonce are kept.
            WebServiceRequest req = WebServiceRequest.createRequest(wc, webserviceURL.getBaseURL() + deregisterURL, describer, statusTracker,headers, 1);

            // createRequest may return null; that null is passed back to the caller unchanged.
            if (req != null)
            {
                req.SetTimeout(webserviceURL.getTimeout());
                req.SetExpectedContentType("text/xml".ToCharArray());
            }
            return req;
        }

        /// <summary>
        /// Create a new <code>SAXDescriberHandler</code> from the contents of a given <code>DeregisterModel</code>.
        /// </summary>
        /// <param name="model"> The model to fill with the response. </param>
        /// <returns> A new <code>SAXDescriberHandler</code> from the contents of the given <code>DeregisterModel</code>. </returns>
        public static SAXDescriberHandler getNewDeregisterDescriber(DeregisterModel model)
        {
            bool allOK = true;
		
            SAXDescriberHandler describer = new SAXDescriberHandler();
            SAXDescriberNode rootNode = describer.getRootNode();

            SAXDescriberNode responseNode = rootNode.getNewChild();
            if (responseNode == null)
            {
                return null;
            }
            // allOK carries a failed setName("response") forward to the check below, so any naming
            // failure yields null.
            allOK = allOK && responseNode.setName("response");

            SAXDescriberNode registrationIdNode = responseNode.getNewChild();
            if (registrationIdNode == null)
            {
                return null;
            }
            // The text of the response/status element goes to model.setStatus; the lambda captures
            // model, so the status is set only while parsing runs.
            if ((!allOK) || (!registrationIdNode.setName("status")) || (!registrationIdNode.setContentMapping(new StringValueMapping(new EventProviderCallback<string>((string value) =>
            {
                model.setStatus(value);
            })))))
            {
                // Any failure returns null, never a partly built describer.
                describer = null;
            }
		
            return describer;
        }
    }
}
