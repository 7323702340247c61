/*
 * Holds a reader's display defaults (font, margins, spacing, colours, justification, link and bold
 * flags) and saves or loads part of them as one length-prefixed binary record. write emits a byte
 * count, the font name's char count, the name as two bytes per char, then fixed-size fields; read
 * takes the whole block into memory, checks its size against the name length, and assigns the
 * fields in the same order. Highlight, note and note-icon colours and cell padding are not in the
 * record, so read leaves them unchanged.
 */
using com.selvano.common.library.reader;
using com.selvano.common.library.reader.book;
using com.amazon.winphone.util;
using System.IO;

namespace com.selvano.common.library.reader
{
    public class BookViewSettings
    {
        /// <summary>
        /// The initial values here apply until read or a setter replaces them; alwaysBold,
        /// defaultFontName and defaultTextColor start at false, null and 0.
        /// </summary>
        private bool alwaysBold;
        private int defaultBGColor = 16777215;
        private int defaultCellPadding = 4;
        private string defaultFontName;
        private int defaultFontSize = 8;
        private int defaultLineSpacing = 1;
        private int defaultLinkColor = 255;
        private int defaultTextColor;
        private int defaultXMargin = 8;
        private int defaultYMargin = 4;
        private bool fullJustification = true;
        private int highlightColor = 16776960;
        private bool linkUnderlined = true;
        private int noteColor = 8947848;
        private int noteIconColor = 8499183;
        private int noteIconSelectedColor = 1464494;
        private int searchResultBGColor = 16776960;

        public bool areLinkUnderlined ()
        {
            return linkUnderlined;
        }

        public int getDefaultBGColor ()
        {
            return defaultBGColor;
        }

        /// <summary>
        /// Cell padding is visible only inside the assembly and is never saved or loaded.
        /// </summary>
        internal int getDefaultCellPadding ()
        {
            return defaultCellPadding;
        }

        public string getDefaultFontName ()
        {
            return defaultFontName;
        }

        public int getDefaultFontSize ()
        {
            return defaultFontSize;
        }

        public int getDefaultLineSpacing ()
        {
            return defaultLineSpacing;
        }

        public int getDefaultLinkColor ()
        {
            return defaultLinkColor;
        }

        public int getDefaultTextColor ()
        {
            return defaultTextColor;
        }

        public int getDefaultXMargin ()
        {
            return defaultXMargin;
        }

        public int getDefaultYMargin ()
        {
            return defaultYMargin;
        }

        public int getHighlightColor ()
        {
            return highlightColor;
        }

        public int getNoteColor ()
        {
            return noteColor;
        }

        public int getNoteIconColor ()
        {
            return noteIconColor;
        }

        public int getNoteIconSelectedColor ()
        {
            return noteIconSelectedColor;
        }

        public int getSearchResultBGColor ()
        {
            return searchResultBGColor;
        }

        public bool isDefaultJustified ()
        {
            return fullJustification;
        }

        public bool isFontAlwaysBold ()
        {
            return alwaysBold;
        }

        public void read (DataInputStream data)
        {
            // The leading int is the byte length of everything after it; the block is read whole
            // before any field is parsed.
            int blockLength = data.readInt ();
            sbyte[] buffer = new sbyte[blockLength];
            data.readFully (buffer);
            ByteDataInputStream stream = new ByteDataInputStream (buffer, true);
            int nameLength = stream.readInt ();
            // The 39 fixed bytes are the name-length int (4), seven ints for size, margins,
            // spacing and three colours (28), three booleans (3) and the search colour int (4);
            // e.g. a 5-char name needs 39 + 10 = 49.
            if (blockLength != (nameLength << 1) + 39)
            {
                throw new IOException ("Wrong settings format");
            }
            // nameLength*2 is the name size in bytes; the read order below must match write exactly.
            defaultFontName = stream.readStringUTF16BE (nameLength*2);
            defaultFontSize = stream.readInt ();
            defaultXMargin = stream.readInt ();
            defaultYMargin = stream.readInt ();
            defaultLineSpacing = stream.readInt ();
            defaultTextColor = stream.readInt ();
            defaultLinkColor = stream.readInt ();
            defaultBGColor = stream.readInt ();
            // Each boolean takes one byte of the 39 counted in the check above.
            fullJustification = stream.readBoolean ();
            linkUnderlined = stream.readBoolean ();
            alwaysBold = stream.readBoolean ();
            // Any field added after this one must also be added to write and to the 39 in both
            // places, or every saved record fails the length check.
            searchResultBGColor = stream.readInt ();
        }

        public void setDefaultBGColor (int defaultBGTextColorRGB)
        {
            defaultBGColor = defaultBGTextColorRGB;
        }

        internal void setDefaultCellPadding (int defaultCellPadding)
        {
            this.defaultCellPadding = defaultCellPadding;
        }

        public void setDefaultFontName (string defaultFontName)
        {
            this.defaultFontName = defaultFontName;
        }

        public void setDefaultFontSize (int defaultFontSize)
        {
            this.defaultFontSize = defaultFontSize;
        }

        public void setDefaultJustified (bool isJustified)
        {
            fullJustification = isJustified;
        }

        public void setDefaultLineSpacing (int defaultLineSpacing)
        {
            this.defaultLineSpacing = defaultLineSpacing;
        }

        public void setDefaultLinkColor (int defaultLinkColorRGB)
        {
            defaultLinkColor = defaultLinkColorRGB;
        }

        public void setDefaultTextColor (int defaultTextColorRGB)
        {
            defaultTextColor = defaultTextColorRGB;
        }

        public void setDefaultXMargin (int defaultXMargin)
        {
            this.defaultXMargin = defaultXMargin;
        }

        public void setDefaultYMargin (int defaultYMargin)
        {
            this.defaultYMargin = defaultYMargin;
        }

        public void setFontAlwaysBold (bool alwaysBold)
        {
            this.alwaysBold = alwaysBold;
        }

        public void setHighlightColor (int color)
        {
            highlightColor = color;
        }

        public void setNoteColor (int color)
        {
            noteColor = color;
        }

        public void setNoteIconColor (int color)
        {
            noteIconColor = color;
        }

        public void setNoteIconSelectedColor (int color)
        {
            noteIconSelectedColor = color;
        }

        public void setSearchResultBGColor (int searchResultBGColorRGB)
        {
            searchResultBGColor = searchResultBGColorRGB;
        }

        public void setUnderlinedLink (bool linkUnderlined)
        {
            this.linkUnderlined = linkUnderlined;
        }

        public void write (DataOutputStream stream)
        {
            // A null font name is stored as the fixed 39 bytes with a zero name length, which
            // still passes read's size check.
            if (defaultFontName != null)
            {
                // Shifting by one doubles the char count, so a 5-char name writes 49, then 5, then
                // 10 bytes of chars.
                stream.writeInt ((defaultFontName.Length << 1) + 39);
                stream.writeInt (defaultFontName.Length);
                stream.writeChars (defaultFontName);
            }
            else
            {
                stream.writeInt (39);
                stream.writeInt (0);
            }
            // From here the fields go out in the order read expects.
            stream.writeInt (defaultFontSize);
            stream.writeInt (defaultXMargin);
            stream.writeInt (defaultYMargin);
            stream.writeInt (defaultLineSpacing);
            stream.writeInt (defaultTextColor);
            stream.writeInt (defaultLinkColor);
            stream.writeInt (defaultBGColor);
            stream.writeBoolean (fullJustification);
            stream.writeBoolean (linkUnderlined);
            stream.writeBoolean (alwaysBold);
            stream.writeInt (searchResultBGColor);
        }
    }
}
