namespace com.amazon.kcp.Internal.webservices
{
	using SAXDescriberHandler = com.amazon.foundation.Internal.parser.xml.SAXDescriberHandler;
	using AuthenticationManager = com.amazon.kcp.application.AuthenticationManager;
	using StatefulTodoItemWrapper = com.amazon.kcp.application.models.Internal.StatefulTodoItemWrapper;
	using LightWebConnector = com.amazon.foundation.Internal.net.LightWebConnector;
	using IAsynchronousCallback = com.amazon.foundation.Internal.IAsynchronousCallback;
	using WebserviceURL = com.amazon.foundation.Internal.WebserviceURL;
	using IStatusTracker = com.amazon.foundation.Internal.IStatusTracker;
	using Hashtable = com.amazon.winphone.util.Hashtable<string, string>;

	public class RemoveTodoWebservice : KindleStoreWebServiceClient
	{
		public RemoveTodoWebservice(LightWebConnector webConnector) : base(webConnector)
		{
		}

		public IAsynchronousCallback createRemoveTodoRequest(AuthenticationManager authenticationManager, StatefulTodoItemWrapper todoItemWrapper, IStatusTracker statusTracker = null)
		{
			WebserviceURL url = KindleWebServiceURLs.getRemoveTodoURL();

			string path = url.getPath() + "?type=" + todoItemWrapper.getTodoItem().getTypeString() + "&action=" + todoItemWrapper.getTodoItem().getActionString() + "&key=" + todoItemWrapper.getTodoItem().getKey() + "&complete_status=" + todoItemWrapper.getCompletionStatus();


			string serverFailureCode = todoItemWrapper.getTodoItem().getServerFailureCode();
			// failure_code is added only when the item carries a non-empty server failure code.
			if (!com.amazon.kcp.util.Utils.isNullOrEmpty(serverFailureCode))
			{
				path += "&failure_code=" + serverFailureCode;
			}

			path = com.amazon.kcp.util.Utils.addNonceToURL(path);

			SAXDescriberHandler handler = new SAXDescriberHandler();
			// Signing comes after the nonce is added, because the signed path must match the
			// string sent on the request below.
			Hashtable headers = generateSignedHeaders(authenticationManager, "GET", path, "");

			WebServiceRequest webRequest = WebServiceRequest.createRequest(wc, url.getBaseURL() + path, handler, statusTracker, headers, 1);
			// createRequest can return null; the caller then gets null, and no timeout or content
			// type is set.
			if (webRequest != null)
			{
				webRequest.SetTimeout(url.getTimeout());
				webRequest.SetExpectedContentType("text/xml".ToCharArray());
			}
			return webRequest;
		}
	}

}
