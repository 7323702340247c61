using System.Text;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.util;
using com.amazon.foundation.Internal.parser.xml.jan;
using com.amazon.kcp.store.models.Internal;
using com.amazon.winphone.util;
using com.selvano.common.log;
using com.selvano.common.util;
using System;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.application.metrics;
namespace com.amazon.kcp.Internal.webservices
{
    public class GetItemsWebservice : KindleStoreWebServiceClient
	{
		public GetItemsWebservice(LightWebConnector webConnector):base(webConnector)
		{
		}
        /// <summary>
        /// Returns null when the describer cannot be built or WebServiceRequest.createRequest gives
        /// null. For example, versionNumber 123 and an offset of -480 start the path as
        /// "...?software_rev=123&amp;device_lto=-480&amp;patch_rev=", followed by the update
        /// manager's latest known version, the OS version and the device model.
        /// </summary>
        public IAsynchronousCallback createGetItemsRequest(IUpdateManager updateManager, AuthenticationManager authenticationManager, TodoModel model, long versionNumber, IStatusTracker statusTracker, int pullReason)
		{
			WebserviceURL getItemsURL = KindleWebServiceURLs.getGetItemsURL();
			StringBuilder stringBuilder = new StringBuilder(getItemsURL.getPath());
			stringBuilder.Append("?software_rev=");
			stringBuilder.Append(versionNumber);
			stringBuilder.Append("&device_lto=");
			stringBuilder.Append(Utils.getGMTOffsetInMinutes());
			long latestKnownAppVersion = updateManager.getLatestKnownAppVersion();
			stringBuilder.Append("&patch_rev=");
			stringBuilder.Append(latestKnownAppVersion);
			// The OS version and device model are first sanitized and then URL-encoded, so
			// characters that are reserved in a query cannot split the parameter.
			string osVersion = Utils.sanitizeURLParameterForDMSMetricsReporting(DeviceInformationProviderFactory.getProvider().getOsVersion());
			stringBuilder.Append("&os_version=");
			stringBuilder.Append(com.selvano.common.util.URLEncoder.encode(osVersion));
			string deviceModel = Utils.sanitizeURLParameterForDMSMetricsReporting(DeviceInformationProviderFactory.getProvider().getDeviceModelId());
			stringBuilder.Append("&device_model=");
            stringBuilder.Append(com.selvano.common.util.URLEncoder.encode(deviceModel));
            SAXDescriberHandler newGetItemsDescriber = GetItemsWebservice.getNewGetItemsDescriber(model);
			// No describer means the reply could not be parsed, so no request is built and the
			// caller gets null.
			if (newGetItemsDescriber == null)
			{
				return null;
			}
            // pullReason 1 adds no reason parameter and 0 adds reason=Customer. Any other value
            // raises a logged assertion and then carries on without a reason parameter.
            if (pullReason != 1)
			{
                if (pullReason == 0)
				{
					stringBuilder.Append("&reason=Customer");
				}
				else
				{
					Log.logAssert(false, "Unknown sync reason !");
				}
			}
			// The same pathWithNonce string is both signed and appended to the base URL. If either
			// side changed alone, the signed headers would no longer match the requested path.
			string pathWithNonce = Utils.addNonceToURL(stringBuilder.ToString());
			// The signature covers the method "GET", the nonce-bearing path and an empty body.
			Hashtable<string, string> requestHeaders = KindleStoreWebServiceClient.generateSignedHeaders(authenticationManager, "GET", pathWithNonce, "");
			WebServiceRequest webServiceRequest = WebServiceRequest.createRequest(this.wc, getItemsURL.getBaseURL() + pathWithNonce, newGetItemsDescriber, statusTracker, requestHeaders, 1);
			// The timeout and expected content type are set only on a request that was actually
			// created; a null request is returned to the caller as it is.
			if (webServiceRequest != null)
			{
				webServiceRequest.SetTimeout(getItemsURL.getTimeout());
				webServiceRequest.SetExpectedContentType("text/xml".ToCharArray());
			}
			return webServiceRequest;
		}
		/// <summary>
		/// Builds the tree root → response → {total_count, next_pull_time, items → item → value}. A
		/// null from any getNewChild aborts with null. The success flag only short-circuits the
		/// later setName and callback calls: a failed setName does not by itself make the result
		/// null.
		/// </summary>
		public static SAXDescriberHandler getNewGetItemsDescriber(TodoModel model)
		{
			bool success = true;
			SAXDescriberHandler handler = new SAXDescriberHandler();
			SAXDescriberNode responseNode = handler.getRootNode().getNewChild();
			if (responseNode == null)
			{
				return null;
			}
			success = (success && responseNode.setName("response"));
			SAXDescriberNode totalCountNode = responseNode.getNewChild();
			if (totalCountNode == null)
			{
				return null;
			}
			success = (success && totalCountNode.setName("total_count"));
			SAXDescriberNode nextPullTimeNode = responseNode.getNewChild();
			if (nextPullTimeNode == null)
			{
				return null;
			}
			// The next_pull_time text is passed to the model as a raw string, with no parsing.
			success = (success && nextPullTimeNode.setName("next_pull_time") && nextPullTimeNode.setContentMapping(new StringValueMapping(new EventProviderCallback<string>(delegate(string value)
			{
				model.setNextPullTime(value);
			}))));
			SAXDescriberNode itemsNode = responseNode.getNewChild();
			if (itemsNode == null)
			{
				return null;
			}
			// Fires on tag callback 2 of the items element and marks the whole result list as
			// loaded.
			SAXNodeTagCallback loadedCallback = new GenericCallback(new EventProviderCallback(delegate
			{
				model.getResultList().setLoaded();
			}));
			success = (success && itemsNode.setName("items") && itemsNode.setTagCallback(2, loadedCallback));
			SAXDescriberNode itemNode = itemsNode.getNewChild();
			if (itemNode == null)
			{
				return null;
			}
			SAXNodeTagCallback addItemCallback = new GenericCallback(new EventProviderCallback(delegate
			{
				model.getResultList().add(GetItemsWebservice.TodoItemLoader.getConcreteTodoItemInstance());
			}));
			// Because of the && chain, once one call fails the remaining callbacks and attribute
			// mappings on the item node are not registered.
			success = (success && itemNode.setName("item") && itemNode.setTagCallback(2, addItemCallback) && itemNode.setTagCallback(0, new GenericCallback(new EventProviderCallback(GetItemsWebservice.TodoItemLoader.reset))) && GetItemsWebservice.TodoItemLoader.addAttributeMappings(itemNode));
			SAXDescriberNode valueNode = null;
			// The value child is only added when every earlier registration succeeded.
			if (success)
			{
				SAXDescriberNode child = itemNode.getNewChild();
				valueNode = child;
				if (child != null && valueNode != null && valueNode.setName("value"))
				{
					valueNode.setContentMapping(new StringValueMapping(delegate(string value) { GetItemsWebservice.TodoItemLoader.value = value; }));
				}
			}
			return handler;
		}
		/// <summary>
		/// Static fields hold the current item's parsed values, taken from the item's attributes
		/// and its value child and cleared when the next item starts; concurrent parses would
		/// share them.
		/// </summary>
		private static class TodoItemLoader
		{
			/// <summary>
			/// Registers all eleven attribute mappings, each storing its raw string in the matching
			/// static field. The chain stops at the first addAttributeMapping that returns false,
			/// and then the method returns false.
			/// </summary>
			public static bool addAttributeMappings(SAXDescriberNode itemNode)
			{
				return itemNode.addAttributeMapping("action", new StringValueMapping(delegate(string v) { action = v; }))
					&& itemNode.addAttributeMapping("type", new StringValueMapping(delegate(string v) { type = v; }))
					&& itemNode.addAttributeMapping("key", new StringValueMapping(delegate(string v) { key = v; }))
					&& itemNode.addAttributeMapping("priority", new StringValueMapping(delegate(string v) { priority = v; }))
					&& itemNode.addAttributeMapping("sequence", new StringValueMapping(delegate(string v) { sequence = v; }))
					&& itemNode.addAttributeMapping("title", new StringValueMapping(delegate(string v) { title = v; }))
					&& itemNode.addAttributeMapping("url", new StringValueMapping(delegate(string v) { url = v; }))
					&& itemNode.addAttributeMapping("incremental", new StringValueMapping(delegate(string v) { incremental = v; }))
					&& itemNode.addAttributeMapping("forced_update", new StringValueMapping(delegate(string v) { forcedUpdate = v; }))
					&& itemNode.addAttributeMapping("software_version", new StringValueMapping(delegate(string v) { softwareVersion = v; }))
					&& itemNode.addAttributeMapping("description", new StringValueMapping(delegate(string v) { description = v; }));
			}
			/// <summary>
			/// Clears all twelve fields so that an attribute missing on one item does not keep the
			/// previous item's value.
			/// </summary>
			public static void reset()
			{
				action = description = forcedUpdate = incremental = key = priority = sequence = softwareVersion = title = type = url = value = null;
			}
			public static string action;
			public static string description;
			public static string forcedUpdate;
			public static string incremental;
			public static string key;
			public static string priority;
			public static string sequence;
			public static string softwareVersion;
			public static string title;
			public static string type;
			public static string url;
			public static string value;
			public static TodoItem getConcreteTodoItemInstance()
			{
				TodoItem result;
				if (type != null && type.Equals(TodoItem.Type.SOFTWARE_UPDATE.ToString()) && action != null && action.Equals(TodoItem.Action.DOWNLOAD.ToString()))
				{
					SoftwareUpdateTodoItem softwareUpdateTodoItem = new SoftwareUpdateTodoItem();
					softwareUpdateTodoItem.setDescription(description);
					// Any present value other than "0" counts as forced; for example "1" or "true"
					// gives true, and a missing attribute gives false.
					softwareUpdateTodoItem.setForcedUpdate(forcedUpdate != null && !forcedUpdate.Equals("0"));
					try
					{
						// A null version converts to 0. Non-numeric text raises FormatException,
						// which is logged and reported as a metric, and the version is left unset.
						// Only FormatException is caught here, so an out-of-range number such as
						// "-1" raises an OverflowException that is not handled in this method.
						softwareUpdateTodoItem.setSoftwareVersion(System.Convert.ToUInt32(softwareVersion));
					}
					catch (FormatException)
					{
						com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "Server reports invalid software version data: " + softwareVersion);
						MetricsManager instance = MetricsManager.getInstance();
						// The metric is sent only when a MetricsManager instance exists.
						if (instance != null)
						{
							Map map = new HashMap();
							map.put("InvalidSoftwareVersion", softwareVersion);
							instance.reportMetric("GetItems", "SoftwareVersionDataError", MetricType.ERROR, map);
						}
					}
					result = softwareUpdateTodoItem;
				}
				else
				{
					TodoItem todoItem = new TodoItem();
					result = todoItem;
				}
				return GetItemsWebservice.TodoItemLoader.populateTodoItem(result);
			}
			/// <summary>
			/// Copies the static fields onto the item. For priority and sequence, null gives 0, and
			/// text that is not a number is reported as a metric while that setter is skipped; the
			/// remaining fields are still copied.
			/// </summary>
			private static TodoItem populateTodoItem(TodoItem item)
			{
				item.setValue(value);
				item.setTitle(title);
				try
				{
					item.setPriority(System.Convert.ToInt32(priority));
				}
				catch (FormatException)
				{
					MetricsManager instance = MetricsManager.getInstance();
					if (instance != null)
					{
						Map map = new HashMap();
						map.put("InvalidPriorityValue", priority);
						instance.reportMetric("GetItems", "PriorityDataError", MetricType.ERROR, map);
					}
				}
				item.setTypeString(type);
				item.setActionString(action);
				item.setKey(key);
                if (incremental != null)
                {
                    // The comparison ignores case, so "TRUE" gives true and "yes" gives false.
                    // When the attribute is absent, setIncremental is not called.
                    item.setIncremental(incremental.ToLower().Equals("true"));
                }
				try
				{
					item.setSequence(System.Convert.ToInt32(sequence));
				}
				catch (FormatException)
				{
					MetricsManager instance = MetricsManager.getInstance();
					if (instance != null)
					{
						Map map = new HashMap();
						map.put("InvalidSequenceValue", sequence);
						instance.reportMetric("GetItems", "SequenceDataError", MetricType.ERROR, map);
					}
				}
				item.setURL(url);
				return item;
			}
		}
	}
}
