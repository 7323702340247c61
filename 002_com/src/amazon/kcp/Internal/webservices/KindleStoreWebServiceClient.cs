/*
 * Builds asynchronous XML web service requests for the store. A shared base class appends a client
 * ID query parameter and builds either a cookie header table or a signed-digest header table. Each
 * of the two subclasses puts together three things: a request URL, a SAX describer tree that maps
 * response tags onto model setters, and a WebServiceRequest with a timeout and text/xml as the
 * expected content type. The describer is built before the request, and if it cannot be built no
 * request is created and null is returned. Parsed values reach the models only through callbacks
 * fired while the response is parsed, so running the request fills the model as a side effect.
 */
using System;
using System.Linq;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp;
using com.amazon.kcp.application;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.library;
using com.amazon.kcp.store.models.Internal;
using com.amazon.system.util;
using com.amazon.winphone.util;
using com.selvano.common.log;

namespace com.amazon.kcp.Internal.webservices
{
    /// <summary>
    /// Base for the store clients: it holds the connector that every request is created on, plus
    /// helpers for URL and header building.
    /// </summary>
    public abstract class KindleStoreWebServiceClient
    {
        // if timeout, retry automatically.
        public const int DEFAULT_NUM_RETRY = 1;

        /// <summary>
        /// The two separators for the clientID parameter: '?' starts a query string and '&amp;'
        /// extends one that already exists. addClientID picks between them.
        /// </summary>
        private const String URL_CLIENT_ID_Q = "?clientID=";
        private const String URL_CLIENT_ID_A = "&clientID=";

        /// <summary>
        /// The connector is stored as given and handed to every WebServiceRequest that subclasses
        /// create.
        /// </summary>
        public KindleStoreWebServiceClient(LightWebConnector wc)
        {
            this.wc = wc;
        }

        /// <summary>
        /// Appends the device type ID as clientID, choosing the separator by looking for any '?' in
        /// the URL. For example, "path" becomes "path?clientID=" plus the ID, while "path?asin=B1"
        /// becomes "path?asin=B1&amp;clientID=" plus the ID. The ID is appended as is, without URL
        /// encoding.
        /// </summary>
        protected String addClientID(String url)
        {
            String urlClientID;
            if (url.IndexOf("?") > -1)
            {
                urlClientID = URL_CLIENT_ID_A;
            }
            else
            {
                urlClientID = URL_CLIENT_ID_Q;
            }
            return url + urlClientID + DeviceInformationProviderFactory.getProvider().getDeviceTypeId();
        }

        /// <summary>
        /// Returns a table holding a single "cookie" header with the x-fsn value when the
        /// authentication manager has a cookie, and an empty table otherwise. Callers pass the
        /// table on in either case.
        /// </summary>
        protected static Hashtable<string, string> generateCookieHeader(AuthenticationManager authenticationManager)
        {
            Hashtable<string, string> headers = new Hashtable<String, String>();
            if (authenticationManager.getCookie() != null)
            {
                headers.Add("cookie", "x-fsn=" + authenticationManager.getCookie());
            }

            return headers;
        }

        /// <summary>
        /// Asks the request signer for a digest over the verb, path and body. Only when a non-null
        /// digest comes back are both the digest header and the authentication token header added,
        /// so the two are sent together or not at all. A null digest yields an empty table.
        /// </summary>
        protected static Hashtable<string, string> generateSignedHeaders(AuthenticationManager authenticationManager, string httpVerb, string urlPath, string httpBody)
        {
            Hashtable<string, string> headers = new Hashtable<String, String>();
            String digest = authenticationManager.getRequestSigner().digestHeaderForRequest(httpVerb, urlPath, httpBody);
            if (digest != null)
            {
                headers.Add("X-ADP-Request-Digest", digest);
                headers.Add("X-ADP-Authentication-Token", authenticationManager.getAdpToken());
            }

            return headers;
        }

        // Class variables
        protected LightWebConnector wc;
    }


    /**
  * A web service client for trying a "buy from the store" request.
  */
    public class TryWebservice : KindleStoreWebServiceClient
    {

        /// <summary>
        /// Passes the connector to the base class so that createTryRequest can build requests on
        /// it.
        /// </summary>
        public TryWebservice(LightWebConnector wc)
            : base(wc)
        {
        }


        /**
         * Create a new asynchronous web service request for trying a purchase from the store   
         * @param authManager the authentication manager providing the cookie
         * @param model the model holding the book to get and receiving the result
         * @param statusTracker the status to give this request
         * @return the request
         */
        public IAsynchronousCallback createTryRequest(AuthenticationManager authManager, BuyResultsModel model, IStatusTracker statusTracker)
        {

            // Get the web service url
            WebserviceURL url = KindleWebServiceURLs.getTryURL();
            // The full URL is taken before any query is appended; the same url object later
            // supplies the request timeout.
            string webServiceURL = url.getFullURL();

            // Create the handler
            SAXDescriberHandler saxHandler = getNewTryDescriber(model);
            // Without a describer the response could not be mapped onto the model, so no request
            // is created and the caller receives null.
            if (saxHandler == null)
            {
                return null;
            }

            // The ASIN becomes the first query parameter, so the '?' it adds makes addClientID use
            // '&'. The ASIN is appended without encoding.
            webServiceURL += "?asin=" + model.getBookDetails().getAsin();

            webServiceURL = addClientID(webServiceURL);

            // This request sends only the cookie header; the signed-header helper is not used
            // here.
            Hashtable<string, string> headers = KindleStoreWebServiceClient.generateCookieHeader(authManager);

            // Create the request
            WebServiceRequest request = WebServiceRequest.createRequest(wc, webServiceURL, saxHandler, statusTracker, headers);

            // Let request timeout at a longer period
            if (request != null)
            {
                // Reached only when createRequest returned a request; the timeout comes from the
                // endpoint's url object and the content type is passed as a char array.
                request.SetTimeout(url.getTimeout());

                // Set the expected content type
                request.SetExpectedContentType("text/xml".ToCharArray());
            }

            // May be null, either because the describer failed or because createRequest returned
            // none, so callers must check.
            return request;
        }

        /**
         * Returns a new instance of the describer
         * 
         * @return the new describer for the try webservice
         */
        public static SAXDescriberHandler getNewTryDescriber(BuyResultsModel model)
        {

            // success collects the result of each setter; any false turns the whole handler into
            // null at the end, so a partly described tree is never returned.
            bool success = true;

            // Create the root node
            SAXDescriberHandler saxHandler = new SAXDescriberHandler();
            // The describer mirrors the XML: the root's first child matches Response, and that
            // node's child matches Message and maps its text content onto the model.
            SAXDescriberNode node = saxHandler.getRootNode().getNewChild();
            // A failed child allocation aborts at once with null.
            if (node == null)
            {
                return null;
            }
            success = success && node.setName("Response");

            // Create a named node for the "Message"
            SAXDescriberNode node2 = node.getNewChild();
            if (node2 == null)
            {
                return null;
            }
            // Short-circuit order matters here: once success is false, setName and
            // setContentMapping on node2 are never called and the handler is dropped. A false from
            // either setter drops it too.
            if ((!success) ||
                !node2.setName("Message") ||
                !node2.setContentMapping(new StringValueMapping(
                    new EventProviderCallback<String>((value) =>
                    {
                        // Runs during parsing when the Message text is delivered, and stores the
                        // raw string in the model.
                        model.setMessage(value);
                    }))))
            {
                saxHandler = null;
            }

            // Null tells createTryRequest to return null instead of a request.
            return saxHandler;
        }
    }


    /**
     * A webservice client for fetching browse nodes from the kindle store.
     */
    public class GetBrowseNodesWebservice : KindleStoreWebServiceClient
    {

        /// <summary>
        /// Passes the connector to the base class so that createGetBrowseNodesRequest can build
        /// requests on it.
        /// </summary>
        public GetBrowseNodesWebservice(LightWebConnector webConnector)
            : base(webConnector)
        {
        }

        /**
         * Creates a new webrequest for getting browse nodes from the kindle store. 
         * 
         */
        public IAsynchronousCallback createGetBrowseNodesRequest(CBrowseModel model, IStatusTracker statusTracker)
        {
            bool success = true;

            SAXDescriberHandler handler = null;

            WebServiceRequest request = null;

            // Get the web service url
            WebserviceURL url = KindleWebServiceURLs.getGetBrowseNodesURL();
            string webServiceURL = url.getFullURL();
            // A node ID of 0 leaves out the nodeID parameter. For example, ID 1234 gives
            // "...?nodeID=1234&clientID=..." while 0 gives "...?clientID=...".
            if (model.getNodeId() != 0L)
            {
                webServiceURL += "?nodeID=" + model.getNodeId();
            }

            webServiceURL = addClientID(webServiceURL);

            // Create the describer
            if (success && (handler = getNewBrowseNodesDescriber(model)) != null)
            {
                // The request is created only after a describer exists. Unlike the try request, it
                // is created with DEFAULT_NUM_RETRY and without a header table, so no cookie
                // header is passed.
                request = WebServiceRequest.createRequest(wc, webServiceURL, handler,
                        statusTracker, DEFAULT_NUM_RETRY);
                success = request != null;
            }
            else
            {
                success = false;
            }

            // Set the timeout of the request
            if (request != null)
            {
                // Runs only for a non-null request; the timeout comes from the endpoint's url
                // object, just as in the try request.
                request.SetTimeout(url.getTimeout());

                // Set the expected content type
                request.SetExpectedContentType("text/xml".ToCharArray());
            }

            // Null when either the describer or the request could not be built.
            return request;
        }

        /**
         * Returns a new instance of a class for describing the getBrowseNodes web service request result.
         * 
         * <Response>
         *  <Children>
         *      <ChildCount>n</ChildCount>
         *      <Items>
         *          <Item>
         *              <Name>Name for child node</Name>
         *              <NodeID>Node id for child node</NodeID>
         *              <Count>Item count for child node</Count>
         *          </Item>
         *          <Item>
         *          </Item>
         *          <Item>
         *          </Item>
         *      </Items>
         *  </Children>
         *  <Ancestors>
         *      <AncestorCount>n</AncestorCount>
         *      <Items>
         *          <Item>
         *              <Name>Name for ancestor node</Name>
         *              <NodeID>Node id for child node</NodeID>
         *              <Count>Item count for ancestor node</Count>
         *          </Item>
         *          <Item>
         *          </Item>
         *      </Items>
         *  </Ancestors> 
         * </Response>
         * 
         * @return the new describer for the get browse nodes webservice
         */
        public static SAXDescriberHandler getNewBrowseNodesDescriber(CBrowseModel model)
        {

            // Setup the describer
            SAXDescriberNode node1 = null, node2 = null, node3 = null, node4 = null, node5 = null, node6 = null, node7 = null, node8 = null, node9 = null, node10 = null, node11 = null, node12 = null, node13 = null, node14 = null;
            // A single BrowseNode is reused for every Item; each completed Item is cloned into a
            // list and then emptied, so a missing tag leaves its field at the default.
            SAXDescriberHandler saxHandler = null;
            // Every Name, NodeID and Count callback in both the Children and the Ancestors branch
            // writes into this same instance. Each Item completion callback therefore has to
            // consume the instance and empty it before the next Item's fields arrive.
            BrowseNode browseNode = new BrowseNode();

            // Collects the result of every setName, setContentMapping and setTagCallback call. It
            // is read in the final Count condition, which drops the whole handler if any earlier
            // setter returned false.
            bool success = true;

            // Create handler and root node
            saxHandler = new SAXDescriberHandler();
            // node1 matches Response. Its two children describe Children and Ancestors, and each
            // of those has a count element and an Items list of Item elements.
            node1 = saxHandler.getRootNode().getNewChild();
            if (node1 == null)
            {
                return null;
            }
            success = success && node1.setName("Response");
            {

                // Create the children node
                node8 = node1.getNewChild();
                if (node8 == null)
                {
                    // Any getNewChild failure returns null at once, which discards the partly
                    // built tree.
                    return null;
                }
                success = success && node8.setName("Children");
                {

                    // Create the child count node
                    node9 = node8.getNewChild();
                    if (node9 == null)
                    {
                        return null;
                    }
                    // ChildCount text is converted with Convert.ToInt32. Unparsable or
                    // out-of-range text is swallowed and the model's child count keeps its current
                    // value; null text converts to 0.
                    success = success && node9.setName("ChildCount") && node9.setContentMapping(new StringValueMapping(
                            new EventProviderCallback<String>((value) =>
                            {
                                try
                                {
                                    model.setChildCount(Convert.ToInt32(value));
                                }
                                catch (Exception)
                                {
                                }
                            })));

                    // Create the items node
                    node10 = node8.getNewChild();
                    if (node10 == null)
                    {
                        return null;
                    }
                    // Fires when the Children Items element is complete, and marks the child
                    // result list as loaded.
                    success = success && node10.setName("Items") && node10.setTagCallback(SAXDescriberHandlerLifetimeEnum.NODE_HANDLING_COMPLETE,
                            new GenericCallback(
                            new EventProviderCallback(() =>
                            {
                                model.getResultList().setLoaded();
                            })));
                    {

                        // Create the item node
                        node11 = node10.getNewChild();
                        if (node11 == null)
                        {
                            return null;
                        }
                        success = success && node11.setName("Item") && node11.setTagCallback(SAXDescriberHandlerLifetimeEnum.NODE_HANDLING_COMPLETE,
                                new GenericCallback(
                                new EventProviderCallback(() =>
                                {
                                    // Children with a count of 0 or less are left out of the
                                    // result list. browseNode is emptied either way, so the next
                                    // Item starts from empty() values.
                                    if (browseNode.getCount() > 0)
                                    {
                                        model.getResultList().add(browseNode.cloneModel());
                                    }
                                    browseNode.empty();
                                })));
                        {

                            // Create the name node
                            node12 = node11.getNewChild();
                            if (node12 == null)
                            {
                                return null;
                            }
                            // Name text is stored on the shared node as delivered, without
                            // trimming or checks.
                            success = success && node12.setName("Name") && node12.setContentMapping(new StringValueMapping(
                                    new EventProviderCallback<String>((value) =>
                                    {
                                        browseNode.setName(value);
                                    })));

                            // Create the id node
                            node13 = node11.getNewChild();
                            if (node13 == null)
                            {
                                return null;
                            }
                            success = success && node13.setName("NodeID") && node13.setContentMapping(new StringValueMapping(
                                    new EventProviderCallback<String>((value) =>
                                    {
                                        try
                                        {
                                            // NodeID is converted as Int64. Failures are ignored
                                            // silently and the node keeps whatever ID it already
                                            // holds.
                                            browseNode.setNodeId(Convert.ToInt64(value));
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    })));

                            // Create the count node
                            node14 = node11.getNewChild();
                            if (node14 == null)
                            {
                                return null;
                            }
                            success = success && node14.setName("Count") && node14.setContentMapping(new StringValueMapping(
                                    new EventProviderCallback<String>((value) =>
                                    {
                                        try
                                        {
                                            // Count is converted as Int32. Unlike the other
                                            // numeric fields, a failure here is logged; the node
                                            // keeps its current count, which then decides whether
                                            // the Item callback adds the child.
                                            browseNode.setCount(Convert.ToInt32(value));
                                        }
                                        catch (Exception)
                                        {
                                            Log.log(Log.LOG_ERROR, "Number format while setting value");
                                        }
                                    })));
                        }
                    }
                }
                // Ancestors
                // Create the ancestors node
                node2 = node1.getNewChild();
                // The Ancestors branch mirrors Children, using AncestorCount and the ancestor
                // list, and it reuses the same shared browseNode.
                if (node2 == null)
                {
                    return null;
                }
                success = success && node2.setName("Ancestors");
                {

                    // Create the ancestor count node
                    node3 = node2.getNewChild();
                    if (node3 == null)
                    {
                        return null;
                    }
                    success = success && node3.setName("AncestorCount") && node3.setContentMapping(new StringValueMapping(
                            new EventProviderCallback<String>((value) =>
                            {
                                try
                                {
                                    // AncestorCount text is converted as Int32 into the model's
                                    // ancestor count.
                                    model.setAncestorCount(Convert.ToInt32(value));
                                }
                                catch (FormatException)
                                {
                                }
                            })));

                    // Create the items node
                    node4 = node2.getNewChild();
                    if (node4 == null)
                    {
                        return null;
                    }
                    success = success && node4.setName("Items") && node4.setTagCallback(SAXDescriberHandlerLifetimeEnum.NODE_HANDLING_COMPLETE,
                            new GenericCallback(
                            new EventProviderCallback(() =>
                            {
                                // Fires when the Ancestors Items element is complete, and marks
                                // the ancestor list as loaded.
                                model.getAncestorList().setLoaded();
                            })));
                    {

                        // Create the item node
                        node5 = node4.getNewChild();
                        if (node5 == null)
                        {
                            return null;
                        }
                        success = success && node5.setName("Item") && node5.setTagCallback(SAXDescriberHandlerLifetimeEnum.NODE_HANDLING_COMPLETE,
                                new GenericCallback(
                                new EventProviderCallback(() =>
                                {
                                    // Unlike children, every ancestor Item is added whatever its
                                    // count, then the shared node is emptied.
                                    model.getAncestorList().add(browseNode.cloneModel());
                                    browseNode.empty();
                                })));
                        {

                            // Create the name node
                            node6 = node5.getNewChild();
                            if (node6 == null)
                            {
                                return null;
                            }
                            success = success && node6.setName("Name") && node6.setContentMapping(new StringValueMapping(
                                    new EventProviderCallback<String>((value) =>
                                    {
                                        browseNode.setName(value);
                                    })));

                            // Create the id node
                            node7 = node5.getNewChild();
                            if (node7 == null)
                            {
                                return null;
                            }
                            success = success && node7.setName("NodeID") && node7.setContentMapping(new StringValueMapping(
                                    new EventProviderCallback<String>((value) =>
                                    {
                                        try
                                        {
                                            browseNode.setNodeId(Convert.ToInt64(value));
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    })));

                            // Create the count node
                            node8 = node5.getNewChild();
                            // node8 is reassigned here to the ancestors' Count node; the Children
                            // node it held earlier is already fully configured.
                            if (node8 == null)
                            {
                                return null;
                            }
                            // The last mapping also checks the accumulated success: if any earlier
                            // setter failed, or this one fails, saxHandler becomes null. Because
                            // of short-circuiting, this node's setters are skipped once success is
                            // already false.
                            if ((success == false) ||
                                    !node8.setName("Count") || !node8.setContentMapping(new StringValueMapping(
                                    new EventProviderCallback<String>((value) =>
                                    {
                                        try
                                        {
                                            browseNode.setCount(Convert.ToInt32(value));
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }))))
                            {
                                saxHandler = null;
                            }
                        }
                    }
                }
            }
            // Returns either the full describer or null; on null, createGetBrowseNodesRequest
            // creates no request.
            return saxHandler;
        }
    }
}
