namespace com.amazon.kcp.store.pages.Internal
{
	using CBasePage = com.amazon.kcp.application.Internal.CBasePage;
	using IBasePage = com.amazon.kcp.application.IBasePage;
	using IKindleApplicationController = com.amazon.kcp.application.IKindleApplicationController;
	using CDownloadCoversCommand = com.amazon.kcp.application.Internal.commands.CDownloadCoversCommand;
	using CImageBuilder = com.amazon.kcp.application.Internal.CImageBuilder;
	using LocalTodoManager = com.amazon.kcp.application.Internal.LocalTodoManager;
	using StatefulTodoItemWrapper = com.amazon.kcp.application.models.Internal.StatefulTodoItemWrapper;
	using TodoItem = com.amazon.kcp.application.models.Internal.TodoItem;
	using EventProvider = com.amazon.foundation.Internal.EventProvider;
	using IEventProvider = com.amazon.foundation.IEventProvider;
	using com.amazon.foundation.Internal;
	using IStatefulTodoItemCallback = com.amazon.foundation.Internal.IStatefulTodoItemCallback;
	using IStatusTracker = com.amazon.foundation.Internal.IStatusTracker;
	using MultipleDelegateStatusTracker = com.amazon.foundation.Internal.MultipleDelegateStatusTracker;
	using StatefulTodoItemCallback = com.amazon.foundation.Internal.StatefulTodoItemCallback;
	using COpenReaderCommand = com.amazon.kcp.reader.Internal.commands.COpenReaderCommand;
	using ILibrary = com.amazon.kcp.library.models.ILibrary;
	using ILocalBookItem = com.amazon.kcp.library.models.ILocalBookItem;
	using UnBuyCommand = com.amazon.kcp.store.Internal.commands.UnBuyCommand;
	using IBookDetails = com.amazon.kcp.store.models.IBookDetails;
	using IBuyResultsModel = com.amazon.kcp.store.models.IBuyResultsModel;
	using Log = com.selvano.common.log.Log;
	using Utils = com.amazon.kcp.util.Utils;
	using Dimension = com.amazon.system.drawing.Dimension;
	using ImageFactory = com.amazon.system.drawing.ImageFactory;

	public class BuyResultsPage : CBasePage, IBuyResultsPage
	{
		/// <summary>
		/// The callbacks are kept in fields so that disconnectPage can unregister the same
		/// instances. The combined tracker starts with the base page tracker as a delegate, so
		/// state reported here also reaches it.
		/// </summary>
		public BuyResultsPage(int purchaseType, IKindleApplicationController applicationController, IBuyResultsModel model, ImageFactory imageFactory) : base(applicationController)
		{
			this.downloadCompleteEvent = new EventProvider();
			this.downloadErrorEvent = new EventProvider();
			this.cancelFinishedEvent = new EventProvider();
			this.todoManager = applicationController.getTodoManager();
			this.todoItemAddedCallback = new StatefulTodoItemCallback(new EventProviderCallback<StatefulTodoItemWrapper>((StatefulTodoItemWrapper itemWrapper) =>
			{
				this.onTodoItemAdded(itemWrapper);
			}));
			this.todoItemProcessedCallback = new StatefulTodoItemCallback(new EventProviderCallback<StatefulTodoItemWrapper>((StatefulTodoItemWrapper itemWrapper) =>
			{
				this.onTodoItemProcessed(itemWrapper);
			}));
			this.todoItemErrorCallback = new StatefulTodoItemCallback(new EventProviderCallback<StatefulTodoItemWrapper>((StatefulTodoItemWrapper itemWrapper) =>
			{
				this.onTodoItemError(itemWrapper);
			}));
			this.todoManager.getItemAddedEvent().register(this.todoItemAddedCallback);
			this.todoManager.getItemProcessedEvent().register(this.todoItemProcessedCallback);
			this.todoManager.getItemErrorEvent().register(this.todoItemErrorCallback);
			this.purchaseType = purchaseType;
			this.model = model;
			// Derived once from purchaseType; shouldHandleTodoItem and retryDownload both compare
			// against it.
			this.todoItemType = purchaseTypeToTodoItemType(purchaseType);
			this.imageFactory = imageFactory;
			this.statusTracker = new MultipleDelegateStatusTracker();
			this.statusTracker.registerDelegate(base.getStatusTracker());
		}

		public override void disconnectPage()
		{
			if (this.todoManager != null)
			{
				if (this.todoManager.getItemAddedEvent().isRegistered(this.todoItemAddedCallback))
				{
					this.todoManager.getItemAddedEvent().unregister(this.todoItemAddedCallback);
				}
				if (this.todoManager.getItemProcessedEvent().isRegistered(this.todoItemProcessedCallback))
				{
					this.todoManager.getItemProcessedEvent().unregister(this.todoItemProcessedCallback);
				}
				if (this.todoManager.getItemErrorEvent().isRegistered(this.todoItemErrorCallback))
				{
					this.todoManager.getItemErrorEvent().unregister(this.todoItemErrorCallback);
				}
			}
			this.unregisterStatusTracker(base.getStatusTracker());
			base.disconnectPage();
		}

		/// <summary>
		/// Covers are requested only for the single book in the buy model, sized to fit
		/// maxDimension.
		/// </summary>
		public void downloadCovers(Dimension maxDimension)
		{
			IBookDetails bookDetails = this.model.getBookDetails();
			CDownloadCoversCommand downloadCoversCommand = new CDownloadCoversCommand(applicationController.getWebConnector(), new CImageBuilder(this.imageFactory), applicationController.getDelayedCallbackFactory(), maxDimension);
			downloadCoversCommand.addBookDetailsCoversToDownload(bookDetails);
			downloadCoversCommand.execute();
		}

		public IEventProvider getCancelFinishedEvent()
		{
			return this.cancelFinishedEvent;
		}

		public IEventProvider getDownloadCompleteEvent()
		{
			return this.downloadCompleteEvent;
		}

		public IEventProvider getDownloadErrorEvent()
		{
			return this.downloadErrorEvent;
		}

		public IBuyResultsModel getModel()
		{
			return this.model;
		}

		public override IStatusTracker getStatusTracker()
		{
			return this.statusTracker;
		}

		public void goToArchivedItems()
		{
			applicationController.library().showLibraryPage().gotoArchivedItems();
		}

		public void goToLibrary()
		{
			applicationController.library().showDefaultPage();
		}

		public void goToStore()
		{
			applicationController.kindleStore().showDefaultPage();
		}

		/// <summary>
		/// Both the idle and the killed outcomes raise cancelFinishedEvent before the base handling
		/// runs.
		/// </summary>
		protected override void onCommandIdle()
		{
			this.cancelFinishedEvent.notifyListeners();
			base.onCommandIdle();
		}

		protected override void onCommandKilled()
		{
			this.cancelFinishedEvent.notifyListeners();
			base.onCommandKilled();
		}

		/// <summary>
		/// Only matching items get the page tracker registered, so that their progress reports
		/// reach the page and all of its delegates.
		/// </summary>
		private void onTodoItemAdded(StatefulTodoItemWrapper todoItemWrapper)
		{
			if (shouldHandleTodoItem(todoItemWrapper.getTodoItem()))
			{
				todoItemWrapper.registerStatusTracker(getStatusTracker());
			}
		}

		/// <summary>
		/// Besides raising the error event, this reports "DownloadContentError" through the
		/// combined tracker so that every delegate sees it.
		/// </summary>
		private void onTodoItemError(StatefulTodoItemWrapper todoItemWrapper)
		{
			if (shouldHandleTodoItem(todoItemWrapper.getTodoItem()))
			{
				this.downloadErrorEvent.notifyListeners();
				this.statusTracker.reportState("DownloadContentError", null);
			}
		}

		private void onTodoItemProcessed(StatefulTodoItemWrapper todoItemWrapper)
		{
			if (shouldHandleTodoItem(todoItemWrapper.getTodoItem()))
			{
				this.downloadCompleteEvent.notifyListeners();
			}
		}

		/// <summary>
		/// 0 maps to BOOK and 1 to BOOK_SAMPLE; any other value asserts and falls back to BOOK.
		/// </summary>
		private TodoItem.Type purchaseTypeToTodoItemType(int purchaseType)
		{
			switch (purchaseType)
			{
				case 0:
					return TodoItem.Type.BOOK;
				case 1:
					return TodoItem.Type.BOOK_SAMPLE;
				default:
					Log.logAssert(false, "Bad purchase type!");
					return TodoItem.Type.BOOK;
			}
		}

		public void registerStatusTracker(IStatusTracker statusTracker)
		{
			this.statusTracker.registerDelegate(statusTracker);
		}

		public void retryDownload()
		{
			if (this.model.wasAlreadyOwned())
			{
				Log.log(Log.DEBUG, "Retrying by force download");
				this.todoManager.addItemToDownload(this.model.getBookDetails().getAsin(), this.todoItemType);
				this.todoManager.execute();
			}
			else
			{
				Log.log(Log.DEBUG, "Retrying by re-sync");
				this.todoManager.syncWithRemoteTodoLookingForContent(this.model.getBookDetails().getAsin(), TodoItem.Action.DOWNLOAD, this.todoItemType);
			}
		}

		private bool shouldHandleTodoItem(TodoItem item)
		{
			return (TodoItem.Action.DOWNLOAD.Equals(item.getAction())) && (this.todoItemType.Equals(item.getType())) && (Utils.areEqual(item.getKey(), this.model.getBookDetails().getAsin()));
		}

		/// <summary>
		/// Looks up the local copy, asking for the sample when purchaseType is 1, and opens it in
		/// the reader. A missing library or book is asserted and nothing is opened; a failed open
		/// shows the OpenBookError alert.
		/// </summary>
		public void startReading()
		{
			ILibrary localLibrary = applicationController.library().getLocalLibrary();
			Log.logAssert(!(localLibrary == null), "Invalid library");
			if (localLibrary != null)
			{
				ILocalBookItem localBookItem = null;
				localBookItem = localLibrary.getBook(this.model.getBookDetails().getAsin(), this.purchaseType == 1);
				Log.logAssert(!(localBookItem == null), "Invalid book");
				if (localBookItem != null)
				{
					COpenReaderCommand command = new COpenReaderCommand(applicationController.reader(), localBookItem);
					command.execute();
					if (command.hasError())
					{
						applicationController.showAlert("OpenBookError", "");
					}
				}
			}
		}

		public void unBuy()
		{
			(new UnBuyCommand(applicationController, this.model, this)).execute();
		}

		public void unregisterStatusTracker(IStatusTracker statusTracker)
		{
			this.statusTracker.unregisterDelegate(statusTracker);
		}

		private EventProvider cancelFinishedEvent;

		private EventProvider downloadCompleteEvent;

		private EventProvider downloadErrorEvent;

		private ImageFactory imageFactory;

		private IBuyResultsModel model;

		private int purchaseType;

		/// <summary>
		/// Fans state reports out to the base tracker and to any tracker added through
		/// registerStatusTracker.
		/// </summary>
		private MultipleDelegateStatusTracker statusTracker;

		private IStatefulTodoItemCallback todoItemAddedCallback;

		private IStatefulTodoItemCallback todoItemErrorCallback;

		private IStatefulTodoItemCallback todoItemProcessedCallback;

		private TodoItem.Type todoItemType;

		private LocalTodoManager todoManager;
	}
}
