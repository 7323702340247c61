/*
 * Builds the device registration request. Device details go into the URL query, the email and
 * password go into the POST form body, and the XML response is parsed by a SAX describer.
 * getNewRegisterDescriber builds that describer as a "response" node with five child elements.
 * Each child's text is passed to a setter on the results model, so parsing the reply fills in the
 * private key, token, cookie, device name and user name. If building the describer fails, no
 * request is created and null is returned.
 */
using System;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application.models.Internal;
using com.selvano.common.util;
using com.amazon.kcp.util;
using com.amazon.kcp.application;

namespace com.amazon.kcp.Internal.webservices
{
    /* Registration webservice client
     */
    public class RegisterWebservice : KindleStoreWebServiceClient
    {
        public RegisterWebservice(LightWebConnector webConnector)
            : base(webConnector)
        {
        }

        public IAsynchronousCallback createRegisterRequest(RegisterRequestModel requestModel, RegisterResultsModel resultsModel, IStatusTracker statusTracker)
        {
            WebserviceURL registerURL = KindleWebServiceURLs.getRegisterURL();
            // Only the device name and certFormat are URL-encoded here. The other values are
            // appended as returned by the request model.
            String url = registerURL.getFullURL()
                + "?" + "deviceType=" + requestModel.getDeviceType()
                + "&" + "deviceSerialNumber=" + requestModel.getDeviceSerial()
                + "&" + "deviceName=" + URLEncoder.encode(requestModel.getDeviceName())
                + "&" + "pid=" + requestModel.getPid()
                + "&" + "certFormat=" + URLEncoder.encode("B64/PKCS#8")
                + "&" + "softwareVersion=" + requestModel.getInternalVersionNumber();

            // OS version and device model are first sanitized by the helper, then URL-encoded,
            // before being appended.
            String osVersion = Utils.sanitizeURLParameterForDMSMetricsReporting(DeviceInformationProviderFactory.getProvider().getOsVersion());
            url += "&" + "os_version=" + URLEncoder.encode(osVersion);

            String deviceModel = Utils.sanitizeURLParameterForDMSMetricsReporting(DeviceInformationProviderFactory.getProvider().getDeviceModelId());
            url += "&" + "device_model=" + URLEncoder.encode(deviceModel);

            // The describer is built before the request; if it fails, createRegisterRequest
            // returns null without creating a request.
            SAXDescriberHandler register = RegisterWebservice.getNewRegisterDescriber(resultsModel);
            if (register == null)
            {
                return null;
            }

            WebServiceRequest request = WebServiceRequest.createRequest(this.wc, url, register, statusTracker, 1);
            if (request != null)
            {
                // Credentials are sent as form pairs in the POST body, not in the query string.
                request.AddFormPairPOSTData("email", requestModel.getEmail());
                request.AddFormPairPOSTData("password", requestModel.getPassword());
                request.SetTimeout(registerURL.getTimeout());
                request.SetExpectedContentType("text/xml".ToCharArray());
            }
            return request;
        }

        public static SAXDescriberHandler getNewRegisterDescriber(RegisterResultsModel resultsModel)
        {
            // status collects every setName/setContentMapping result. Once it is false, the &&
            // short-circuits, so the remaining nodes are still created but are left unnamed and
            // unmapped.
            bool status = true;
            SAXDescriberHandler handler = new SAXDescriberHandler();

            // The first child of the root is named "response"; the five mapped elements below are
            // created as its children.
            SAXDescriberNode payloadNode = handler.getRootNode().getNewChild();

            if (payloadNode == null)
            {
                return null;
            }
            status = status && payloadNode.setName("response");

            SAXDescriberNode registerNode = payloadNode.getNewChild();
            if (registerNode == null)
            {
                return null;
            }

            status = status && registerNode.setName("device_private_key")
                && registerNode.setContentMapping(new StringValueMapping(
                       (String value)=> { resultsModel.setPrivateKey(value);   } ));
            // Reuses the variable: each getNewChild call adds another sibling under the "response"
            // node.
            registerNode = payloadNode.getNewChild();
            if (registerNode == null)
            {
                return null;
            }

            status = status && registerNode.setName("adp_token")
                && registerNode.setContentMapping(new StringValueMapping(
                        (String value)=> { resultsModel.setToken(value);   } ));

            registerNode = payloadNode.getNewChild();
            if (registerNode == null)
            {
                return null;
            }

            status = status && registerNode.setName("store_authentication_cookie")
                && registerNode.setContentMapping(new StringValueMapping(
                        (String value)=> { resultsModel.setCookie(value);   } ));

            registerNode = payloadNode.getNewChild();
            if (registerNode == null)
            {
                return null;
            }

            status = status && registerNode.setName("user_device_name")
                && registerNode.setContentMapping(new StringValueMapping(
                        (String value)=> { resultsModel.setUserDeviceName(value);   } ));

            registerNode = payloadNode.getNewChild();
            if (registerNode == null)
            {
                return null;
            }

            // The last mapping is folded into the same check. Any failure makes the method return
            // null, which callers handle the same way as a failed node allocation.
            if (!(status) || !registerNode.setName("name")
                || !registerNode.setContentMapping(new StringValueMapping(
                       (String value)=> { resultsModel.setUserName(value);   } )))
            {
                handler = null;
            }
            return handler;
        }
    }
}
