using System;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.store.Internal.commands;
using com.amazon.kcp.util;
using com.amazon.winphone.util;

namespace com.amazon.kcp.Internal.webservices
{
	public class DownloadBookWebservice : KindleStoreWebServiceClient
	{
		public DownloadBookWebservice(LightWebConnector wc)
			: base(wc)
		{
		}

		public WebServiceRequest createDownloadRequest(AuthenticationManager authenticationManager, TodoItem todoItem, IDataOutputStream callback, int sizeOffset, IStatusTracker statusTracker)
		{
			WebserviceURL url = KindleWebServiceURLs.getDownloadBookURL();
			String path = url.getPath() + "?type=" + todoItem.getType() + "&key=" + todoItem.getKey();

			// A zero or negative offset means the download starts at the beginning, so no Range
			// parameter is added.
			if (sizeOffset > 0)
			{
				path += "&Range=" + sizeOffset;
			}

			// The nonce is added before signing so the signature covers the exact path that is
			// sent.
			path = Utils.addNonceToURL(path);

			// Signing uses only the path and query, with the base URL added afterwards, so the two
			// must not be swapped.
			Hashtable<String, String> headers = generateSignedHeaders(authenticationManager, "GET", path, "");
            WebServiceRequest service = WebServiceRequest.createRequest(wc, url.getBaseURL() + path, callback, statusTracker, headers, 1);
			if (service != null)
			{
				service.SetTimeout(url.getTimeout());
			}
			return service;
		}

		/// <summary>
		/// This describer handles the xml we may get back from a download request,
		/// should a CDE error occur.
		/// i.e. "title is already downloaded" error.
		/// If messages is non-null, it will be filled with the error message,
		/// a link to click should the user agree to process the download request,
		/// and the title of this content.
		/// </summary>
		public static SAXDescriberHandler getNewCDEDownloadErrorDescriber(TodoItem todoItem, DownloadContentCommand.MessageWithOptionalLinks messages)
		{
			EventProviderCallback<String> cb0 = null;
			EventProviderCallback<String> cb1 = null;
			EventProviderCallback<String> cb2 = null;
			EventProviderCallback<String> cb3 = null;
			EventProviderCallback<String> cb4 = null;
			SAXDescriberHandler handler = null;
			bool success = true;
			handler = new SAXDescriberHandler();
			if (handler.getRootNode() != null)
			{
				SAXDescriberNode rootNode = handler.getRootNode().getNewChild();
				success = success && rootNode.setName("Errors");

				//for each of the errors messages
				SAXDescriberNode errorNode = rootNode.getNewChild();
				success = success && errorNode.setName("Error");

				// Errors->Error->Code
				SAXDescriberNode codeSD = errorNode.getNewChild();
				// If a previous step failed, the name is skipped, but the mapping below still runs
				// and its result replaces success.
				if (success && (codeSD != null))
				{
					codeSD.setName("Code");
				}
				if (null == cb0)
				{
					cb0 = delegate(String value)
					{
						todoItem.setServerFailureCode(value);
					};
				}
				// Assigning rather than combining lets a later success hide an earlier failure, so
				// only the last steps decide the outcome.
				success = codeSD.setContentMapping(new StringValueMapping(cb0));

				// Errors->Error->Message
				SAXDescriberNode messageNode = errorNode.getNewChild();
				if (success && (messageNode != null))
				{
					messageNode.setName("Message");
				}
				if (null == cb1)
				{
					cb1 = delegate(String value)
					{
						messages.setMessage(value);
					};
				}
				success = messageNode.setContentMapping(new StringValueMapping(cb1));

				// Errors->Error->Title
				SAXDescriberNode titleNode = errorNode.getNewChild();
				if (success && (titleNode != null))
				{
					titleNode.setName("Title");
				}
				if (null == cb2)
				{
					cb2 = delegate(String value)
					{
						messages.setTitle(value);
					};
				}
				success = titleNode.setContentMapping(new StringValueMapping(cb2));

				// Errors->Error->Link
				SAXDescriberNode linkNode = errorNode.getNewChild();
				if (success && (linkNode != null))
				{
					linkNode.setName("Link");
				}
				if (null == cb3)
				{
					cb3 = delegate(String value)
					{
						messages.setLinkURL(value);
					};
				}
				// The result for the Link content is not checked, since an error may carry a link
				// without text.
				linkNode.setContentMapping(new StringValueMapping(cb3));  // This is a valid and common case among CTP errors...

				// Errors->Error->Link attribute 'href'
				if (null == cb4)
				{
					cb4 = delegate(String value)
					{
						messages.setLinkTitle(value);
					};
				}
				// The href attribute of Link fills the link title, and this mapping alone decides
				// the final success.
				success = linkNode.addAttributeMapping("href", new StringValueMapping(cb4));
			}
			else
			{
				success = false;
			}
			if (!success)
			{
				handler = null;
			}
			return handler;
		}
	}
}
