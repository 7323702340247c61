using System;
using System.Collections.Generic;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.Internal.net;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.reader.models;
using com.amazon.kcp.util;
using com.amazon.winphone.util;
using com.selvano.common.log;

namespace com.amazon.kcp.application.Internal
{
	/// <summary>
	/// Pulls the remote to-do list into the local to-do queue and runs it. A pull is skipped while
	/// the server's minimum interval has not passed, unless it is unthrottled. Content looked for
	/// (e.g. a book just bought) is pulled for again after a delay until it arrives.
	/// </summary>
	public class LocalTodoManager
	{
		private const string LAST_TODO_PULL_DATE_STATE = "last_todo_pull_date";
		private const string MIN_TODO_INTERVAL_STATE = "min_todo_item_request_interval";
		private const int DEFAULT_MIN_TODO_INTERVAL = 30;
		private const long MILLISECONDS_PER_MINUTE = 60000;
		public const long LOOKING_FOR_RETRY_DELAY_MS = 30000;
		public const int LOOKING_FOR_MAX_PULLS = 5;

		private readonly AuthenticationManager authenticationManager;
		private readonly ISecureStorage secureStorage;
		private readonly LightWebConnector webConnector;
		private readonly IDelayedCallbackFactory delayedCallbackFactory;
		private readonly IUpdateManager updateManager;
		private readonly long versionNumber;
		private readonly LocalTodoQueue queue;
		private readonly TodoModel todoModel = new TodoModel();
		private readonly CAsynchronousCallbackExecutor getItemsExecutor = new CAsynchronousCallbackExecutor();
		private readonly IntEventProvider syncFinishedEvent = new IntEventProvider();
		private readonly ICallback getItemsFinishedCallback;
		private readonly ICallback lookingForRetryCallback;
		private readonly List<TodoItem> lookingFor = new List<TodoItem>();
		/// <summary>
		/// Values of the sync-finished event still to raise: a listener may start the next sync,
		/// whose pull can end (a skipped one) while the event is raised, and the event refuses a
		/// nested raise, so that end is raised after the current one.
		/// </summary>
		private readonly List<int> syncFinishedValues = new List<int>();
		private int lookingForPulls;
		private int minTodoItemRequestInterval;
		private long lastPullTime;

		public LocalTodoManager(IKindleApplicationController appController, AuthenticationManager authenticationManager, ISecureStorage secureStorage, LightWebConnector webConnector, IDelayedCallbackFactory delayedCallbackFactory, IAccountSecretProvider accountSecretProvider, IUpdateManager updateManager, long versionNumber)
		{
			this.authenticationManager = authenticationManager;
			this.secureStorage = secureStorage;
			this.webConnector = webConnector;
			this.delayedCallbackFactory = delayedCallbackFactory;
			this.updateManager = updateManager;
			this.versionNumber = versionNumber;
			queue = new LocalTodoQueue(appController.getFileSystem(), webConnector, authenticationManager, appController, accountSecretProvider);
			getItemsFinishedCallback = new GenericCallback(new EventProviderCallback(onGetItemsFinished));
			lookingForRetryCallback = new GenericCallback(new EventProviderCallback(onLookingForRetry));
			minTodoItemRequestInterval = (int)getStoredLong(MIN_TODO_INTERVAL_STATE, DEFAULT_MIN_TODO_INTERVAL);
			lastPullTime = getStoredLong(LAST_TODO_PULL_DATE_STATE, 0);
		}

		/// <summary>
		/// Queues a download of the given content that did not come from the remote list, so it
		/// is not acknowledged to the server. Call execute to run it.
		/// </summary>
		public void addItemToDownload(string asin, TodoItem.Type type)
		{
			TodoItem item = new TodoItem();
			item.setAction(TodoItem.Action.DOWNLOAD);
			item.setType(type);
			item.setKey(asin);
			queue.insert(item, false);
		}

		/// <summary>
		/// Stops pulling again for content that has not arrived yet.
		/// </summary>
		public void clearLookingForList()
		{
			lookingFor.Clear();
		}

		/// <summary>
		/// Runs the queued items, one after the other.
		/// </summary>
		public void execute()
		{
			queue.execute();
		}

		public IStatefulTodoItemEventProvider getItemAddedEvent()
		{
			return queue.getItemAddedEvent();
		}

		public IStatefulTodoItemEventProvider getItemErrorEvent()
		{
			return queue.getItemErrorEvent();
		}

		public IStatefulTodoItemEventProvider getItemProcessedEvent()
		{
			return queue.getItemProcessedEvent();
		}

		public int getQueueSize()
		{
			return queue.size();
		}

		/// <summary>
		/// Raised after each pull with 1 when the remote list was received or the pull was not
		/// due yet, and 0 when it failed.
		/// </summary>
		public IIntEventProvider getSyncFinishedEvent()
		{
			return syncFinishedEvent;
		}

		/// <summary>
		/// Minutes that must pass between two throttled pulls, as the server asks; kept in secure
		/// storage.
		/// </summary>
		public void setMinTodoItemRequestInterval(int minutes)
		{
			secureStorage.setValue(MIN_TODO_INTERVAL_STATE, Convert.ToString(minutes));
			minTodoItemRequestInterval = minutes;
		}

		/// <summary>
		/// Stops the running item and empties the queue.
		/// </summary>
		public void stopAllItems()
		{
			queue.stopAllActions();
		}

		/// <summary>
		/// Pulls the remote list and runs what it holds. A throttled pull before the minimum
		/// interval only runs the queue; a pull of high priority tells the server the user asked
		/// for it. While a pull is running, its end answers this request too.
		/// </summary>
		public void syncWithRemoteTodo(bool throttled, CallbackPriority priority)
		{
			if (getItemsExecutor.isRunning())
			{
				return;
			}
			if (throttled && !isPullDue())
			{
				Log.log(Log.LOG_INFORMATION, "TODO: pull skipped, minimum interval not reached");
				notifySyncFinished(1);
				queue.execute();
				return;
			}
			int reason = (priority == CallbackPriority.CBP_HIGH) ? TodoModel.PULL_REASON_MANUAL_SYNC : TodoModel.PULL_REASON_NONE;
			todoModel.empty();
			getItemsExecutor.execute(new GetItemsCommand(authenticationManager, updateManager, webConnector, versionNumber, todoModel, reason), getItemsFinishedCallback);
		}

		/// <summary>
		/// Pulls at once for the given content and, until an item of that action, type and key
		/// has been received, pulls again after a delay, at most LOOKING_FOR_MAX_PULLS times.
		/// </summary>
		public void syncWithRemoteTodoLookingForContent(string key, TodoItem.Action action, TodoItem.Type type)
		{
			TodoItem item = new TodoItem();
			item.setAction(action);
			item.setType(type);
			item.setKey(key);
			lookingFor.Add(item);
			lookingForPulls = 0;
			syncWithRemoteTodo(false, CallbackPriority.CBP_HIGH);
		}

		private long getStoredLong(string key, long defaultValue)
		{
			long value;
			if (long.TryParse(secureStorage.getValue(key), out value))
			{
				return value;
			}
			return defaultValue;
		}

		private bool isPullDue()
		{
			return (DateTimeUtilities.millisecondsSinceEpoch() - lastPullTime) / MILLISECONDS_PER_MINUTE >= minTodoItemRequestInterval;
		}

		/// <summary>
		/// Queues every received item, drops what was looked for and has come, and asks for the
		/// next look when something is still missing.
		/// </summary>
		private void onGetItemsFinished()
		{
			if (getItemsExecutor.hasError())
			{
				Log.log(Log.LOG_ERROR, "TODO: getItems failed");
				notifySyncFinished(0);
			}
			else
			{
				lastPullTime = DateTimeUtilities.millisecondsSinceEpoch();
				secureStorage.setValue(LAST_TODO_PULL_DATE_STATE, Convert.ToString(lastPullTime));
				for (int i = 0; i < todoModel.getResultList().getCount(); i++)
				{
					TodoItem item = (TodoItem)todoModel.getResultList().get(i);
					lookingFor.RemoveAll(wanted => wanted.coreValuesEqual(item));
					queue.insert(item, true);
				}
				notifySyncFinished(1);
			}
			lookingForPulls++;
			if (lookingFor.Count > 0 && lookingForPulls < LOOKING_FOR_MAX_PULLS)
			{
				delayedCallbackFactory.createDelayedCallack(LOOKING_FOR_RETRY_DELAY_MS, lookingForRetryCallback).execute();
			}
			queue.execute();
		}

		private void notifySyncFinished(int value)
		{
			syncFinishedValues.Add(value);
			if (syncFinishedValues.Count > 1)
			{
				return;
			}
			for (int i = 0; i < syncFinishedValues.Count; i++)
			{
				syncFinishedEvent.notifyListeners(syncFinishedValues[i]);
			}
			syncFinishedValues.Clear();
		}

		private void onLookingForRetry()
		{
			if (lookingFor.Count > 0)
			{
				syncWithRemoteTodo(false, CallbackPriority.CBP_HIGH);
			}
		}
	}
}
