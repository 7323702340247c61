using System;



using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.util;
using com.selvano.common.log;

namespace com.amazon.kcp.Internal.webservices
{
	/// <summary>
	/// This class calls an HTTP server to retrieve an annotation document.
	/// </summary>
	public class GetAnnotationsWebservice : KindleStoreWebServiceClient
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="wc"> </param>
		public GetAnnotationsWebservice(LightWebConnector wc) : base(wc)
		{
		}

		/// <summary>
		/// Ask the content to return its annotation document.
		/// </summary>
		/// <param name="authenticationManager"> the authentication manager to use to sign the request. </param>
		/// <param name="model"> the model for containing the metadata from webservice. </param>
		/// <param name="statusTracker"> </param>
		/// <return> the IAsynchronousCallback to use to track the request status. </return>
		public IAsynchronousCallback createGetAnnotationsRequest(AuthenticationManager authenticationManager, GetAnnotationsModel model, IStatusTracker statusTracker)
		{
			WebserviceURL url = KindleWebServiceURLs.getGetAnnotationsURL();

			// form url request
			string resourcePath = url.getPath() + "?key=" + model.getAsin() + "&type=EBOK&filter=last_read";
			resourcePath = Utils.addNonceToURL(resourcePath);

			// create describer
			SAXDescriberHandler handler = getNewGetAnnotationDescriber(model);
			if (handler == null)
			{
				return null;
			}

			// The signature covers the method and the path including the nonce, so the path must
			// not change after this point; the request URL is the base URL plus this same path.
			var headers = generateSignedHeaders(authenticationManager, "GET", resourcePath, "");
			WebServiceRequest request = WebServiceRequest.createRequest(wc, url.getBaseURL() + resourcePath, handler, statusTracker, headers, 1);
			if (request != null)
			{
				request.SetTimeout(url.getTimeout());
				request.SetExpectedContentType("text/xml".ToCharArray());
			}
			return request;
		}

		/// <summary>
		/// Fills the GetAnnotationsResult object with the information found in the stream.
		/// </summary>
		/// <param name="model"> the GetAnnotationModel that we want to fill with information from the stream. </param>
		/// <return> the describer  </return>
		public static SAXDescriberHandler getNewGetAnnotationDescriber(GetAnnotationsModel model)
		{
			bool succeeded = true;
			SAXDescriberHandler handler = new SAXDescriberHandler();

			// root node
			SAXDescriberNode node = handler.getRootNode().getNewChild();
			if (node == null)
			{
				return null;
			}

			succeeded = succeeded && node.setName("book");

			// "Position" node
			SAXDescriberNode positionNode = node.getNewChild();
			if (positionNode == null)
			{
				return null;
			}

			// The element text goes to the message, the pos attribute to the position, and the
			// method attribute to the method. A pos that is not an integer is dropped and leaves
			// the model's position unchanged.
			succeeded = succeeded && positionNode.setName("last_read") && positionNode.setContentMapping(new StringValueMapping(new EventProviderCallback<string>((string value) =>
			{
						model.setMessage(value);
			}))) && positionNode.addAttributeMapping("pos", new StringValueMapping(new EventProviderCallback<string>((string value) =>
					{
						try
						{
							model.setPosition(Convert.ToInt32(value));
						}
						catch (Exception e)
						{

						}
				}))) && positionNode.addAttributeMapping("method", new StringValueMapping(new EventProviderCallback<string>((string value) =>
					{
						model.setMethod(value);
			})));

			if (!succeeded)
			{
				handler = null;
			}

			return handler;
		}
	}

}
