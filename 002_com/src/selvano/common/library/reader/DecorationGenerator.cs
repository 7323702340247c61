/*
 * Builds Decoration objects for notes, highlights and search hits from the colours held in a
 * BookViewSettings. getDecoration combines an effects bit set, chosen by decoration type and the
 * two note flags, with the colour for that type and the note icon colours and font. The flags can
 * be changed later through the setters, and they affect only decorations made after the change.
 */
using com.amazon.system.drawing;
using com.selvano.common.library.reader;
using System.Collections.Generic;
namespace com.selvano.common.library.reader
{
    public class DecorationGenerator
    {
        public const int DT_HIGHLIGHT = 2;
        public const int DT_NOTE = 1;
        public const int DT_SEARCH_HIGHLIGHT = 3;
        private bool enableNoteHighlight;
        private bool enableNoteIcon;
        private Font noteFont;
        private BookViewSettings settings;

        public DecorationGenerator (BookViewSettings settings, bool enableNoteHighlight, bool enableNoteIcon, FontFactory fontFactory)
        {
            this.settings = settings;
            this.enableNoteHighlight = enableNoteHighlight;
            this.enableNoteIcon = enableNoteIcon;
            if (fontFactory != null)
            {
                // The note font is the factory's default family at size 10 with all three flags
                // false; without a factory noteFont stays null and is passed on as null.
                noteFont = fontFactory.getFont (fontFactory.getDefaultFamilyName (), 10, false, false, false);
            }
        }

	    internal Decoration getDecoration (int pageObjectsBegin, int pageObjectsEnd, List<FlowElement> pageObjects, int decorationType)
	    {
		    int decorationVisualEffects = getDecorationVisualEffects (decorationType);
		    // The icon colours and font are passed for every type, even when the effects leave out
		    // the icon bit.
		    return new Decoration (pageObjectsBegin, pageObjectsEnd, pageObjects, decorationVisualEffects, getHighlightColor (decorationType), settings.getNoteIconColor (), settings.getNoteIconSelectedColor (), noteFont);
	    }

	    /// <summary>
	    /// Notes get bit 2 when highlighting is on ORed with bit 1 when the icon is on, so both
	    /// give 3 and neither gives 0; every other type, known or not, gets 2.
	    /// </summary>
	    public int getDecorationVisualEffects (int decorationType)
	    {
		    int effects = 0;
		    switch (decorationType)
		    {
		        case DT_NOTE:
		        {
		            if (enableNoteHighlight)
		            {
		                effects = 2;
		            }
		            if (enableNoteIcon)
		            {
		                effects |= 1;
		            }
		            return effects;
		        }
		    }
		    return 2;
	    }

	    /// <summary>
	    /// Any type other than note or search result, including unknown values, falls back to the
	    /// ordinary highlight colour.
	    /// </summary>
	    private int getHighlightColor (int decorationType)
	    {
		    switch (decorationType)
		    {
		        case DT_NOTE:
		            return settings.getNoteColor ();
		        case DT_SEARCH_HIGHLIGHT:
		            return settings.getSearchResultBGColor ();
		        case DT_HIGHLIGHT:
                default:
		            return settings.getHighlightColor ();
		    }
	    }

        public void setEnableNoteHighlight (bool enableNoteHighlight)
        {
            this.enableNoteHighlight = enableNoteHighlight;
        }

        public void setEnableNoteIcon (bool enableNoteIcon)
        {
            this.enableNoteIcon = enableNoteIcon;
        }
    }
}
