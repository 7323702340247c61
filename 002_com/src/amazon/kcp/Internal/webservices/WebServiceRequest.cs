/*
 * Wraps one connector request and adds XML error recognition and a kill notification. Most
 * createRequest overloads fill in defaults and end in the private factory, which asks the
 * connector for the request and hooks its kill event to terminate. The handler overloads also
 * build a SAX parser and make it the response stream. They then register the error element
 * descriptions on the handler. While parsing, those descriptions write into state and substate
 * and, at an error element's end, report through setWebserviceError. execute runs the request and
 * terminates on error, and terminate notifies this object's own killEvent listeners.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.winphone.util;

namespace com.amazon.kcp.Internal.webservices
{
	public class WebServiceRequest : IAsynchronousCallback, ICallback
	{
		/// <summary>
		/// Registered on the connector request's kill event, so killing the underlying request runs
		/// terminate on this wrapper.
		/// </summary>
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

		/// <summary>
		/// Parser target that writes a value into substate, which holds the error message text.
		/// </summary>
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

		/// <summary>
		/// Parser target that writes a value into state, which holds the error kind or code.
		/// </summary>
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

		/// <summary>
		/// Set by setWebserviceError, by execute when no connector request exists, and by terminate
		/// when the connector request failed or is gone. No shown code clears it.
		/// </summary>
		private bool _hasError;

		private SAXDescriberHandler handler;

		/// <summary>
		/// Scratch fields filled by the parser mappings while an error element is parsed. They are
		/// cleared by that element's start callback.
		/// </summary>
		private string state;

		private IStatusTracker statusTracker;

		private string substate;

		/// <summary>
		/// Created once in the constructor, so register, isRegistered and unregister all refer to
		/// the same callback instance.
		/// </summary>
		private ICallback terminateCallback;

		/// <summary>
		/// Null after kill. Methods that forward to it without a check must be called before kill.
		/// </summary>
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

		/// <summary>
		/// Builds a description tree under the handler's root so error responses map to state and
		/// substate. It returns false at once if the handler is null or any node cannot be created.
		/// It covers two XML shapes: KindleWebServicesError, whose child element names carry the
		/// kind, and a lowercase error element, whose child elements carry the message.
		/// </summary>
		private bool addWebserviceErrorDescription()
		{
			bool succeeded = handler != null;

			if (handler == null)
			{
				return succeeded;
			}

			// First top-level description: KindleWebServicesError. Its direct children are the
			// named error kinds.
			SAXDescriberNode rootNode = handler.getRootNode().getNewChild();

			if (rootNode == null)
			{
				return false;
			}

			// The end-tag callback fires when the element is done and reports whatever state and
			// substate its children collected.
			succeeded = succeeded && rootNode.setTagCallback(TagCallbackType.TCT_END, new GenericCallback(new EventProviderCallback(delegate
			{
				setWebserviceError(state, substate);
			})));

			rootNode.setName("KindleWebServicesError");
			// The start-tag callback clears state and substate, so values from an earlier error
			// element do not carry into this one.
			succeeded = rootNode.setTagCallback(TagCallbackType.TCT_START, new GenericCallback(new EventProviderCallback(delegate
			{
				state = null;
				substate = null;
			})));

			// Each named kind below follows one pattern: the tag-name mapping writes state, and a
			// nested ErrorMessage's text writes substate. For example, with an InvalidAsin element
			// holding ErrorMessage "x", the start callback clears both fields, then InvalidAsin
			// writes state, substate becomes "x", and the end callback reports both.
			SAXDescriberNode nodeFileNotFoundError = rootNode.getNewChild();
			if (nodeFileNotFoundError == null)
			{
				return false;
			}

			// FileNotFoundError gets no nested ErrorMessage. Message text for it can come only
			// from the ErrorMessage described directly under the root.
			succeeded = succeeded && nodeFileNotFoundError.setName("FileNotFoundError") && nodeFileNotFoundError.setTagNameMapping(new SetValueStringValueMapping(this));

			// An ErrorMessage directly under KindleWebServicesError also feeds substate, for
			// responses that do not nest the message inside the kind element.
			SAXDescriberNode nodeErrorMessage = rootNode.getNewChild();
			if (nodeErrorMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeErrorMessage.setName("ErrorMessage") && nodeErrorMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeDeviceAlreadyRegistered = rootNode.getNewChild();
			if (nodeDeviceAlreadyRegistered == null)
			{
				return false;
			}

			succeeded = succeeded && nodeDeviceAlreadyRegistered.setName("DeviceAlreadyRegistered") && nodeDeviceAlreadyRegistered.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeDeviceAlreadyRegisteredMessage = nodeDeviceAlreadyRegistered.getNewChild();
			if (nodeDeviceAlreadyRegisteredMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeDeviceAlreadyRegisteredMessage.setName("ErrorMessage") && nodeDeviceAlreadyRegisteredMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeCredentialsRequired = rootNode.getNewChild();
			if (nodeCredentialsRequired == null)
			{
				return false;
			}

			succeeded = succeeded && nodeCredentialsRequired.setName("CredentialsRequired") && nodeCredentialsRequired.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeCredentialsRequiredMessage = nodeCredentialsRequired.getNewChild();
			if (nodeCredentialsRequiredMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeCredentialsRequiredMessage.setName("ErrorMessage") && nodeCredentialsRequiredMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeInvalidAsin = rootNode.getNewChild();
			if (nodeInvalidAsin == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInvalidAsin.setName("InvalidAsin") && nodeInvalidAsin.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeInvalidAsinMessage = nodeInvalidAsin.getNewChild();
			if (nodeInvalidAsinMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInvalidAsinMessage.setName("ErrorMessage") && nodeInvalidAsinMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeInvalidArgument = rootNode.getNewChild();
			if (nodeInvalidArgument == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInvalidArgument.setName("InvalidArgument") && nodeInvalidArgument.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeInvalidArgumentMessage = nodeInvalidArgument.getNewChild();
			if (nodeInvalidArgumentMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInvalidArgumentMessage.setName("ErrorMessage") && nodeInvalidArgumentMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeInvalidOrder = rootNode.getNewChild();
			if (nodeInvalidOrder == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInvalidOrder.setName("InvalidOrder") && nodeInvalidOrder.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeInvalidOrderMessage = nodeInvalidOrder.getNewChild();
			if (nodeInvalidOrderMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInvalidOrderMessage.setName("ErrorMessage") && nodeInvalidOrderMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeInvalidNode = rootNode.getNewChild();
			if (nodeInvalidNode == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInvalidNode.setName("InvalidNode") && nodeInvalidNode.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeInvalidNodeMessage = nodeInvalidNode.getNewChild();
			if (nodeInvalidNodeMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInvalidNodeMessage.setName("ErrorMessage") && nodeInvalidNodeMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeInsufficientFunds = rootNode.getNewChild();
			if (nodeInsufficientFunds == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInsufficientFunds.setName("InsufficientFunds") && nodeInsufficientFunds.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeInsufficientFundsMessage = nodeInsufficientFunds.getNewChild();
			if (nodeInsufficientFundsMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInsufficientFundsMessage.setName("ErrorMessage") && nodeInsufficientFundsMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeUnknownError = rootNode.getNewChild();
			if (nodeUnknownError == null)
			{
				return false;
			}

			succeeded = succeeded && nodeUnknownError.setName("UnknownError") && nodeUnknownError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeUnknownErrorMessage = nodeUnknownError.getNewChild();
			if (nodeUnknownErrorMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeUnknownErrorMessage.setName("ErrorMessage") && nodeUnknownErrorMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeDuplicateDeviceName = rootNode.getNewChild();
			if (nodeDuplicateDeviceName == null)
			{
				return false;
			}

			succeeded = succeeded && nodeDuplicateDeviceName.setName("DuplicateDeviceName") && nodeDuplicateDeviceName.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeDuplicateDeviceNameMessage = nodeDuplicateDeviceName.getNewChild();
			if (nodeDuplicateDeviceNameMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeDuplicateDeviceNameMessage.setName("ErrorMessage") && nodeDuplicateDeviceNameMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeUnBuyError = rootNode.getNewChild();
			if (nodeUnBuyError == null)
			{
				return false;
			}

			succeeded = succeeded && nodeUnBuyError.setName("UnBuyError") && nodeUnBuyError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeUnBuyErrorMessage = nodeUnBuyError.getNewChild();
			if (nodeUnBuyErrorMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeUnBuyErrorMessage.setName("ErrorMessage") && nodeUnBuyErrorMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeBuyError = rootNode.getNewChild();
			if (nodeBuyError == null)
			{
				return false;
			}

			succeeded = succeeded && nodeBuyError.setName("BuyError") && nodeBuyError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeBuyErrorMessage = nodeBuyError.getNewChild();
			if (nodeBuyErrorMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeBuyErrorMessage.setName("ErrorMessage") && nodeBuyErrorMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			SAXDescriberNode nodeInternalError = rootNode.getNewChild();
			if (nodeInternalError == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInternalError.setName("InternalError") && nodeInternalError.setTagNameMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeInternalErrorMessage = nodeInternalError.getNewChild();
			if (nodeInternalErrorMessage == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInternalErrorMessage.setName("ErrorMessage") && nodeInternalErrorMessage.setContentMapping(new SetSubStateStringValueMapping(this));

			// Internal is a second top-level description, beside KindleWebServicesError. It has no
			// tag callbacks of its own, so values its children write stay in state and substate
			// until another element's callback reads or clears them.
			SAXDescriberNode nodeInternal = handler.getRootNode().getNewChild();
			if (nodeInternal == null)
			{
				return false;
			}

			succeeded = succeeded && nodeInternal.setName("Internal");

			SAXDescriberNode nodeCommand = nodeInternal.getNewChild();
			if (nodeCommand == null)
			{
				return false;
			}

			// The second ErrorMessage setup reuses nodeCommand, which renames the Command node,
			// and the new child from getNewChild is not kept.
			succeeded = succeeded && nodeCommand.setName("Command") && nodeCommand.setContentMapping(new SetValueStringValueMapping(this)) && nodeInternal.getNewChild() != null && nodeCommand.setName("ErrorMessage") && nodeCommand.setContentMapping(new SetSubStateStringValueMapping(this));

			// Third top-level description, the lowercase error element. Its start and end
			// callbacks mirror the KindleWebServicesError ones.
			SAXDescriberNode nodeError = handler.getRootNode().getNewChild();
			if (nodeError == null)
			{
				return false;
			}
			if (succeeded)
			{
				nodeError.setName("error");
			}

			nodeError.setTagCallback(TagCallbackType.TCT_START, new GenericCallback(new EventProviderCallback(delegate
			{
				state = null;
				substate = null;
			})));

			// This assignment overwrites succeeded, so the outcome of every earlier step is dropped
			// and only later steps count.
			succeeded = nodeError.setTagCallback(TagCallbackType.TCT_END, new GenericCallback(new EventProviderCallback(delegate
			{
				setWebserviceError(state, substate);
			})));

			SAXDescriberNode nodeMessage = nodeError.getNewChild();
			if (nodeMessage == null)
			{
				return false;
			}

			// Here the text of message goes to state, not to substate as ErrorMessage text does.
			succeeded = succeeded && nodeMessage.setName("message") && nodeMessage.setContentMapping(new SetValueStringValueMapping(this));

			SAXDescriberNode nodeErrorCustomerNotFound = nodeError.getNewChild();
			if (nodeErrorCustomerNotFound == null)
			{
				return false;
			}
			if (succeeded)
			{
				nodeErrorCustomerNotFound.setName("customer_not_found");
			}

			// The lowercase child elements map onto the same state names the capitalised format
			// uses. For example, an error element holding customer_not_found with text "t" ends in
			// reportState("CredentialsRequired", "t") and sets the error flag.
			succeeded = nodeErrorCustomerNotFound.setContentMapping(new StringValueMapping(new EventProviderCallback<string>(delegate(string callback)
			{
				state = "CredentialsRequired";
				substate = callback;
			})));

			SAXDescriberNode nodeErrorDuplicateAccountName = nodeError.getNewChild();
			if (nodeErrorDuplicateAccountName == null)
			{
				return false;
			}
			if (succeeded)
			{
				nodeErrorDuplicateAccountName.setName("duplicate_account_name");
			}

			succeeded = nodeErrorDuplicateAccountName.setContentMapping(new StringValueMapping(new EventProviderCallback<string>(delegate(string callback)
			{
				state = "DuplicateDeviceName";
				substate = callback;
			})));

			SAXDescriberNode nodeErrorDeviceAlreadyRegistered = nodeError.getNewChild();
			if (nodeErrorDeviceAlreadyRegistered == null)
			{
				return false;
			}
			if (succeeded)
			{
				nodeErrorDeviceAlreadyRegistered.setName("device_already_registered");
			}

			// The method's result is whether this last content mapping was accepted.
			return nodeErrorDeviceAlreadyRegistered.setContentMapping(new StringValueMapping(new EventProviderCallback<string>(delegate(string callback)
			{
				state = "DeviceAlreadyRegistered";
				substate = callback;
			})));
		}

		/// <summary>
		/// The overloads below fill in defaults: a retry count of 0, an empty header table, and a
		/// null status tracker where none is given. They then reach either the public handler
		/// overload or the private stream factory.
		/// </summary>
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

		/// <summary>
		/// Unlike the other handler overloads, this one passes no status tracker, so parsed errors
		/// set the error flag but report no state.
		/// </summary>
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
		/// Returns null when the handler is null or the error descriptions cannot be registered.
		/// Callers of handler overloads must check for null. The private factory below never
		/// returns null.
		/// </summary>
		public static WebServiceRequest createRequest(LightWebConnector webConnector, string url, SAXDescriberHandler handler, IStatusTracker statusTracker, Hashtable<string, string> headers, int maxRetry)
		{
			bool hasHandler = handler != null;
			// The response is written into this writer, which passes the text to the parser. The
			// handler's descriptions then fire while the body is still arriving.
			SAXParser parser = new SAXParser(handler);
			CharOutputStreamWriter writer = new CharOutputStreamWriter(parser, "UTF-8");
			WebServiceRequest webServiceRequest = createRequest(webConnector, url, writer, handler, statusTracker, headers, maxRetry);
			if (!hasHandler || !webServiceRequest.addWebserviceErrorDescription())
			{
				webServiceRequest = null;
			}
			return webServiceRequest;
		}

		/// <summary>
		/// The handler is kept only when there is a stream and the terminate callback was
		/// registered on the connector request's kill event. Otherwise it is cleared, and the
		/// caller above then turns the request into null.
		/// </summary>
		private static WebServiceRequest createRequest(LightWebConnector webConnector, string url, IDataOutputStream stream, SAXDescriberHandler handler, IStatusTracker statusTracker, Hashtable<string, string> headers, int numRetry)
		{
			WebServiceRequest webServiceRequest = new WebServiceRequest(statusTracker);
			bool hasStream = stream != null;
			if (hasStream)
			{
				webServiceRequest.handler = handler;
			}
			webServiceRequest.webRequest = webConnector.createRequest(url, stream, statusTracker, headers, numRetry);
			// With a null stream the right side is not evaluated, so the kill event is never
			// hooked for stream-less requests.
			if (!hasStream || !webServiceRequest.webRequest.getKillEvent().register(webServiceRequest.terminateCallback))
			{
				webServiceRequest.handler = null;
			}
			return webServiceRequest;
		}

		/// <summary>
		/// A missing connector request, for example after kill, counts as an error. After the run,
		/// an error flagged by parsed error elements or already set before triggers terminate, so
		/// killEvent listeners hear of it.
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

		/// <summary>
		/// Listeners registered here are notified each time terminate runs. That happens from kill,
		/// from execute on error, and from the connector's kill event.
		/// </summary>
		public IEventProvider getKillEvent()
		{
			return killEvent;
		}

		public bool hasError()
		{
			return _hasError;
		}

		/// <summary>
		/// The callback is unregistered before the connector request is killed, so its kill event
		/// does not call terminate as well as the explicit call below. Because webRequest is set to
		/// null first, terminate then marks the request as failed, so a killed request always
		/// reports hasError.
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

		/// <summary>
		/// Affects only where setWebserviceError reports. The connector request keeps the tracker
		/// it was created with.
		/// </summary>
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
		/// The error flag is set when there is no connector request or when the connector request
		/// reports its own error. Listeners are notified either way.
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
