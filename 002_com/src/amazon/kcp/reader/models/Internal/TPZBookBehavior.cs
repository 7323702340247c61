/*
 * Turns a book into rendered page images and draws them on screen with their overlays.
 * TPZBookBehavior moves a viewer through the book and renders the current, next or previous page
 * into offscreen buffers held by a TPZBookState, and reuses buffers that are handed back to it.
 * Each navigation or setting change clears the cached state, so pages are rendered again.
 * CTPZBookDisplay takes the finished buffers from a BookBackgroundWorker, copies them to the
 * screen, and draws links, highlights, note icons and the current selection over them in the
 * active colour mode. CMBPAnnotation converts an annotation item to the IAnnotation type codes,
 * and CLibraryPage sends library actions to commands and passes on archived item counts.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.kcp.application;
using com.amazon.kcp.application.Internal;
using com.amazon.kcp.application.metrics;
using com.amazon.kcp.application.metrics.Internal;
using com.amazon.kcp.library.Internal.commands;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.reader;
using com.amazon.kcp.reader.Internal.commands;
using com.amazon.system.drawing;
using com.amazon.system.xml;
using com.amazon.topaz;
using com.amazon.topaz.exception;
using com.amazon.topaz.styles;
using com.selvano.common.library.reader;
using com.selvano.common.log;


namespace com.amazon.kcp.reader.models.Internal
{
	/// <summary>
	/// Does the navigation and rendering work for a BookBackgroundWorker. Every public method
	/// except recycleState goes through the viewer, and most of them clear currentState so that
	/// cached pages are not drawn from old layout, colours or size.
	/// </summary>
	internal class TPZBookBehavior : BookBackgroundWorker.BookBehavior
	{
		private readonly TPZBook book;

		/// <summary>
		/// The page cache that later calls change. getState hands this object to the caller and
		/// puts a new state built from it in its place.
		/// </summary>
		private TPZBookState currentState;

		/// <summary>
		/// A pool of offscreen images that are waiting to be reused. It is also the lock object for
		/// every access from render and recycle paths that may run on different threads.
		/// </summary>
		private readonly List recycledOffscreens;

		/// <summary>
		/// Shared by every instance. The first constructor call builds it and later instances reuse
		/// it, so the stylesheet is parsed at most once unless parsing fails.
		/// </summary>
		private static StyleSheet stylesheet;

		private readonly Viewer viewer;

		/// <summary>
		/// Sets up the viewer, the pool and an empty state, and builds the shared stylesheet if it
		/// does not exist yet. The viewer always gets a stylesheet, because a parse failure falls
		/// back to StyleSheet.EMPTY.
		/// </summary>
		public TPZBookBehavior(TPZBook book, SAXParserFactory saxParserFactory)
		{
			this.book = book;
			this.viewer = new Viewer(book);
			this.viewer.setMargins(30, 30);
			this.recycledOffscreens = new CircularArrayList();
			this.currentState = new TPZBookState();
			if (stylesheet == null)
			{
				// The stylesheet is put together in memory as one XML string and parsed with the
				// SAX factory passed in.
				StringBuilder sb = new StringBuilder();
				sb.Append("<stylesheet>");
				sb.Append("<style>");
				sb.Append("<rule attr='min-scale' value='100' />");
				sb.Append("<rule attr='baseline-expand' value='25'/>");
				sb.Append("<rule attr='tracking' value='30' />");
				sb.Append("<rule attr='zoomable' value='true' />");
				sb.Append("</style>");
				sb.Append("<style _tag='link'>");
				sb.Append("<rule attr='display' value='inline' />");
				sb.Append("</style>");
				sb.Append("<style _tag='page'>");
				sb.Append("<rule attr='display' value='block' />");
				sb.Append("<rule attr='layout' value='reflow' />");
				sb.Append("</style>");
				sb.Append("<style _tag='page' _after_type='copyrt' _after_same_type='false'>");
				sb.Append("<rule attr='new-page' value='true'/>");
				sb.Append("</style>");
				sb.Append("<style _tag='page' type='copyrt' _after_same_type='false'>");
				sb.Append("<rule attr='new-page' value='true'/>");
				sb.Append("</style>");
				sb.Append("<style _tag='empty'>");
				sb.Append("<rule attr='new-page' value='true' />");
				sb.Append("</style>");
				sb.Append("<style _tag='region'>");
				sb.Append("<rule attr='display' value='block' />");
				sb.Append("</style>");
				sb.Append("<style type='vertical'>");
				sb.Append("<rule attr='display' value='block' />");
				sb.Append("</style>");
				sb.Append("<style type='suppress'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style type='chapterheading'>");
				sb.Append("<rule attr='new-page' value='true' />");
				sb.Append("<rule attr='zoomable' value='false' />");
				sb.Append("</style>");
				sb.Append("<style _tag='page' type='fflap'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style _tag='page' type='bflap'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style _tag='page' type='fface'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style _tag='page' type='bface'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style _tag='word'>");
				sb.Append("<rule attr='display' value='inline' />");
				sb.Append("</style>");
				sb.Append("<style type='packed'>");
				sb.Append("<rule attr='///pack' value='condense' />");
				sb.Append("</style>");
				sb.Append("<style type='header'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style type='footer'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style _tag='page' type='suppress'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style _tag='page' type='spine'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style type='footnote'>");
				sb.Append("<rule attr='display' value='popup' />");
				sb.Append("</style>");
				sb.Append("<style _tag='extratokens'>");
				sb.Append("<rule attr='display' value='if-relative' />");
				sb.Append("</style>");
				sb.Append("<style _tag='word_semantic' type='LOCATION_INFORMATION'>");
				sb.Append("<rule attr='display' value='none' />");
				sb.Append("</style>");
				sb.Append("<style _tag='_span'>");
				sb.Append("<rule attr='display' value='inline' />");
				sb.Append("</style>");
				sb.Append("<style type='insert'>");
				sb.Append("<rule attr='background' value='220 220 220' />");
				sb.Append("</style>");
				sb.Append("<style type='sidebar'>");
				sb.Append("<rule attr='display' value='iconify' />");
				sb.Append("<rule attr='icon-image' value='insert' />");
				sb.Append("</style>");
				sb.Append("</stylesheet>");
				// Declared outside the try so that the finally block can close it whether or not
				// the build succeeds.
				Stream stream = null;
				try
				{
					MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString()));
					stream = memoryStream;
					StyleSheet.Builder builder = new StyleSheet.Builder(stream, saxParserFactory);
					StyleSheet styleSheet = builder.build();
					TPZBookBehavior.stylesheet = styleSheet;
				}
				catch (StyleSheetParseException)
				{
					// A parse error is logged and does not propagate. The empty stylesheet keeps
					// the viewer usable with default styling.
					Log.log(Log.ERROR, "TOPAZ STYLESHEET: Couldn't parse stylesheet.");
					TPZBookBehavior.stylesheet = StyleSheet.EMPTY;
				}
				finally
				{
					if (stream != null)
					{
						stream.Close();
					}
				}
			}
			this.viewer.setStyleSheet(TPZBookBehavior.stylesheet);
		}

		/// <summary>
		/// Runs an active area's callback against the viewer and returns its string result, or null
		/// if cancelled before starting. Type 1 areas save the current location first, so goBack
		/// can return to where the reader was.
		/// </summary>
		public virtual string executeActiveArea(object o, ICancelRequester cancelRequester)
		{
			string result;
			if (cancelRequester.cancelRequested())
			{
				result = null;
			}
			else
			{
				CTPZPage.STopazActiveArea sTopazActiveArea = (CTPZPage.STopazActiveArea)o;
				if (sTopazActiveArea.type == 1)
				{
					this.viewer.pushLocation();
				}
				// The callback may move the viewer, so the cached pages are dropped before it
				// runs.
				this.currentState.clear();
				result = sTopazActiveArea.callback.run(this.viewer);
			}
			return result;
		}

		/// <summary>
		/// Returns a pooled image that matches the viewer's current width and height, or a new
		/// screen buffer if none matches. Images of the wrong size are disposed while the pool is
		/// searched. For example, after a resize from 600x800 to 800x600 every old buffer is thrown
		/// away, one by one, until the pool is empty.
		/// </summary>
		private BufferedImageExtended getCleanOffscreen()
		{
			int width = this.viewer.getWidth();
			int height = this.viewer.getHeight();
			lock (this.recycledOffscreens)
			{
				while (this.recycledOffscreens.size() > 0)
				{
					// Images are taken from the front of the pool, so each one is either returned
					// or disposed, never left behind.
					BufferedImageExtended bufferedImageExtended = (BufferedImageExtended)this.recycledOffscreens.remove(0);
					if (bufferedImageExtended.getWidth() == width && bufferedImageExtended.getHeight() == height)
					{
						return bufferedImageExtended;
					}
					bufferedImageExtended.dispose();
				}
			}
			return this.viewer.createScreenBuffer();
		}

		public virtual int getCurrentPosition()
		{
			return this.viewer.getStartID();
		}

		/// <summary>
		/// Converts the book's "fontSize" metadata into points. For example, "120" gives 120 /
		/// 10.90909 ≈ 11.0. Missing or non-numeric metadata makes float.Parse throw.
		/// </summary>
		private static float getDefaultFontSizeInPoint(TPZBook book)
		{
			return float.Parse(book.getMetadata("fontSize"), NumberStyles.Number) / TPZBookBehavior.getScaleFactor();
		}

		/// <summary>
		/// Scales the default size by the viewer zoom percentage and rounds to the nearest integer.
		/// With a default of 11.0 and zoom 150: 11.0 × 150 / 100 + 0.5 = 17.0, so the result is 17.
		/// </summary>
		public virtual int getFontSize()
		{
			return (int)(TPZBookBehavior.getDefaultFontSizeInPoint(this.book) * (float)this.viewer.getZoom() / 100f + 0.5f);
		}

		public virtual int getPositionFromLocation(int location)
		{
			return CTPZUserLocation.getPositionFromPeldatraUserLocation(location);
		}

		private static float getScaleFactor()
		{
			return 10.90909f;
		}

		/// <summary>
		/// Updates font size, position and back availability on the live state and returns it. It
		/// then swaps in a new state built from it, so later clear or move calls do not change the
		/// object the caller now holds.
		/// </summary>
		public virtual BookBackgroundWorker.State getState(ICancelRequester cancelRequester)
		{
			TPZBookState state = this.currentState;
			state.fontSize = this.getFontSize();
			state.position = this.getCurrentPosition();
			state.backAvailable = this.isBackAvailable();
			this.currentState = new TPZBookState(state);
			return state;
		}

		/// <summary>
		/// Clears the cache only when the viewer actually went back. A failed goBack leaves the
		/// cached pages valid.
		/// </summary>
		public virtual bool goBack(ICancelRequester cancelRequester)
		{
			bool result;
			if (cancelRequester.cancelRequested())
			{
				result = false;
			}
			else
			{
				bool wentBack = this.viewer.goBack();
				if (wentBack)
				{
					this.currentState.clear();
				}
				result = wentBack;
			}
			return result;
		}

		/// <summary>
		/// With saveLocation true the old location is pushed first, so it can later be reached with
		/// goBack. The return value only tells whether the call was cancelled, not whether the
		/// position exists.
		/// </summary>
		public virtual bool gotoPosition(int position, bool saveLocation, ICancelRequester cancelRequester)
		{
			bool result;
			if (cancelRequester.cancelRequested())
			{
				result = false;
			}
			else
			{
				if (saveLocation)
				{
					this.viewer.pushLocation();
				}
				this.viewer.setStartID(position);
				this.currentState.clear();
				result = true;
			}
			return result;
		}

		public virtual bool gotoStartReadingLocation(bool saveLocation, ICancelRequester cancelRequester)
		{
			bool result;
			if (cancelRequester.cancelRequested())
			{
				result = false;
			}
			else
			{
				if (saveLocation)
				{
					this.viewer.pushLocation();
				}
				this.viewer.goToStartReadingLocation();
				this.currentState.clear();
				result = true;
			}
			return result;
		}

		public virtual bool gotoTOC(bool saveLocation, ICancelRequester cancelRequester)
		{
			bool result;
			if (cancelRequester.cancelRequested())
			{
				result = false;
			}
			else
			{
				if (saveLocation)
				{
					this.viewer.pushLocation();
				}
				this.viewer.goToTableOfContents();
				this.currentState.clear();
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Back is available while the viewer's location stack holds at least one saved location.
		/// </summary>
		public virtual bool isBackAvailable()
		{
			return !this.viewer.isLocationStackEmpty();
		}

		/// <summary>
		/// Line scrolling shifts the page contents, so no cached page can be reused.
		/// </summary>
		public virtual bool nextLine(ICancelRequester cancelRequester)
		{
			this.currentState.clear();
			return this.viewer.nextLine(cancelRequester);
		}

		/// <summary>
		/// The state is told to move its prerendered next page into place before the viewer
		/// advances. This keeps the cached pages, where nextLine would clear them.
		/// </summary>
		public virtual bool nextPage(ICancelRequester cancelRequester)
		{
			this.currentState.MoveToPrerenderedNextPage();
			return this.viewer.nextPage(cancelRequester);
		}

		/// <summary>
		/// Renders the page after the current one without changing the reading position. The
		/// displacement values 2 and -2 are the same codes CTPZBookDisplay.render uses.
		/// </summary>
		public virtual bool preRenderNextPage(ICancelRequester cancelRequester)
		{
			return this.renderWithDisplacement(cancelRequester, 2);
		}

		public virtual bool preRenderPreviousPage(ICancelRequester cancelRequester)
		{
			return this.renderWithDisplacement(cancelRequester, -2);
		}

		public virtual bool prevLine(ICancelRequester cancelRequester)
		{
			this.currentState.clear();
			return this.viewer.prevLine(cancelRequester);
		}

		/// <summary>
		/// Mirrors nextPage: the cached previous page is moved into place before the viewer steps
		/// back.
		/// </summary>
		public virtual bool prevPage(ICancelRequester cancelRequester)
		{
			this.currentState.moveToPrerenderedPrevPage();
			return this.viewer.prevPage(cancelRequester);
		}

		/// <summary>
		/// Takes back the offscreens of a state that is no longer needed. Each one is painted over
		/// with the current background before it joins the pool, so getCleanOffscreen can return it
		/// without clearing it again.
		/// </summary>
		public virtual void recycleState(BookBackgroundWorker.State toRecycle)
		{
			TPZBookState state = (TPZBookState)toRecycle;
			List offscreensToRecycle = state.GetOffscreensToRecycle();
			for (int i = 0; i < offscreensToRecycle.size(); i++)
			{
				BufferedImageExtended bufferedImageExtended = (BufferedImageExtended)offscreensToRecycle.get(i);
				if (bufferedImageExtended != null)
				{
					GraphicsExtended graphicsExtended = bufferedImageExtended.createGraphics();
					graphicsExtended.setARGBColor(this.viewer.getTextColor().color);
					graphicsExtended.setBackground(this.viewer.getBackgroundColor().color);
					graphicsExtended.clearRect(0, 0, bufferedImageExtended.getWidth(), bufferedImageExtended.getHeight());
				}
				bool lockAcquired = false;
				List lockObject = null;
				try
				{
					// Uses the same pool lock as getCleanOffscreen and renderWithDisplacement,
					// taken explicitly so that it is released in finally even if onRecycled
					// throws.
					Monitor.Enter(lockObject = (this.recycledOffscreens), ref lockAcquired);
					this.recycledOffscreens.add(bufferedImageExtended);
					bufferedImageExtended.onRecycled();
				}
				finally
				{
					if (lockAcquired)
					{
						Monitor.Exit(lockObject);
					}
				}
			}
		}

		/// <summary>
		/// Drops the viewer's cache and the cached pages, so that the next render starts from
		/// nothing.
		/// </summary>
		public virtual bool refresh(ICancelRequester cancelRequester)
		{
			bool result;
			if (cancelRequester.cancelRequested())
			{
				result = false;
			}
			else
			{
				this.viewer.clearCache();
				this.currentState.clear();
				result = true;
			}
			return result;
		}

		public virtual bool render(ICancelRequester cancelRequester)
		{
			return this.renderWithDisplacement(cancelRequester, 0);
		}

		/// <summary>
		/// Renders one page into its offscreen. Displacement 0 means the current page, 2 the next
		/// page and -2 the previous page; any other value asserts and returns false. A viewer with
		/// no area returns true without drawing anything. The result is false when cancelled, when
		/// the viewer cannot move, or when the render fails.
		/// </summary>
		private bool renderWithDisplacement(ICancelRequester cancelRequester, int displacement)
		{
			bool result;
			if (cancelRequester.cancelRequested())
			{
				result = false;
			}
			else if (this.viewer.getWidth() <= 0 || this.viewer.getHeight() <= 0)
			{
				result = true;
			}
			else
			{
				CTPZPage page = null;
				// Saved so that prerendering a neighbour can move the viewer to that page and then
				// restore the reading position.
				int startID = this.viewer.getStartID();
				if (displacement == 0)
				{
					page = this.currentState.getCurrentPage();
				}
				else if (displacement != -2)
				{
					if (displacement != 2)
					{
						Log.logAssert(false, "Forgot to add a new displacement in TPZBookBehavior::renderWithDisplacement!");
						result = false;
						return result;
					}
					// Steps the viewer forward to lay out the next page. If it cannot step
					// forward, no page is chosen and the method returns false.
					if (this.viewer.nextPage(cancelRequester))
					{
						page = this.currentState.getNextPage();
					}
				}
				else if (this.viewer.prevPage(cancelRequester))
				{
					page = this.currentState.getPreviousPage();
				}
				if (page != null)
				{
					bool pageRenderSuccess = false;
					// Validity is recorded, the page is marked invalid while it is being worked
					// on, and validity is restored only if it was valid before. A page that was
					// invalid before stays invalid after this render.
					bool isValid = page.isValid();
					page.invalidate();
					// A page that already has an offscreen is not drawn again and counts as a
					// success. Only its line positions are refreshed below.
					if (page.offscreen == null)
					{
						page.offscreen = this.getCleanOffscreen();
						GraphicsExtended graphicsExtended = page.offscreen.createGraphics();
						graphicsExtended.setARGBColor(this.viewer.getTextColor().color);
						graphicsExtended.setBackground(this.viewer.getBackgroundColor().color);
						pageRenderSuccess = this.viewer.render(graphicsExtended, cancelRequester);
						// On failure the half-drawn buffer goes back to the pool and the page is
						// left without an offscreen, so the display will not show it.
						if (!pageRenderSuccess)
						{
							lock (this.recycledOffscreens)
							{
								this.recycledOffscreens.add(page.offscreen);
								page.offscreen.onRecycled();
							}
							page.offscreen = null;
						}
					}
					else
					{
						pageRenderSuccess = true;
					}
					// Line positions are read with a new canceler rather than the caller's, so
					// they are taken even if the caller cancels after the render.
					List lines = this.viewer.getLines(new SimpleCanceler());
					page.updatePositions(lines, 8, 30);
					if (displacement == 2 || displacement == -2)
					{
						// Returns the viewer to the reading position saved above, so prerendering
						// leaves the visible page where it was.
						this.viewer.setStartID(startID);
					}
					if (isValid)
					{
						page.validate();
					}
					result = pageRenderSuccess;
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns false, and keeps the cache, when cancelled or when both colours are equal to the
		/// viewer's current ones. Otherwise it applies the colours and drops the cached pages.
		/// </summary>
		public virtual bool setColors(Color textColor, Color backgroundColor, ICancelRequester cancelRequester)
		{
			bool result;
			if (cancelRequester.cancelRequested() || (textColor.Equals(this.viewer.getTextColor()) && backgroundColor.Equals(this.viewer.getBackgroundColor())))
			{
				result = false;
			}
			else
			{
				this.viewer.setColors(textColor, backgroundColor);
				this.currentState.clear();
				result = true;
			}
			return result;
		}

		public virtual bool setFontSize(int newSize, ICancelRequester cancelRequester)
		{
			bool result;
			if (cancelRequester.cancelRequested())
			{
				result = false;
			}
			else
			{
				// Turns the requested point size into a zoom percentage, truncated. With a default
				// of 11.0, a request for 22 gives (int)(100 × 22 / 11.0) = 200.
				int zoom = (int)(100f * (float)newSize / TPZBookBehavior.getDefaultFontSizeInPoint(this.book));
				if (this.viewer.getZoom() != zoom)
				{
					// Zoom errors are only logged. The cache is still cleared and true is
					// returned, so the caller cannot tell that the size did not change.
					try
					{
						this.viewer.setZoom(zoom);
					}
					catch (TopazException ex)
					{
						Log.log(Log.ERROR, "Topaz error setting font size", ex);
					}
					catch (IOException ioException)
					{
						Log.log(Log.ERROR, "IO error while setting font size", ioException);
					}
				}
				this.currentState.clear();
				result = true;
			}
			return result;
		}

		/// <summary>
		/// The new size is passed straight to the viewer. Buffers of the old size are discarded
		/// later by getCleanOffscreen.
		/// </summary>
		public virtual bool setSize(int newWidth, int newHeight, ICancelRequester cancelRequester)
		{
			bool result;
			if (cancelRequester.cancelRequested())
			{
				result = false;
			}
			else
			{
				this.viewer.resize(newWidth, newHeight);
				this.currentState.clear();
				result = true;
			}
			return result;
		}
	}
	/// <summary>
	/// Draws the worker's rendered pages on a graphics target and paints links, highlights, notes
	/// and selection over them. It also keeps the colour palette for the active colour mode.
	/// setBookWorker must be called before any method that uses the worker: getFontSize, render,
	/// setSize, setFontSize, the update methods, and setColorMode once a mode is set.
	/// </summary>
	public class CTPZBookDisplay : IBookDisplay
	{
		/// <summary>
		/// The smallest size of a note icon, in both width and height. getNoteIconSize always
		/// returns this value.
		/// </summary>
		private const int NOTE_ICON_MIN_SIZE = 15;

		private CTPZBookAnnotationsManager annotationsManager;

		/// <summary>
		/// Colours are stored as packed ints and passed to the worker as Color objects when a
		/// worker is attached.
		/// </summary>
		private int backgroundColor;

		private int blendedColor;

		private int currentColorMode;

		private bool enableNoteHighlight;

		private bool enableNoteIcon;

		private EventProvider forceRefresh;

		private int height;

		private int highlightColor;

		/// <summary>
		/// The background with each RGB channel inverted. setBackgroundColor recomputes it whenever
		/// the background changes.
		/// </summary>
		private int invertedColor;

		private int linkColor;

		private CTPZBookNavigator navigator;

		private int noteColor;

		private int noteIconColor;

		private int noteIconHeight;

		private int noteIconSelectedColor;

		private int noteIconWidth;

		private bool renderBlended;

		private readonly ICallback renderFinishedCallback;

		private bool renderInverted;

		private int textColor;

		private ArrayList tpzAnnotations;

		private int width;

		private BookBackgroundWorker worker;

		/// <summary>
		/// currentColorMode starts at -1 so that the first setColorMode(0) skips worker.refresh,
		/// because no worker is attached yet.
		/// </summary>
		public CTPZBookDisplay(CTPZBookNavigator navigator, CTPZBookAnnotationsManager bookAnnotationsManager, ImageFactoryExtended imageFactory, SAXParserFactory saxFactory)
		{
			this.width = 0;
			this.height = 0;
			this.noteIconWidth = 0;
			this.noteIconHeight = 0;
			this.enableNoteHighlight = false;
			this.enableNoteIcon = true;
			this.currentColorMode = -1;
			this.setColorMode(0);
			this.navigator = navigator;
			this.annotationsManager = bookAnnotationsManager;
			this.forceRefresh = new EventProvider();
			// Once a page is rendered, its links and annotations are laid over its lines, so they can
			// be selected whether or not the page is drawn.
			this.renderFinishedCallback = new GenericCallback(new EventProviderCallback(delegate()
			{
				this.updateCurrentPageAnnotations();
				this.notifyRefreshListeners();
			}));
		}

		/// <summary>
		/// Highlights are drawn before notes, so note marks and icons land on top of highlighted
		/// text.
		/// </summary>
		private void drawAnnotations(CTPZPage page, GraphicsExtended graphics)
		{
			this.drawHighlights(page, graphics);
			this.drawNotes(page, graphics);
		}

		/// <summary>
		/// Each highlight can cover several rectangles, for example one for each line it spans, and
		/// each rectangle is colour-blitted separately.
		/// </summary>
		private void drawHighlights(CTPZPage page, GraphicsExtended graphics)
		{
			ArrayList allHighlightAreaPositions = page.getAllHighlightAreaPositions();
			if (allHighlightAreaPositions != null && allHighlightAreaPositions.size() > 0)
			{
				int color = this.getHighlightColor();
				for (int i = 0; i < allHighlightAreaPositions.size(); i++)
				{
					CTPZPage.STopazAnnotationVisualData sTopazAnnotationVisualData = (CTPZPage.STopazAnnotationVisualData)allHighlightAreaPositions.get(i);
					for (int j = 0; j < sTopazAnnotationVisualData.rectangles.size(); j++)
					{
						graphics.colorBlit((Rectangle)sTopazAnnotationVisualData.rectangles.get(j), color, 2);
					}
				}
			}
		}

		/// <summary>
		/// Only link rectangles are blitted here. The false argument is passed through to the page
		/// as is.
		/// </summary>
		private void drawLinks(CTPZPage page, GraphicsExtended graphics)
		{
			ArrayList allActiveAreaPositions = page.getAllActiveAreaPositions(false);
			int color = this.getLinkColor();
			for (int i = 0; i < allActiveAreaPositions.size(); i++)
			{
				graphics.colorBlit((Rectangle)allActiveAreaPositions.get(i), color, 0);
			}
		}

		/// <summary>
		/// Note highlighting is off by default, so usually only the icon is drawn. When the icon is
		/// enabled, positions must hold at least one rectangle, because the icon is attached to the
		/// last one, that is, the end of the note's text.
		/// </summary>
		private void drawNote(GraphicsExtended graphics, List positions, bool invert, int displayNumber)
		{
			if (this.enableNoteHighlight)
			{
				int color = this.getNoteColor();
				for (int i = 0; i < positions.size(); i++)
				{
					Rectangle rectangle = (Rectangle)positions.get(i);
					if (!invert)
					{
						graphics.colorBlit(rectangle, color, 2);
					}
					else
					{
						// A selected note is shown inverted instead of tinted.
						graphics.invert(rectangle.x, rectangle.y, rectangle.width, rectangle.height);
					}
				}
			}
			if (this.enableNoteIcon)
			{
				Rectangle lastRectangle = (Rectangle)positions.get(positions.size() - 1);
				this.drawNoteIcon(graphics, lastRectangle, invert, displayNumber);
			}
		}

		/// <summary>
		/// Draws the note's number in a small box at the right end of the rectangle. Nothing is
		/// drawn if the graphics target has no font.
		/// </summary>
		private void drawNoteIcon(GraphicsExtended graphics, Rectangle rectangle, bool invert, int displayNumber)
		{
			Font font = graphics.getFont();
			int color = graphics.getColor();
			if (font != null)
			{
				Font iconFont = font.derive(this.getNoteIconSize());
				graphics.setFont(iconFont);
				string value = Convert.ToString(displayNumber);
				int textWidth = iconFont.charsWidth(value.ToCharArray(), 0, value.Length);
				// The box is one pixel wider than the text and at least 15 wide. The text "3"
				// measuring 7 gives 8, which is raised to 15. The text "128" measuring 20 gives
				// 21.
				int iconWidth = textWidth + 1;
				if (iconWidth < this.getNoteIconSize())
				{
					iconWidth = this.getNoteIconSize();
				}
				int iconX = rectangle.x + rectangle.width;
				// Keeps the box inside the display. With a display 320 wide, a rectangle ending at
				// 310 and a box 15 wide, 310 + 15 = 325 exceeds 320, so the box moves to 305.
				if (iconX + iconWidth > this.width)
				{
					iconX = this.width - iconWidth;
				}
				if (graphics.needsRendering())
				{
					graphics.setColor(invert ? this.getNoteIconSelectedColor() : this.getNoteIconColor());
					graphics.fillRect(iconX, rectangle.y, iconWidth, this.getNoteIconSize());
					graphics.setColor(invert ? 16777215 : 0);
					// The text is centred in the box. With a box 15 wide and text 7 wide it starts
					// 4 pixels in.
					graphics.drawText(value.ToCharArray(), 0, value.Length, iconX + (iconWidth - textWidth) / 2, rectangle.y - 5, iconWidth);
				}
				// The caller's font and colour are restored, so drawing an icon does not change
				// how later text is drawn.
				graphics.setFont(font);
				graphics.setColor(color);
			}
		}

		private void drawNotes(CTPZPage page, GraphicsExtended graphics)
		{
			ArrayList allNotesAreaPositions = page.getAllNotesAreaPositions();
			if (allNotesAreaPositions != null && allNotesAreaPositions.size() > 0)
			{
				for (int i = 0; i < allNotesAreaPositions.size(); i++)
				{
					CTPZPage.STopazAnnotationVisualData sTopazAnnotationVisualData = (CTPZPage.STopazAnnotationVisualData)allNotesAreaPositions.get(i);
					// Notes are numbered from 1 on screen, from typeIndex + 1.
					this.drawNote(graphics, sTopazAnnotationVisualData.rectangles, false, sTopazAnnotationVisualData.typeIndex + 1);
				}
			}
		}

		/// <summary>
		/// Selection is drawn only on the current page. A selected active area is inverted; a
		/// selected note is redrawn with its inverted style. Any other selection type draws
		/// nothing.
		/// </summary>
		private void drawSelection(GraphicsExtended graphics)
		{
			CTPZObjectSelector.SelectedPositions selectedPositions = this.navigator.objectSelector.getSelectedPositions();
			int selectionType = selectedPositions.selectionType;
			if (selectionType == CTPZObjectSelector.SELECTION_TYPE_ACTIVE_AREA)
			{
				for (int i = 0; i < selectedPositions.list.size(); i++)
				{
					Rectangle rectangle = (Rectangle)selectedPositions.list.get(i);
					graphics.invert(rectangle.x, rectangle.y, rectangle.width, rectangle.height);
				}
				return;
			}
			if (selectionType == CTPZObjectSelector.SELECTION_TYPE_NOTE)
			{
				this.drawNote(graphics, selectedPositions.list, true, selectedPositions.typeIndex + 1);
			}
		}

		/// <summary>
		/// Returns null for a negative or too-large index and for a null or empty list. Otherwise
		/// it returns the annotation at that index.
		/// </summary>
		public IAnnotation getAnnotation(int annotationIdx)
		{
			IAnnotation result = null;
			IAnnotation[] annotationsList = this.annotationsManager.getAnnotationsList();
			if (annotationIdx >= 0 && annotationsList != null && annotationsList.Length > 0 && annotationIdx < annotationsList.Length)
			{
				result = annotationsList[annotationIdx];
			}
			return result;
		}

		public int getBackgroundColor()
		{
			return this.backgroundColor;
		}

		public int getBlendedColor()
		{
			return this.blendedColor;
		}

		public int getColorMode()
		{
			return this.currentColorMode;
		}

		public int getFontSize()
		{
			return this.worker.getFontSize();
		}

		public IEventProvider getForceRefreshEvent()
		{
			return this.forceRefresh;
		}

		public int getHighlightColor()
		{
			return this.highlightColor;
		}

		public int getInvertedColor()
		{
			return this.invertedColor;
		}

		public int getLinkColor()
		{
			return this.linkColor;
		}

		public int getNoteColor()
		{
			return this.noteColor;
		}

		public int getNoteIconColor()
		{
			return this.noteIconColor;
		}

		public int getNoteIconHeight()
		{
			return this.noteIconHeight;
		}

		public int getNoteIconSelectedColor()
		{
			return this.noteIconSelectedColor;
		}

		private int getNoteIconSize()
		{
			return NOTE_ICON_MIN_SIZE;
		}

		public int getNoteIconWidth()
		{
			return this.noteIconWidth;
		}

		public int getTextColor()
		{
			return this.textColor;
		}

		public ArrayList getTpzAnnotations()
		{
			return this.tpzAnnotations;
		}

		public bool isRenderBlended()
		{
			return this.renderBlended;
		}

		public bool isRenderInverted()
		{
			return this.renderInverted;
		}

		private void notifyRefreshListeners()
		{
			this.forceRefresh.notifyListeners();
		}

		/// <summary>
		/// Skipped until setSize has given the display a non-zero size, so that listeners are not
		/// asked to repaint with no area.
		/// </summary>
		public void refreshOverlay()
		{
			if (this.width != 0 && this.height != 0)
			{
				this.notifyRefreshListeners();
			}
		}

		/// <summary>
		/// Copies the cached page for displacement 0, 2 or -2 onto the graphics target and draws
		/// its overlays. It returns false, and only clears the area, when the page is missing,
		/// invalid or has no offscreen, or for any other displacement.
		/// </summary>
		public bool render(GraphicsExtended graphics, int displacement)
		{
			CTPZPage page = null;
			if (displacement == 0)
			{
				page = ((TPZBookState)this.worker.getState()).getCurrentPage();
			}
			else if (displacement == 2)
			{
				page = ((TPZBookState)this.worker.getState()).getNextPage();
			}
			else if (displacement == -2)
			{
				page = ((TPZBookState)this.worker.getState()).getPreviousPage();
			}
			bool result;
			if (page != null && page.isValid() && page.offscreen != null)
			{
				// The margins around the page take the background colour.
				graphics.setBackground(this.getBackgroundColor());
				graphics.clearRect(0, 0, this.width, this.height);
				// The offscreen covers only the page area inside the worker's margins, so it is
				// shifted by them.
				AffineTransform affineTransform = page.offscreen.createAffineTransform();
				affineTransform.translate(this.worker.getMarginX(), this.worker.getMarginY());
				graphics.drawImage(page.offscreen, affineTransform);
				// Decorations are recomputed from the current annotations on every draw, so
				// changes to annotations show without rendering the page again.
				page.computeDecorations(this.annotationsManager.getTpzAnnotations());
				this.drawLinks(page, graphics);
				this.drawAnnotations(page, graphics);
				if (displacement == 0)
				{
					this.drawSelection(graphics);
				}
				result = true;
			}
			else
			{
				// The background is only painted when a size is known. Before setSize it returns
				// false without touching graphics.
				if (this.width > 0 && this.height > 0)
				{
					graphics.setBackground(this.getBackgroundColor());
					graphics.clearRect(0, 0, this.width, this.height);
				}
				result = false;
			}
			return result;
		}

		public void setBackgroundColor(int color)
		{
			this.backgroundColor = color;
			if (this.worker != null)
			{
				this.worker.setColors(new Color(this.textColor), new Color(this.backgroundColor));
			}
			Color background = new Color(color);
			// Each channel is subtracted from 255. For example, a background of (200, 180, 120)
			// gives (55, 75, 135).
			Color inverted = new Color(255 - background.getRed(), 255 - background.getGreen(), 255 - background.getBlue());
			// The mask keeps only the low 24 bits of the packed value.
			this.invertedColor = (inverted.getRGB() & 16777215);
		}

		/// <summary>
		/// Attaches the worker, subscribes to its current-page-rendered event, and pushes the
		/// current colours to it. Replacing a worker does not unregister the callback from the
		/// previous one.
		/// </summary>
		public void setBookWorker(BookBackgroundWorker worker)
		{
			this.worker = worker;
			this.worker.getCurrentPageRenderedEvent().register(this.renderFinishedCallback);
			this.worker.setColors(new Color(this.textColor), new Color(this.backgroundColor));
		}

		/// <summary>
		/// Does nothing if the mode is unchanged. Each change after the first asks the worker to
		/// refresh, then sets the whole palette for modes 0, 1 or 2. Any other mode throws.
		/// blendedColor is only set by mode 1 and keeps its previous value in the other modes.
		/// </summary>
		public void setColorMode(int mode)
		{
			if (this.currentColorMode != mode)
			{
				if (this.currentColorMode != -1)
				{
					this.worker.refresh();
				}
				this.currentColorMode = mode;
				switch (mode)
				{
				case 0:
					this.setTextColor(-16777216);
					this.setBackgroundColor(-1);
					this.setHighlightColor(-101);
					this.setLinkColor(-16755286);
					this.setNoteColor(-3092272);
					this.setNoteIconColor(-8278033);
					this.setNoteIconSelectedColor(-15312722);
					this.renderInverted = false;
					this.renderBlended = false;
					break;
				case 1:
					this.setTextColor(-6245706);
					this.setBackgroundColor(-16777216);
					this.setHighlightColor(-16764007);
					this.setLinkColor(-7356183);
					this.setNoteColor(-10526881);
					this.setNoteIconColor(-8278033);
					this.setNoteIconSelectedColor(-15312722);
					this.renderInverted = true;
					this.renderBlended = true;
					this.blendedColor = -6245706;
					break;
				case 2:
					this.setTextColor(-10333626);
					this.setBackgroundColor(-1451846);
					this.setHighlightColor(-101);
					this.setLinkColor(-16755286);
					this.setNoteColor(-923175);
					this.setNoteIconColor(-8278033);
					this.setNoteIconSelectedColor(-15312722);
					this.renderInverted = true;
					this.renderBlended = false;
					break;
				default:
					throw new UnsupportedOperationException("This color mode is not supported.");
				}
			}
		}

		public void setFontSize(int newFontSizeInPoint)
		{
			this.worker.setFontSize(newFontSizeInPoint);
		}

		public void setHighlightColor(int color)
		{
			this.highlightColor = color;
		}

		public void setLinkColor(int color)
		{
			this.linkColor = color;
		}

		public void setNoteColor(int color)
		{
			this.noteColor = color;
		}

		public void setNoteIconColor(int color)
		{
			this.noteIconColor = color;
		}

		public void setNoteIconSelectedColor(int color)
		{
			this.noteIconSelectedColor = color;
		}

		/// <summary>
		/// The three cached pages of the state before the size is pushed to the worker are
		/// invalidated, so none of them is drawn at the old size.
		/// </summary>
		public void setSize(int width, int height)
		{
			// Works only on a real size change. The state is read before the worker resizes, so
			// the pages invalidated below are the ones cached at the old size.
			if (width != this.width || height != this.height)
			{
				this.width = width;
				this.height = height;
				TPZBookState state = (TPZBookState)this.worker.getState();
				this.worker.setSize(width, height);
				state.getCurrentPage().invalidate();
				state.getNextPage().invalidate();
				state.getPreviousPage().invalidate();
			}
		}

		public void setTextColor(int color)
		{
			this.textColor = color;
			if (this.worker != null)
			{
				this.worker.setColors(new Color(this.textColor), new Color(this.backgroundColor));
			}
		}

		/// <summary>
		/// Draws a single kind of annotation straight into the current page's offscreen: type 2 for
		/// highlights, type 1 for notes; other types are only logged. The current page must have an
		/// offscreen. Listeners are notified in every case.
		/// </summary>
		public void updateCurrentPageAnnotation(int annotationType)
		{
			CTPZPage currentPage = ((TPZBookState)this.worker.getState()).getCurrentPage();
			if (annotationType == 2)
			{
				currentPage.computeDecorations(this.annotationsManager.getTpzAnnotations());
				this.drawHighlights(currentPage, currentPage.offscreen.createGraphics());
			}
			else if (annotationType == 1)
			{
				currentPage.computeDecorations(this.annotationsManager.getTpzAnnotations());
				this.drawNotes(currentPage, currentPage.offscreen.createGraphics());
			}
			else
			{
				Log.log(Log.ERROR, "Notified unsupported annotation type");
			}
			this.notifyRefreshListeners();
		}

		/// <summary>
		/// Recomputes the current page's decorations and returns the page's result. The
		/// render-finished callback calls this before it notifies listeners.
		/// </summary>
		public bool updateCurrentPageAnnotations()
		{
			return ((TPZBookState)this.worker.getState()).getCurrentPage().computeDecorations(this.annotationsManager.getTpzAnnotations());
		}
	}
	/// <summary>
	/// Presents an AnnotationItem as an IAnnotation and lets the reader jump to it through the
	/// navigator.
	/// </summary>
	public class CMBPAnnotation : IAnnotation, IGoto
	{
		private AnnotationItem pAnnotation;

		private CMBPBookNavigator pNavigator;

		public CMBPAnnotation(CMBPBookNavigator navigator, AnnotationItem annotation)
		{
			this.pNavigator = navigator;
			this.pAnnotation = annotation;
		}

		public virtual string getBookText()
		{
			return this.pAnnotation.getTitle();
		}

		/// <summary>
		/// Maps the item's type code to the IAnnotation code: 2 becomes 1, 4 becomes 2, and 3 or
		/// any other value becomes 0.
		/// </summary>
		public virtual int getType()
		{
			int result;
			switch (this.pAnnotation.getType())
			{
			case 2:
				result = 1;
				break;
			case 3:
			default:
				result = 0;
				break;
			case 4:
				result = 2;
				break;
			}
			return result;
		}

		public virtual int getUserLocation()
		{
			// The item's position is converted into the user location scheme, so it can be
			// compared with locations from the other book formats.
			return CMBPUserLocation.getPeldatraUserLocationFromPosition(this.pAnnotation.getPosition());
		}

		/// <summary>
		/// Returns the same title as getBookText.
		/// </summary>
		public virtual string getUserText()
		{
			return this.pAnnotation.getTitle();
		}

		public virtual void gotoLocation()
		{
			this.pNavigator.openAnnotation(this.pAnnotation);
		}
	}
}
namespace com.amazon.kcp.library.pages.Internal
{
	/// <summary>
	/// The library screen model. It hands opening, deleting and downloading books to commands and
	/// models, and passes on changes to the archived item count.
	/// </summary>
	public class CLibraryPage : CBasePage, ILibraryPage, IBasePage
	{
		private CArchivedItemsLibrary archivedItems;

		private IIntCallback archivedItemsCountCallback;

		private IntEventProvider archivedItemsCountEvent;

		private AuthenticationManager authenticationManager;

		private IDownloadManager downloadManager;

		private CLibrary library;

		private ILibraryController libraryController;

		private IReaderController readerController;

		private ILoginUIFactory registrationFactory;

		public CLibraryPage(IKindleApplicationController applicationController, CLibrary library, CArchivedItemsLibrary archivedItems, IReaderController readerController, ILibraryController libraryController) : base(applicationController)
		{
			// Created before the callback below is registered, so an early count event always has
			// a provider to forward to.
			this.archivedItemsCountEvent = new IntEventProvider();
			this.library = library;
			this.archivedItems = archivedItems;
			this.readerController = readerController;
			this.registrationFactory = applicationController;
			this.authenticationManager = applicationController.getAuthenticationManager();
			this.libraryController = libraryController;
			this.downloadManager = applicationController.getDownloadManager();
			// Each count from the archived items library is passed on unchanged to listeners of
			// this page's own event.
			this.archivedItemsCountCallback = new IntCallback(new EventProviderCallback<int>(delegate(int value)
			{
				this.archivedItemsCountEvent.notifyListeners(value);
			}));
			archivedItems.getArchivedItemsCountEvent().register(this.archivedItemsCountCallback);
		}

		public bool deleteBook(ILocalBookItem book)
		{
			return this.library.deleteBook(book);
		}

		public IntEventProvider getArchivedItemsCountChangeEvent()
		{
			return this.archivedItemsCountEvent;
		}

		public CLibrary getModel()
		{
			return this.library;
		}

		/// <summary>
		/// Each call builds and runs a new command with the page's current collaborators.
		/// </summary>
		public void gotoArchivedItems()
		{
			new CGetArchivedItemsCommand(this.registrationFactory, this.authenticationManager, this.libraryController, this.downloadManager, this.archivedItems).execute();
		}

		public void openBook(ILocalBookItem bookItem)
		{
			COpenReaderCommand cOpenReaderCommand = new COpenReaderCommand(this.readerController, bookItem);
			cOpenReaderCommand.execute();
			// A failed open is reported as an error metric and shown to the user as an alert. The
			// command's error itself is not passed on.
			if (cOpenReaderCommand.hasError())
			{
				MetricsManager.getInstance().reportMetric("CLibraryPage", "OpenBookFailed", MetricType.ERROR);
				this.applicationController.showAlert("OpenBookError", "");
			}
		}

		public void retryDownload(IDownloadBookItem book)
		{
			// The item must also implement IListableBook, or the cast throws.
			CArchivedItemsPage.downloadBook(this.applicationController, (IListableBook)book);
		}
	}
}
