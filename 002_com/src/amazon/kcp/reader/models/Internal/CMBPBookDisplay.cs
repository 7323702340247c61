/*
 * Every colour and the font size are read from the layout's BookViewSettings on each call, so
 * nothing here holds a copy of them except colorMode. Each setter writes one setting and then
 * calls updatePage, which lays the page out again, notifies the navigator's changedEvent and then
 * fires forceRefreshEvent through refresh. setSize follows the same order of notifications but
 * resizes the layout instead of updating it. render turns a relative displacement into one of the
 * layout's page constants and returns whatever drawPage reports.
 */
using com.amazon.foundation;
using com.amazon.foundation.Internal;
using com.amazon.system.drawing;
using com.selvano.common.library.reader;

namespace com.amazon.kcp.reader.models.Internal
{
	/// <summary>
	/// Display of a MOBI book: its colours and font size are the BookViewManager's settings, and
	/// pages are drawn by the BookViewManager's layout. A change of settings lays the page out
	/// again, tells the navigator's listeners that the page changed and asks for a redraw.
	/// </summary>
	public class CMBPBookDisplay : IBookDisplay
	{
		/// <summary>
		/// Its layout's settings are the only store of the display's colours and font size, and its
		/// layout does all laying out and drawing.
		/// </summary>
		private BookViewManager bookViewManager;
		/// <summary>
		/// Only setColorMode changes this, so after a single colour is set (setTextColor, for
		/// example) the mode still reports the last preset chosen.
		/// </summary>
		private int colorMode;
		/// <summary>
		/// Fired last in every change, after the navigator's listeners have been told.
		/// </summary>
		private EventProvider forceRefreshEvent;
		/// <summary>
		/// Its changedEvent is notified after every settings change and every resize, once the
		/// layout has been updated.
		/// </summary>
		private CMBPBookNavigator navigator;

		public CMBPBookDisplay(CMBPBookNavigator navigator, BookViewManager bookViewManager)
		{
			this.navigator = navigator;
			this.bookViewManager = bookViewManager;
			this.forceRefreshEvent = new EventProvider();
			// The view manager starts with black text on white.
			this.colorMode = IBookDisplayConstants.COLOR_MODE_NORMAL;
		}

		/// <summary>
		/// Goes through bookViewManager.layout on each call rather than keeping the settings
		/// object.
		/// </summary>
		private BookViewSettings getSettings()
		{
			return bookViewManager.layout.getSettings();
		}

		public int getBackgroundColor()
		{
			return getSettings().getDefaultBGColor();
		}

		public int getColorMode()
		{
			return colorMode;
		}

		public int getFontSize()
		{
			return getSettings().getDefaultFontSize();
		}

		public IEventProvider getForceRefreshEvent()
		{
			return forceRefreshEvent;
		}

		public int getHighlightColor()
		{
			return getSettings().getHighlightColor();
		}

		public int getLinkColor()
		{
			return getSettings().getDefaultLinkColor();
		}

		public int getNoteColor()
		{
			return getSettings().getNoteColor();
		}

		public int getNoteIconColor()
		{
			return getSettings().getNoteIconColor();
		}

		public int getTextColor()
		{
			return getSettings().getDefaultTextColor();
		}

		/// <summary>
		/// Asks the listeners of getForceRefreshEvent to draw the page again.
		/// </summary>
		public void refresh()
		{
			forceRefreshEvent.notifyListeners();
		}

		/// <summary>
		/// Draws the current page, or the previous or next one for REL_PREV_PAGE and REL_NEXT_PAGE;
		/// false when that page is not laid out.
		/// </summary>
		public bool render(GraphicsExtended graphics, int displacement)
		{
			// Any displacement other than the two relative constants, unknown values included,
			// draws the current page.
			int page = BookViewManager.Layout.CURRENT_PAGE;
			if (displacement == IBookDisplayConstants.REL_PREV_PAGE)
			{
				page = BookViewManager.Layout.PREVIOUS_PAGE;
			}
			else if (displacement == IBookDisplayConstants.REL_NEXT_PAGE)
			{
				page = BookViewManager.Layout.NEXT_PAGE;
			}
			return bookViewManager.layout.drawPage(graphics, page);
		}

		public void setBackgroundColor(int color)
		{
			getSettings().setDefaultBGColor(color);
			updatePage();
		}

		/// <summary>
		/// Sets the colours of COLOR_MODE_NORMAL, COLOR_MODE_NIGHT or COLOR_MODE_SEPIA; other modes
		/// are refused.
		/// </summary>
		public void setColorMode(int mode)
		{
			BookViewSettings settings = getSettings();
			// Each case writes all seven colours, including the selected note-icon colour that
			// this class has no getter or setter for.
			switch (mode)
			{
				case IBookDisplayConstants.COLOR_MODE_NORMAL:
					settings.setDefaultTextColor(IBookDisplayConstants.DEFAULT_COLOR_NORMAL_MODE_TEXT);
					settings.setDefaultBGColor(IBookDisplayConstants.DEFAULT_COLOR_NORMAL_MODE_BACKGROUND);
					settings.setHighlightColor(IBookDisplayConstants.DEFAULT_COLOR_NORMAL_MODE_HIGHLIGHT);
					settings.setDefaultLinkColor(IBookDisplayConstants.DEFAULT_COLOR_NORMAL_MODE_LINK);
					settings.setNoteColor(IBookDisplayConstants.DEFAULT_COLOR_NORMAL_MODE_NOTE);
					settings.setNoteIconColor(IBookDisplayConstants.DEFAULT_COLOR_NORMAL_MODE_NOTE_ICON);
					settings.setNoteIconSelectedColor(IBookDisplayConstants.DEFAULT_COLOR_NORMAL_MODE_NOTE_ICON_SELECTED);
					break;
				case IBookDisplayConstants.COLOR_MODE_NIGHT:
					settings.setDefaultTextColor(IBookDisplayConstants.DEFAULT_COLOR_NIGHT_MODE_TEXT);
					settings.setDefaultBGColor(IBookDisplayConstants.DEFAULT_COLOR_NIGHT_MODE_BACKGROUND);
					settings.setHighlightColor(IBookDisplayConstants.DEFAULT_COLOR_NIGHT_MODE_HIGHLIGHT);
					settings.setDefaultLinkColor(IBookDisplayConstants.DEFAULT_COLOR_NIGHT_MODE_LINK);
					settings.setNoteColor(IBookDisplayConstants.DEFAULT_COLOR_NIGHT_MODE_NOTE);
					settings.setNoteIconColor(IBookDisplayConstants.DEFAULT_COLOR_NIGHT_MODE_NOTE_ICON);
					settings.setNoteIconSelectedColor(IBookDisplayConstants.DEFAULT_COLOR_NIGHT_MODE_NOTE_ICON_SELECTED);
					break;
				case IBookDisplayConstants.COLOR_MODE_SEPIA:
					settings.setDefaultTextColor(IBookDisplayConstants.DEFAULT_COLOR_SEPIA_MODE_TEXT);
					settings.setDefaultBGColor(IBookDisplayConstants.DEFAULT_COLOR_SEPIA_MODE_BACKGROUND);
					settings.setHighlightColor(IBookDisplayConstants.DEFAULT_COLOR_SEPIA_MODE_HIGHLIGHT);
					settings.setDefaultLinkColor(IBookDisplayConstants.DEFAULT_COLOR_SEPIA_MODE_LINK);
					settings.setNoteColor(IBookDisplayConstants.DEFAULT_COLOR_SEPIA_MODE_NOTE);
					settings.setNoteIconColor(IBookDisplayConstants.DEFAULT_COLOR_SEPIA_MODE_NOTE_ICON);
					settings.setNoteIconSelectedColor(IBookDisplayConstants.DEFAULT_COLOR_SEPIA_MODE_NOTE_ICON_SELECTED);
					break;
				default:
					// The throw comes before any setter in this switch runs, so a refused mode
					// leaves the settings, colorMode and the page unchanged.
					throw new com.amazon.foundation.util.Internal.UnsupportedOperationException("This color mode is not supported.");
			}
			// Set only after all seven colours are written, so getColorMode never reports a mode
			// whose colours were not applied.
			colorMode = mode;
			updatePage();
		}

		public void setFontSize(int size)
		{
			getSettings().setDefaultFontSize(size);
			updatePage();
		}

		public void setHighlightColor(int color)
		{
			getSettings().setHighlightColor(color);
			updatePage();
		}

		public void setLinkColor(int color)
		{
			getSettings().setDefaultLinkColor(color);
			updatePage();
		}

		public void setNoteColor(int color)
		{
			getSettings().setNoteColor(color);
			updatePage();
		}

		public void setNoteIconColor(int color)
		{
			getSettings().setNoteIconColor(color);
			updatePage();
		}

		public void setSize(int width, int height)
		{
			// A new size needs a new layout rather than updatePage, but listeners are told in the
			// same order: the navigator first, then the redraw.
			bookViewManager.layout.setSize(width, height);
			navigator.changedEvent.notifyListeners();
			refresh();
		}

		public void setTextColor(int color)
		{
			getSettings().setDefaultTextColor(color);
			updatePage();
		}

		private void updatePage()
		{
			// The layout must be updated first, so that navigator listeners and the redraw both
			// see the page laid out with the new settings.
			bookViewManager.layout.updatePage();
			navigator.changedEvent.notifyListeners();
			refresh();
		}
	}
}
