using System;
using System.Collections.Generic;
using System.IO;

using com.amazon.system.drawing;
using com.amazon.system.security;
using com.amazon.system.util;
using com.amazon.winphone.util;
using com.selvano.common.library.historizer;
using com.selvano.common.library.reader.indexes;
using com.selvano.common.library.reader.bookreader;
using com.selvano.common.library.reader.hyphenation;
using com.selvano.common.filesystem;
using com.selvano.common.log;
using com.selvano.common.parser;
using com.selvano.common.parser.styles;
using com.selvano.common.parser.javascript;
using com.selvano.common.util;

namespace com.selvano.common.library.reader
{
	/**
	 * Public class used to handle a book
	 * 
	 */
	public class BookViewManager : Historizable
	{
		private const int DATA = 1145132097;
		private const int DEFAULT_PAR_INDENT = 15;
		private const int DEFAULT_PAR_SPACING = 5;
		private const int EBAR = 1161970002;
		private const int EBVS = 1161975379;
		private const int NONE = -1;

		private int bgColor;

		/** ids of the targets used when opening a book */
		public const int OPEN_FIRST_PAGE = 2;
		public const int OPEN_LAST_PAGE_READ = 1;
		public const int OPEN_START_READING = 3;
		private BookViewSettings bookViewSettings;
		protected BookItem currentBookItem;
		private EBook currentEBook;
		private MBPFile currentEBookParameter;
		private AnnotationItem[] currentPageAnnotations;
		private DecorationGenerator decorationGenerator;
		private StyleDescriptor defaultStyle;
		private HyphenationHelper expressionSearcher;
		internal readonly InternalNavigator internalNavigator;
		private bool isNoteSelectableArea;
		private bool isPrelayoutEnabled;
		private int lineSpacing;
		private PageConstructor pageConstructor;
		private ApplicationCommands pApplicationCommands;
		private int paragraphIndentation;
		private int paragraphSpacing;
		private EBookParser parser;
		// parsing / pages
		internal readonly DisplayableFrame pCurrentDisplayedPage;
		internal LayoutedFrame pCurrentPage;
		private readonly PDBFactory pdbFactory;
		private int pDefaultCellPadding;

		private readonly FontFactory pFontFactory;

		private bool pGetHighResImages;
		private int pHeight;

		private readonly ImageFactory pImageFactory;

		private readonly HistoryManager pJumpHistory;
		internal readonly DisplayableFrame pNextDisplayedPage;

		private LayoutedFrame pNextPage;
		private int pPageNumber;

		internal readonly DisplayableFrame pPreviousDisplayedPage;
		private LayoutedFrame pPreviousPage;
		private NavigationCache previousLinesNavigationCache;
		private BookViewManager_PreviousPageLayoutRunnable previousPageLayoutRunnable;
		private NavigationCache previousPagesNavigationCache;
		private readonly object previousPageThreadLock = new object();
		private readonly UnknownPageLimiter prevPageLimiter;
		private int pWidth;
		private int pXMargin;
		private int pYMargin;

		private readonly Security security;
		private readonly TableLimiter tableLimiter;
		private TagAndAttributeStackCache tagStackCache;

		internal int beginBookPosition;

		internal TOCIndexControl tocImplementation;

		// prelayouting
		private BookViewManager_NextPageLayoutRunnable nextPageLayoutRunnable;
		private SingleThreadManager nextPageThread;
		private SingleThreadManager previousPageThread;

		private int lastSearchedPosition = -1;
		private string lastSearchedString = "";

		private List<GuideItem> pGuideItems = new List<GuideItem>();

		/**
		 * The BookViewManager
		 * 
		 * @param applicationsCommands
		 *           The application wrapper of the book view manager
		 * @param fontFactory
		 *           The factory for create fonts
		 * @param pdbFactory
		 *           The factory for PDBFiles
		 * @param security
		 *           the security object using during the reading of eBooks
		 */
		public BookViewManager( PDBFactory pdbFactory, FontFactory fontFactory, ImageFactory imageFactory, Security security, ApplicationCommands applicationsCommands, HistoryManager historyManager ) {
			// handle the manager and parser

			Log.log(Log.LOG_EXCEPTION, pdbFactory == null || fontFactory == null || imageFactory == null || security == null,
					"A factory is not defined!\n\tpdbFactory:"+pdbFactory+"\n\tfontFactory"+fontFactory+"\n\timageFactory"+imageFactory+"\n\tsecurity"+security+"\n\thistoryManager"+historyManager);
			Log.log(Log.LOG_WARNING, historyManager == null, "History Manager is not set. Default will be used and the UI won't have access to it."+historyManager);
			Log.log(Log.LOG_WARNING, applicationsCommands == null, "Application commands is not set. Warning: Manual application commands are now deprecated!"+applicationsCommands );

			// The limiters are created before the helper objects below, because the page
			// constructor built in openBook takes them.
			tableLimiter = getTableLimiter();
			prevPageLimiter = getUnknownPageLimiter();
			internalNavigator = new InternalNavigator(this);
			navigator = new Navigator(this);
			layout = new Layout(this);
			position = new Position(this);
			objectSelection = new ObjectSelection(this);
			annotations = new Annotations(this);
			wordSelection = new WordSelection(this);
			search = new Search(this);
			tableNavigation = new TableNavigation(this);
			nextPageLayoutRunnable = new BookViewManager_NextPageLayoutRunnable(this);
			previousPageLayoutRunnable = new BookViewManager_PreviousPageLayoutRunnable(this);

			parser = null;
			this.pdbFactory = pdbFactory;
			pFontFactory = fontFactory;
			pImageFactory = imageFactory;

			// Missing persisted settings fall back to defaults. An invalid font name or size is
			// only logged here.
			bookViewSettings = PersistentSetting.theOne().getBookViewSettings();
			if (bookViewSettings == null)
			{
				bookViewSettings = new BookViewSettings();
			}

			if (bookViewSettings.getDefaultFontName() == null)
			{
				Log.log(Log.LOG_WARNING, "the settings font name is invalid --> default font name is used");
			}

			if (bookViewSettings.getDefaultFontSize() <= 0)
			{
				Log.log(Log.LOG_WARNING, "the settings font size is invalid --> default font size is used");
			}

			decorationGenerator = new DecorationGenerator(bookViewSettings, true, true, fontFactory);
			pageConstructor = null;
			this.security = security;
			this.pApplicationCommands = applicationsCommands;
			// A default history manager is created when none is given. The UI then cannot reach
			// its history.
			this.pJumpHistory = (historyManager == null) ? new HistoryManagerTool(this, 7) : historyManager;

			previousPagesNavigationCache = null;
			previousLinesNavigationCache = null;
			tagStackCache = null;
			defaultStyle = null;

			currentEBook = null;
			currentBookItem = null;
			currentEBookParameter = null;
			currentPageAnnotations = null;

			pWidth = 0;
			pHeight = 0;
			pXMargin = 0;
			pYMargin = 0;
			paragraphSpacing = 5;
			paragraphIndentation = DEFAULT_PAR_INDENT;
			lineSpacing = bookViewSettings.getDefaultLineSpacing();

			pCurrentDisplayedPage = new DisplayableFrame();
			pNextDisplayedPage = new DisplayableFrame();
			pPreviousDisplayedPage = new DisplayableFrame();
		}

		public void closeBook() {
			closeBook( true );
		}

		protected void closeBook( bool save ) {
			Log.logFeature(Log.TABLE_FEATURE, "[closeBook] Closing eBook...");

			// End prelayouting
			navigator.cancelPrelayouting();
			// State is saved before any field is cleared, because saving reads the current page,
			// the page number and the parameter file.
			if ( save ) {
				saveBookState();
			}

			if ( currentEBook != null )
				currentEBook.closeBook();

			currentBookItem = null;
			currentEBook = null;
			currentEBookParameter = null;
			parser = null;
			previousPagesNavigationCache = null;
			previousLinesNavigationCache = null;
			tagStackCache = null;
			currentPageAnnotations = null;
			pPageNumber = 0;

			// release memory
			if ( pageConstructor != null )
				pageConstructor.releaseAll();

			pCurrentDisplayedPage.releaseAll();
			pNextDisplayedPage.releaseAll();
			pPreviousDisplayedPage.releaseAll();

			pCurrentPage = null;
			pNextPage = null;
			pPreviousPage = null;
		}

		/**
		 * Get the current book of this book view manager If no book is opened the method returns null
		 * 
		 * @return The current book or null
		 */
		public BookItem getCurrentBook() {
			return currentBookItem;
		}

		public IndexDescriptor getDefaultIndexDescriptor() {
			if ( currentBookItem == null || currentEBook == null )
				return null;

			if ( currentEBook.fileHeader.idx_dic <= 0 )
				return null;

			return new IndexDescriptor(currentBookItem.getIdentifier(), currentBookItem.getTitle(), currentEBook.fileHeader.idx_dic, currentEBook.fileHeader.dic_lang_in,
					currentEBook.fileHeader.dic_lang_ou, "", "", "", "", "", IndexDescriptor.INDEX );
		}

		protected SingleThreadManager.InterruptibleRunnable getNextPageLayoutRunnable() {
			return nextPageLayoutRunnable;
		}

		/**
		 * Converts a user location into a relative position in the book. The user location is an integer between 100 and 150 the position correspond to the bytes offset. 0<=position<=(textLength*3/2)
		 * 
		 * @param userLocation
		 *           The userLocation
		 * @return the corresponding position
		 */
		public static int getPositionFromUserLocation( int userLocation ) {
			if ( userLocation < 100 )
				userLocation = 100;
			// Locations below 100 clamp to 100, so the result is never negative. The formula is
			// the inverse of getUserLocationFromPosition. For example, location 120 gives (20 * 3)
			// >> 1 = 30.
			return ((userLocation - 100) * 3) >> 1;
		}

		protected SingleThreadManager.InterruptibleRunnable getPreviousPageLayoutRunnable() {
			return previousPageLayoutRunnable;
		}

		private TableLimiter getTableLimiter() {
			return new BookViewManager_TableLimiterImpl();
		}

		/**
		 * Get the Table of Content of the book If no TOC is available, the method return null.
		 * 
		 * @return The TOC of the book if exists or return null
		 */
		public TOC getTOC() {
			return tocImplementation;
		}

		private UnknownPageLimiter getUnknownPageLimiter() {
			return new BookViewManager_UnknownPageLimiter();
		}

		/**
		 * Converts a position into an user location. The position correspond to the bytes offset, the user location is an integer between 100 and 150 (this corresponding to 50% more than the initial book length). 0<=position<=(textLength*3/2)
		 * 
		 * @param position
		 *           The position
		 * @return the corresponding user Location
		 */
		public static int getUserLocationFromPosition( int position ) {
			// Two thirds of the position, offset by 100. For example, position 30 gives 60 / 3 +
			// 100 = 120. Integer division loses precision: positions 30 and 31 both map to 120,
			// and 120 maps back to 30.
			return ((position << 1) / 3) + 100;
		}

		/**
		 * indicates if the book has a default index
		 */
		public bool hasDefaultIndex() {
			return currentEBook.hasDefaultIndex();
		}

		/**
		 * Open the book and goto the position of the found item
		 */
		public void open( FoundItem foundItem ) {
			navigator.cancelPrelayouting();
			openBook( foundItem.getIdentifier() );
			search.searchEnded(foundItem.getPageBeginPos(), foundItem.getBeginPosition(), foundItem.getEndPosition(), false, false );
			navigator.endOfPage();
		}

		/**
		 * Open the book and find the item This method is mainly used after using a search function like navigate and search
		 * 
		 * @param indexItem
		 *           the IndexItem to open
		 */
		public void open( IndexItem indexItem ) {
			IndexDescriptor id = indexItem.getIndexDescriptor();
			if ( (id.pIndexType == IndexDescriptor.INDEX) || (id.pIndexType == IndexDescriptor.NAVIGATION) ) {
				navigator.cancelPrelayouting();
				openBook( indexItem.getIdentifier() );
				internalNavigator.gotoPosition( indexItem.getPos(), false, true );
				navigator.endOfPage();
			}
			else if ( id.pIndexType == IndexDescriptor.LOOKUP ) {
				if ( pApplicationCommands == null ) {
					Log.log( Log.LOG_EXCEPTION, "pApplicationCommands is null!" );
					return;
				}

				IndexDescriptor subId = new IndexDescriptor(id.pFileIdentifier, id.pBookTitle, id.pMasterRecIndex, id.pDicLangIn, id.pDicLangOut, id.pIndexName, id.pKeyIndexName,
						indexItem.getTitle(), id.pSecondarySearchViewCaption, "", IndexDescriptor.NAVIGATION );

				pApplicationCommands.openIndex( subId );
			}
		}

		/**
		 * Open a book onto the BookviewManager
		 * 
		 * @param book
		 *           The book to open
		 */
		protected void openBook( BookItem book ) {
			try {

				Log.logFeature(Log.TABLE_FEATURE, "[openBook] Opening eBook...");
				currentBookItem = book;

				currentEBook = new EBook(book.getIdentifier(), pdbFactory, security);
				currentEBookParameter = new MBPFile(pdbFactory, book.getIdentifier(), currentEBook.fileHeader.pdbName, currentEBook.fileHeader.random_id);

				// The text parser is used for anything the HTML check rejects.
				if ( !HTMLEBookParser.isHtml(currentEBook) ) {
					parser = new TXTEBookParser(currentEBook);
				}
				else {
					parser = new HTMLEBookParser(currentEBook);
				}

				expressionSearcher = new HyphenationHelper(currentEBook);
				// The page cache holds 10 entries, the tag stack cache 10, and the line cache 30.
				previousPagesNavigationCache = new NavigationCache(10);
				tagStackCache = new TagAndAttributeStackCache(10);
				previousLinesNavigationCache = new NavigationCache(30);

				// Settings are applied before the page constructor is built, because
				// updateSettings reads the new book's base language and the size and margins it
				// fixes.
				layout.updateSettings();

				if ( pageConstructor != null ) {
					pageConstructor.releaseAll();
					pageConstructor = null;
				}

				pGuideItems.Clear();

				pageConstructor = new PageConstructor(decorationGenerator, pImageFactory, currentEBook, parser, tableLimiter, prevPageLimiter, beginBookPosition, expressionSearcher );

				objectSelection.preselectFirstObject();

				// memory optimisation
				pCurrentPage = new LayoutedFrame(pImageFactory, pWidth, pHeight, decorationGenerator, (LayoutedFrame.PageTableData)null, (FlowElement[])null, 0, (TagAndAttributeStack)null);
				// The first pass over the header collects the guide references of the book.
				internalNavigator.init( true );

				if ( currentEBook.fileHeader.idx_toc > 0 ) {
					try {
						Index tocIndex = new Index(currentEBook.getBookReadPDB(),currentEBook.fileHeader.idx_toc);
						tocImplementation = new TOCIndexControl();
						tocImplementation.setIndex( tocIndex, currentEBook.getIdentifier() );
						// The naming table is attached only for a non-negative names index. Its
						// offset is the TOC index relative to index_base.
						if ( currentEBook.fileHeader.idx_names >= 0 ) {
							Index NamingIndex = new Index(currentEBook.getBookReadPDB(),currentEBook.fileHeader.idx_names);
							NamingIndex.attachInflectIDX(currentEBook.fileHeader.idx_inflect);
							tocImplementation.setNamingTable( NamingIndex, currentEBook.fileHeader.embed_base, currentEBook.fileHeader.idx_toc - currentEBook.fileHeader.index_base );
						}
					}
					catch ( IndexException ) {
						tocImplementation = null;
						Log.log( Log.LOG_INFORMATION, "Can't open the TOC for The current eBook(" + currentBookItem.getIdentifier() + ")" );
					}
				}
				else {
					tocImplementation = null;
					Log.log( Log.LOG_INFORMATION, "The current eBook(" + currentBookItem.getIdentifier() + ") doesn't contain TOC" );
				}
			}
			catch ( InvalidBookException ) {
				// A half-opened book is closed without saving, so its incomplete state does not
				// overwrite the saved reading position.
				closeBook( false );
				throw;
			}
			catch ( Exception e ) {
				Log.log( Log.LOG_EXCEPTION, "throwable launched while opening the book --> book closed", e );
				closeBook( false );
				// Any other failure is reported to callers as an invalid book after the partial
				// state is released.
				throw new InvalidBookException( "UNKNOWN" );
			}
		}

		private void openBook( string identifier ) {
			// The book is reopened only when no book is open or the identifier differs. Reopening
			// the same book would drop its caches and state.
			if ( currentEBook == null || !EncodingConversion.equals( identifier, currentEBook.getIdentifier() ) ) {
				closeBook();
				openBook( new BookItem( identifier, pdbFactory ) );
			}
		}

		/**
		 * Higher level method to <code>openBook(BookItem book, int[] orderedTargets)</code>
		 * 
		 * @see #openBook
		 */
		[Obsolete("replaced by a new openBook function", false)]
		public bool openBook( BookItem book, bool tryRestoreClosedPage ) {
			int[] t;
			if ( tryRestoreClosedPage )
				t = new int[]{ OPEN_LAST_PAGE_READ };
			else
				t = new int[]{ OPEN_FIRST_PAGE };

			return openBook(book, t);
		}


		/**
		 * Open a book in BookviewManager and try to go to certain positions
		 * 
		 * @param book
		 *           The book to open
		 * @param orderedTargets
		 *           Ordered targets for the opening
		 * @return true if a target is found false if the default target was used (first page)
		 */
		public bool openBook( BookItem book, int[] orderedTargets ) {
			bool opened = false;
			openBook( book );
			navigator.cancelPrelayouting();
			// Targets are tried in the given order until one succeeds. Unknown ids are ignored.
			for ( int i = 0; i < orderedTargets.Length && !opened; i++ ) {
				switch ( orderedTargets[i] ) {
					case OPEN_LAST_PAGE_READ:
						opened = internalNavigator.restoreClosedPage();
						break;
					case OPEN_FIRST_PAGE:
						internalNavigator.firstPage( false );
						opened = true;
						break;
					case OPEN_START_READING:
						opened = internalNavigator.gotoStartReading( false );
						break;
				}
			}

			// When no target succeeds, the book opens at the first page, and the method returns
			// false.
			if ( !opened ) {
				Log.log( Log.LOG_WARNING, "open book: target not found, default is open at First page" );
				internalNavigator.firstPage( false );
			}
			navigator.endOfPage();
			return opened;
		}

		/**
		 * Open a TOC section in BookViewManager
		 * 
		 * @param section
		 *           the section to open
		 */
		public void openTOCSection( TOCItem section ) {
			if ( section == null || section.getStartPosition() < 0 ) {
				Log.log( Log.LOG_EXCEPTION, "TOCSection is null or invalid!" );
				throw new InvalidBookException( "UNKNOWN" );
			}
			navigator.cancelPrelayouting();
			openBook( ((TOCItemImpl)section).getEBookIdentifier() );
			if ( !currentBookItem.hasToc() ) {
				Log.log( Log.LOG_EXCEPTION, "TOCSection is not valid for this eBook" );
				throw new InvalidBookException( "UNKNOWN" );
			}
			else {

				internalNavigator.gotoPosition( section.getStartPosition(), false, true );
				navigator.endOfPage();
			}
		}

		/**
		 * Opens a book and restore his state uses by the hsitory manager
		 * 
		 * @param state
		 *           the BM state
		 */
		public void restoreState( Stream state ) {
			navigator.cancelPrelayouting();
			DataInputStream ds = new DataInputStream( state );
			try {
				// The book must be reopened from the saved identifier before the navigator state
				// can be applied.
				openBook( ds.readUTF() );
			}
			catch ( InvalidBookException e ) {
				Log.log(Log.LOG_EXCEPTION, "restoreState invalid book Exception", e);
				throw new RestoreStateException("STATE_NOT_AVAILABLE");
			}
			internalNavigator.restoreState( state );
			navigator.endOfPage();
		}

		/**
		 * Saves this BVM state.
		 * 
		 * <p>
		 * If there is a parameter file (ebar), it add a new entry
		 * 
		 * @return true if the a pageseen is added false otherwise.
		 */
		public bool saveBookState() {
			bool ok = false;
			if ( currentEBook != null ) {
				sbyte[] stackImage;
				try {
					stackImage = annotations.getStackImageOfCurrentPage();
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Write Error int stackImage", e );
					// A failed stack image is saved as null, and the position and page number are
					// still stored.
					stackImage = null;
				}
				// The page start, number and stack image are written through the parameter file.
				// The book item's cached values are refreshed only when that write succeeds.
				ok = currentEBookParameter.close( position.getCurrentPageBeginPosition(), position.getCurrentPageNumber(), stackImage );
				if ( ok && currentBookItem != null ) {
					currentBookItem.refreshMBPData( position.getCurrentPageBeginPosition(), position.getCurrentPageNumber() );
				}
			}
			return ok;
		}

		/**
		 * Saves the state of the BookViewManager, uses by the history manager
		 * 
		 * @param state
		 *           the BVM state stream
		 */
		public void saveState( Stream state ) {
			DataOutputStream ds = new DataOutputStream( state );
			// The identifier is written first because restoreState reads it to reopen the book
			// before the navigator state.
			ds.writeUTF( currentBookItem.getIdentifier() );
			internalNavigator.saveState( state );
		}

		/**
		 * Sets the ApplicationCommand uses by the BookViewManager
		 * 
		 * @param applicationCommands
		 *           The internal application command
		 */
		public void setApplicationCommands( ApplicationCommands applicationCommands ) {
			pApplicationCommands = applicationCommands;
		}

		public Annotations annotations {
			get;
			private set;
		}

		public Layout layout {
			get;
			private set;
		}

		public Navigator navigator {
			get;
			private set;
		}

		public ObjectSelection objectSelection {
			get;
			private set;
		}

		public Position position {
			get;
			internal set;
		}

		public Search search {
			get;
			private set;
		}

		public TableNavigation tableNavigation {
			get;
			private set;
		}

		public WordSelection wordSelection {
			get;
			private set;
		}

		// ---------------------------------------------------------- internal
		// navigator
		internal class InternalNavigator {
			internal const int MAX_TABLE_SLICE_COUNT = 8;

			private readonly BookViewManager outer;

			internal InternalNavigator( BookViewManager outer ) {
				this.outer = outer;
			}

			/**
			 * Returns the height of the vertical translation needed to scroll down the screen
			 */
			internal int calculateHeightToScrollDown() {
				int heightToCrop = 0;
				bool isOnNextScreen = false;
				if ( outer.pCurrentPage.linesInformation.Count > 0 ) {
					int lIndex = 0;
					LineInformation lInfo = outer.pCurrentPage.linesInformation[0];
					// Skip leading lines that are neither visible nor tables. The loop stops on
					// the last line even if that line is invisible, so lInfo is never out of
					// range.
					while ( lIndex < (outer.pCurrentPage.linesInformation.Count - 1) && ((!lInfo.isVisible()) && (!lInfo.containsTable())) ) {
						lIndex++;
						lInfo = outer.pCurrentPage.linesInformation[lIndex];
					}

					if ( lInfo.containsTable() ) {
						TableElement tElemAtTop = lInfo.getTableElement();
						int firstLineDispl = tElemAtTop.getFirstDisplayedLine();

						// When the first table line continues on the next screen, no crop is
						// computed here. The isOnNextScreen flag keeps the code below from
						// scrolling by a text line instead.
						if ( !tElemAtTop.isFirstLineSpanOnNextScreen() ) {
							while ( firstLineDispl < tElemAtTop.getLastDisplayedLine() && (heightToCrop <= 0) ) {
								heightToCrop = tElemAtTop.getBottomLineRelativeYPosition( firstLineDispl ) - outer.pYMargin;
								if ( firstLineDispl == tElemAtTop.getLastDisplayedLine() && !tElemAtTop.canMoveDown() ) {
									// At the table's last displayed line, with no room to move
									// down, the line spacing is added so the next text line starts
									// cleanly.
									heightToCrop += outer.pageConstructor.getLineSpacing();
								}
								firstLineDispl++;
							}
						}
						else {
							isOnNextScreen = true;
						}
					}

					// When the top element gives no positive crop height, the code looks for the
					// next visible line or table and scrolls it to the top margin.
					if ( (heightToCrop == 0) && (!isOnNextScreen) ) {
						lIndex++;
						if ( lIndex >= outer.pCurrentPage.linesInformation.Count ) {
							return heightToCrop;
						}
						do {
							lInfo = outer.pCurrentPage.linesInformation[lIndex];
							if ( (lInfo.isVisible()) || (lInfo.containsTable()) ) {
								heightToCrop = lInfo.getY() - lInfo.getTopMargin() - outer.pYMargin;
							}
							lIndex++;
						} while ( lIndex < outer.pCurrentPage.linesInformation.Count && (heightToCrop <= 0 || (!lInfo.isVisible() && !lInfo.containsTable())) );
					}
				}
				return heightToCrop;
			}

			internal PageConstructor.PageConstructorLayoutSettings createLayoutSettings() {
				PageConstructor.PageConstructorLayoutSettings settings = new PageConstructor.PageConstructorLayoutSettings();
				settings.paragraphSpacing = outer.paragraphSpacing;
				settings.paragraphIndentation = outer.paragraphIndentation;
				settings.lineSpacing = outer.lineSpacing;
				settings.hyphenationManager = outer.layout.pHyphenationManager;
				settings.tableBkgColor = outer.bgColor;
				settings.tableCellPadding = outer.pDefaultCellPadding;
				settings.width = outer.pWidth;
				settings.height = outer.pHeight;
				settings.xMargin = outer.pXMargin;
				settings.yMargin = outer.pYMargin;
				settings.getHighResImages = outer.pGetHighResImages;
				settings.defaultStyle = outer.defaultStyle;
				return settings;
			}

			internal void doPageLayout( int displacement ) {
				LayoutedFrame layoutedPage = outer.pageConstructor.renderPage();

				layoutedPage.loadPageImages();
				DisplayableFrame displayablePageToSet = null;
				switch ( displacement ) {
					case Layout.PREVIOUS_PAGE:
						displayablePageToSet = outer.pPreviousDisplayedPage;
						outer.pPreviousPage = layoutedPage;
						break;
					case Layout.CURRENT_PAGE:
						displayablePageToSet = outer.pCurrentDisplayedPage;
						// Laying out a new current page clears the remembered match, so the next
						// search starts from the page start.
						outer.lastSearchedPosition = -1;
						outer.pCurrentPage = layoutedPage;
						outer.currentPageAnnotations = null;
						break;
					case Layout.NEXT_PAGE:
						displayablePageToSet = outer.pNextDisplayedPage;
						outer.pNextPage = layoutedPage;
						break;
				}

				if ( displayablePageToSet != null ) {
					displayablePageToSet.marginX = outer.pXMargin;
					displayablePageToSet.marginY = outer.pYMargin;
					displayablePageToSet.setPage( layoutedPage );
					outer.layout.addAnnotationDecoration( displayablePageToSet );
					int topHeight = layoutedPage.getBeginYOffset();
					if ( topHeight > 0 )
						scrollDown( displayablePageToSet, topHeight );
				}
			}

			/**
			 * goto the first readable page
			 */
			internal void firstPage( bool historizeIt ) {
				Log.log( Log.LOG_EXCEPTION, (outer.currentBookItem == null || outer.currentEBook == null || outer.parser == null), "Book is not set!" );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth <= 0 || outer.pHeight <= 0), "size invalid:width=" + outer.pWidth + "; height=" + outer.pHeight );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth - outer.pXMargin <= 0 || outer.pHeight - outer.pYMargin <= 0), "size incompatible with margin:width-xMargin=" + (outer.pWidth - outer.pXMargin) + "; height-yMargin="
						+ (outer.pHeight - outer.pYMargin) );
				if ( historizeIt ) {
					// The current position is recorded before jumping, so back() can return to it.
					outer.pJumpHistory.addHistoryState();
				}

				try {
					init( false );
				}
				catch ( InvalidBookException ) {
					Log.log( Log.LOG_EXCEPTION, "must not be (tested in setebook" );
				}
				parseNextPage( true );
			}

			private sbyte[] getCurrentPageBeginParserState() {
				sbyte[] parserState = null;
				if ( outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1 ) {
					TagAndAttributeStack tagsToWrite = outer.pCurrentPage.getPageBeginTagAndAttributeStack();
					if ( tagsToWrite == null ) {
						return parserState;
					}

					try {
						parserState = outer.parser.saveParserState(tagsToWrite, outer.pCurrentPage.getPageBeginPosition());
					}
					catch ( IOException e ) {
						Log.log( Log.LOG_EXCEPTION, "ERROR when getting the parser state: unexpected behaviour !" );
						Console.Error.WriteLine( e.StackTrace );
					}
				}
				return parserState;
			}

			private GuideItem getGuideItem( string name, sbyte type ) {
				for ( int i = 0; i < outer.pGuideItems.Count; i++ ) {
					GuideItem item = outer.pGuideItems[i];
					if ( item.getType() == type && EncodingConversion.equals(item.getName(), name)) {
						return item;
					}
				}
				return null;
			}

			private LayoutedFrame getPreviousLayoutedPage() {
				initializePreviousPage();
				return outer.pageConstructor.renderPage();
			}

			/**
			 * Returns the number of bytes to save the current page stack state in a memory stream You must not call setPage during this method
			 */
			internal int getStackStateSize() {
				// 48 bytes is the twelve 4-byte words saveStackState always writes before the
				// parser state: two leading words, three for the first header, four for the
				// second, and three for the offset block. This must stay in step with
				// saveStackState, or getStackImageOfCurrentPage logs "Wrong size".
				int nbBytes = 48;
				Log.logAssert( outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1, "gettting the stack state size for a broken page..." );
				if ( outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1 ) {
					// A non-zero vertical offset makes saveStackState write six offset words
					// instead of three, which adds 12 bytes.
					int greyDollarCount = ( outer.pCurrentPage.getBeginYOffset() != 0 ) ? ( 12 ) : ( 0 );

					// we have to do it before getting the real tagAndAttributeStack
					nbBytes += greyDollarCount;
					sbyte[] parserState = getCurrentPageBeginParserState();
					TagAndAttributeStack endTagAndAttr = outer.pCurrentPage.getPageBeginTagAndAttributeStack();

					Log.logAssert( parserState != null && endTagAndAttr != null, "the tag stack and the parser state are invalid when adding annotation..." );
					if ( endTagAndAttr != null && parserState != null ) {

						// Get the sizes of serialization of tagAndAttributeStack and parserState
						int parserStateSize = parserState.Length;
						int tagAndAttributeStackSize = endTagAndAttr.getSaveStateSize();
						nbBytes += parserStateSize + tagAndAttributeStackSize;
					}
				}
				return nbBytes;
			}

			protected int getStartReadingPosition() {
				if ( outer.hasDefaultIndex() || outer.currentEBook.hasNonCrossable() ) {
					Log.log( Log.LOG_INFORMATION, "book with index or non crossable sections --> start reading is first page" );
					// Books with a dictionary index or non-crossable sections always start on the
					// first page. -1 tells gotoStartReading that no target exists.
					return -1; // reading session open on first page because there
								  // are cut.
				}
				// A start position stored in the metadata takes priority over guide entries and
				// the heuristic.
				if ( outer.currentBookItem.getFullMetaData().startReadingPosition >= 0 ) {
					return outer.currentBookItem.getFullMetaData().startReadingPosition;
				}

				GuideItem item;
				if ( (item = getGuideItem( GuideItem.NAME_START, GuideItem.MBP_REF ) ) != null || 
						(item = getGuideItem( "other.ms-firstpage", GuideItem.MBP_REF ) ) != null) {
					if ( item.getAbsPosition() != GuideItem.POSITION_UNKNOWN ) {
						return item.getAbsPosition();
					}
					else {
						Log.log( Log.LOG_EXCEPTION, "ERROR in gotoStartReading : GuideItem found but not valid!" );
					}
				}
				Log.log( Log.LOG_INFORMATION, "no start guide --> heuristic" );
				item = getGuideItem( GuideItem.NAME_TOC, GuideItem.MBP_REF );
				if ( item != null ) {
					int startTocSearchPos = item.getAbsPosition();
					if ( startTocSearchPos == GuideItem.POSITION_UNKNOWN ) {
						Log.log( Log.LOG_EXCEPTION, "TOC guideItem invalid!" );
						return -1;
					}
					PageConstructor.initParserAtPosition( outer.parser, outer.pCurrentPage, item.getAbsPosition(), false, outer.defaultStyle );

					int textLength = outer.currentEBook.fileHeader.getTextLength();
					bool done = false;
					do {
						int type = outer.parser.get_next_entity();
						// The scan gives up once it has gone 2048 bytes past the TOC guide
						// position, so a TOC without usable links does not cause a scan of the
						// whole book.
						if ( outer.parser.getPosition() - startTocSearchPos > 2048 ) { // reaching TOC frame
							done = true;
						}
						switch ( type ) {
							case EBookParser.TOKEN_OK:
								done = true;
								break;
							case EBookParser.TOKEN_TAG:
								bool[] istype = new bool[1];
								bool[] closing_mode = new bool[1];
								switch ( outer.parser.get_tag( closing_mode, istype ) ) {
									case TagAndAttributeStack.TAG_Stack_Request_HTML:
										// A closing tag of this kind ends the scan, since no
										// further TOC links can follow.
										done = closing_mode[0];
										break;
									case TagAndAttributeStack.TAG_Stack_Request_OP:
										if ( !closing_mode[0] ) {
											ActiveArea actArea = new ActiveArea( ActiveArea.LINK_POSITION );
											if ( (actArea.computeLink( ((HTMLEBookParser) outer.parser).getAttributeStack() )) && (actArea.getType() == ActiveArea.LINK_POSITION) ) {
												int newPos = actArea.getPosition();
												// accept all links but those inside text
												if ( newPos >= 0 && newPos < (textLength >> 1) ) {
													// The target must lie after the TOC guide position,
													// unless the TOC itself sits in the second half of
													// the text.
													if ( startTocSearchPos > (textLength >> 1) || newPos > startTocSearchPos ) {
														return newPos;
													}
												}
											}
										}
										break;
								}
								break;
						}
					} while ( !done );
				}

				Log.log( Log.LOG_INFORMATION, "Heuristic failed --> first page" );
				return -1;
			}

			/**
			 * Open a page with the book cover
			 */
			internal bool gotoCoverPage() {
				bool returnValue = false;

				int coverOffset = outer.currentBookItem.getFullMetaData().coverRecord;
				if ( coverOffset >= 0 ) {
					outer.pPageNumber = 0;
					PageConstructor.PageConstructorLayoutSettings settings = createLayoutSettings();
					outer.pCurrentPage = outer.pageConstructor.renderCoverPage(coverOffset, settings);
					outer.pCurrentDisplayedPage.setPage( outer.pCurrentPage );

					outer.pCurrentPage.loadPageImages();

					outer.currentPageAnnotations = null;
					outer.layout.addAnnotationDecoration( outer.pCurrentDisplayedPage );
					returnValue = true;
				}

				return returnValue;
			}

			internal bool gotoGuideItem( GuideItem guideItem ) {
				Log.log( Log.LOG_EXCEPTION, (guideItem == null), "The guide item is null" );
				if ( (guideItem == null) || (guideItem.getAbsPosition() == GuideItem.POSITION_UNKNOWN) ) {
					Log.log( Log.LOG_EXCEPTION, "guideItem = null or position invalid!" );
					return false;
				}

				gotoPosition( guideItem.getAbsPosition(), false, true );
				return true;
			}

			/**
			 * go to a position in the text (bytes)
			 * 
			 * @param position
			 */
			internal void gotoPosition( int position, bool recover, bool saveJump ) {	
				prepareGotoPosition( position, recover, saveJump );
				doPageLayout( Layout.CURRENT_PAGE );
			}

			/**
			 * Goes to the previous line if it is possible
			 */
			internal void gotoPreviousLine() {
				if ( outer.pCurrentPage != null ) {
					initializePreviousLine();
					doPageLayout( Layout.CURRENT_PAGE );
				}
				else {
					Log.log( Log.LOG_EXCEPTION, "Invalid previous line begin position !" );
				}
			}

			/**
			 * Go to the start reading position of the book
			 */
			internal bool gotoStartReading( bool historizeIt ) {
				bool returnValue = false;
				int pos = outer.internalNavigator.getStartReadingPosition();
				// Only strictly positive positions count as found. A start position of 0 is
				// handled like "not found", and callers then fall back to the first page.
				if ( pos > 0 ) {
					returnValue = true;
					outer.internalNavigator.gotoPosition( pos, false, historizeIt );
				}
				return returnValue;
			}

			/// <summary>
			/// Falls back to the start guide, then to the first page. In the fallback case, false
			/// is returned even though a page is shown.
			/// </summary>
			internal bool gotoTOC() {
				bool found = false;
				GuideItem item;

				if ( (item = getGuideItem( GuideItem.NAME_TOC, GuideItem.MBP_REF )) != null
						|| (item = getGuideItem( GuideItem.NAME_START, GuideItem.MBP_REF ) ) != null ) {
					found = gotoGuideItem( item );
					Log.log( Log.LOG_EXCEPTION, !found, "ERROR in GotoTOC : GuideItem found but not valid!" );
				}
				else {
					found = false;
				}
				if ( !found ) {
					Log.log( Log.LOG_INFORMATION, "GotoTOC: no guide item --> first page is opened." );
					firstPage( true );
				}
				return found;
			}

			// WARNING: hasTOC == true does not guarantee that TOC is not empty
			internal bool hasTOC() {
				if ( getGuideItem( GuideItem.NAME_TOC, GuideItem.MBP_REF ) == null
						&& getGuideItem( GuideItem.NAME_START, GuideItem.MBP_REF ) == null ) {
					return false;
				}
				return true;
			}

			internal void init( bool firstInit ) {
				Log.log( Log.LOG_EXCEPTION, (outer.currentBookItem == null || outer.currentEBook == null || outer.parser == null), "Book is not set!" );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth <= 0 || outer.pHeight <= 0), "size invalid:width=" + outer.pWidth + "; height=" + outer.pHeight );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth - outer.pXMargin <= 0 || outer.pHeight - outer.pYMargin <= 0), "size incompatible with margin:width-xMargin=" + (outer.pWidth - outer.pXMargin) + "; height-yMargin="
						+ (outer.pHeight - outer.pYMargin) );
				outer.pPageNumber = 1;

				// Parsing restarts from byte 0. Unknown tokens are skipped before the header is
				// processed.
				outer.parser.init( 0, false, outer.defaultStyle );

				int type = outer.parser.get_next_entity();
				while ( type == EBookParser.TOKEN_UNKNOWN ) {
					type = outer.parser.get_next_entity();
				}
				passHeader( !firstInit );
			}

			/**
			 * Prepares the layout of the page beginning one line before the current page.
			 * 
			 * leads to: initializePreviousLine() -> doPageLayout
			 */
			private void initializePreviousLine() {

				if ( outer.pCurrentPage != null ) {
					bool cacheExist = false;
					bool tagStackKnown = false;

					PageBeginPositionDesc previousBeginDesc = null;
					TagAndAttributeStack tagStackToUse = null;

					int beginPosOfCurrent = outer.pCurrentPage.getPageBeginPosition();

					// The cache maps a page start to the start of the line before it, filled by
					// nextLine and prepareUnknownPreviousLine. The lookup uses y offset 0, so it
					// only matches line starts recorded with a zero offset.
					previousBeginDesc = outer.previousLinesNavigationCache.getDestOf( beginPosOfCurrent, 0 );
					cacheExist = previousBeginDesc!=null;

					// the tagStack Cache could have been emptied
					if ( cacheExist ) {
						tagStackToUse = outer.tagStackCache.getTagAndAttributeStackAt( previousBeginDesc.position );
						tagStackKnown = tagStackToUse != null;
					}

					// ---------- case 1 we know the tag stack and the position
					if ( cacheExist ) {
						if ( tagStackKnown ) {
							// Case 1 is the cheapest path: the exact tag stack is reused and
							// nothing has to be re-parsed from an earlier point.
							prepareKnownPageLayout( outer.pPageNumber, tagStackToUse, previousBeginDesc.position, false, previousBeginDesc.yOffset );
							return;
						}
					}

					// ---------- case 2 we only know the the position
					if ( cacheExist ) {
						// Case 2 jumps to the byte position with recovery on, because the tag
						// context there is unknown.
						prepareGotoPosition( previousBeginDesc.position, true, false );
						return;
					}

					// ---------- case 3:
					// the position is unknown
					prepareUnknownPreviousLine();
				}
			}

			/*
			 * Prepares the layout of the previous page. This method uses the differents caches if possible to avoid some long computations 1) In case of the tag stack is allready known it uses it to parse the page 2) Directly says to the parser to go at
			 * the begining of page (gotoPosition)
			 */
			internal void initializePreviousPage() {
				bool cacheExist = false;
				bool tagStackKnown = false;
				PageBeginPositionDesc previousBeginDesc = null;
				TagAndAttributeStack tagStackToUse = null;
				int beginPosOfCurrent = outer.pCurrentPage.getPageBeginPosition();

				// Unlike lines, pages are looked up with the current y offset, so a page that
				// starts inside a tall element finds its own predecessor.
				previousBeginDesc = outer.previousPagesNavigationCache.getDestOf( beginPosOfCurrent, outer.pCurrentPage.getBeginYOffset());
				cacheExist = previousBeginDesc != null;

				// the tagStack Cache could have been emptied
				if ( cacheExist ) {
					tagStackToUse = outer.tagStackCache.getTagAndAttributeStackAt( previousBeginDesc.position );
					tagStackKnown = tagStackToUse != null;
				}

				// ---------- case 1 we know the tag stack and the position
				if ( cacheExist ) {
					if ( tagStackKnown ) {
						Log.logFeature(Log.TABLE_FEATURE,"[previousPage] Known Previous Page");

						// On this path the current page is laid out again as the previous one.
						// Nothing is kept as a next page.
						Log.log( 1, "keep the current page as next page" );
						prepareKnownPageLayout( outer.pPageNumber, tagStackToUse, previousBeginDesc.position, false, previousBeginDesc.yOffset );
						return;
					}
				}

				// ---------- case 2 we only know the the position
				if ( cacheExist ) {
					prepareGotoPosition( previousBeginDesc.position, true, false );
					return;
				}

				// ---------- case 3:
				// the position is unknown
				prepareUnknownPreviousPage();
			}

			public bool isCoverPage() {
				// The cover page is identified by a begin position of exactly 0.
				return outer.pCurrentPage.getPageBeginPosition() == 0;
			}

			/**
			 * check the availability of a thumb page for this book
			 * 
			 * result MUST NOT BE uses for cover recovering threshold because every thumb are not cover
			 */
			internal bool isCoverPageAvailable() {
				bool returnValue = false;
				if ( outer.currentBookItem != null && outer.currentBookItem.getFullMetaData().coverRecord >= 0 )
					returnValue = true;

				return returnValue;
			}

			internal bool isFirstPage() {
				// A page counts as first only when it starts at or before the book start with no
				// vertical offset. A page that starts partway down the first element still has
				// earlier content.
				return outer.pCurrentPage.getPageBeginPosition() <= outer.beginBookPosition && !(outer.pCurrentPage.getBeginYOffset() > 0);
			}

			internal bool isNextPagePossible() {
				return !(outer.pCurrentPage.isEndOfFlow());
			}

			internal void openAnnotation( AnnotationItem annotation ) {
				// The current position is pushed before the jump, so back() returns to it.
				outer.pJumpHistory.addHistoryState();

				Log.logFeature(Log.TABLE_FEATURE,"[openAnnotation] Open annotation. So restoring tagStack. Annotation position:"+annotation.getPosition());

				bool ret;
				// The cast through Array reinterprets the sbyte array as byte without copying. The
				// CLR allows this between sbyte[] and byte[].
				using ( MemoryStream annotationStream = new MemoryStream( (byte[])(Array)outer.currentEBookParameter.getStateInfo( annotation ) ) ) {
					ret = outer.internalNavigator.restoreStateFromStack( annotationStream, annotation.getPosition(), annotation.getPageNumber() );
				}
				if ( !ret ) {
					Log.log( Log.LOG_EXCEPTION, "The annotation file is corrupter and can't be restored" );
					return;
				}

				// ensure that it begins among current session
				while ( !outer.pCurrentPage.isEndOfFlow() && (outer.pCurrentPage.getEndPosition() < annotation.getBeginPosition()) ) {
					outer.internalNavigator.parseNextPage( true );
				}
			}

			internal void parseKnownPage( int newPageNumber, TagAndAttributeStack toUse, int position, bool popPageHistory, int yOffset ) {
				// A position at or before 0 shows the cover instead of text, but only when a cover
				// exists and cover-in-flow is enabled.
				if ( position <= 0 && outer.internalNavigator.isCoverPageAvailable() && outer.layout.isCoverInBookFlow() ) {
					outer.internalNavigator.gotoCoverPage();
				}
				else{
					prepareKnownPageLayout(newPageNumber, toUse, position, popPageHistory, yOffset);
					doPageLayout( Layout.CURRENT_PAGE );
				}
			}

			internal void parseNextPage( bool inCurrentPage ) {
				Log.log( Log.LOG_EXCEPTION, (outer.currentBookItem == null || outer.currentEBook == null || outer.parser == null), "Book is not set!" );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth <= 0 || outer.pHeight <= 0), "size invalid:width=" + outer.pWidth + "; height=" + outer.pHeight );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth - outer.pXMargin <= 0 || outer.pHeight - outer.pYMargin <= 0), "size incompatible with margin:width-xMargin=" + (outer.pWidth - outer.pXMargin) + "; height-yMargin="
						+ (outer.pHeight - outer.pYMargin) );
				TagAndAttributeStack endTagAndAttr;
				int calculatedBeginPos;
				int topHeight = -1;
				TableElement lastElem = null;
				if ( outer.pCurrentPage.linesInformation.Count > 0 ) {
					int indexOfUpLine = outer.pCurrentPage.linesInformation.Count - 1;
					LineInformation lInfo = outer.pCurrentPage.linesInformation[outer.pCurrentPage.linesInformation.Count - 1];
					// The last line that is visible or holds a table is found by walking up from
					// the bottom. Hidden trailing lines do not decide where the next page starts.
					bool hasAlreadyBeenSeen = lInfo.isVisible() || lInfo.containsTable();
					while ( indexOfUpLine > 0 && !hasAlreadyBeenSeen ) {
						indexOfUpLine--;
						lInfo = outer.pCurrentPage.linesInformation[indexOfUpLine];
						hasAlreadyBeenSeen = (lInfo.isVisible() || lInfo.containsTable());
					}
					if ( lInfo.containsTable() ) {
						lastElem = lInfo.getTableElement();
						topHeight = lastElem.getOffsetOfLastLine();
						// The height of one default text line is removed so the last table line is
						// shown again at the top of the next page.
						if ( outer.defaultStyle != null && outer.defaultStyle.getFont().getHeight() < topHeight ) {
							topHeight -= outer.defaultStyle.getFont().getHeight();
						}
					}
				}
				// When the page ends inside a table, parsing restarts at the last displayed table
				// line instead of at the page end.
				if ( topHeight >= 0 && lastElem != null ) {
					// Get the beginning position of the last displayed table line:
					int maxLineDispl = lastElem.getLastDisplayedLine();
					calculatedBeginPos = lastElem.getLineBeginPosition( maxLineDispl );
					// get the corresponding tag and attribute stack:
					endTagAndAttr = outer.pCurrentPage.getEndTagAndAttributeStack().getTagAndAttributeStackAt(calculatedBeginPos);
				}
				else {
					// get the real EndTagAndAttributeStack corresponding to the end of the page
					endTagAndAttr = outer.pCurrentPage.getEndTagAndAttributeStack().getTagAndAttributeStackAt( outer.pCurrentPage.getEndPosition() );
					calculatedBeginPos = outer.pCurrentPage.getEndPosition();
					topHeight = 0;
				}
				if ( endTagAndAttr == null ) {
					Log.log(Log.LOG_EXCEPTION, "Impossible to get the real tag and attr stack at the end of the page !!");
					// Fallback: a copy of the page's end stack is used when no stack is recorded
					// at the restart position.
					endTagAndAttr = new TagAndAttributeStack( outer.pCurrentPage.getEndTagAndAttributeStack(), false );
				}

				PageConstructor.PageConstructorLayoutSettings settings = createLayoutSettings();
				outer.pageConstructor.initKnownPageParsing( endTagAndAttr, calculatedBeginPos, settings, outer.pCurrentPage.pageTableData, topHeight);

				if ( inCurrentPage ) {
					doPageLayout( Layout.CURRENT_PAGE );
				}
				else {
					doPageLayout( Layout.NEXT_PAGE );
				}
			}

			private void passHeader( bool jump ) {
				bool headerFound = false;
				// The header scan is limited to 100 text, page-break or unrecognised tag tokens
				// seen outside the body.
				int passedPageBreakCount = 100;
				bool inBody = false;
				bool inHead = false;
				int type = outer.parser.get_cur_entity();
				if ( type == EBookParser.TOKEN_OK ) {
					type = outer.parser.get_next_entity();
				}
				int isJumping = 0;
				TagAndAttributeStack tagAndAttributeStack = new TagAndAttributeStack();
				while ( !headerFound && type != EBookParser.TOKEN_OK && passedPageBreakCount > 0 ) {
					switch ( type ) {
						case EBookParser.TOKEN_TAG:
							bool[] istype = new bool[1];
							bool[] closing_mode = new bool[1];
							short parserType = outer.parser.get_tag( closing_mode, istype );
							switch ( parserType ) {
								case TagAndAttributeStack.TAG_Stack_Request_BODY:
									inBody = !closing_mode[0];
									headerFound = inBody;
									break;

								case TagAndAttributeStack.TAG_Stack_Request_HEAD:
									inHead = !closing_mode[0];
									break;

								case TagAndAttributeStack.TAG_Stack_Request_REFERENCE:
									// Guide references are collected only on the initial pass and
									// only inside the head. A jump pass would otherwise add
									// duplicates to pGuideItems.
									if ( !jump && closing_mode[0] == false && inHead ) {
										string refTitle = outer.parser.getAttributeStack().attributeStringValue( TagAndAttributeStack.ATTRIB_TITLE );
										string refType = outer.parser.getAttributeStack().attributeStringValue( TagAndAttributeStack.ATTRIB_TYPE );

										if ( refTitle == null || refType == null ) {
											Log.log( Log.LOG_WARNING, "strange reference in the guide" );
											break;
										}

										int position = outer.parser.getAttributeStack().attributeIntValue( TagAndAttributeStack.ATTRIB_POSITION );

										// A reference with a direct position becomes a plain guide
										// item. Without one, only references that have an onload
										// script calling a known index search function are kept.
										if ( position != -1 ) {
											GuideItem guideItem = new GuideItem(refTitle, refType, GuideItem.MBP_REF, null);
											guideItem.setAbsPosition(position);
											outer.pGuideItems.Add(guideItem);
										} else {
											string onLoadScript = outer.parser.getAttributeStack().attributeStringValue( TagAndAttributeStack.ATTRIB_ONLOAD );

											//we are interested only in MBP_REF items
											if (onLoadScript == null) {
												break;
											}

											JavaScriptFunction javaScriptFunction =
												new JavaScriptFunctionCallParser(onLoadScript).getJavaScriptFunction();

											if (javaScriptFunction == null) {
												break;
											}

											string indexName = "", keyIndexName = "", keyName = "", caption1 = "", caption2 = "";
											int indexType = 0;

											if (javaScriptFunction.isIndexSearchFunction()) {
												indexName = ((IndexSearchFunction) javaScriptFunction).getIndexName();
												caption1 = ((IndexSearchFunction) javaScriptFunction).getCaption1();
												indexType = IndexDescriptor.INDEX;
											} else if (javaScriptFunction.isFilteredIndexSearchFunction()) {
												indexName = ((FilteredIndexSearchFunction) javaScriptFunction).getIndexName();
												keyIndexName = ((FilteredIndexSearchFunction) javaScriptFunction).getKeyIndexName();
												caption1 = ((FilteredIndexSearchFunction) javaScriptFunction).getCaption1();
												caption2 = ((FilteredIndexSearchFunction) javaScriptFunction).getCaption2();
												indexType = IndexDescriptor.LOOKUP;
											} else if (javaScriptFunction.isCondIndexSearchFunction()) {
												indexName = ((CondIndexSearchFunction) javaScriptFunction).getIndexName();
												keyIndexName = ((CondIndexSearchFunction) javaScriptFunction).getKeyIndexName();
												keyName = ((CondIndexSearchFunction) javaScriptFunction).getKeyName();
												caption1 = ((CondIndexSearchFunction) javaScriptFunction).getCaption1();
												caption2 = ((CondIndexSearchFunction) javaScriptFunction).getCaption2();
												indexType = IndexDescriptor.NAVIGATION;
											}

											IndexDescriptor indexDescriptor = new IndexDescriptor(outer.currentBookItem.getIdentifier(), outer.currentBookItem.getTitle(), 
													outer.currentEBook.fileHeader.idx_dic, outer.currentEBook.fileHeader.dic_lang_in, outer.currentEBook.fileHeader.dic_lang_ou, indexName,
													keyIndexName, keyName, caption1, caption2, indexType);

											GuideItem guideItem = new GuideItem(refTitle, refType, GuideItem.MBP_REF, indexDescriptor);
											outer.pGuideItems.Add(guideItem);

										}
									}
									break;

								default:
									if ( !inBody ) {
										passedPageBreakCount--;
									}
									break;
							}
							break;
						case EBookParser.TOKEN_TEXT:
						case EBookParser.TOKEN_PGBREAK:
							if ( !inBody ) {
								passedPageBreakCount--;
							}
							break;
					}
					type = outer.parser.get_next_entity();
				}

				if ( !headerFound ) {
					throw new InvalidBookException( "BadFormat" );
				}

				if ( jump ) {
					// On a jump pass, the current page is reset to one page break at the parser's
					// current style, with a zero offset and an empty tag stack.
					outer.pCurrentPage.reInit( new FlowElement[]{ new BreakElement( BreakElement.PAGEBREAK, outer.parser.getCurrentStyle(), isJumping )}, isJumping, tagAndAttributeStack );
				}
			}

			/**
			 * Do not call this method when the prelayouting is running
			 * 
			 * @param position
			 */
			private void prepareGotoPosition( int position, bool recover, bool saveJump ) {
				Log.log( Log.LOG_WARNING, position < 0, "must not be but catched" );
				// Positions before the start of the book text, including negative ones, are
				// clamped to beginBookPosition.
				if ( position < outer.beginBookPosition )
					position = outer.beginBookPosition;

				if ( position >= outer.currentEBook.fileHeader.getTextLength() ) {
					// A position at or past the end of the text is pulled back 420 bytes before
					// the end, and recovery is forced so parsing can resynchronise from an
					// arbitrary byte.
					position = outer.currentEBook.fileHeader.getTextLength() - 420;
					recover = true;
				}

				// force to fit char per page (not enough calculation)
				outer.currentEBook.setAverageCharPerPage(outer.pWidth, outer.pHeight, outer.defaultStyle.getFont().getHeight() );
				// This page number is only an estimate derived from the byte position.
				outer.pPageNumber = outer.currentEBook.pageFromPosition( position - outer.beginBookPosition );

				// A jump is recorded only when a valid page is showing. Nothing is recorded during
				// the first layout of a book.
				if ( saveJump && outer.pCurrentPage != null  && outer.pCurrentPage.getPageBeginPosition() > -1 ) {
					outer.pJumpHistory.addHistoryState();
				}
				PageConstructor.PageConstructorLayoutSettings settings = createLayoutSettings();
				outer.pageConstructor.initUnknownPageParsing( position, settings, recover, outer.pCurrentPage.pageTableData );
			}

			private void prepareKnownPageLayout( int newPageNumber, TagAndAttributeStack toUse, int position, bool popPageHistory, int yOffset ) {
				Log.log(Log.LOG_EXCEPTION, toUse == null || outer.defaultStyle == null || outer.parser == null, "ERROR");
				PageConstructor.PageConstructorLayoutSettings settings = createLayoutSettings();
				outer.pageConstructor.initKnownPageParsing(toUse, position, settings, outer.pCurrentPage.pageTableData, yOffset);
				outer.pPageNumber = newPageNumber;
				if ( popPageHistory ) {
					outer.navigator.cleanPreviousPageHistory();
				}
			}

			private void prepareUnknownPreviousLine() {

				if ( outer.pCurrentPage != null ) {
					int previousBeginPos = outer.pCurrentPage.getPageBeginPosition();
					PageConstructor.PageConstructorLayoutSettings settings = createLayoutSettings();

					LayoutedFrame previousPage = getPreviousLayoutedPage();

					int beginPreviousPage = previousPage.getPageBeginPosition();

					// get the relative number of the line and the enndingpositions
					// using pageConstructor
					int nextLineRelative = previousPage.getNumberOfLineInScreen() - 1;
					Log.logAssert( nextLineRelative >= 0, "No line found in previous page !" );
					int currentLineEndingPosition = previousPage.getLineEndingPositions( nextLineRelative );
					nextLineRelative--; // go to previous line

					// Here we are searching for the next line before the current
					// one (it is not necessarily a full line)
					// we go up until the position is outside of the current line:
					for(; nextLineRelative>=0 && previousBeginPos<currentLineEndingPosition;nextLineRelative--) {
						currentLineEndingPosition=previousPage.getLineEndingPositions( nextLineRelative );
					}

					// get the beginning position of the previous line
					int currentLineBeginPosition = currentLineEndingPosition;
					// The loop searches further up for a line end strictly before the target line.
					// That end is where the previous line begins. With no earlier line, the
					// previous page start is used.
					while ( currentLineEndingPosition <= currentLineBeginPosition ) {
						if ( nextLineRelative < 0 ) {
							// Handle the case of previous position before the first
							// line of the previous page and in the previous page:
							currentLineBeginPosition = beginPreviousPage;
							break;
						}
						// To find the beginning of the line, we need to go up to
						// the previous line:
						currentLineBeginPosition = previousPage.getLineEndingPositions( nextLineRelative );
						nextLineRelative--;
					}

					// Now fill the cache :
					int beginPreviousLine = beginPreviousPage;
					int nextLine = 0;
					// Every line start of the previous page up to the target is recorded, so
					// repeated previous-line steps hit the cache. Zero-length lines are skipped.
					while ( beginPreviousLine <= currentLineBeginPosition ) {
						int endPreviousLine = previousPage.getLineEndingPositions( nextLine );
						if ( endPreviousLine != beginPreviousLine ) {
							outer.previousLinesNavigationCache.add( endPreviousLine, 0, beginPreviousLine, 0 );
							outer.tagStackCache.add( previousPage.getEndTagAndAttributeStack(), beginPreviousLine );
						}
						beginPreviousLine = endPreviousLine;
						nextLine++;
					}

					// Next init parsing at the position of this new beginning line
					TagAndAttributeStack endTagAndAttr = previousPage.getEndTagAndAttributeStack().getTagAndAttributeStackAt(currentLineBeginPosition);
					outer.pageConstructor.initKnownPageParsing(endTagAndAttr, currentLineBeginPosition, settings, outer.pCurrentPage.pageTableData, previousPage.getBeginYOffset());

				}

			}

			private void prepareUnknownPreviousPage() {
				int toMovePosition, beginOfCurrentPagePosition;

				beginOfCurrentPagePosition = outer.pCurrentPage.getPageBeginPosition();
				Log.log( Log.LOG_EXCEPTION, (beginOfCurrentPagePosition <= 0), "error ??" );
				Log.logFeature(Log.TABLE_FEATURE, "[getPreviousPage] Computing unknown previous page. Current page begin position:"+beginOfCurrentPagePosition );

				// A page number of 0 or less is re-estimated from the byte position before moving
				// back.
				if ( outer.pPageNumber <= 0 ) {
					outer.currentEBook.setAverageCharPerPage(outer.pWidth, outer.pHeight, outer.defaultStyle.getFont().getHeight() );
					outer.pPageNumber = outer.currentEBook.pageFromPosition( beginOfCurrentPagePosition - outer.beginBookPosition );
				}

				PageConstructor.PageConstructorLayoutSettings settings = createLayoutSettings();

				// If top height is superior to 0, we need to fill the first elem screen by the same tag and attr stack:
				int currentTopHeight;
				currentTopHeight = outer.pCurrentPage.getBeginYOffset();
				if(currentTopHeight>0) {
					// Compute the new Y pixel position to parse backward:
					currentTopHeight-=outer.layout.getHeight();
					// Add the heigth of default text because the heigth of the last line of the previous verion is too big
					if(outer.defaultStyle!=null) {
						// One default line height is added back, so the previous screen overlaps
						// the current one by a line.
						currentTopHeight+=outer.defaultStyle.getFont().getHeight();
					}
					// An offset that would be negative is clamped to 0, which means the element's
					// top.
					if ( currentTopHeight <= 0 )
						currentTopHeight = 0;
					toMovePosition = outer.pageConstructor.initKnownPageParsing(outer.pCurrentPage.getEndTagAndAttributeStack().getTagAndAttributeStackAt(beginOfCurrentPagePosition),beginOfCurrentPagePosition,settings, outer.pCurrentPage.pageTableData,currentTopHeight);
				}
				else {
					toMovePosition = outer.pageConstructor.initUnknownPreviousPageParsing( beginOfCurrentPagePosition, settings ,outer.pCurrentPage.pageTableData);
				}

				// Reaching the book start resets the estimated page number to 1.
				if ( toMovePosition <= outer.beginBookPosition ) {
					outer.pPageNumber = 1;
				}

			}

			internal bool restoreClosedPage() {
				Log.log( Log.LOG_EXCEPTION, (outer.currentBookItem == null || outer.currentEBook == null || outer.parser == null), "Book is not set!" );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth <= 0 || outer.pHeight <= 0), "size invalid:width=" + outer.pWidth + "; height=" + outer.pHeight );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth - outer.pXMargin <= 0 || outer.pHeight - outer.pYMargin <= 0), "size incompatible with margin:width-xMargin=" + (outer.pWidth - outer.pXMargin) + "; height-yMargin="
						+ (outer.pHeight - outer.pYMargin) );

				sbyte[] state = outer.currentEBookParameter.getLastOpenedPageStackInformation();

				if ( state == null )
					return false;

				Log.logFeature(Log.TABLE_FEATURE,"[restoreClosedPage] Restoring closed page");
				using ( MemoryStream stateStream = new MemoryStream( (byte[])(Array)state ) ) {
					if(!outer.internalNavigator.restoreStateFromStack( stateStream, outer.currentEBookParameter.getLastOpenedPagePosition(), outer.currentEBookParameter.getLastOpenedPageNumber() )) {
						return false;
					}
				}
				return true;
			}

			public void restoreState( Stream state ) {
				DataInputStream ds = new DataInputStream( state );
				int last_open_page_position = ds.readInt();
				int last_open_page_number = ds.readInt();
				restoreStateFromStack( state, last_open_page_position, last_open_page_number );
			}

			private bool restoreStateFromStack( Stream state, int position, int pageNumberOfThisState ) {
				//check if this position is valid
				if (position > outer.getCurrentBook().getMaxPosition()) 
				{
					return false;
				}
				DataInputStream ds = new DataInputStream( state );
				int greyDollarCount=0;
				TagAndAttributeStack startTagAndAttr;
				sbyte[] parserState;
				try {
					if ( ds.readInt() != DATA ) {
						return false;
					}
					int annotationBroadSize = ds.readInt();

					if ( ds.readInt() != EBAR ) {
						return false;
					}
					int ebarVersion = ds.readInt();

					// Only version 1 of this header is accepted. The exception is caught below and
					// turned into a false return.
					if ( ebarVersion != 1 ) {
						throw new Exception( "version not supported" );
					}
					int focusPathSize = ds.readInt();
					if ( focusPathSize != 0 ) {
						Log.log( Log.LOG_INFORMATION, "focus path not supported" );
					}
					// skip focus info
					ds.skipBytes( focusPathSize << 2 );

					if ( ds.readInt() != EBVS ) {
						throw new Exception( "Wrong format" );
					}
					if ( ds.readInt() != 4 ) {
						throw new Exception( "Must read 4 I don't know why" );
					}
					ds.skipBytes( 4 );
					ds.readInt();
					int tagAndAttributeStackHeaderSize = ds.readInt();
					ds.skipBytes( 4 );

					// intervalCount+begin,end interval
					int stackSize = ( ds.readInt() ) * 4 * 3;
					ds.skipBytes( stackSize );
					// The saver writes a header length of 8 with no vertical offset, or 20 with
					// one. Eight is two words, and 20 adds three more words whose last one is the
					// offset. With no intervals, stackSize is 0, so any value other than 8 means
					// the offset words follow.
					if ( tagAndAttributeStackHeaderSize != stackSize + 8 ) {
						ds.readInt();
						ds.readInt();
						greyDollarCount = ds.readInt();
					}

					// The parser block length counts the 4-byte word read and dropped next. That
					// is why only parserStackSize - 4 bytes of parser state remain.
					int parserStackSize = ds.readInt();
					ds.readInt();
					parserState = new sbyte[ parserStackSize - 4 ];
					ds.readFully( parserState );
					// The remaining saved tag stack is whatever the declared size leaves after the
					// focus path, the tag stack header, the parser block and 36 fixed bytes. The
					// declared size excludes the two leading words, so it covers nine fixed words
					// plus the variable parts. A mismatch in any earlier length field makes this
					// size wrong, and the availability check below logs it.
					sbyte[] dsaveState = new sbyte[annotationBroadSize - (focusPathSize << 2) - tagAndAttributeStackHeaderSize - parserStackSize - 36];
					ds.readFully(dsaveState);
					Log.log( Log.LOG_EXCEPTION, (ds.available() != 0), "must not be; restoreStateFromStack");
					startTagAndAttr = new TagAndAttributeStack( dsaveState );
				}
				catch ( Exception e ) {
					Log.log( Log.LOG_EXCEPTION, "READ ERROR", e );
					return false;
				}
				// restore parser and page
				try {
					// A parser state that fails to load is only logged. The page is still rebuilt
					// from the tag stack and position.
					outer.parser.loadParserState( parserState );
				} catch ( IOException ex ) {
					Log.log( Log.LOG_EXCEPTION, "parser error", ex );
				}

				Log.logFeature( Log.TABLE_FEATURE, "[restoreStateFromStack] Restoring state from Tag Stack:" + startTagAndAttr.ToString()+ " @ position:"+position );
				// greyDollarCount, the stored y offset, is reused as the page's top offset.
				parseKnownPage( pageNumberOfThisState, startTagAndAttr, position, false, greyDollarCount );
				return true;
			}

			internal void saveStackState( Stream state ) {
				Log.logAssert( outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1, "saving the stack state for a broken page..." );

				DataOutputStream dataOut = new DataOutputStream( state );

				// Store the begining with the amount of bytes used to memorize it
				dataOut.writeInt( DATA );
				// The size word excludes itself and the word before it, hence the 8 subtracted
				// from the full image size.
				dataOut.writeInt( getStackStateSize() - 8 );

				// Write header of the ebar file (header 12 bytes)
				dataOut.writeInt( EBAR ); // write tag "EBAR"
				dataOut.writeInt( 1 ); // write version
				dataOut.writeInt( 0 ); // write focus size

				// Write header of the ebvstate (header 16 bytes)
				dataOut.writeInt( EBVS ); // write tag "EBVS"
				dataOut.writeInt( 4 ); // write version
				// The book's random id is stored with the state. Nothing shown reads it back; the
				// reader skips this word.
				dataOut.writeInt( outer.currentEBook.fileHeader.random_id ); // write random id of file and version
				dataOut.writeInt( 1 );

				// This layout is what restoreStateFromStack reads back. The header length 20 or 8
				// tells the reader whether three extra words, ending with the y offset, are
				// present.
				if ( outer.pCurrentPage.getBeginYOffset() != 0 ) {
					dataOut.writeInt(20);
					dataOut.writeInt(-1);
					dataOut.writeInt(0);
					dataOut.writeInt(0);
					dataOut.writeInt(0);
					dataOut.writeInt(outer.pCurrentPage.getBeginYOffset()); // y_offset since last pagebreak
				} else {
					dataOut.writeInt(8);
					dataOut.writeInt(-1);
					dataOut.writeInt(0);
				}

				// writes page details
				if ( outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1 ) {
					sbyte[] parserState = getCurrentPageBeginParserState();
					TagAndAttributeStack endTagAndAttr = outer.pCurrentPage.getPageBeginTagAndAttributeStack();

					// When either part is missing, nothing is written after the header. The image
					// is then shorter than getStackStateSize predicts, but it matches the size
					// getStackStateSize computed under the same condition.
					if ( endTagAndAttr != null && parserState != null ) {
						dataOut.write( parserState );
						endTagAndAttr.saveState(dataOut );
					}
				}
			}

			/**
			 * Saves the state of the navigator to the stream.
			 * @see #restoreState
			 */
			public void saveState( Stream state ) {
				DataOutputStream ds = new DataOutputStream( state );
				if (outer != null && ds != null) {
					if (outer.position != null) {
						// restoreState reads two ints, position then page number, before the
						// stack. If position were null, the first int written would be the page
						// number.
						ds.writeInt( outer.position.getCurrentPageBeginPosition() );
					}
					ds.writeInt( outer.pPageNumber );
					if (outer.internalNavigator != null) {
						outer.internalNavigator.saveStackState( state );
					}
				}
			}


			/**
			 * Simulate a scroll down in the book view for a certain amount of pixels
			 * 
			 * @param displayablePageToScroll
			 *           The displayablePage to scroll down
			 * @param heightToCrop
			 *           The heigth to crop in the bookview
			 */
			internal void scrollDown( DisplayableFrame displayablePageToScroll, int heightToCrop ) {
				if ( heightToCrop > 0 ) {
					PageConstructor.PageConstructorLayoutSettings settings = createLayoutSettings();

					// Crop the layoutedFrame
					LayoutedFrame currentPage = displayablePageToScroll.layoutedPage;
					int previousPageBeginPos = currentPage.getPageBeginPosition();
					// yTranslate returns the position where rendering must resume to fill the
					// space freed at the bottom. It can differ from the new page begin position.
					int eventualNewStartPos = currentPage.yTranslate(heightToCrop, settings.yMargin);
					int newPageBeginPos = currentPage.getPageBeginPosition();

					// When cropping moves the page start to a new byte position, the old offset no
					// longer applies.
					if ( previousPageBeginPos != newPageBeginPos ) {
						currentPage.setBeginYOffset( 0 );
					}

					// Handle the EndTagAndAttributeStack
					TagAndAttributeStack endAtags = currentPage.getEndTagAndAttributeStack();

					Log.logFeature(Log.LINE_SCOLLING,"Current page begin position and TagStack:@" + eventualNewStartPos+" - TG:"+endAtags);

					// The tag stack must learn the tags closed between the old and new start
					// before the rest of the page is rendered from it.
					endAtags.continueSavingClosedTags(newPageBeginPos, eventualNewStartPos);

					// Initialize the parsing
					outer.pageConstructor.initRenderRestOfPage(currentPage, endAtags, eventualNewStartPos, settings);

					outer.pageConstructor.renderRestOfPage( endAtags );

					currentPage.loadPageImages();

					outer.currentPageAnnotations = null;
					outer.layout.addAnnotationDecoration( displayablePageToScroll );
				}
				else {
					Log.logFeature(Log.LINE_SCOLLING, "Next Line requested but the height of the next line is not greater than zero so doing anything");
					Log.log( Log.LOG_EXCEPTION, "Next Line requested but the height of the next line is not greater than zero so doing anything" );
				}
			}
		}

		// ---------------------------------------------------------- layout
		/**
		 * Contains all layout functionnalities
		 */
		public class Layout {
			/** ids for the drawable frames of the ebookview */
			public const int CURRENT_PAGE = 0;
			public const int NEXT_PAGE = 1;
			public const int PREVIOUS_PAGE = -1;
			private bool enableCoverInBookFlow;
			private readonly BookViewManager outer;
			private bool pDrawObjectSelection;
			internal HyphenationManager pHyphenationManager;

			internal Layout( BookViewManager outer ) {
				pDrawObjectSelection = true;
				this.outer = outer;
				pHyphenationManager = new HyphenationManager();
			}

			/**
			 * Adds an annotatin decoration to the displayable page
			 * 
			 * @param displayableFrame
			 *           The displayable frame to layout the annotation
			 */
			internal void addAnnotationDecoration( DisplayableFrame displayableFrame ) {
				List<DisplayableAnnotation> decorationList = new List<DisplayableAnnotation>();

				LayoutedFrame page = displayableFrame.layoutedPage;
				AnnotationItem[] pageAnnotations = outer.annotations.getAnnotationsBetween( page.getPageBeginPosition(), page.getEndPosition() );
				AnnotationItem[] allAnnotations = outer.annotations.getAll();

				int j = 0;
				int noteCount = 0;
				for ( int i = 0; i < pageAnnotations.Length; i++ ) {
					bool active = false;
					int callbackId = -1;

					AnnotationItem item = null;
					if ( pageAnnotations[i].getType() == AnnotationItem.PAGEMARKER_ANNOTATION ) {
						item = pageAnnotations[i];
					}
					else if ( pageAnnotations[i].getType() == AnnotationItem.NOTE_ANNOTATION ) {
						// Notes are marked active only while notes are enabled as selectable
						// objects.
						active = outer.isNoteSelectableArea;
						item = pageAnnotations[i];
						// j is not reset between page annotations. The loop walks getAll() once,
						// so it relies on the page annotations coming back in the same order as
						// getAll(). callbackId is the 1-based rank of the note among all notes of
						// the book; for example, the third note in the book gets 3.
						for ( ; j < allAnnotations.Length; j++ ) {
							if ( allAnnotations[j].getType() == AnnotationItem.NOTE_ANNOTATION )
								noteCount++;

							if ( allAnnotations[j].getID() == item.getID() ) {
								callbackId = noteCount;
								// This skips the matched entry so the next page note continues
								// searching after it.
								j++; // pass it
								break;
							}
						}
					}

					if ( item != null )
						decorationList.Add( new DisplayableAnnotation( item, active, callbackId ) );
				}

				page.setDecorationList( decorationList );
				displayableFrame.wordSelection.setObjectPlacementAsDirty();
				displayableFrame.activeAreaSelection.emptyCache();
			}

			/**
			 * Draws a page in a graphics Graphics
			 * 
			 * @param graphics
			 *           The graphics to use for drawing the page
			 * @return true if the page was draw false if the page is not available
			 */
			public bool drawPage( Graphics graphics ) {
				return drawPage( graphics, CURRENT_PAGE );
			}

			/**
			 * Draws a page in a graphics Graphics
			 * 
			 * @param graphics
			 *           the graphics to draw the page on
			 * @param displacement
			 *           the displacement associated with the page to draw ( current page, previous or next )
			 * @return true if the page was draw false if the page is not available
			 */
			public bool drawPage( Graphics graphics, int displacement ) {
				bool painted = false;
				switch ( displacement ) {
					case PREVIOUS_PAGE:
						// Waiting for a running previous-page layout under the lock prevents a
						// half-built pPreviousPage from being drawn.
						lock ( outer.previousPageThreadLock ) {
							if ( outer.previousPageThread != null && outer.previousPageThread.isTaskLaunched() ) {
								outer.previousPageThread.waitForLaunchedTaskCompletion();
							}
							if ( outer.pPreviousPage != null ) {
								outer.pPreviousDisplayedPage.drawPage( graphics, outer.pWidth, outer.pHeight, outer.bgColor, pDrawObjectSelection);
								painted = true;
							}
						}
						break;
					case CURRENT_PAGE:
						if ( outer.pCurrentDisplayedPage != null ) {
							outer.pCurrentDisplayedPage.drawPage( graphics, outer.pWidth, outer.pHeight, outer.bgColor, pDrawObjectSelection );
							painted = true;
						}
						TableNavigation tableNavigation = outer.tableNavigation;
						// While a table can scroll sideways, the margins are repainted with the
						// background so table content drawn outside the viewport is hidden before
						// the arrows are drawn.
						if(tableNavigation.canMove(TableNavigation.LEFT) || tableNavigation.canMove(TableNavigation.RIGHT)) {
							graphics.setColor(outer.bgColor);
							graphics.fillRect( 0, 0, outer.pWidth, outer.pYMargin );
							graphics.fillRect( 0, outer.pHeight - outer.pYMargin, outer.pWidth, outer.pYMargin );
							graphics.fillRect( 0, 0, outer.pXMargin, outer.pHeight );
							graphics.fillRect( outer.pWidth - outer.pXMargin, 0, outer.pXMargin, outer.pHeight );
							if ( tableNavigation.canMove(TableNavigation.LEFT) && outer.pApplicationCommands != null ) {
								if ( outer.objectSelection.pSelectedObjectIndex == ObjectSelection.SELECT_LEFT_ARROW && pDrawObjectSelection ) {
									outer.pApplicationCommands.drawTableNavigation(graphics, TableNavigation.LEFT, true );
								}
								else {
									outer.pApplicationCommands.drawTableNavigation(graphics, TableNavigation.LEFT, false);
								}
							}
							if ( tableNavigation.canMove(TableNavigation.RIGHT) && outer.pApplicationCommands != null ) {
								if ( outer.objectSelection.pSelectedObjectIndex == ObjectSelection.SELECT_RIGHT_ARROW && pDrawObjectSelection ) {
									outer.pApplicationCommands.drawTableNavigation(graphics, TableNavigation.RIGHT, true );
								}
								else {
									outer.pApplicationCommands.drawTableNavigation(graphics, TableNavigation.RIGHT, false);
								}
							}
						}
						break;
					case NEXT_PAGE:
						if ( outer.nextPageThread != null && outer.nextPageThread.isTaskLaunched() ) {
							outer.nextPageThread.waitForLaunchedTaskCompletion();
						}
						if ( outer.pNextPage != null ) {
							outer.pNextDisplayedPage.drawPage( graphics, outer.pWidth, outer.pHeight, outer.bgColor, pDrawObjectSelection );
							painted = true;
						}
						break;
				}
				return painted;
			}

			/**
			 * Enables or disables high resolution images(may increase size of document page layout object)
			 * 
			 * @param enable
			 */
			public void enableHighResolutionImages( bool enable ) {
				outer.pGetHighResImages = enable;
			}

			/**
			 * Enables or disables the prelayouting make sure you call this method before openBook, otherwise the prelayouting is not enabled for this book
			 * 
			 * @param utilities
			 *           an object tu instantiate the thread
			 */
			public void enablePrelayouting( Utilities utilities ) {
				Log.log(Log.LOG_EXCEPTION, utilities == null, "utilities is null --> the prelayouting is not enabled");
				// The threads are swapped under the same lock the previous-page thread uses, so a
				// draw or page turn never sees one new thread and one old one.
				lock ( outer.previousPageThreadLock ) {
					if ( utilities != null ) {
						outer.nextPageThread = new SingleThreadManager( utilities, null );
						outer.previousPageThread = new SingleThreadManager( utilities, outer.previousPageThreadLock);
						outer.isPrelayoutEnabled = true;
					}
					else {
						outer.nextPageThread = null;
						outer.previousPageThread = null;
						outer.isPrelayoutEnabled = false;
					}
				}
			}

			/**
			 * Sets the size to default if size<=0
			 */
			private void fixSettings() {
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth <= 0 || outer.pHeight <= 0), "size invalid:width=" + outer.pWidth + "; height=" + outer.pHeight );

				// A size of 0 or less becomes 1, so the margin checks below work on a positive
				// size.
				if ( outer.pWidth <= 0 ) {
					outer.pWidth = 1;
				}
				if ( outer.pHeight <= 0 ) {
					outer.pHeight = 1;
				}
				if ( (outer.pWidth - (outer.pXMargin << 1)) <= 0 ) {
					Log.log( Log.LOG_EXCEPTION, "size incompatible with margin: width-2*pXMargin=" + (outer.pWidth - (outer.pXMargin << 1)) );
					// A margin that leaves no room is cut to just under half the size. For
					// example, width 10 with margin 6 becomes (10 - 1) >> 1 = 4, which leaves 2
					// pixels.
					outer.pXMargin = (outer.pWidth - 1) >> 1;
				}
				if ( (outer.pHeight - (outer.pYMargin << 1)) <= 0 ) {
					Log.log( Log.LOG_EXCEPTION, "size incompatible with margin: height-2*yMargin=" + (outer.pHeight - (outer.pYMargin << 1)) );
					outer.pYMargin = (outer.pHeight - 1) >> 1;
				}

			}

			/**
			 * Get the defaultFont used by the bookview manager
			 */
			public Font getDefaultFont() {
				return outer.defaultStyle.getFont();
			}

			/**
			 * return the minus margin height
			 */
			internal int getHeight() {
				return outer.pHeight - outer.pYMargin * 2;
			}

			/**
			 * Gets the settings of the BookView. The settings returned are <i>read-only</i>
			 * 
			 * @return The settings of the BookView
			 */
			public BookViewSettings getSettings() {
				return outer.bookViewSettings;
			}

			/**
			 * return the minus margin width
			 */
			internal int getWidth() {
				return outer.pWidth - outer.pXMargin * 2;
			}

			/**
			 * indicates if cover should be in the book flow
			 */
			internal bool isCoverInBookFlow() {
				return enableCoverInBookFlow;
			}

			private bool reLayoutCurrentPage() {
				bool performed = false;
				if ( outer.defaultStyle != null && outer.parser != null && outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1 ) {
					Log.logFeature(Log.TABLE_FEATURE, "[redrawCurrentPage] redrawing current page after a setting change... ");
					outer.navigator.cancelPrelayouting();

					TagAndAttributeStack pageStack = outer.pCurrentPage.getEndTagAndAttributeStack().getTagAndAttributeStackAt(outer.pCurrentPage.getPageBeginPosition());
					// The current page is rebuilt from its own begin stack and offset. The
					// previous page caches are cleared, because their entries were laid out with
					// the old settings.
					outer.internalNavigator.parseKnownPage( outer.pPageNumber, pageStack, outer.pCurrentPage.getPageBeginPosition(), true, outer.pCurrentPage.getBeginYOffset());
					outer.navigator.endOfPage();
					performed = true;
				}
				return performed;
			}

			/**
			 * remove all hyphenation engines from the pool
			 */
			public void removeAllHyphenationEngine() {
				pHyphenationManager.removeAll();
			}

			/**
			 * remove the hyphenation engine for this language from the pool
			 * 
			 * @param languageID the language code
			 */
			public void removeHyphenationEngine( int languageID ) {
				pHyphenationManager.removeHyphenationEngine( languageID );
			}

			/**
			 * Set whether or not the cover is enable in the reading flow
			 * 
			 * @param enableCoverInBookFlow
			 */
			public void setCoverInBookFlow( bool enableCoverInBookFlow ) {
				this.enableCoverInBookFlow = enableCoverInBookFlow;
			}

			/**
			 * Sets the paragraph's indentation of the default text format. You force every paragraph to use this format by calling updatePage() method.
			 * 
			 * With indentation's value equals to 0, you remove paragraph's indentation and so you allow them to keep the default book's settings (apply only to NEW paragraphs).
			 * 
			 * @param newParagraphIndentation
			 *           paragraph's indentation value ( >=0 ) <br>
			 *           default is 15
			 */
			public bool setDefaultParagraphIndentation( int newParagraphIndentation ) {
				// The value is stored even when it is 0 or less, which is only logged.
				outer.paragraphIndentation = newParagraphIndentation;
				Log.log( Log.LOG_EXCEPTION, (newParagraphIndentation <= 0), "Invalid newParagraphSpacing=" + newParagraphIndentation );

				Log.logFeature(Log.TABLE_FEATURE, "[setDefaultParagraphIndentation] setDefaultParagraphIndentation asked...");

				return reLayoutCurrentPage();
			}

			/**
			 * Sets the paragraph spacing of the default text format You force every paragraph to use this format by calling updatePage() method.
			 * <p>
			 * With spacing's value equals to 0, you remove paragraph's spacing and so you allow them to keep the default book's settings.
			 * 
			 * @param newParagraphSpacing
			 *           paragraph's spacing value ( >=0 ) <br>
			 *           default is 5
			 */
			public bool setDefaultParagraphSpacing( int newParagraphSpacing ) {
				outer.paragraphSpacing = newParagraphSpacing;
				Log.log( Log.LOG_EXCEPTION, (newParagraphSpacing <= 0), "Invalid newParagraphSpacing=" + newParagraphSpacing );

				Log.logFeature(Log.TABLE_FEATURE, "[setDefaultParagraphSpacing] setDefaultParagraphSpacing asked...");

				return reLayoutCurrentPage();
			}

			/**
			 * Sets whether the BookViewManager should draw the horizontal lines over links etc
			 * @param value
			 */
			public void setDrawObjectSelectionEnabled( bool value ) {
				pDrawObjectSelection = value;
			}

			/**
			 * Sets the Hyphenation engine used to hyphenate text for this language
			 * 
			 * @param languageID
			 * @param engine
			 */
			public bool setHyphenationEngine( int languageID, HyphenationEngine engine ) {
				return pHyphenationManager.setHyphenationEngine( languageID, engine );
			}

			/**
			 * Sets the size of the book view manager with width and height
			 * <p>
			 * Changing the size will automatically redraw the current page with the new size. This will take time if the displayed page does include a lot of images.
			 * 
			 * @param width
			 * @param height
			 *           the graphical parameters of the BookViewManager
			 */
			public bool setSize( int width, int height ) {
				// The same size is a no-op and returns true, so the caller may still redraw.
				if ( outer.pWidth == width && outer.pHeight == height ) {
					Log.log(Log.LOG_WARNING, "setSize called but this is the same size as before --> page is not recalculated but can be redrawn");
					return true;
				}
				bool redraw = (outer.defaultStyle != null && outer.parser != null && outer.pCurrentPage != null);
				int pageBeginPos = (redraw) ? (outer.pCurrentPage.getPageBeginPosition()) : (0);

				// The begin stack is captured before the size changes, so the same text start can
				// be laid out again at the new size.
				TagAndAttributeStack pageStack = (redraw) ? (outer.pCurrentPage.getEndTagAndAttributeStack().getTagAndAttributeStackAt(pageBeginPos)) : (null);
				Log.logFeature(Log.TABLE_FEATURE, "[setSize] setSize asked... redraw:"+redraw);
				if ( redraw )
					outer.navigator.cancelPrelayouting();

				outer.pWidth = width;
				outer.pHeight = height;
				fixSettings();

				int topHeight = 0;
				if ( outer.pCurrentPage != null ) {
					topHeight = outer.pCurrentPage.getBeginYOffset();
					outer.pCurrentPage.resize( outer.pImageFactory, outer.pWidth, outer.pHeight);
				}
				// Neighbour frames exist only with prelayouting on, so only then are they resized.
				if ( outer.isPrelayoutEnabled ) {
					if ( outer.pNextPage != null ) {
						outer.pNextPage.resize( outer.pImageFactory, outer.pWidth, outer.pHeight);
					}
					// The previous page is resized under the lock, because its runnable may be
					// assigning it.
					lock ( outer.previousPageThreadLock ) {
						if ( outer.pPreviousPage != null ) {
							outer.pPreviousPage.resize(outer.pImageFactory, outer.pWidth, outer.pHeight);
						}
					}
				}

				if ( redraw ) {
					outer.internalNavigator.parseKnownPage( outer.pPageNumber, pageStack, pageBeginPos, true, topHeight );
					outer.navigator.endOfPage();
				}

				// Returns whether a relayout happened. That is false when no book or page is
				// present yet.
				return redraw;
			}

			public void updatePage() {
				Log.logFeature(Log.TABLE_FEATURE, "[updatePage] updatePage asked... ");
				bool redraw = (outer.defaultStyle != null && outer.parser != null && outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1);
				if ( redraw )
					outer.navigator.cancelPrelayouting();

				updateSettings();

				if ( redraw && outer.pageConstructor != null ) {
					// redraw
					outer.pageConstructor.currentPageSettingsHasChanged();
					if ( outer.pCurrentPage != null )
						outer.pCurrentPage.pageTableData.resetTableData();

					if ( outer.pNextPage != null )
						outer.pNextPage.pageTableData.resetTableData();

					if ( outer.pPreviousPage != null )
						outer.pPreviousPage.pageTableData.resetTableData();

					reLayoutCurrentPage();
				}
			}

			internal void updateSettings() {
				short alignmentFlags = outer.bookViewSettings.isDefaultJustified() ? TextProperties.ALIGNMENT_DOUBLE : TextProperties.ALIGNMENT_LEFT;

				Font font = outer.pFontFactory.getFont( outer.bookViewSettings.getDefaultFontName(), outer.bookViewSettings.getDefaultFontSize(), outer.bookViewSettings.isFontAlwaysBold(), false,
						false );

				// This needs an open book, since it reads the book's base language.
				outer.defaultStyle = new StyleDescriptor( outer.pFontFactory, new TextProperties( font, false, outer.bookViewSettings.getDefaultTextColor(), 0xFFFFFF, 0, outer.currentEBook.fileHeader.base_language ), alignmentFlags );

				outer.pXMargin = outer.bookViewSettings.getDefaultXMargin();
				outer.pYMargin = outer.bookViewSettings.getDefaultYMargin();

				outer.pDefaultCellPadding = outer.bookViewSettings.getDefaultCellPadding();
				outer.bgColor = outer.bookViewSettings.getDefaultBGColor();

				outer.lineSpacing = outer.bookViewSettings.getDefaultLineSpacing();

				// These are static, so link style changes apply to every StyleDescriptor in the
				// process, not just this view.
				StyleDescriptor.linkUnderlined = outer.bookViewSettings.areLinkUnderlined();
				StyleDescriptor.linkColor = outer.bookViewSettings.getDefaultLinkColor();

				fixSettings();
			}
		}

		// ---------------------------------------------------------- navigator

		/**
		 * The navigator encapsulate all navigation's functionnalities
		 */
		public class Navigator {
			private readonly BookViewManager outer;

			internal Navigator( BookViewManager outer ) {
				this.outer = outer;
			}

			/**
			 * Goes back to the page of the book where the user was before the last operation which resulted in a change in the displayed page.<br>
			 * For example, going back after doing a text search will allow you to see the page the book displayed before calling Search method. <br>
			 * Using this method twice going back twice although no other page-change related operation was done is equivalent to not using it at all.
			 * 
			 * @return <code>true</code> if it was possible to go back, <code>false</code> otherwise.
			 */
			public bool back() {
				if ( !outer.pJumpHistory.hasBack() )
					return false;
				try {
					// A failed restore is only logged. The method still reports true because a
					// back entry existed.
					outer.pJumpHistory.back();
				}
				catch ( RestoreStateException e ) {
					Log.log( Log.LOG_EXCEPTION, "unable to restore back state", e );
				}
				return true;
			}

			/**
			 * This method should <em>allways</em> be called before modifying a page - otherwise the prelayouting might be called on a wrong page
			 * 
			 * Stop the prelayouting until the endOfPage method is called
			 */
			internal void cancelPrelayouting() {
				if ( outer.isPrelayoutEnabled ) {
					Log.log(Log.LOG_INFORMATION, "Stop prelayouting if it's still running");
					if ( outer.pageConstructor != null )
						outer.pageConstructor.cancelPrelayouting();

					// previousPageThread is stopped under the lock it was created with, so it
					// cannot be interrupted while drawPage or previousPage waits on it.
					outer.nextPageThread.stop();
					lock ( outer.previousPageThreadLock ) {
						outer.previousPageThread.stop();
					}
					if ( outer.pageConstructor != null) {
						Log.log(Log.LOG_INFORMATION,"Prelayouting of the current page cancelled --> Ready to prelayout a new page");
						// Prelayouting is re-enabled right away. It only runs again once endOfPage
						// schedules it.
						outer.pageConstructor.enablePrelayouting();
					}
				}
			}

			/**
			 * Removes all previous pages stored in the navigators cache This does not make it impossible to the navigator to get given previous pages, but it may cost it a little more time.
			 */
			public void cleanPreviousPageHistory() {
				outer.previousPagesNavigationCache.empty();
				outer.previousLinesNavigationCache.empty();
				outer.tagStackCache.empty();
			}

			/* Do what has to be done at the end of a page changing operation */
			internal void endOfPage() {
				// Table navigation and selection are recomputed for the new page before
				// prelayouting of its neighbours is started.
				outer.tableNavigation.reset();
				outer.tableNavigation.computeLeftRightMovePossible();
				outer.objectSelection.preselectFirstObject();
				if ( outer.isPrelayoutEnabled && outer.currentEBook != null && outer.pCurrentPage!=null ) {
					Log.log(Log.LOG_EXCEPTION, outer.pCurrentPage.getEndTagAndAttributeStack()==null,"tagAndAttributeStack is null --> must not be");
					// Stale neighbours are dropped, so nextPage and previousPage cannot swap in a
					// page laid out from an older position.
					outer.pNextPage = null;
					outer.pPreviousPage = null;
					Log.logFeature(TimeProfiler.PRERENDERING_THREAD, "Scheduling the next page rendering thread ! @" + outer.getNextPageLayoutRunnable());
					// Only the next page is scheduled here. The previous page is scheduled by the
					// next-page runnable when it finishes, so the two never parse at the same
					// time.
					outer.nextPageThread.scheduleForLaunch( outer.getNextPageLayoutRunnable() );
					outer.pageConstructor.enablePrelayouting();
				}
			}

			/**
			 * Go to the first page of the book
			 * 
			 */
			public void firstPage() {
				cancelPrelayouting();
				outer.internalNavigator.firstPage( true );
				endOfPage();
			}

			/**
			 * get GuideItem on book to start/Guide on this book
			 * 
			 * @return GuideItem[]
			 */
			public GuideItem[] getGuideItems() {
				GuideItem[] guideItems = new GuideItem[outer.pGuideItems.Count];
				for ( int i = 0; i < outer.pGuideItems.Count; i++ ) {
					guideItems[i] = outer.pGuideItems[i];
				}
				return guideItems;
			}


			/**
			 * Go to the Cover page view if this view is available in the currently opened book
			 * <p>
			 * This would have no effect if the Cover page view is not available in the current opened book. Use hasCoverView() to check availability Jump are keep in history
			 * 
			 * @return true if this view is available in the current opened book and cover page view was correctly decoded
			 * @see hasCoverView
			 */
			public bool gotoCoverPage() {
				bool returnValue = false;
				// The cover is reachable only when cover-in-flow is enabled. Otherwise nothing
				// changes and no history entry is added.
				if ( outer.layout.isCoverInBookFlow() ) {
					outer.pJumpHistory.addHistoryState();
					cancelPrelayouting();
					returnValue = outer.internalNavigator.gotoCoverPage();
					endOfPage();
					return returnValue;
				}
				else {
					Log.log( Log.LOG_EXCEPTION, "Cover page asked while the cover page setting is set to false! Either activate the cover view or don't call gotoCoverPage" );
					return returnValue;
				}
			}

			/**
			 * Go to the guide Item
			 * <p>
			 * jumps are kept in history
			 * 
			 * @return true if the guide item was handled
			 */
			public bool gotoGuideItem( GuideItem guideItem ) {
				cancelPrelayouting();
				bool success = false;
				if ( guideItem != null ) {
					if ( guideItem.isIndexSearchGuide() ) {
						success = true;
						// An index guide item counts as handled even when no application commands
						// are set to open it.
						if ( outer.pApplicationCommands == null) {
							Log.log( Log.LOG_EXCEPTION, "perform goto guide item but application command is null" );
							return success;
						}

						// opens index - book showing
						outer.pApplicationCommands.openIndex( guideItem.getIndexDescriptor() );
					}
					else{
						success = outer.internalNavigator.gotoGuideItem( guideItem );
						endOfPage();
					}
				}
				return success;
			}

			/**
			 * Go to the next section
			 */
			public void gotoNextSection() {
				if ( outer.position == null ) {
					Log.log( Log.LOG_EXCEPTION, "Internal error - The position was not instanciated" );
					return;
				}
				try {
					TOCItem tocItem = outer.position.getNextSection();
					if ( tocItem != null )
						outer.openTOCSection( tocItem );
				}
				catch ( InvalidBookException e ) {
					Log.log( Log.LOG_EXCEPTION, "Can't open the TOCSection:" + e.Message );
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Can't open the next Section:" + e.Message );
				}
			}

			/**
			 * Go to the corresponding page of the number. This page will be at the top of the page. It is possible to go backward with the method back().<br>
			 * Because some computation are needed, this method can takes a long time. The computation are only based on a constant, and may be incorrect for those book.
			 * 
			 * @param number
			 *           The page number where the book will be opened.(0<=page) page is too high will be move to the last page !!
			 */
			public void gotoPage( int number ) {
				cancelPrelayouting();
				// force to fit char per page (not enough calculation)
				outer.currentEBook.setAverageCharPerPage(outer.pWidth, outer.pHeight, outer.defaultStyle.getFont().getHeight() );
				// The byte position is estimated from the page number using the current average
				// characters per page, then offset by the book start. Recovery is on because the
				// estimate can land in the middle of a tag.
				outer.internalNavigator.gotoPosition( outer.currentEBook.positionFromPage( number ) + outer.beginBookPosition, true, true );
				endOfPage();
			}

			/**
			 * Goto a specified position in the book add the current page in the back history if the position is corresponding to a start of a match
			 * 
			 * @param requestedPosition
			 *           the gotoPosition in the book
			 * @param associatedPageNumber
			 *           the pageNumber associated
			 */
			public void gotoPosition( int requestedPosition, int associatedPageNumber ) {
				if ( outer.currentBookItem != null ) {
					Log.log( Log.LOG_EXCEPTION, requestedPosition < 0, "position can't be < 0" );
					cancelPrelayouting();
					outer.internalNavigator.gotoPosition( requestedPosition, true, true );
					endOfPage();
					// The caller's page number overrides the estimate made inside gotoPosition. It
					// is set after endOfPage.
					outer.pPageNumber = associatedPageNumber;
				}
				else {
					Log.log( Log.LOG_EXCEPTION, "can't handle gotoPosition since no book was opened" );
				}
			}

			/**
			 * Go to the previous section
			 */
			public void gotoPreviousSection() {
				if ( outer.position == null ) {
					Log.log( Log.LOG_EXCEPTION, "Internal error - The position was not instanciated" );
					return;
				}

				try {
					TOCItem tocItem = outer.position.getPreviousSection();
					if ( tocItem != null )
						outer.openTOCSection( tocItem );
				}
				catch ( InvalidBookException e ) {
					Log.log( Log.LOG_EXCEPTION, "Can't open the TOCSection:" + e.Message );
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Can't open the next Section:" + e.Message );
				}
			}

			/**
			 * Go the position wherer the reader have is first opens the book The user must have open a book before use this method
			 * 
			 * @return true if a target was found and gotoStartReading done false if not found (firstPage done)
			 */
			public bool gotoStartReading() {
				bool isTargetFound = true;
				cancelPrelayouting();
				if (!outer.internalNavigator.gotoStartReading(true)) {
					isTargetFound = false;
					outer.internalNavigator.firstPage( true );
				}
				endOfPage();
				return isTargetFound;
			}

			/**
			 * Go the TOC the user must have open a book before use this method
			 * 
			 * @return true if a target was found false if not found (firstPage done)
			 */
			public bool gotoTOC() {
				cancelPrelayouting();
				bool returnValue = outer.internalNavigator.gotoTOC();
				endOfPage();
				return returnValue;
			}

			/**
			 * Converts a user location into a relative position in the book and displays the corresponding page
			 * 
			 * @param userLocation
			 *           The userLocation
			 * @see #getUserLocationFromPosition
			 */
			public void gotoUserLocation( int userLocation ) {
				Log.log( Log.LOG_EXCEPTION, userLocation < 100, "user Location can't be < 100" );
				outer.navigator.cancelPrelayouting();
				if ( userLocation < 100 )
					userLocation = 100;
				// This is the same conversion as getPositionFromUserLocation, after the same clamp
				// to 100.
				outer.internalNavigator.gotoPosition( ((userLocation - 100) * 3) >> 1, true, true );
				outer.navigator.endOfPage();
			}

			/**
			 * check the existence of a cover page view for this book
			 * 
			 * @return true if this view is available in the current opened book
			 */
			public bool hasCoverView() {
				return outer.internalNavigator.isCoverPageAvailable();
			}

			/**
			 * Tells if this book has contains guide with start position or toc guide
			 * 
			 * @return true if contains toc data
			 */
			public bool hasTOC() {
				return outer.internalNavigator.hasTOC();
			}

			/**
			 * return true if goto back(or back) possible
			 */
			public bool isBackPossible() {
				return outer.pJumpHistory.hasBack();
			}

			/**
			 * Returns true if you can go to next line on the book
			 * 
			 * @return true if this is possible; false otherwise
			 */
			public bool isNextLinePossible() {
				bool returnValue = false;
				if ( outer.pCurrentPage != null ) {
					// With more than one line on screen, a line scroll is always possible. With
					// only one line, it depends on a next page existing.
					returnValue = outer.pCurrentPage.getNumberOfLineInScreen() > 1;
					if ( !returnValue )
						returnValue = this.isNextPagePossible();
				}
				return returnValue;
			}

			/**
			 * Returns true if you can go to next page on the book
			 * 
			 * @return true if this is possible; false otherwise
			 */
			public bool isNextPagePossible() {
				return outer.internalNavigator.isNextPagePossible();
			}

			/**
			 * check if there is next section
			 */
			public bool isNextSectionPossible() {
				bool returnValue = false;
				if ( outer.position == null ) {
					Log.log( Log.LOG_EXCEPTION, "Internal error - The position was not instanciated" );
					return returnValue;
				}
				try {
					if ( outer.position.getNextSection() != null ) {
						returnValue = true;
					}
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Can't open the next Section:" + e.Message );
				}
				return returnValue;
			}

			/**
			 * Returns true if you can go back to the previous page of the book
			 * 
			 * @return true if this is possible; false otherwise
			 */
			public bool isPreviousPagePossible() {
				// On the first text page, going back is still allowed when the cover is part of
				// the flow, available, and not already shown.
				bool returnValue = !outer.internalNavigator.isFirstPage();
				if ( !returnValue 
				        && outer.layout.isCoverInBookFlow()
				        && !outer.internalNavigator.isCoverPage()
				        && outer.internalNavigator.isCoverPageAvailable() ) {
					returnValue = true;
				}
				return returnValue;
			}

			/**
			 * check if there is previous section
			 */
			public bool isPreviousSectionPossible() {
				bool returnValue = false;
				if ( outer.position == null ) {
					Log.log( Log.LOG_EXCEPTION, "Internal error - The position was not instanciated" );
					return returnValue;
				}
				try {
					if ( outer.position.getPreviousSection() != null ) {
						returnValue = true;
					}
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Can't open the next Section:" + e.Message );
				}
				return returnValue;
			}

			/**
			 * Go to the next line of the book It use prelayouting to know the next page
			 */
			public void nextLine() {
				if ( outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1 ) {
					int currentBeginPos = outer.pCurrentPage.getPageBeginPosition();
					int currentYOffset = outer.pCurrentPage.getBeginYOffset();
					if ( outer.pCurrentPage.getEndTagAndAttributeStack().knowsTagAndAttributeStackAt(currentBeginPos)) {
						outer.tagStackCache.add( outer.pCurrentPage.getEndTagAndAttributeStack(), currentBeginPos );
					}
					int heightToScrollDown = outer.internalNavigator.calculateHeightToScrollDown();
					// When no line can scroll by a positive height, the method moves by a full
					// page instead.
					if ( heightToScrollDown <= 0 ) {
						nextPage();
					}
					else {
						// 1. Cancel rendering, as it works on the same LayoutedFrame as our DisplayableFrame
						Log.logFeature(Log.LINE_SCOLLING, "Next line requested.....");
						// Scrolling edits the current LayoutedFrame, which the prelayout threads
						// also read, so they are stopped first.
						cancelPrelayouting();

						// Alright, time to do some scrolling :
						outer.internalNavigator.scrollDown( outer.pCurrentDisplayedPage, heightToScrollDown );

						// Some extra operation for proper finishing
						endOfPage();
						outer.objectSelection.selectLastObject();
					}
					int currentEndPos = outer.pCurrentPage.getPageBeginPosition();
					int currentEndYOffset = outer.pCurrentPage.getBeginYOffset();
					// Recording new start → old start lets previousLine step back exactly one line
					// later.
					outer.previousLinesNavigationCache.add( currentEndPos, currentEndYOffset, currentBeginPos, currentYOffset );
				}
				else {
					Log.log( Log.LOG_EXCEPTION, "Invalid next line begin position !" );
				}
			}

			/**
			 * Go to the next page of the book It use prelayouting to know the next page
			 */
			public void nextPage() {
				// An in-flight next-page layout is allowed to finish first, so pNextPage is
				// complete and can be reused instead of being cancelled halfway.
				if ( outer.nextPageThread != null && outer.nextPageThread.isTaskLaunched() ) {
					outer.nextPageThread.waitForLaunchedTaskCompletion();
				}
				cancelPrelayouting();

				Log.logFeature(Log.TABLE_FEATURE,"[nextPage] Next page asked... Current page begin position:"+outer.pCurrentPage.getPageBeginPosition()+". Current page begin position:"+outer.pCurrentPage.getEndPosition());
				Log.logFeature(Log.TABLE_FEATURE,"[nextPage] Saving the TagStack with Current page end position:"+outer.pCurrentPage.getEndPosition()+" and TagStack:"+outer.pCurrentPage.getEndTagAndAttributeStack() );

				if ( outer.pCurrentPage != null && outer.pCurrentPage.getPageBeginPosition() > -1 ) {
					// store the current beginning page :
					int currentBeginPos = outer.pCurrentPage.getPageBeginPosition();
					int currentYOffset = outer.pCurrentPage.getBeginYOffset();
					// Save the current tagandattribute stack at the begining of this page
					if ( outer.pCurrentPage.getEndTagAndAttributeStack().knowsTagAndAttributeStackAt(currentBeginPos)) {
						outer.tagStackCache.add(outer.pCurrentPage.getEndTagAndAttributeStack(), currentBeginPos);
					}

					if ( !outer.pCurrentPage.isEndOfFlow() ) {
						// A finished prelayouted page is swapped in directly. Otherwise the next
						// page is parsed synchronously from the current page's end.
						if ( outer.pNextPage != null ) { // there are no problems with the prelayouting
							outer.pCurrentPage = outer.pNextPage;
							outer.pCurrentDisplayedPage.setPage( outer.pCurrentPage );
							outer.currentPageAnnotations = null;
						}
						else { // we have to prepare the parsing
							Log.log( Log.LOG_INFORMATION, "no prelayouted page --> calculate current page" );
							Log.log( Log.LOG_WARNING, (outer.nextPageThread != null),"strange pNextPage is null" );
							outer.internalNavigator.parseNextPage( true );
						}
						outer.pPageNumber++;
						endOfPage();
						Log.log(Log.LOG_EXCEPTION,(outer.position.getCurrentPageBeginPosition()>outer.pCurrentPage.getEndPosition()), "previous page position is less than current page end position");
						int newBeginPos= outer.pCurrentPage.getPageBeginPosition();
						int beginYOffset= outer.pCurrentPage.getBeginYOffset();
						// The previous-page cache records the link from the new page start back to
						// the old one, which initializePreviousPage uses later.
						outer.previousPagesNavigationCache.add( newBeginPos, beginYOffset, currentBeginPos, currentYOffset );
					}
				}
			}

			/**
			 * Go to the previous line of the book Only to be used in paging scrolling mode
			 */
			public void previousLine() {
				if ( outer.internalNavigator.isFirstPage() ) {
					if ( isPreviousPagePossible() ) {// this cover page
						cancelPrelayouting();
						outer.internalNavigator.gotoCoverPage();
						endOfPage();
						outer.objectSelection.selectFirstObject();
					}
					else {
						Log.log( Log.LOG_WARNING, "previousLine is not possible" );
					}
					return;
				}
				if ( outer.pCurrentPage != null ) {
					Log.logFeature(Log.LINE_SCOLLING, "Previous line requested.....");
					cancelPrelayouting();
					outer.internalNavigator.gotoPreviousLine();
					endOfPage();
					outer.objectSelection.selectFirstObject();
				}
				else {
					Log.log( Log.LOG_EXCEPTION, "Invalid previous line begin position !" );
				}
			}
			/**
			 * Go to the previous page of the book It use prelayouting to know the previous page We have 3 case a) the previous page is known (was in the cache) b) the post is known can do gotoPosition + paintpage c) the position is unknown the farest cache entry is a HE
			 */
			public void previousPage() {
				Log.logFeature(Log.TABLE_FEATURE, "[previousPage] Previous page asked... Current page begin position:"+outer.pCurrentPage.getPageBeginPosition()+". Current page end position:"+outer.pCurrentPage.getEndPosition());
				if ( outer.internalNavigator.isFirstPage() ) {
					if ( isPreviousPagePossible() ) {
						// this cover page
						cancelPrelayouting();
						outer.internalNavigator.gotoCoverPage();
						endOfPage();
						return;
					}
					else {
						Log.log( Log.LOG_WARNING, "previousPage is not possible" );
					}
					return;
				}
				// The lock keeps the previous-page runnable from setting pPreviousPage while this
				// method reads it.
				lock ( outer.previousPageThreadLock ) { // avoid inconsistency on set previous page
					if ( outer.previousPageThread != null && outer.previousPageThread.isTaskLaunched() ) {
						outer.previousPageThread.waitForLaunchedTaskCompletion();
					}
				}
				cancelPrelayouting();
				// The page number is decremented before layout, because the layout paths keep
				// outer.pPageNumber as given.
				outer.pPageNumber--;

				if ( outer.pPreviousPage != null ) {
					outer.pCurrentPage = outer.pPreviousPage;
					outer.pCurrentDisplayedPage.setPage( outer.pCurrentPage );
					outer.currentPageAnnotations = null;
				}
				else {
					outer.internalNavigator.initializePreviousPage();
					outer.internalNavigator.doPageLayout( Layout.CURRENT_PAGE );
				}

				endOfPage();
			}
		}

		// ---------------------------------------------------------- object
		// selection
		/**
		 * contains methods for the selection and handling of selectable springs in the boocview
		 */
		public class ObjectSelection {
			/** the id of possible kind of objects (that the enduser can directly select */
			public const int ANNOTATION = 12;
			public const int BACK_LINK = 8;
			public const int BOOK_LINK = 2;
			public const int BUY_LINK = 11;
			public const int DEFAULT_INDEX_LINK = 4;
			internal const int DETAILS_LINK = 13;
			public const int EXTERNAL_LINK = 1;
			public const int IMAGE = 5;
			public const int IMAGE_LINK = 3;
			public const int LINK = 0;

			public const int NAVIGATION_LEFT = 9;
			public const int NAVIGATION_RIGHT = 10;
			/** internal use only */
			internal const int PRESELECT_FIRST = -102;
			internal const int PRESELECT_LAST = -104;
			public const int PHONE_NUMBER = 7;

			internal const int SELECT_LEFT_ARROW = -101;
			internal const int SELECT_RIGHT_ARROW = -103;

			public const int TITLE = 6;
			/** id for no object type */
			public const int UNKNOW = -1;

			private readonly BookViewManager outer;
			internal int pSelectedObjectIndex;

			internal ObjectSelection( BookViewManager outer ) {
				pSelectedObjectIndex = PRESELECT_FIRST;
				this.outer = outer;
			}

			// internal
			internal void applySelection() {
				switch ( pSelectedObjectIndex ) {
					case PRESELECT_LAST:
					case PRESELECT_FIRST:
						if ( !outer.pCurrentDisplayedPage.activeAreaSelection.isSelectionEnabled() )
							return;
						outer.pCurrentDisplayedPage.activeAreaSelection.setSelectionEnabled( false );
						break;
					case SELECT_RIGHT_ARROW:
					case SELECT_LEFT_ARROW:
						outer.wordSelection.stop();
						if ( !outer.pCurrentDisplayedPage.activeAreaSelection.isSelectionEnabled() )
							return;
						outer.pCurrentDisplayedPage.activeAreaSelection.setSelectionEnabled( false );
						break;
					default:
						outer.wordSelection.stop();
						outer.pCurrentDisplayedPage.activeAreaSelection.selectActiveObjectIndex( pSelectedObjectIndex );
						if ( !outer.pCurrentDisplayedPage.activeAreaSelection.isSelectionEnabled() )
							outer.pCurrentDisplayedPage.activeAreaSelection.setSelectionEnabled( true );
						break;
				}
			}

			private void doSelection() {
				int currentObjectCount = outer.pCurrentDisplayedPage.activeAreaSelection.getActiveObjectCount();
				switch ( outer.objectSelection.pSelectedObjectIndex ) {
					case PRESELECT_LAST:
						// Preselect last prefers the right arrow, then the last object, then the
						// left arrow. Preselect first mirrors this order.
						if ( !outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
							if ( currentObjectCount > 0 ) {
								outer.objectSelection.pSelectedObjectIndex = currentObjectCount - 1;
								outer.objectSelection.applySelection();
							}
							else if ( outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
								pSelectedObjectIndex = SELECT_LEFT_ARROW;
								outer.objectSelection.applySelection();
							}
						}
						else {
							pSelectedObjectIndex = SELECT_RIGHT_ARROW;
							outer.objectSelection.applySelection();
						}
						break;
					case PRESELECT_FIRST:
						if ( !outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
							if ( currentObjectCount > 0 ) {
								outer.objectSelection.pSelectedObjectIndex = 0;
								outer.objectSelection.applySelection();
							}
							else if ( outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
								pSelectedObjectIndex = SELECT_RIGHT_ARROW;
								outer.objectSelection.applySelection();
							}
						}
						else {
							pSelectedObjectIndex = SELECT_LEFT_ARROW;
							outer.objectSelection.applySelection();
						}
						break;
					default:
						break;
				}
			}

			/**
			 * Get the active area position
			 * 
			 * @return The position or null if there is no active area selected
			 */
			public LineMetrics[] getPositions() {
				return outer.pCurrentDisplayedPage.activeAreaSelection.getSelectableObjetPositions();
			}

			/**
			 * Returns the selected text
			 * 
			 * @return The selected text or null if there is no active area selected
			 */
			public string getSelectedText() {
				return outer.pCurrentDisplayedPage.activeAreaSelection.getCorrespondingWords();
			}

			/**
			 * Get the kind of the selected objets
			 * 
			 * @return the id of the type
			 */
			public int getType() {
				// Non-negative indexes are real active objects. Negative values are the preselect
				// markers or the table arrows.
				if ( pSelectedObjectIndex >= 0 ) {
					ActiveArea sa = outer.pCurrentDisplayedPage.activeAreaSelection.getSelectedActiveArea();

					int chosenType = -1;
					if ( sa != null ) {
						chosenType = sa.getType();
					}
					return chosenType;
				}
				switch ( pSelectedObjectIndex ) {
					case SELECT_RIGHT_ARROW:
						return NAVIGATION_RIGHT;
					case SELECT_LEFT_ARROW:
						return NAVIGATION_LEFT;
				}
				return UNKNOW;
			}

			private bool internalHasSelection() {
				switch ( pSelectedObjectIndex ) {
					case PRESELECT_LAST:
					case PRESELECT_FIRST:
						return false;
					default:
						return true;
				}
			}

			/**
			 * Checks if table navigation arrow is currently selected
			 */
			public bool isTableNavigationSelected( int direction ) {
				if ( direction == TableNavigation.LEFT ) {
					return pSelectedObjectIndex == SELECT_LEFT_ARROW;
				}
				return direction == TableNavigation.RIGHT && pSelectedObjectIndex == SELECT_RIGHT_ARROW;
			}

			public bool pageHasObjectSelection() {
				int currentObjectCount = outer.pCurrentDisplayedPage.activeAreaSelection.getActiveObjectCount();
				return (outer.tableNavigation.canMove( TableNavigation.RIGHT ) || (currentObjectCount > 0 || outer.tableNavigation.canMove( TableNavigation.LEFT )));
			}

			/**
			 * Performs the current selected action of the selection
			 * 
			 * @return true if a selection was possible false otherwise
			 */
			public bool performAction() {
				if ( outer.pApplicationCommands == null ) {
					Log.log( Log.LOG_EXCEPTION, "perform action but application command is null" );
					return false;
				}
				// Preselect markers mean nothing is selected. Only the two arrow markers pass
				// through to perform a move.
				if ( pSelectedObjectIndex < 0 ) {
					switch ( pSelectedObjectIndex ) {
						case SELECT_LEFT_ARROW:
						case SELECT_RIGHT_ARROW:
							break;
						default:
							return false;
					}
				}
				int type = -1;

				ActiveArea actArea = outer.pCurrentDisplayedPage.activeAreaSelection.getSelectedActiveArea();

				type = getType();
				switch ( type ) {
					case LINK: {
						outer.navigator.cancelPrelayouting();
						int destination = 0;
						if ( actArea != null ) {
							destination = actArea.getPosition();
						}
						outer.internalNavigator.gotoPosition( destination, false, true );
						outer.navigator.endOfPage();
						outer.pApplicationCommands.refreshBookScreen();
						return true;
					}
					case EXTERNAL_LINK: {
						string externalLink = null;
						if ( actArea != null ) {
							externalLink = actArea.getExtLink();
						}
						if ( externalLink != null ) {
							outer.pApplicationCommands.openExternalLink( externalLink );
							return true;
						}
						break;
					}
					case IMAGE:
					case IMAGE_LINK: {
						int index = outer.pCurrentDisplayedPage.activeAreaSelection.getImageRecordIndex();
						if ( index == -1 ) {
							Log.log( Log.LOG_EXCEPTION, "performAction:No Image available, please report this issue to Selvano." );
						}
						else {
							outer.pApplicationCommands.openImage( outer.currentEBook.getImageBytes(index) );
							return true;
						}
						break;
					}
					case DEFAULT_INDEX_LINK: {
						if ( outer.currentBookItem != null && outer.currentEBook != null && outer.pCurrentDisplayedPage != null && actArea != null ) {
							int type255 = IndexDescriptor.INDEX;
							// An empty key index name means a plain index. A key index name with a
							// key name means navigation, and without one it means lookup.
							if ( (actArea.getKeyIndexName() != null) && (!EncodingConversion.equals( actArea.getKeyIndexName(), "" ))) {
								if ( (actArea.getKeyName() != null) && (!EncodingConversion.equals( actArea.getKeyName(), "" ) ))
									type255 = IndexDescriptor.NAVIGATION;
								else
									type255 = IndexDescriptor.LOOKUP;
							}
							IndexDescriptor id = new IndexDescriptor(outer.currentBookItem.getIdentifier(), outer.currentBookItem.getTitle(),
									outer.currentEBook.fileHeader.idx_dic, outer.currentEBook.fileHeader.dic_lang_in, outer.currentEBook.fileHeader.dic_lang_ou, actArea.getIndexName(), actArea.getKeyIndexName(),
									actArea.getKeyName(), actArea.getCaption1(), actArea.getCaption2(), type255);
							outer.pApplicationCommands.openIndex( id );
							return true;
						}
						else {
							return false;
						}
					}
					case TITLE: {
						string title = null;
						if ( actArea != null ) {
							title = actArea.getTitle();
						}
						if ( title != null ) {
							outer.pApplicationCommands.toolTip( title );
							return true;
						}
						break;
					}
					case PHONE_NUMBER: {
						string phoneNumber = null;
						if ( actArea != null ) {
							phoneNumber = actArea.getPhoneNumber();
						}
						if ( phoneNumber != null ) {
							outer.pApplicationCommands.makePhoneCall( phoneNumber );
							return true;
						}
						break;
					}
					case BACK_LINK: {
						outer.navigator.back();
						return true;
					}
					case NAVIGATION_LEFT: {
						outer.tableNavigation.move( TableNavigation.LEFT );
						outer.pApplicationCommands.refreshBookScreen();
						return true;
					}
					case NAVIGATION_RIGHT: {
						outer.tableNavigation.move( TableNavigation.RIGHT );
						outer.pApplicationCommands.refreshBookScreen();
						return true;
					}
					case BUY_LINK: {
						string buyLink = null;
						if ( actArea != null ) {
							buyLink = actArea.getExtLink();
						}
						outer.pApplicationCommands.buyBook( outer.currentBookItem, buyLink );
						return true;
					}
					case ANNOTATION: {
						AnnotationItem annotation = null;
						if ( actArea != null ) {
							annotation = actArea.getAnnotationCallback();
						}
						if ( annotation != null ) {
							outer.pApplicationCommands.openAnnotation( annotation );
							return true;
						}
						break;
					}
					case DETAILS_LINK: {
						string detailsLink = null;
						if ( actArea != null ) {
							detailsLink = actArea.getExtLink();
						}
						outer.pApplicationCommands.showMarketingBookDetails( outer.currentBookItem, detailsLink );
						return true;
					}
					default:
						Log.log( Log.LOG_EXCEPTION, "performAction: case not handled, report this issue to Selvano wit code:" + type );
						break;
				}
				return false;
			}

			internal void preselectFirstObject() {
				pSelectedObjectIndex = ObjectSelection.PRESELECT_FIRST;
				applySelection();
			}

			internal void preselectLastObject() {
				pSelectedObjectIndex = ObjectSelection.PRESELECT_LAST;
				applySelection();
			}

			/**
			 * Selects the object at x,y
			 * 
			 * @param x
			 * @param y
			 * @param margin
			 */
			public int selectAt( int x, int y, int margin, bool visual ) {
				if ( outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
					if ( outer.pApplicationCommands == null ) {
						Log.log( Log.LOG_EXCEPTION, "pApplicationCommands is null in selectAt" );
					}
					else if ( outer.pApplicationCommands.onTableNavigation(x, y, TableNavigation.LEFT)) {
						if ( visual ) {
							pSelectedObjectIndex = SELECT_LEFT_ARROW;
							applySelection();
							return pSelectedObjectIndex;
						}
						return SELECT_LEFT_ARROW;
					}
				}
				if ( outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
					if ( outer.pApplicationCommands == null ) {
						Log.log( Log.LOG_EXCEPTION, "pApplicationCommands is null in selectAt" );
					}
					else if ( outer.pApplicationCommands.onTableNavigation(x, y, TableNavigation.RIGHT)) {
						if ( visual ) {
							pSelectedObjectIndex = SELECT_RIGHT_ARROW;
							applySelection();
							return pSelectedObjectIndex;
						}
						return SELECT_RIGHT_ARROW;
					}
				}
				// -1 means nothing is at the point. A hit with visual off returns the index
				// without changing the selection.
				int index = outer.pCurrentDisplayedPage.activeAreaSelection.getActiveObjectIndexAt( x, y, margin );
				if ( index != -1) {
				    if (visual) {
						pSelectedObjectIndex = index;
						applySelection();
				    }
				}
				return index;
			}

			/**
			 * Selects the first object on the page
			 * 
			 * @return true if an object was selected
			 */
			public bool selectFirstObject() {
				outer.objectSelection.preselectFirstObject();
				outer.objectSelection.doSelection();
				return internalHasSelection();
			}

			/**
			 * Selects the last object on the current page
			 * 
			 * @return true if an object was selected
			 */
			public bool selectLastObject() {
				outer.objectSelection.preselectLastObject();
				outer.objectSelection.doSelection();
				return internalHasSelection();
			}

			/**
			 * Goes to the next object on the page
			 * 
			 * @return true if a new object was selected
			 */
			public bool selectNext() {
				int currentObjectCount = outer.pCurrentDisplayedPage.activeAreaSelection.getActiveObjectCount();
				switch ( pSelectedObjectIndex ) {
					case PRESELECT_LAST:
					case PRESELECT_FIRST:
						if ( !outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
							if ( currentObjectCount > 0 ) {
								pSelectedObjectIndex = 0;
								applySelection();
								return true;
							}
							else if ( outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
								pSelectedObjectIndex = SELECT_RIGHT_ARROW;
								applySelection();
								return true;
							}
							return false;
						}
						pSelectedObjectIndex = SELECT_LEFT_ARROW;
						applySelection();
						return true;
					case SELECT_RIGHT_ARROW:
						return false;
					case SELECT_LEFT_ARROW:
						if ( currentObjectCount <= 0 ) {
							if ( outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
								pSelectedObjectIndex = SELECT_RIGHT_ARROW;
							}
							else {
								return false;
							}
						}
						else {
							pSelectedObjectIndex = 0;
						}
						break;
					default:
						// the end of the active objects and could squeeze the table
						// navigation
						if ( pSelectedObjectIndex >= currentObjectCount - 1 ) {
							if ( !outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
								return false;
							}
							pSelectedObjectIndex = SELECT_RIGHT_ARROW;
						}
						else {
							pSelectedObjectIndex++;
						}
						applySelection();
						return true;
				}
				applySelection();
				return true;
			}

			/**
			 * Selects a specific object on the page
			 * 
			 * @param number
			 *           Number of the object to select
			 * @return true if the selection succeed
			 */
			public bool selectObject( int number ) {
				if ( number < 0 )
					return false;
				if ( number >= outer.pCurrentDisplayedPage.activeAreaSelection.getActiveObjectCount() )
					return false;
				pSelectedObjectIndex = number;
				applySelection();
				return true;
			}

			/**
			 * Goes to the previous object on the page
			 * 
			 * @return true if a new object was selected
			 */
			public bool selectPrevious() {
				int currentObjectCount = outer.pCurrentDisplayedPage.activeAreaSelection.getActiveObjectCount();
				switch ( pSelectedObjectIndex ) {
					case PRESELECT_LAST:
					case PRESELECT_FIRST:
						if ( !outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
							if ( currentObjectCount > 0 ) {
								pSelectedObjectIndex = currentObjectCount - 1;
								applySelection();
								return true;
							}
							else if ( outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
								pSelectedObjectIndex = SELECT_LEFT_ARROW;
								applySelection();
								return true;
							}
							return false;
						}
						pSelectedObjectIndex = SELECT_RIGHT_ARROW;
						applySelection();
						return true;
					case SELECT_RIGHT_ARROW:
						if ( currentObjectCount <= 0 ) {
							if ( outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
								pSelectedObjectIndex = SELECT_LEFT_ARROW;
							}
							else {
								return false;
							}
						}
						else {
							pSelectedObjectIndex = currentObjectCount - 1;
						}
						break;
					case SELECT_LEFT_ARROW:
						return false;
					default:
						// Before the first object the selection moves to the left arrow, but only
						// when the table can scroll left.
						if ( pSelectedObjectIndex == 0 ) {
							if ( !outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
								return false;
							}
							pSelectedObjectIndex = SELECT_LEFT_ARROW;
						}
						else {
							pSelectedObjectIndex--;
						}
						applySelection();
						return true;
				}
				applySelection();
				return true;
			}

			/**
			 * Selects the LEFT or RIGHT btn if it's possible to do so (simulating a click)
			 */
			public void selectTableNavigation( int direction ) {
				if ( direction == TableNavigation.LEFT ) {
					pSelectedObjectIndex = SELECT_LEFT_ARROW;
				}
				else if ( direction == TableNavigation.RIGHT ) {
					pSelectedObjectIndex = SELECT_RIGHT_ARROW;
				}
				applySelection();
			}

			/**
			 * Change the selection to the begining of this mode
			 */
			public bool start() {
				int currentObjectCount = outer.pCurrentDisplayedPage.activeAreaSelection.getActiveObjectCount();
				switch ( pSelectedObjectIndex ) {
					case PRESELECT_LAST:
						if ( !outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
							if ( currentObjectCount > 0 ) {
								pSelectedObjectIndex = currentObjectCount - 1;
							}
							else if ( outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
								pSelectedObjectIndex = SELECT_LEFT_ARROW;
							}
							else {
								return false;
							}
						}
						else {
							pSelectedObjectIndex = SELECT_RIGHT_ARROW;
						}
						break;
					case PRESELECT_FIRST:
						if ( !outer.tableNavigation.canMove( TableNavigation.LEFT ) ) {
							if ( currentObjectCount > 0 ) {
								pSelectedObjectIndex = 0;
							}
							else if ( outer.tableNavigation.canMove( TableNavigation.RIGHT ) ) {
								pSelectedObjectIndex = SELECT_RIGHT_ARROW;
							}
							else {
								return false;
							}
						}
						else {
							pSelectedObjectIndex = SELECT_LEFT_ARROW;
						}
						// Only the first-object branch applies the selection here. The last-object
						// branch reaches applySelection after the switch.
						applySelection();
						return true;
					default:
						return true;
				}
				applySelection();
				return true;
			}

			/**
			 * Exits the object selection
			 */
			public void stop() {
				preselectFirstObject();
			}
		}

		// ---------------------------------------------------------- position
		/**
		 * contains methods concerning the navigation (jump) in the book
		 */
		public class Position {
			private readonly BookViewManager outer;

			internal Position( BookViewManager outer ) {
				this.outer = outer;
			}

			/**
			 * Returns an approximation of the number of the current page.<br>
			 * This method is not recommended to use for an interface to give a visual representation of an approximate position inside a page inside the book (one could use %'s of total as well). This method is only maintained here for backwards compatibility reasons.
			 * 
			 * @return The approximate page number of the current page.
			 */
			public int getCurrentEstimatedPageNumber() {
				// force to fit char per page (not enough calculation)
				outer.currentEBook.setAverageCharPerPage(outer.pWidth, outer.pHeight, outer.defaultStyle.getFont().getHeight() );
				return outer.currentEBook.pageFromPosition( getCurrentPageBeginPosition() - outer.beginBookPosition );
			}

			/**
			 * Gets the beginning of the current displayed page - if there is no page returns 0
			 * 
			 * @return the position of the beginning of the page in the book
			 */
			public int getCurrentPageBeginPosition() {
				int currentPagePosition = 0; // for compatibility purpose, if no
												// page is available return the first
												// position
				if ( outer.pCurrentPage != null ) {
					currentPagePosition = outer.pCurrentPage.getPageBeginPosition();
				}
				return currentPagePosition;
			}

			/**
			 * Gets the current page number. The first page have the number 1
			 * 
			 * @return The current page number.
			 */
			public int getCurrentPageNumber() {
				return outer.pPageNumber;
			}

			/**
			 * Returns the current ending position of the base text
			 */
			public int getCurrentPosition() {
				// This is the end of the current page, not its start.
				return outer.pCurrentPage.getEndPosition();
			}

			/**
			 * Check the current section of the book with the beginning position of the displayed page
			 * 
			 * @return The current section
			 * @throws IOException
			 *            if the value is unknown or invalid
			 * 
			 * @see #getCurrentPageBeginPosition()
			 */
			public TOCItem getCurrentSection() {
				TOCItem t = null;
				int pos = getCurrentPageBeginPosition();
				if ( outer.currentEBook != null ) {
					// A book item without a TOC is an error, but an unreadable TOC just gives
					// null.
					if ( !outer.currentBookItem.hasToc() ) {
						throw new IOException( "There is not TOC defined for the current eBook" );
					}
					if ( outer.tocImplementation == null ) {
						return t;
					}
					try {
						t = outer.tocImplementation.getSectionFromPosition( outer.currentEBook, pos );
					}
					catch ( EndOfStreamException ) {
						Log.log( Log.LOG_EXCEPTION, "EndOfStreamException when trying to get the section from position" );
						throw new IOException( "EndOfStreamException when trying to get the section from position" );
					}
				}
				return t;
			}

			internal int getCurrentYOffset() {
				return outer.pCurrentPage.getBeginYOffset();
			}

			/**
			 * Returns an approximation of the number of the last page possibles.<br>
			 * This method is not recommended to use for an interface to give a visual representation of an approximate position inside a page inside the book (one could use %'s of total as well). This method is only maintained here for backwards compatibility reasons.
			 * 
			 * @return The last approximated page number of the book.
			 */
			public int getLastEstimatedPageNumber() {
				// force to fit char per page (not enough calculation)
				outer.currentEBook.setAverageCharPerPage(outer.pWidth, outer.pHeight, outer.defaultStyle.getFont().getHeight());
				return outer.currentEBook.pageFromPosition(outer.currentEBook.fileHeader.getTextLength() - outer.beginBookPosition);
			}

			/**
			 * Returns the maximum position allowed.
			 * 
			 * @return the position
			 */
			public int getMaxPosition() {
				return outer.currentBookItem.getMaxPosition();
			}

			/**
			 * Check the next section of the book
			 * 
			 * @return The next section or null if pos is unknown
			 * @throws IOException
			 *            if the value is unknown or invalid
			 * 
			 * @see #getCurrentPageBeginPosition()
			 */
			public TOCItem getNextSection() {
				TOCItem t = null;
				int pos = getCurrentPageBeginPosition();
				if ( outer.currentEBook != null ) {
					if ( !outer.currentBookItem.hasToc() ) {
						throw new IOException( "There is not TOC defined for the current eBook" );
					}
					if ( outer.tocImplementation == null ) {
						return t;
					}

					try {
						t = outer.tocImplementation.getSectionFromPosition( outer.currentEBook, pos );
						if ( t != null ) {
							t = outer.tocImplementation.getNext( t );
						}
					}
					catch ( EndOfStreamException ) {
						Log.log( Log.LOG_EXCEPTION, "EndOfStreamException when trying to get the section from position" );
						throw new IOException( "EndOfStreamException when trying to get the section from position" );
					}
				}
				return t;
			}

			/**
			 * Calculate the user location of the beginning of the current page
			 * 
			 * @return The userLocation
			 */
			public int getPageBeginUserLocation() {
				return getUserLocationFromPosition( getCurrentPageBeginPosition() );
			}

			/**
			 * Calculate the user location of the end of the current page
			 * 
			 * @return The userLocation
			 */
			public int getPageEndUserLocation() {
				return getUserLocationFromPosition( outer.pCurrentPage.getEndPosition() );
			}

			/**
			 * Check the previous section of the book
			 * 
			 * @return The previous section or null if pos is unknown
			 * @throws IOException
			 *            if the value is unknown or invalid
			 * 
			 * @see #getCurrentPageBeginPosition()
			 */
			public TOCItem getPreviousSection() {
				TOCItem t = null;
				int pos = getCurrentPageBeginPosition();
				if ( outer.currentEBook != null ) {
					if ( !outer.currentBookItem.hasToc() ) {
						throw new IOException( "There is not TOC defined for the current eBook" );
					}
					if ( outer.tocImplementation == null ) {
						return t;
					}
					try {
						t = outer.tocImplementation.getSectionFromPosition( outer.currentEBook, pos );
						if ( t != null ) {
							t = outer.tocImplementation.getPrevious( t );
						}
					}
					catch ( EndOfStreamException ) {
						Log.log( Log.LOG_EXCEPTION, "EndOfStreamException when trying to get the section from position" );
						throw new IOException( "EndOfStreamException when trying to get the section from position" );
					}
				}
				return t;
			}
		}

		// ---------------------------------------------------------- search
		/**
		 * Class encapsulating all search functionnalities. Search are always executed from one point in the text to another, searching always for the first match of a given expression in that interval then forth.
		 * 
		 * The default value of the beginning of the interval is always the position of the current displayed page.
		 */
		public class Search {
			public const int SEARCH_MATCH_CASE = 8;
			public const int SEARCH_OPTION_FIRST = 0;
			public const int SEARCH_OPTION_LAST = 3;
			public const int SEARCH_OPTION_MASK = 7;
			public const int SEARCH_OPTION_NEXT = 1;
			public const int SEARCH_OPTION_PREVIOUS = 2;
			public const int SEARCH_WHOLE_WORD = 16;

			private readonly BookViewManager outer;

			internal Search( BookViewManager outer ) {
				this.outer = outer;
			}

			/**
			 * Starts an asynchronous search of the book. This method is non blocking and will start its own thread of execution to perform the processing it is asked to do.
			 * 
			 * @param searchEvents
			 *           The search event to use with this concurent search
			 * @param expression
			 *           the expression to search
			 * @param mode
			 *           The mode to use (the 2 last bits of the int are the search attribut the 3th bit should // be set to true if the search is not case sensitive the 4th bit should // be set to true if the search has to occur only in whole words
			 * @return the search thread if a search started
			 */
			public System.Threading.Thread asyncSearch( SearchEvents searchEvents, string expression, int mode ) {
				outer.navigator.cancelPrelayouting();
				Log.log( Log.LOG_EXCEPTION, searchEvents == null, "the searchEvent is null" );
				if ( expression == null || expression.Length <= 0 ) {
					Log.log( Log.LOG_EXCEPTION, "expression is no valid(null or the length<=0)" );
					searchEvents.close( true );
					return null;
				}
				int positionStartSearch = outer.position.getCurrentPageBeginPosition();
				if ( EncodingConversion.equals(outer.lastSearchedString, expression) ){
					if (outer.lastSearchedPosition>= 0) {
						// The low three bits carry the direction. The case (8) and whole-word (16)
						// flags are masked out.
						int searchMode = mode & SEARCH_OPTION_MASK;
						if (searchMode == SEARCH_OPTION_NEXT || searchMode == SEARCH_OPTION_FIRST) {
							// When the same expression is searched again, the search continues
							// from just past the last match if that lies beyond the current page
							// start. Repeated searches therefore advance instead of finding the
							// same match.
							if (positionStartSearch < outer.lastSearchedPosition) {
								positionStartSearch = outer.lastSearchedPosition;
							}
						}
						if (searchMode == SEARCH_OPTION_PREVIOUS || searchMode == SEARCH_OPTION_LAST) {
							if (positionStartSearch < outer.lastSearchedPosition) {
								positionStartSearch = outer.lastSearchedPosition;
							}
						}
					}
				}
				outer.lastSearchedString = expression;

				// Progress is reported over the whole text, 0 to length - 1, even when the search
				// starts further in.
				searchEvents.init(0, outer.currentEBook.fileHeader.getTextLength() - 1);

				SearchManager searchManager = new SearchManager( outer.currentEBook );
				searchManager.setBookViewManager( outer ); // needed for multithreading searching
				return searchManager.search( searchEvents, expression, mode, false, -1, positionStartSearch, outer.currentEBook.fileHeader.getTextLength() - 1 );
			}

			internal void searchEnded( int foundPosition, int beginPosition, int endPosition, bool recover, bool saveJump ) {
				Range rg = new Range( beginPosition, endPosition );
				// A negative found position means no match, and the view stays where it is.
				if ( foundPosition >= 0 ) {
					outer.internalNavigator.gotoPosition( foundPosition, recover, saveJump );
					outer.pCurrentDisplayedPage.wordSelection.addDecoration( rg );
					// Storing one past the match start makes the next search of the same text
					// begin after this match.
					outer.lastSearchedPosition = beginPosition + 1;
					outer.navigator.endOfPage();
				}
			}
		}

		// ---------------------------------------------------------- table
		// navigation
		/**
		 * manages all kind of table navigation inside and outside of a table
		 */
		public class TableNavigation {
			/** constants used to define the direction of a table navigation */
			public const int LEFT = 2;
			public const int RIGHT = 0;

			private readonly BookViewManager outer;
			private int pCurrentMaxWidth;
			private bool pEnabled;
			private bool pLeftMoveEnabled;
			private bool pRightMoveEnabled;
			private int pViewPortForTableX;

			internal TableNavigation( BookViewManager outer ) {
				pEnabled = true;
				this.outer = outer;
			}

			/**
			 * Queries if a move in a certain direction is possible
			 */
			public bool canMove( int direction ) {
				switch ( direction ) {
					case RIGHT:
						return pRightMoveEnabled;
					case LEFT:
						return pLeftMoveEnabled;
					default:
						break;
				}
				return false;
			}

			internal void computeLeftRightMovePossible() {
				if ( pEnabled ){
					LayoutedFrame toDraw = outer.pCurrentDisplayedPage.layoutedPage;
					pRightMoveEnabled = false;
					pLeftMoveEnabled = false;
					pCurrentMaxWidth = 0;
					for ( int i = 0; i < toDraw.pageObjects.Count; i++ ) {
						FlowElement o = toDraw.pageObjects[i];
						if ( !o.isBreakElement() && o.getWidth() != 0 ) {
							int height = o.getY();
							int minHeight = height + o.getHeight();
							// If it is visible :
							if ( height <= getMaxY() && minHeight >= getMinY() ) {
								int maxWidth;
								if ( o.isTableElement() ) {
									maxWidth = ((TableElement) o).getTableWidth();
									if ( ((TableElement) o).canMoveRight() ) {
										pRightMoveEnabled = true;
									}
									if ( ((TableElement) o).canMoveLeft() ) {
										pLeftMoveEnabled = true;
										// The viewport is taken from the table's current draw
										// offset, so a reset page still knows how far it is
										// already scrolled.
										pViewPortForTableX = -((TableElement) o).getLocalDrawOffsetX();
									}
								}
								else {
									maxWidth = o.getWidth();
								}
								if ( (o.getX() + maxWidth - outer.pXMargin) > pCurrentMaxWidth ) {
									pCurrentMaxWidth = (o.getX() + maxWidth - outer.pXMargin);
								}
							}
						}
					}
					// The width is measured from the scrolled position, so the current offset is
					// added to compare it with the viewport.
					pCurrentMaxWidth += pViewPortForTableX;
				}
			}

			private int getMaxY() {
				return outer.pHeight - outer.pYMargin;
			}

			private int getMinY() {
				return outer.pYMargin;
			}

			private void internalMove( int direction ) {
				// One move scrolls half the content width. For example, width 480 with margin 20
				// moves 220 pixels.
				int step = (outer.pWidth - outer.pXMargin * 2) / 2;
				switch ( direction ) {
					case RIGHT:
						pViewPortForTableX += step;
						break;
					case LEFT:
						pViewPortForTableX -= step;
						break;
				}
				// The viewport is clamped so the table's right edge never scrolls past the content
				// width, and the left edge never past 0.
				if ( pViewPortForTableX > pCurrentMaxWidth - outer.layout.getWidth() ) {
					pViewPortForTableX = pCurrentMaxWidth - outer.layout.getWidth();
				}
				if ( pViewPortForTableX < 0 ) {
					pViewPortForTableX = 0;
				}
				setViewPortForTable();
				if ( direction == RIGHT ) {
					// After moving right, selection starts from the last object while further
					// right moves remain, so the right arrow stays reachable.
					if ( canMove( RIGHT ) ) {
						outer.objectSelection.preselectLastObject();
					}
					else {
						outer.objectSelection.preselectFirstObject();
					}
				}
				else {
					outer.objectSelection.preselectFirstObject();
				}
			}

			/**
			 * Moves the view in either direction
			 */
			public void move( int direction ) {
				switch ( direction ) {
					case RIGHT:
						internalMove( RIGHT );
						break;
					case LEFT:
						internalMove( LEFT );
						break;
				}
			}

			internal void reset() {
				pCurrentMaxWidth = 0;
				pViewPortForTableX = 0;
				pLeftMoveEnabled = false;
				// Only the left flag is cleared. Both flags are recomputed by
				// computeLeftRightMovePossible, which endOfPage calls next.
				outer.pCurrentDisplayedPage.tableViewPort.reset();
			}

			/**
			 * Sets whether or not the table navigation should be enabled. If the table navigation is disabled the decoration is not drawed and the navigation is not possible through the object selection. TRUE by default
			 * 
			 * @param enabled
			 *           <code>true</code> to enable the table navigation
			 */
			public void setEnabled( bool enabled ) {
				pEnabled = enabled;
			}

			private void setViewPortForTable() {
				outer.pCurrentDisplayedPage.tableViewPort.setViewPortForTable(pViewPortForTableX);
				// Annotation decorations are rebuilt, because their placement depends on the table
				// viewport.
				outer.currentPageAnnotations = null;
				outer.layout.addAnnotationDecoration( outer.pCurrentDisplayedPage );
				computeLeftRightMovePossible();
			}
		}

		// ---------------------------------------------------------- wordselection
		public class WordSelection {
			/** constants for directions of word selections */
			public const int DOWN = 1;
			public const int LEFT = 2;
			public const int RIGHT = 0;
			public const int UP = 3;

			private readonly BookViewManager outer;

			internal WordSelection( BookViewManager outer ) {
				this.outer = outer;
			}

			public AnnotationItem addReservedAnnotation( string text, string note, int type ) {
				// Only external-link annotations can be added here. Any other type is rejected and
				// null is returned.
				if ( type != AnnotationItem.EXTERNAL_LINK_ANNOTATION ) {
					Log.log( Log.LOG_EXCEPTION, "addReservedAnnotation not correctly used --> not added" );
					return null;
				}

				sbyte[] stackImage;
				try {
					stackImage = outer.annotations.getStackImageOfCurrentPage();
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Write Error in stackImage", e );
					stackImage = null;
				}

				int begin = outer.pCurrentDisplayedPage.wordSelection.getSelectionBeginPosition();
				int end = outer.pCurrentDisplayedPage.wordSelection.getSelectionEndPosition();
				AnnotationItem returnValue = null;
				if ( begin > -1 && end > -1 ) {
					returnValue = outer.currentEBookParameter.addReservedAnnotation( begin, // the text offset in the book
							end, // the text offset end in the book
							outer.position.getCurrentPageBeginPosition(), // the beginning of the current page
							outer.position.getCurrentPageNumber(), // the number of the current page
							text, // the description of the annotation
							note, // the note associated with the selected block
							stackImage,
							type );
					outer.currentPageAnnotations = null;
					outer.layout.addAnnotationDecoration( outer.pCurrentDisplayedPage );
				}
				return returnValue;
			}

			/**
			 * Annotate the currently selected block with a note
			 * 
			 * @param note
			 *           The note to add
			 * @return the AnnotationItem just created
			 */
			public AnnotationItem annotateSelection( string note ) {
				if ( note == null ) {
					Log.log( Log.LOG_EXCEPTION, "annotateSelection : the note is null" );
					return null;
				}

				sbyte[] stackImage;
				try {
					stackImage = outer.annotations.getStackImageOfCurrentPage();
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Write Error in stackImage", e );
					stackImage = null;
				}

				string text = outer.pCurrentDisplayedPage.wordSelection.getSelectedWords();
				// An empty selection is labelled with the page number, as in "p.12". It is still
				// only stored when begin and end are valid.
				if ( text.Length <= 0 ) {
					Log.log( Log.LOG_WARNING, "highlightSelection:no word currently selected" );
					text = "p." + outer.position.getCurrentPageNumber();
				}

				int begin = outer.pCurrentDisplayedPage.wordSelection.getSelectionBeginPosition();
				int end = outer.pCurrentDisplayedPage.wordSelection.getSelectionEndPosition();
				AnnotationItem returnValue = null;
				if ( begin > -1 && end > -1 ) {
					returnValue = outer.currentEBookParameter.addNote( begin, // the text offset in the book
							end, // the text offset end in the book
							outer.position.getCurrentPageBeginPosition(), // the beginning of the current page
							outer.position.getCurrentPageNumber(), // the number of the current page
							text, // the description of the annotation
							note, // the note associated with the selected block
							stackImage);
					outer.currentPageAnnotations = null;
					outer.layout.addAnnotationDecoration( outer.pCurrentDisplayedPage );
				}
				return returnValue;
			}

			/**
			 * delete the highlights of the current selection
			 */
			public void deleteHighlight() {
				int begin = outer.pCurrentDisplayedPage.wordSelection.getSelectionBeginPosition();
				int end = outer.pCurrentDisplayedPage.wordSelection.getSelectionEndPosition();
				if ( begin > -1 && end > -1 ) {
					AnnotationItem[] anns = outer.currentEBookParameter.getListOfAnnotationsBetween(begin, end);
					for ( int i = 0; i < anns.Length; i++ ) {
						if ( anns[i].getType() == AnnotationItem.PAGEMARKER_ANNOTATION ) {
							outer.annotations.delete( anns[i] );
						}
					}
					outer.currentPageAnnotations = null;
					outer.layout.addAnnotationDecoration( outer.pCurrentDisplayedPage );
				}
			}

			/**
			 * Expand the currently selected word in the corresponding direction.
			 * <p>
			 * Only RIGHT and LEFT are available, UP and DOWN will simply return <i>false</i>.
			 * 
			 * @param dir
			 *           : RIGHT LEFT.
			 * @return false if there is no selection, or if the direction is wrongly used (UP and DOWN).
			 */
			public bool expand( int dir ) {
				return outer.pCurrentDisplayedPage.wordSelection.expandWordSelection( dir );
			}

			/**
			 * Returns the textual content of the current selection
			 */
			public string getContent() {
				return outer.pCurrentDisplayedPage.wordSelection.getSelectedWords();
			}

			/**
			 * Returns all annotations in the current selection.
			 */
			public AnnotationItem[] getCurrentSelectionAnnotations() {
				int selectionBeginPosition = outer.pCurrentDisplayedPage.wordSelection.getSelectionBeginPosition();
				int selectionEndPosition = outer.pCurrentDisplayedPage.wordSelection.getSelectionEndPosition();
				if ( selectionBeginPosition > -1 && selectionEndPosition > -1 ) {
					return outer.annotations.getAnnotationsBetween( selectionBeginPosition, selectionEndPosition );
				}
				else {
					return new AnnotationItem[0];
				}
			}

			/**
			 * Returns the metrics of the lines in the current selection
			 */
			public LineMetrics[] getLinePositions() {
				return outer.pCurrentDisplayedPage.wordSelection.getLinePositions();
			}

			/**
			 * Ceate an highlight on the current selection
			 * 
			 * @param highlightColor
			 *           the color used to draw the highlight
			 */
			public AnnotationItem highlightSelection( int highlightColor ) {
				Log.log( Log.LOG_EXCEPTION, highlightColor < 0, "highlightColor must be >= 0" );

				sbyte[] stackImage;
				try {
					stackImage = outer.annotations.getStackImageOfCurrentPage();
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Write Error in stackImage", e );
					stackImage = null;
				}

				string text = outer.pCurrentDisplayedPage.wordSelection.getSelectedWords();
				if ( text.Length <= 0 ) {
					Log.log( Log.LOG_WARNING, "highlightSelection:no word currently selected" );
					text = "p." + outer.position.getCurrentPageNumber();
				}

				int begin = outer.pCurrentDisplayedPage.wordSelection.getSelectionBeginPosition();
				int end = outer.pCurrentDisplayedPage.wordSelection.getSelectionEndPosition();
				AnnotationItem returnValue = null;

				if ( begin > -1 && end > -1 ) {
					returnValue = outer.currentEBookParameter.addHighlight( begin, // the text offset in the book
							end, // the text offset end in the book
							outer.position.getCurrentPageBeginPosition(), // the beginning of the current page
							outer.position.getCurrentPageNumber(), // the number of the current page
							text, // the description of the annotation
							stackImage,
							highlightColor );
					outer.currentPageAnnotations = null;
					outer.layout.addAnnotationDecoration( outer.pCurrentDisplayedPage );
				}
				return returnValue;
			}

			/**
			 * Looks up a word in the selvano dictionnary, returns a list of IndexItem that represent the definition of the word in both dictionaries.<br>
			 * 
			 * @param word
			 *           The word to search in the selvano dictionnary. This should be only one single word.<BR>
			 *           If word is <code>null</code>, the lookup will be performed on the current selection.
			 * @return A list of all the IndexItem representing the whishes word in the selvano dictionnary.
			 */
			public IndexItem[] lookup( BookManager bkm, string word ) {
				return lookup( bkm, word, null );
			}

			/**
			 * Look up a word in the selected dictionary, returns a list of IndexItem that represent the definition of the word in both ways
			 * 
			 * @param word
			 *           The word to search for in the dictionary, if <code>null</code> the current selection is used
			 * @param dictionary
			 *           to use for looking up the word, if <code>null</code>, the lookup will be performed on the current dictionary.
			 * @return a {link IndexItem[]} representing all meanings of the deinfed word in the selected dictionary
			 */
			public IndexItem[] lookup( BookManager bkm, string word, BookItem dictionary ) {
				if ( word == null ) {
					// A null word means the current selection is used, trimmed.
					word = UnicodeUtils.trim(outer.pCurrentDisplayedPage.wordSelection.getSelectedWords());
				}
				// A dictionary with distinct input and output languages is looked up in both
				// languages. Other books are looked up in their base language only.
				if ( outer.currentEBook.fileHeader.dic_lang_in > -1 && outer.currentEBook.fileHeader.dic_lang_ou > -1 && outer.currentEBook.fileHeader.dic_lang_in != outer.currentEBook.fileHeader.dic_lang_ou )// this is a bidict
				{
					NoDictionaryException ndeFirstLanguage = null;
					IndexItem[] myResultLangIn = null;
					IndexItem[] myResultLangOpposite = null;
					try {
						if ( dictionary != null ) {
							myResultLangIn = bkm.lookup( word, outer.currentEBook.fileHeader.dic_lang_in, dictionary );
						}
						else {
							myResultLangIn = bkm.lookup( word, outer.currentEBook.fileHeader.dic_lang_in );
						}
					}
					catch ( NoDictionaryException ) {
						myResultLangIn = null;
					}

					try {
						if ( dictionary != null ) {
							myResultLangOpposite = bkm.lookup( word, outer.currentEBook.fileHeader.dic_lang_ou, dictionary );
						}
						else {
							myResultLangOpposite = bkm.lookup( word, outer.currentEBook.fileHeader.dic_lang_ou );
						}
					}
					catch ( NoDictionaryException nde ) {
						myResultLangOpposite = null;
						ndeFirstLanguage = nde;
					}

					// When one lookup fails, the other result is returned alone. When both fail,
					// the exception from the second lookup is rethrown.
					if ( myResultLangIn == null || myResultLangOpposite == null ) {
						if ( myResultLangIn != null ) {
							return myResultLangIn;
						}
						else if ( myResultLangOpposite == null ) {
							throw ndeFirstLanguage;
						}
						else {
							return myResultLangOpposite;
						}
					}

					int size0 = myResultLangIn.Length;
					IndexItem[] returnValue = new IndexItem[size0 + myResultLangOpposite.Length];
					for ( int i = 0; i < size0; i++ ) {
						returnValue[i] = myResultLangIn[i];
					}
					for ( int i = 0; i < myResultLangOpposite.Length; i++ ) {
						returnValue[size0 + i] = myResultLangOpposite[i];
					}
					return returnValue;
				}
				else {
					if ( dictionary != null ) {
						return bkm.lookup( word, outer.currentEBook.fileHeader.base_language, dictionary );
					}
					else{
						return bkm.lookup( word, outer.currentEBook.fileHeader.base_language );
					}
				}
			}

			/**
			 * Select the specified line (note that words are not selected)
			 * 
			 * @param number
			 *           the number of the lines to select
			 * @return true if the line was selected false if the line is not existing on the current page
			 */
			public bool selectLine( int number ) {
				outer.objectSelection.preselectFirstObject();
				return outer.pCurrentDisplayedPage.wordSelection.selectLine( number );
			}

			/**
			 * Selects a new word in the corresponding direction.
			 * <p>
			 * Only RIGHT and LEFT are available, UP and DOWN will simply return <i>false</i>.
			 * 
			 * @param dir
			 *           : RIGHT LEFT.
			 * @return false if a selection in the corresponding direction is impossible (for example limits of the page or no words)
			 */
			public bool selectNext( int dir ) {
				return outer.pCurrentDisplayedPage.wordSelection.selectWord( dir );
			}

			/**
			 * Selects text between two points in the book view. The selection is also updated to mark the words on the selection ready to lookup. Selection start at the first word before x1:y1 and end at the last word
			 * before to x2:y2
			 * 
			 * @param x1
			 * @param y1
			 * @param x2
			 * @param y2
			 * @return true if the selection was possible false otherwise (for example y2>y1 or no words at x1:x2:y1:y2 area)
			 */
			public bool selectTextBetween( int x1, int y1, int x2, int y2 ) {
				outer.objectSelection.preselectFirstObject();
				return outer.pCurrentDisplayedPage.wordSelection.selectTextBetween(x1, y1, x2, y2);
			}

			/**
			 * Sets the color of the current selection
			 * 
			 * @param color
			 * 
			 */
			public void setSelectionColor( int color ) {
				outer.pCurrentDisplayedPage.wordSelection.setSelectionColor( color );
			}

			/**
			 * Starts the selection mode. should be called after text size update
			 * 
			 * @return true if a word was selected false otherwise
			 */
			public bool start() {
				// to avoid a page with no 'selected' activeareas (the selection is
				// possible) but no word selecteds
				outer.objectSelection.preselectFirstObject();
				outer.objectSelection.applySelection();
				return outer.pCurrentDisplayedPage.wordSelection.enterWordSelectionMode();
			}

			/**
			 * Stop the selection mode.
			 */
			public void stop() {
				if ( outer.pCurrentDisplayedPage.wordSelection.isSelectionEnabled() ) {
					outer.pCurrentDisplayedPage.wordSelection.setSelectionEnabled( false );
					outer.objectSelection.preselectFirstObject();
				}
			}
		}

		// ---------------------------------------------------------- annotations

		/**
		 * sets the behavior of the BookViewManager for annotations
		 */
		public class Annotations : AnnotationManager {
			private readonly BookViewManager outer;

			internal Annotations( BookViewManager outer ) {
				this.outer = outer;
			}

			public override AnnotationItem add( AnnotationExport annotationExport ) {
				return outer.currentEBookParameter.add( annotationExport );
			}

			/**
			 * Adds the current page as a bookmark to the mmp file
			 * 
			 * @return the AnnotationItem just created
			 */
			public AnnotationItem addBookmark() {
				string wordsOnThePage = outer.pCurrentDisplayedPage.wordSelection.getPageFirstWords();
				if ( outer.internalNavigator.isCoverPage() ) {
					wordsOnThePage = outer.currentBookItem.getTitle();
				}
				else if ( wordsOnThePage.Length <= 0 ) {
					Log.log( Log.LOG_WARNING, "BookMark:no word on the current page" );
					wordsOnThePage = "p." + outer.position.getCurrentPageNumber();
				}

				return addBookmark( wordsOnThePage );
			}

			/**
			 * Adds the current page as a bookmark to the mmp file with the given title
			 * 
			 * @param title
			 *           The title of the bookmark
			 * 
			 * @return the AnnotationItem just created
			 */
			public AnnotationItem addBookmark( string title ) {
				sbyte[] stackImage;
				try {
					stackImage = getStackImageOfCurrentPage();
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Write Error int stackImage", e );
					stackImage = null;
				}
				// The page annotation cache is cleared before the bookmark is added, so the next
				// getCurrentPageAnnotations reads it again.
				outer.currentPageAnnotations = null;
				return outer.currentEBookParameter.addPageBookmark( outer.position.getCurrentPageBeginPosition(),// the start of the current page
						outer.position.getCurrentPageNumber(), // the number of the current page
						title, // the description of the bookmark
						stackImage );
			}

			/**
			 * Add a note to the the currently read annotations (bookmark)
			 * <p>
			 * Please note that from the SelvaNo Reader >= 4.0, adding notes with this method is deprecated. Add notes from an "annotateSelection" by using the {@link BookViewManager#WordSelection(String)} method instead.
			 * 
			 * @param note
			 *           The note to add to the current annotations
			 * @return the AnnotationItem just created
			 */
			[Obsolete("Note are now added for selected text only {@link BookViewManager.WordSelection#annotateSelection(String)}", false)]
			public AnnotationItem addNote( string note ) {
				sbyte[] stackImage;
				try {
					stackImage = getStackImageOfCurrentPage();
				}
				catch ( IOException e ) {
					Log.log( Log.LOG_EXCEPTION, "Write Error in stackImage", e );
					stackImage = null;
				}

				string description = outer.pCurrentDisplayedPage.wordSelection.getPageFirstWords();
				if ( description.Length <= 0 ) {
					Log.log( Log.LOG_WARNING, "addNote:no word on the current page" );
					description = "p." + outer.position.getCurrentPageNumber();
				}
				outer.currentPageAnnotations = null;
				return outer.currentEBookParameter.addPageNote
				    (outer.position.getCurrentPageBeginPosition(),
						// the beginning of the note in the book
						outer.pCurrentPage.getEndPosition() - 1,
						// the end of the note in the book
						outer.position.getCurrentPageNumber(),
						// the page number of the note
						description,
						// the description of the note as the first words of the current page
						note,
						// the note associated with the selected block
						stackImage);
			}

			public override bool delete( AnnotationExport annotationExport ) {
				return outer.currentEBookParameter.delete( annotationExport );
			}

			/**
			 * Delete the specified annotation (only annotations of the current book)
			 * 
			 * @param annotation
			 *           The annotation to delete
			 */
			public override bool delete( AnnotationItem annotation ) {
				bool returnValue = outer.currentEBookParameter.delete( annotation );
				outer.currentPageAnnotations = null;
				outer.layout.addAnnotationDecoration( outer.pCurrentDisplayedPage );
				return returnValue;
			}

			/**
			 * Enable/disable the selection possibility of the notes on the currently visible page viewed as page marker...
			 * 
			 * @param enable
			 *           TRUE to enable the selection false to disable it.
			 */
			public void enableNoteAsSelectableObject( bool enable ) {
				// This takes effect the next time decorations are built.
				outer.isNoteSelectableArea = enable;
			}

			/**
			 * Disables/Enable the decoration of the note
			 */
			[Obsolete("replaced by {@link #enableNoteDecoration(bool, bool)}", false)]
			public void enableNoteDecoration( bool enable ) {
			    enableNoteDecoration(enable, false);
			}

			/**
			 * Disables/Enable the decoration of the note
			 */
			public void enableNoteDecoration( bool enableHighlight, bool enableIcon ) {
				outer.decorationGenerator.setEnableNoteHighlight(enableHighlight);
				outer.decorationGenerator.setEnableNoteIcon(enableIcon);
			}

			/**
			 * Get all the annotations
			 * 
			 * @return A table of AnnotationItems
			 */
			public override AnnotationItem[] getAll() {
				return outer.currentEBookParameter.getAll();
			}

			public override AnnotationExport getAnnotationExport( AnnotationItem annotation ) {
				return outer.currentEBookParameter.getAnnotationExport( annotation );
			}

			internal AnnotationItem[] getAnnotationsBetween( int begin, int end ) {
				Log.log( Log.LOG_INFORMATION, "getAnnotationsBetween " + begin + " and " + end + "." );
				if ( outer.currentEBookParameter == null ) {
					Log.log( Log.LOG_EXCEPTION, "getAnnotationsBetween() but not mbp !--> return null" );
					// Returns null when no book parameter file is loaded.
					return null;
				}
				return outer.currentEBookParameter.getListOfAnnotationsBetween( begin, end );
			}

			/**
			 * Get the list of the annotations of the current page
			 * 
			 * @return The list of the annotations of the current page
			 */
			public AnnotationItem[] getCurrentPageAnnotations() {
				// The annotation list is cached until a layout or an annotation change sets it to
				// null.
				if ( outer.currentPageAnnotations == null && outer.pCurrentPage != null ) {
					Log.log( Log.LOG_INFORMATION, "Initialization of currentPageAnnotations"  );
					outer.currentPageAnnotations = getAnnotationsBetween( outer.pCurrentPage.getPageBeginPosition(), outer.pCurrentPage.getEndPosition() );
				}
				return outer.currentPageAnnotations;
			}

			/**
			 * Gets the last page read in the book
			 * 
			 * @return AnnotationExport of the last read page
			 */
			public AnnotationExport getLastReadPageExport() {
				if ( outer.currentEBook != null ) {
					sbyte[] stackImage;
					try {
						stackImage = outer.annotations.getStackImageOfCurrentPage();
					}
					catch ( IOException e ) {
						Log.log( Log.LOG_EXCEPTION, "Write Error int stackImage", e );
						stackImage = null;
					}
					AnnotationExport exportItem = new AnnotationExport();
					// A last-read export is a zero-length range at the page start.
					exportItem.begin = exportItem.end = exportItem.pos = outer.position.getCurrentPageBeginPosition();
					exportItem.page = outer.position.getCurrentPageNumber();
					exportItem.effect = 0;
					exportItem.type = AnnotationItem.ALLREAD_ANNOTATION;
					exportItem.state = stackImage;

					return exportItem;
				}
				else {
					Log.log(Log.LOG_EXCEPTION, "no book opened");
				}
				return null;
			}

			/**
			 * Gets the line with the first word of this annotation
			 * 
			 * @param annotation
			 *           The annotation item
			 * @return the line who contains the first word of this annotation
			 */
			public int getLineBegin( AnnotationItem annotation ) {
				return outer.pCurrentDisplayedPage.wordSelection.getLineFromPosition( annotation.getBeginPosition(), true );
			}

			/**
			 * Gets the line with the last word of this annotation
			 * 
			 * @param annotation
			 *           The annotation item
			 * @return the line who contains the last word of this annotation
			 */
			public int getLineEnd( AnnotationItem annotation ) {
				return outer.pCurrentDisplayedPage.wordSelection.getLineFromPosition( annotation.getEndPosition(), false );
			}


			internal sbyte[] getStackImageOfCurrentPage() {
				int stackSize = outer.internalNavigator.getStackStateSize();

				using ( MemoryStream stackImageStream = new MemoryStream( stackSize ) ) {
					outer.internalNavigator.saveStackState( stackImageStream );
					// The image must match the size predicted by getStackStateSize. The header's
					// size word is derived from that prediction.
					Log.log( Log.LOG_EXCEPTION, (stackImageStream.ToArray().Length != stackSize), "Wrong size");
					return Array.ConvertAll(stackImageStream.ToArray(), b => (sbyte)b);
				}
			}

			/**
			 * Modify the title of an annotation
			 * 
			 * @param annotation
			 *           The annotation to modify
			 * @param title
			 *           The new title of the annotation
			 */
			public override bool modifyTitle( AnnotationItem annotation, string title ) {
				outer.currentPageAnnotations = null;
				return outer.currentEBookParameter.modifyTitle( annotation, title );
			}

			/**
			 * Opens the annotation in the BookViewManager
			 * 
			 * @param annotation
			 *           The annotation to open (all annotation of the current book only)
			 */
			public void open( AnnotationItem annotation ) {
				outer.navigator.cancelPrelayouting();
				outer.internalNavigator.openAnnotation( annotation );

				outer.navigator.endOfPage();
			}

			/**
			 * Forces an save operation of the current parameter file. This method should never be called because it's called by bookView when needed. Synchronization required.
			 * 
			 * @return false if failed
			 */
			public override bool saveFile() {
				return outer.currentEBookParameter.saveFile();
			}
		}

		private class BookViewManager_NextPageLayoutRunnable : SingleThreadManager.InterruptibleRunnable, Runnable {
			private readonly BookViewManager outer;

			public BookViewManager_NextPageLayoutRunnable( BookViewManager outer ) {
				this.outer = outer;
			}

			public void requestInterrupt() {
				outer.pageConstructor.cancelPrelayouting();
			}

			public void run() {
				Log.logFeature(Log.TABLE_FEATURE,"Begin of prelayouting of the next page");

				// The runnable can fire after a close, so a missing page ends it quietly.
				if ( outer.pCurrentPage == null ) {
					Log.log( Log.LOG_WARNING, "pCurrentPage is null in prelayouting function" );
					return;
				}


				Log.log(Log.LOG_EXCEPTION, (outer.pCurrentPage.getEndTagAndAttributeStack()==null), "must not be");
				// A pending OK token is consumed, so parsing resumes at the next real entity.
				if ( outer.parser.get_cur_entity() == EBookParser.TOKEN_OK ) {
					outer.parser.get_next_entity();
				}

				if ( !outer.pCurrentPage.isEndOfFlow() ) {
					outer.internalNavigator.parseNextPage( false );
					Log.log(Log.LOG_INFORMATION, "Next Page prelayouted");
					// Drawing with a null graphics pre-renders the page, so a later swap-in does
					// not stall.
					outer.pNextPage.drawPage(null, outer.pWidth, outer.pHeight, outer.bgColor);
				}

				lock ( outer.previousPageThreadLock ) {
					if ( outer.previousPageThread != null ) {
						Log.logFeature(TimeProfiler.PRERENDERING_THREAD, "Scheduling the previous page rendering thread ! @" + outer.getPreviousPageLayoutRunnable());
						// Chaining the previous page after the next page keeps one parser user at
						// a time. The lock matches the one guarding previousPageThread.
						outer.previousPageThread.scheduleForLaunch( outer.getPreviousPageLayoutRunnable() );
					}
				}
			}
		}

		private class BookViewManager_PreviousPageLayoutRunnable : SingleThreadManager.InterruptibleRunnable, Runnable {
			private readonly BookViewManager outer;

			public BookViewManager_PreviousPageLayoutRunnable( BookViewManager outer ) {
				this.outer = outer;
			}

			public void requestInterrupt() {
				outer.pageConstructor.cancelPrelayouting();
			}

			public void run() {
				Log.logFeature(Log.TABLE_FEATURE,"Begin of prelayouting of the previous page");

				if ( outer.pCurrentPage == null ) {
					Log.log( Log.LOG_WARNING, "pCurrentPage is null in prelayouting function" );
					return;
				}

				// not needed but double check !
				Log.log(Log.LOG_EXCEPTION, (outer.pCurrentPage.getEndTagAndAttributeStack()==null), "must not be");
				Log.log( Log.LOG_EXCEPTION, outer.currentBookItem == null || outer.currentEBook == null || outer.parser == null, "Book is not set!" );
				Log.log( Log.LOG_EXCEPTION, outer.pWidth <= 0 || outer.pHeight <= 0, "size invalid:width=" + outer.pWidth + "; height=" + outer.pHeight );
				Log.log( Log.LOG_EXCEPTION, (outer.pWidth - outer.pXMargin <= 0 || outer.pHeight - outer.pYMargin <= 0), "size incompatible with margin:width-xMargin="
						+ (outer.pWidth - outer.pXMargin) + "; height-yMargin=" + (outer.pHeight - outer.pYMargin) );

				if ( outer.parser.get_cur_entity() == EBookParser.TOKEN_OK ) {
					outer.parser.get_next_entity();
				}

				// if first and present the cover at begining of the text use it
				if ( outer.internalNavigator.isFirstPage() ) {
					// At the first page, the previous page can only be the cover, and only when
					// navigation allows it.
					if ( !outer.navigator.isPreviousPagePossible() ) {
						Log.log( Log.LOG_WARNING, "previousPage is not possible" );
						return;
					}
					int coverOffset = outer.currentBookItem.getFullMetaData().coverRecord;
					if ( coverOffset >= 0 ) {
						PageConstructor.PageConstructorLayoutSettings settings = outer.internalNavigator.createLayoutSettings();
						outer.pPreviousPage = outer.pageConstructor.renderCoverPage(coverOffset, settings);

						outer.pPreviousDisplayedPage.setPage( outer.pPreviousPage );
						outer.pPreviousPage.loadPageImages();
						outer.layout.addAnnotationDecoration( outer.pPreviousDisplayedPage );
						return;
					}
				}
				else {
					outer.internalNavigator.initializePreviousPage();
					outer.internalNavigator.doPageLayout( Layout.PREVIOUS_PAGE );
					Log.log(Log.LOG_INFORMATION, "Previous Page prelayouted");
					outer.pPreviousPage.drawPage( null, outer.pWidth, outer.pHeight, outer.bgColor );
				}
			}
		}

		/**
		 * Used for the table pages
		 */
		internal abstract class TableLimiter {
			internal const int MAX_TABLE_SIZE = 5000;

			public abstract bool limitReached( int delta );
		}

		private class BookViewManager_TableLimiterImpl : TableLimiter {
			public override bool limitReached( int delta ) {
				// A table area above 5000 counts as reaching the limit.
				return delta > MAX_TABLE_SIZE;
			}
		}

		private class BookViewManager_UnknownPageLimiter : UnknownPageLimiter {
			/// <summary>
			/// 0 allows no multi-page jumps when searching for an unknown page.
			/// </summary>
			private const int MAX_MULTI_JUMP = 0;

			public int getMaxMultiJump() {
				return MAX_MULTI_JUMP;
			}
		}

		internal interface UnknownPageLimiter {
			int getMaxMultiJump();
		}
	}
}
