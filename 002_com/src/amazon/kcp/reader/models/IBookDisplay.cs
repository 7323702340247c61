/*
 * Holds a book view's presentation settings and drawing. Each color (background, text, highlight,
 * link, note, note icon), the color mode and the font size has a getter and a setter, with colors
 * as ints whose per-mode defaults are in IBookDisplayConstants. setSize sets the viewport, render
 * draws into an extended graphics context offset by a displacement and returns a bool, and a
 * force-refresh event is exposed.
 */
using com.amazon.system.drawing;
using com.amazon.foundation;

namespace com.amazon.kcp.reader.models
{
	public interface IBookDisplay
	{
		int getBackgroundColor();
		
		int getColorMode();
		
		int getFontSize();
		
		IEventProvider getForceRefreshEvent();
		
		int getHighlightColor();
		
		int getLinkColor();
		
		int getNoteColor();
		
		int getNoteIconColor();
		
		int getTextColor();

		bool render(GraphicsExtended graphics, int displacement);

		void setBackgroundColor(int color);

		void setColorMode(int mode);

		void setFontSize(int size);

		void setHighlightColor(int color);

		void setLinkColor(int color);

		void setNoteColor(int color);

		void setNoteIconColor(int color);

		void setSize(int width, int height);

		void setTextColor(int color);
    }
}
