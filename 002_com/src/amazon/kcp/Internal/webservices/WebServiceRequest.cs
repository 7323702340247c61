using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.winphone.util;

namespace com.amazon.kcp.Internal.webservices
{
	public class WebServiceRequest : IAsynchronousCallback, ICallback
	{
		private class Callback : ICallback
		{
			private WebServiceRequest wsr;

			public Callback(WebServiceRequest wsr)
			{
				this.wsr = wsr;
			}

			public void execute()
			{
				wsr.terminate();
			}
		}

		private class SetSubStateStringValueMapping : IStringValueMapping
		{
			private WebServiceRequest wsr;

			public SetSubStateStringValueMapping(WebServiceRequest wsr)
			{
				this.wsr = wsr;
			}

			public void setValue(string value)
			{
				wsr.substate = value;
			}
		}

		private class SetValueStringValueMapping : IStringValueMapping
		{
			private WebServiceRequest wsr;

			public SetValueStringValueMapping(WebServiceRequest wsr)
			{
				this.wsr = wsr;
			}

			public void setValue(string value)
			{
				wsr.state = value;
			}
		}

		private bool _hasError;

		private SAXDescriberHandler handler;

		private string state;

		private IStatusTracker statusTracker;

		private string substate;

		private ICallback terminateCallback;

		private WebConnectorRequest webRequest;

		private EventProvider killEvent = new EventProvider();

		public WebServiceRequest(IStatusTracker statusTracker)
		{
			this.statusTracker = statusTracker;
			terminateCallback = new Callback(this);
		}

		public void AddFormPairPOSTData(string key, string value)
		{
			webRequest.addFormPairPostData(key, value);
		}

		public void addHeaders(Hashtable<string, string> headerStrings)
		{
			webRequest.addHeaders(headerStrings);
		}

		private bool addWebserviceErrorDescription()
		{
			bool flag = handler != null;

			if (handler == null)
			{
				return flag;
			}

			// This error tree hangs off a new child of the handler's root, so it sits beside the
			// caller's own nodes instead of replacing them.
			SAXDescriberNode rootNode = handler.getRootNode().getNewChild();

			if (rootNode == null)
			{
				return false;
			}

			// Tag callback 2 fires when the element is done and reports whatever state and
			// substate its children collected.
			flag = flag && rootNode.setTagCallback(2, new GenericCallback(new EventProviderCallback(delegate
			{
				setWebserviceError(state, substate);
			})));

			rootNode.setName("KindleWebServicesError");
			// Tag callback 0 clears state and substate, so values from an earlier error element do
			// not carry into this one.
			flag = rootNode.setTagCallback(0, new GenericCallback(new EventProviderCallback(delegate
			{
				state = null;
				substate = null;
			})));

			SAXDescriberNode nodedevCred = rootNode.getNewChild();
			if (nodedevCred == null)
			{
				return false;
			}

			// Each error kind pairs a tag-name mapping that stores the element name as state with
			// an ErrorMessage child whose text becomes substate.
			flag = flag && nodedevCred.setName("FileNotFoundError") && nodedevCred.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodecustCred = rootNode.getNewChild();
			if (nodecustCred == null)
			{
				return false;
			}

			flag = flag && nodecustCred.setName("ErrorMessage") && nodecustCred.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeauthFail = rootNode.getNewChild();
			if (nodeauthFail == null)
			{
				return false;
			}

			flag = flag && nodeauthFail.setName("DeviceAlreadyRegistered") && nodeauthFail.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeAuthFail1 = nodeauthFail.getNewChild();
			if (nodeAuthFail1 == null)
			{
				return false;
			}

			flag = flag && nodeAuthFail1.setName("ErrorMessage") && nodeAuthFail1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeDevAlreadyReg = rootNode.getNewChild();
			if (nodeDevAlreadyReg == null)
			{
				return false;
			}

			flag = flag && nodeDevAlreadyReg.setName("CredentialsRequired") && nodeDevAlreadyReg.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeDevAlreadyReg1 = nodeDevAlreadyReg.getNewChild();
			if (nodeDevAlreadyReg1 == null)
			{
				return false;
			}

			flag = flag && nodeDevAlreadyReg1.setName("ErrorMessage") && nodeDevAlreadyReg1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeAuthError = rootNode.getNewChild();
			if (nodeAuthError == null)
			{
				return false;
			}

			flag = flag && nodeAuthError.setName("InvalidAsin") && nodeAuthError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeAuthError1 = nodeAuthError.getNewChild();
			if (nodeAuthError1 == null)
			{
				return false;
			}

			flag = flag && nodeAuthError1.setName("ErrorMessage") && nodeAuthError1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeRegistrationError = rootNode.getNewChild();
			if (nodeRegistrationError == null)
			{
				return false;
			}

			flag = flag && nodeRegistrationError.setName("InvalidArgument") && nodeRegistrationError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeRegistrationError1 = nodeRegistrationError.getNewChild();
			if (nodeRegistrationError1 == null)
			{
				return false;
			}

			flag = flag && nodeRegistrationError1.setName("ErrorMessage") && nodeRegistrationError1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeDereg = rootNode.getNewChild();
			if (nodeDereg == null)
			{
				return false;
			}

			flag = flag && nodeDereg.setName("InvalidOrder") && nodeDereg.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeDereg1 = nodeDereg.getNewChild();
			if (nodeDereg1 == null)
			{
				return false;
			}

			flag = flag && nodeDereg1.setName("ErrorMessage") && nodeDereg1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeProductList = rootNode.getNewChild();
			if (nodeProductList == null)
			{
				return false;
			}

			flag = flag && nodeProductList.setName("InvalidNode") && nodeProductList.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeProductList1 = nodeProductList.getNewChild();
			if (nodeProductList1 == null)
			{
				return false;
			}

			flag = flag && nodeProductList1.setName("ErrorMessage") && nodeProductList1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeProduct = rootNode.getNewChild();
			if (nodeProduct == null)
			{
				return false;
			}

			flag = flag && nodeProduct.setName("InsufficientFunds") && nodeProduct.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeProduct1 = nodeProduct.getNewChild();
			if (nodeProduct1 == null)
			{
				return false;
			}

			flag = flag && nodeProduct1.setName("ErrorMessage") && nodeProduct1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeSubscription = rootNode.getNewChild();
			if (nodeSubscription == null)
			{
				return false;
			}

			flag = flag && nodeSubscription.setName("UnknownError") && nodeSubscription.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeSubscription1 = nodeSubscription.getNewChild();
			if (nodeSubscription1 == null)
			{
				return false;
			}

			flag = flag && nodeSubscription1.setName("ErrorMessage") && nodeSubscription1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeDevNameReg = rootNode.getNewChild();
			if (nodeDevNameReg == null)
			{
				return false;
			}

			flag = flag && nodeDevNameReg.setName("DuplicateDeviceName") && nodeDevNameReg.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeDevNameReg1 = nodeDevNameReg.getNewChild();
			if (nodeDevNameReg1 == null)
			{
				return false;
			}

			flag = flag && nodeDevNameReg1.setName("ErrorMessage") && nodeDevNameReg1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeUnBuyError = rootNode.getNewChild();
			if (nodeUnBuyError == null)
			{
				return false;
			}

			flag = flag && nodeUnBuyError.setName("UnBuyError") && nodeUnBuyError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeUnBuyError1 = nodeUnBuyError.getNewChild();
			if (nodeUnBuyError1 == null)
			{
				return false;
			}

			flag = flag && nodeUnBuyError1.setName("ErrorMessage") && nodeUnBuyError1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeBuyError = rootNode.getNewChild();
			if (nodeBuyError == null)
			{
				return false;
			}

			flag = flag && nodeBuyError.setName("BuyError") && nodeBuyError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeBuyError1 = nodeBuyError.getNewChild();
			if (nodeBuyError1 == null)
			{
				return false;
			}

			flag = flag && nodeBuyError1.setName("ErrorMessage") && nodeBuyError1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeInternalError = rootNode.getNewChild();
			if (nodeInternalError == null)
			{
				return false;
			}

			flag = flag && nodeInternalError.setName("InternalError") && nodeInternalError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeInternalError1 = nodeInternalError.getNewChild();
			if (nodeInternalError1 == null)
			{
				return false;
			}

			flag = flag && nodeInternalError1.setName("ErrorMessage") && nodeInternalError1.setContentMapping(new SetSubStateStringValueMapping(this));

			// The Internal element is added directly under the handler's root, as a sibling of
			// KindleWebServicesError.
			SAXDescriberNode nodeInternal = handler.getRootNode().getNewChild();
			if (nodeInternal == null)
			{
				return false;
			}

			flag = flag && nodeInternal.setName("Internal");

			SAXDescriberNode nodeInternal1 = nodeInternal.getNewChild();
			if (nodeInternal1 == null)
			{
				return false;
			}

			// The second ErrorMessage setup reuses nodeInternal1, which renames the Command node,
			// and the new child from getNewChild is not kept.
			flag = flag && nodeInternal1.setName("Command") && nodeInternal1.setContentMapping(new SetValueStringValueMapping(this)) && nodeInternal.getNewChild() != null && nodeInternal1.setName("ErrorMessage") && nodeInternal1.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeError = handler.getRootNode().getNewChild();
			if (nodeError == null)
			{
				return false;
			}
			// When an earlier step has failed, the error node is left unnamed, yet its callbacks
			// are still attached.
			if (flag)
			{
				nodeError.setName("error");
			}

			nodeError.setTagCallback(0, new GenericCallback(new EventProviderCallback(delegate
			{
				state = null;
				substate = null;
			})));

			// This assignment overwrites flag, so the outcome of every earlier step is dropped and
			// only later steps count.
			flag = nodeError.setTagCallback(2, new GenericCallback(new EventProviderCallback(delegate
			{
				setWebserviceError(state, substate);
			})));

			SAXDescriberNode nodeMessage = nodeError.getNewChild();
			if (nodeMessage == null)
			{
				return false;
			}

			flag = flag && nodeMessage.setName("message") && nodeMessage.setContentMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodecustomer_not_found = nodeError.getNewChild();
			if (nodecustomer_not_found == null)
			{
				return false;
			}
			if (flag)
			{
				nodecustomer_not_found.setName("customer_not_found");
			}

			// Text in this element sets state to CredentialsRequired and the text itself becomes
			// substate.
			flag = nodecustomer_not_found.setContentMapping(new StringValueMapping(new EventProviderCallback<string>(delegate(string callback)
			{
				state = "CredentialsRequired";
				substate = callback;
			})));

			SAXDescriberNode nodeduplicate_account_name = nodeError.getNewChild();
			if (nodeduplicate_account_name == null)
			{
				return false;
			}
			if (flag)
			{
				nodeduplicate_account_name.setName("duplicate_account_name");
			}

			flag = nodeduplicate_account_name.setContentMapping(new StringValueMapping(new EventProviderCallback<string>(delegate(string callback)
			{
				state = "DuplicateDeviceName";
				substate = callback;
			})));

			SAXDescriberNode nodedevice_already_registered = nodeError.getNewChild();
			if (nodedevice_already_registered == null)
			{
				return false;
			}
			if (flag)
			{
				nodedevice_already_registered.setName("device_already_registered");
			}

			// The return value reflects only this last mapping, not the earlier steps.
			return nodedevice_already_registered.setContentMapping(new StringValueMapping(new EventProviderCallback<string>(delegate(string callback)
			{
				state = "DeviceAlreadyRegistered";
				substate = callback;
			})));
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, SAXDescriberHandler handler)
		{
			return createRequest(webConnector, url, handler, 0);
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, IDataOutputStream stream, IStatusTracker statusTracker)
		{
			return createRequest(webConnector, url, stream, statusTracker, 0);
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, SAXDescriberHandler handler, IStatusTracker statusTracker)
		{
			return createRequest(webConnector, url, handler, statusTracker, 0);
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, SAXDescriberHandler handler, int maxRetry)
		{
			return createRequest(webConnector, url, handler, null, new Hashtable<string, string>(), maxRetry);
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, IDataOutputStream stream, IStatusTracker statusTracker, Hashtable<string, string> headers)
		{
			return createRequest(webConnector, url, stream, statusTracker, headers, 0);
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, IDataOutputStream stream, IStatusTracker statusTracker, int maxRetry)
		{
			return createRequest(webConnector, url, stream, null, statusTracker, new Hashtable<string, string>(), maxRetry);
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, SAXDescriberHandler handler, IStatusTracker statusTracker, Hashtable<string, string> headers)
		{
			return createRequest(webConnector, url, handler, statusTracker, headers, 0);
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, SAXDescriberHandler handler, IStatusTracker statusTracker, int maxRetry)
		{
			return createRequest(webConnector, url, handler, statusTracker, new Hashtable<string, string>(), maxRetry);
		}

		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, IDataOutputStream stream, IStatusTracker statusTracker, Hashtable<string, string> headers, int maxRetry)
		{
			return createRequest(webConnector, url, stream, null, statusTracker, headers, maxRetry);
		}

		/// <summary>
		/// Returns null when handler is null or the error description cannot be built. Callers must
		/// check for null before use.
		/// </summary>
		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, SAXDescriberHandler handler, IStatusTracker statusTracker, Hashtable<string, string> headers, int maxRetry)
		{
			bool flag = handler != null;
			SAXParser parser = new SAXParser(handler);
			// The response bytes are decoded as UTF-8 and handed to the SAX parser that drives the
			// handler.
			CharOutputStreamWriter writer = new CharOutputStreamWriter(parser, "UTF-8");
			WebServiceRequest webServiceRequest = createRequest(webConnector, url, writer, handler, statusTracker, headers, maxRetry);
			if (!flag || !webServiceRequest.addWebserviceErrorDescription())
			{
				webServiceRequest = null;
			}
			return webServiceRequest;
		}

		/// <summary>
		/// The handler is kept only when a stream is given and the kill event registration
		/// succeeds. Otherwise it is set to null again, and addWebserviceErrorDescription then
		/// returns false.
		/// </summary>
		private static WebServiceRequest createRequest(LightWebConnector webConnector, string url, IDataOutputStream stream, SAXDescriberHandler handler, IStatusTracker statusTracker, Hashtable<string, string> headers, int numRetry)
		{
			WebServiceRequest webServiceRequest = new WebServiceRequest(statusTracker);
			bool flag = stream != null;
			if (flag)
			{
				webServiceRequest.handler = handler;
			}
			webServiceRequest.webRequest = webConnector.createRequest(url, stream, statusTracker, headers, numRetry);
			// The registration lets a kill of the underlying request terminate this wrapper and
			// notify its own listeners.
			if (!flag || !webServiceRequest.webRequest.getKillEvent().register(webServiceRequest.terminateCallback))
			{
				webServiceRequest.handler = null;
			}
			return webServiceRequest;
		}

		/// <summary>
		/// With no underlying request, this marks an error and terminates at once, so kill
		/// listeners are still notified.
		/// </summary>
		public void execute()
		{
			if (webRequest == null)
			{
				setError(true);
			}
			else
			{
				webRequest.execute();
			}
			if (hasError())
			{
				terminate();
			}
		}

		public IEventProvider getKillEvent()
		{
			return killEvent;
		}

		public bool hasError()
		{
			return _hasError;
		}

		/// <summary>
		/// The terminate callback is unregistered before the inner kill. webRequest is then nulled,
		/// so terminate marks an error.
		/// </summary>
		public void kill()
		{
			if (webRequest != null)
			{
				if (webRequest.getKillEvent().isRegistered(terminateCallback))
				{
					webRequest.getKillEvent().unregister(terminateCallback);
				}
				webRequest.kill();
				webRequest = null;
			}
			terminate();
		}

		private void notifyKillEvent()
		{
			killEvent.notifyListeners();
		}

		public void prime()
		{
			webRequest.prime();
		}

		public void registerHttpHeaderCallback(string headerName, IStringCallback callback)
		{
			webRequest.setHttpHeaderCallback(headerName, callback);
		}

		public void registerHttpStatusCallback(IIntCallback callback)
		{
			webRequest.setHttpStatusCallback(callback);
		}

		private void setError(bool error)
		{
			_hasError = error;
		}

		public void SetExpectedContentType(char[] mimeType)
		{
		}

		public void setPostData(string contentType, string data)
		{
			webRequest.setPostData(contentType, data);
		}

		public void setStatusTracker(IStatusTracker statusTracker)
		{
			this.statusTracker = statusTracker;
		}

		public void SetTimeout(long millis)
		{
			webRequest.setTimeout(millis);
		}

		/// <summary>
		/// This marks the request as failed even if no status tracker is set to receive the report.
		/// The report comes first: execute ends the request as soon as it sees the error.
		/// </summary>
		private void setWebserviceError(string state, string substate)
		{
			if (statusTracker != null)
			{
				statusTracker.reportState(state, substate);
			}
			setError(true);
		}

		/// <summary>
		/// A missing or failed inner request marks this one failed. Listeners are notified either
		/// way.
		/// </summary>
		public void terminate()
		{
			if (webRequest == null || webRequest.hasError())
			{
				setError(true);
			}
			notifyKillEvent();
		}
	}
}
