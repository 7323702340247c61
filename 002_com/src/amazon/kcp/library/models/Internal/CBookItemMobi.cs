namespace com.amazon.kcp.library.models.Internal
{
	using Image = com.amazon.system.drawing.Image;
	using com.amazon.kcp.application;
	using com.amazon.kcp.application.metrics;
	using Map = com.amazon.foundation.util.Map;
	using MetricsManager = com.amazon.kcp.application.metrics.Internal.MetricsManager;
	using IBookDocument = com.amazon.kcp.reader.models.IBookDocument;
	using CMBPBookDocument = com.amazon.kcp.reader.models.Internal.CMBPBookDocument;
	using CMBPUserLocation = com.amazon.kcp.reader.models.Internal.CMBPUserLocation;
	using ILocalBookItemEventProvider = com.amazon.foundation.Internal.ILocalBookItemEventProvider;
	using LocalBookItemEventProvider = com.amazon.foundation.Internal.LocalBookItemEventProvider;
	using HashMap = com.amazon.foundation.util.Internal.HashMap;
	using UnsupportedOperationException = com.amazon.foundation.util.Internal.UnsupportedOperationException;
	using FileConnectionPDBFactory = com.amazon.system.io.Internal.FileConnectionPDBFactory;
	using FileSystemHelper = com.amazon.system.io.Internal.FileSystemHelper;
	using FontFactory = com.amazon.system.drawing.FontFactory;
	using ImageFactory = com.amazon.system.drawing.ImageFactory;
	using ImageFactoryExtended = com.amazon.system.drawing.ImageFactoryExtended;
	using Dimension = com.amazon.system.drawing.Dimension;
	using Security = com.amazon.system.security.Security;
	using Utilities = com.amazon.system.util.Utilities;
	using BookItem = com.selvano.common.library.reader.BookItem;
	using BookViewManager = com.selvano.common.library.reader.BookViewManager;

	using InvalidBookException = com.selvano.common.library.reader.InvalidBookException;
	using Log = com.selvano.common.log.Log;

	/// <summary>
	/// Local book item backed by a reader BookItem; it opens the book into a document, caches its
	/// cover and replaces its annotation file.
	/// </summary>
	public class CBookItemMobi : CLocalBookItem
	{
		public CBookItemMobi(com.selvano.common.library.reader.BookItem bookItem, com.amazon.kcp.application.IAnnotationUpdateHandler annotations, com.amazon.system.io.IFileConnectionFactory fileSystem, com.amazon.system.io.Internal.FileConnectionPDBFactory pdbFactory, com.amazon.system.drawing.ImageFactory imageFactory, com.amazon.system.security.Security security, com.selvano.common.library.reader.ApplicationCommands applicationCommands, com.amazon.system.drawing.FontFactory fontFactory, com.amazon.system.util.Utilities utilities) : base(fileSystem, imageFactory)
		{
			coverCache = null;
			this.bookItem = bookItem;
			fileConnectionPdbFactory = pdbFactory;
			this.annotations = annotations;
			coverChangeEvent = new LocalBookItemEventProvider();
			this.security = security;
			this.applicationCommands = applicationCommands;
			this.fontFactory = fontFactory;
			this.utilities = utilities;
		}

		/// <summary>
		/// Create a new document for the BookItem. The document is opened by reading the bookItem file.
		/// </summary>
		public override IBookDocument createDocument()
		{
			// Each call builds a fresh view manager with a fixed 480x800 layout and 30-unit
			// margins before the book is opened.
			BookViewManager bookView = new BookViewManager(fileConnectionPdbFactory, fontFactory, imageFactory, security, applicationCommands, null);
			bookView.layout.setSize(480, 800);
			bookView.layout.getSettings().setDefaultXMargin(30);
			bookView.layout.getSettings().setDefaultYMargin(30);
			bookView.layout.setCoverInBookFlow(true);
			bookView.annotations.enableNoteDecoration(false, true);
			bookView.annotations.enableNoteAsSelectableObject(true);

			if (utilities != null)
			{
				bookView.layout.enablePrelayouting(utilities);
			}

			try
			{
				// On a failed open this returns null rather than throwing, so callers must check
				// the result.
				bookView.openBook(bookItem, new int[]{1, 3, 2});
			}
			catch (InvalidBookException e)
			{
				Log.log(Log.ERROR, "Unable to open book");
				// Only PID or Password failures report a metric; other invalid-book errors are
				// just logged.
				if (e.Message == "PID" || e.Message == "Password")
				{
					MetricsManager metrics = MetricsManager.getInstance();
					if (metrics != null)
					{
						Map metadata = new HashMap();
						metadata.put("reason", "InvalidPID");
						metrics.reportMetric("BookItemMobi", "DocumentOpenFailed", MetricType.ERROR, metadata);
					}
				}
				return null;
			}

			openedBook = new CMBPBookDocument(bookView, this, annotations);
			// The close callback is registered so the item learns when the document is closed.
			openedBook.getDocumentCloseEvent().register(closeDocumentCallback);
			return openedBook;
		}

		public override string getAmzGuid()
		{
			return bookItem.getGUID();
		}

		protected override int getAmznUserLocationFromPosition(int position)
		{
			return CMBPUserLocation.getPeldatraUserLocationFromPosition(position);
		}

		public override string getAsin()
		{
			return bookItem.getAsin();
		}

		public override string getAuthor()
		{
			return bookItem.getAuthors("; ");
		}

		public override int getBookFurthestLocation()
		{
			if (bookItem != null)
			{
				// The user location computed from the furthest position is reduced by one; with no
				// book item the result is 0.
				return getAmznUserLocationFromPosition(bookItem.getMaxPosition()) - 1;
			}
			return 0;
		}

		public override Image getCover()
		{
			return coverCache;
		}

		public override string getCoverUrl()
		{
			// Bookitems have no cover URL, so this always throws.
			Log.log(Log.ERROR, "getCoverUrl is not implemented for bookitems");
			throw new UnsupportedOperationException();
		}

		public override long getDate()
		{
			return bookItem.getLastModificationDate();
		}

		public override Image getEmbeddedCover(ImageFactoryExtended imageFactoryExtended, Dimension maxDimensions)
		{
			return bookItem.getCoverArt(imageFactoryExtended, maxDimensions);
		}

		public override string getFileName()
		{
			return bookItem.getIdentifier();
		}

		public override ILocalBookItemEventProvider getLocalBookItemCoverChangeEvent()
		{
			return coverChangeEvent;
		}

		public override string getSettingsFileName()
		{
			return fileConnectionPdbFactory.getBookSettings(getFileName());
		}

		public override string getTitle()
		{
			return bookItem.getTitle();
		}

		public override string getWatermark()
		{
			return bookItem.getWatermark();
		}

		public override bool isEncrypted()
		{
			return bookItem.isEncrypted();
		}

		public override bool isSample()
		{
			return bookItem.isSample();
		}

		public override Image loadCover(ImageFactoryExtended imageFactory, Dimension dimensionMax)
		{
			// The cache is reloaded whenever it is empty or its size differs from the requested
			// one. A stored cover is tried first, and the embedded cover is used only when that
			// fails.
			if (coverCache == null || dimensionMax.height != coverCache.getHeight() || dimensionMax.width != coverCache.getWidth())
			{
				if (!deSerializeCover())
				{
					setCover(getEmbeddedCover(imageFactory, dimensionMax));
				}
			}
			return coverCache;
		}

		/// <summary>
		/// Call for TS1 Sync Action
		/// Assign a new annotation file to the book in local repository.
		/// Note that the previous annotation file is removed, and the new one is renamed with the opf file name.
		/// There is a restriction, the Book Item must not be Opened.
		/// </summary>
		/// <param name="sourceFileName">full path and name of the annotation file coming from the server</param>
		/// <returns>true if a change has been done</returns>
		protected override bool replaceAnnotationFile(string sourceFileName)
		{
			// The annotation file name must be the same than the opf file name on the client.
			// While this is not the truth on the server side, we compute the client expected anotation file name
			// from the opf file name maintained by the client itself.
			// It can then generate the client annotation file name.
			string annotationFileName = fileConnectionPdbFactory.getBookSettings(bookItem.getIdentifier());

			// If the given file has no extension, formed from the client settings (only used in case of the the TS1 migration)
			annotationFileName = FileSystemHelper.selectFileNameWithExtension(fileSystem, annotationFileName);
			// Moves the server file onto the client annotation name; the final true argument is
			// passed to the rename helper. The modification date is refreshed only on success.
			bool success = FileSystemHelper.rename(fileSystem, sourceFileName, annotationFileName, true);
			if (success)
			{
				bookItem.refreshLastModificationDate();
			}
			return success;
		}

		public override bool setAnnotationFile(string sourceFileNamePath, bool keepLastReadPage)
		{
			bool annotationChanged = false;
			// While the book is open the new annotation file is not applied, and false is
			// returned.
			if (openedBook != null)
			{
				Log.log(Log.ERROR, "SetAnnotationFile ERROR: the book is currently opened, so the synchronized annation file is lost (work in progress in order to fix this issue)");
			}
			else
			{
				if (keepLastReadPage)
				{
					// The reading position, page number and parser state are read before the
					// replace, because the new file would otherwise overwrite them.
					int lastReadPosition = bookItem.getLastReadPosition();
					int lastReadPageNumber = bookItem.getLastReadPageNumber();
					sbyte[] parserState = bookItem.getLastPageStackInformation();
					annotationChanged = replaceAnnotationFile(sourceFileNamePath);
					if (annotationChanged)
					{
						// The result becomes false if saving the old position fails, even though
						// the file was already replaced.
						annotationChanged = setLastPageReadInAnnotationFile(lastReadPosition, lastReadPageNumber, parserState);
					}
				}
				else
				{
					annotationChanged = replaceAnnotationFile(sourceFileNamePath);
				}
			}

			return annotationChanged;
		}

		public override void setCover(Image cover)
		{
			coverCache = cover;
			// Listeners are notified on every set, even when the new cover is null or unchanged.
			coverChangeEvent.notifyListeners(this);
		}

		/// <summary>
		/// This function define the latest read locaction.
		/// </summary>
		/// <param name="lastPageReadPosition">mobi position, not OSMI</param>
		/// <param name="lastPageNumber">number of page read</param>
		/// <param name="parserState"></param>
		/// <returns></returns>
		protected bool setLastPageReadInAnnotationFile(int lastPageReadPosition, int lastPageNumber, sbyte[] parserState)
		{
			return bookItem.saveBookState(lastPageReadPosition, lastPageNumber, parserState);
		}

		/// <summary>
		/// This function updates the latest read timestamp, the last time the book has been viewed.
		/// No other metadata are updated, such as the last read position.
		/// </summary>
		/// <returns></returns>
		public override bool setNowAsLastReadDate()
		{
			string annotationFileName = fileConnectionPdbFactory.getBookSettings(bookItem.getIdentifier());
			// Touching the settings file's date marks the book as read now; the position stored in
			// it is not changed.
			bool result = FileSystemHelper.setLastModifiedDateAsNow(fileSystem, annotationFileName);
			if (result)
			{
				bookItem.refreshLastModificationDate();
			}
			return result;
		}

		// cached cover to speed up future accesses
		private Image coverCache;

		// maintain the reference to the book item, as it can be connvert to a document
		private com.selvano.common.library.reader.BookItem bookItem;

		// the annotation adapter
		private com.amazon.kcp.application.IAnnotationUpdateHandler annotations;

		// event provider to manage the cover async change
		private LocalBookItemEventProvider coverChangeEvent;

		// object needed to openthe bookitem
		private com.amazon.system.io.Internal.FileConnectionPDBFactory fileConnectionPdbFactory;
		private com.amazon.system.security.Security security;
		private com.selvano.common.library.reader.ApplicationCommands applicationCommands;
		private com.amazon.system.drawing.FontFactory fontFactory;
		private com.amazon.system.util.Utilities utilities;
	}
}
