using System.Collections.Generic;

using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.Internal.commands;
using com.amazon.kcp.application.models.Internal;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.system.drawing;
using com.amazon.system.io;
using com.amazon.system.util;
using com.selvano.common.log;

namespace com.amazon.kcp.library.pages.Internal
{
	/// <summary>
	/// Page of the archived items, the books of the account that are not on the device. A book is
	/// downloaded through the to-do queue; covers come from the archived items cover cache, or are
	/// downloaded into it. The page's command is the one refreshing the list, and
	/// getUpdateModelFinishedEvent fires when it ends.
	/// </summary>
	public class CArchivedItemsPage : CBasePage, IArchivedItemsPage
	{
		private IFileConnectionFactory fileSystem;
		private ImageFactory imageFactory;
		private Utilities invokeUtilities;
		private IArchivedItemsLibrary model;
		private EventProvider updateModelFinishedEvent;

		public CArchivedItemsPage(IKindleApplicationController applicationController, IArchivedItemsLibrary model, ImageFactory imageFactory, IFileConnectionFactory fileSystem, Utilities invokeUtilities) : base(applicationController)
		{
			this.model = model;
			this.imageFactory = imageFactory;
			this.fileSystem = fileSystem;
			this.invokeUtilities = invokeUtilities;
			this.updateModelFinishedEvent = new EventProvider();
		}

		/// <summary>
		/// Queues the download of an owned book, of its sample, or of a personal document (content
		/// type PDOC in the sync metadata), and runs the to-do queue.
		/// </summary>
		public static void downloadBook(IKindleApplicationController applicationController, IListableBook book)
		{
			Log.logAssert(book != null && book.getAsin() != null, "No book to download !");
			if (book == null || book.getAsin() == null)
			{
				return;
			}
			TodoItem.Type type = book.isSample() ? TodoItem.Type.BOOK_SAMPLE : TodoItem.Type.BOOK;
			if (book is IMetadata && ((IMetadata)book).getCdeContentType() == "PDOC")
			{
				type = TodoItem.Type.PERSONAL;
			}
			LocalTodoManager todoManager = applicationController.getTodoManager();
			todoManager.addItemToDownload(book.getAsin(), type);
			todoManager.execute();
		}

		public void downloadBook(IListableBook metadata)
		{
			downloadBook(applicationController, metadata);
		}

		/// <summary>
		/// Loads the covers not yet loaded of the given entries, from the cover cache or else from
		/// the network, no larger than maxDimension.
		/// </summary>
		public void downloadCovers(int[] indexes, Dimension maxDimension)
		{
			List<IMetadata> covers = new List<IMetadata>();
			for (int i = 0; i < indexes.Length; i++)
			{
				IMetadata metadata = model.getArchivedBookFromIndex(indexes[i]);
				if (metadata != null && metadata.getCoverState() == 0)
				{
					covers.Add(metadata);
				}
			}
			if (covers.Count == 0)
			{
				return;
			}
			CDownloadCoversCommand downloadCommand = new CDownloadCoversCommand(applicationController.getWebConnector(), new CImageBuilder(imageFactory), applicationController.getDelayedCallbackFactory(), maxDimension);
			CCoverSerializer coverSerializer = new CCoverSerializer(fileSystem, imageFactory, invokeUtilities, downloadCommand, covers.Count);
			downloadCommand.setDataSerializer(coverSerializer);
			for (int i = 0; i < covers.Count; i++)
			{
				coverSerializer.deSerialize(covers[i], maxDimension);
			}
		}

		public IArchivedItemsLibrary getModel()
		{
			return model;
		}

		public IEventProvider getUpdateModelFinishedEvent()
		{
			return updateModelFinishedEvent;
		}

		/// <summary>
		/// The refreshing command is killed when the refresh ends, with or without an error.
		/// </summary>
		protected override void onCommandKilled()
		{
			base.onCommandKilled();
			updateModelFinishedEvent.notifyListeners();
		}
	}
}
