using System.Collections.Generic;
using System.Globalization;
using com.selvano.common.log;
using Rectangle = com.amazon.system.drawing.Rectangle;
using Font = com.amazon.system.drawing.Font;
using Graphics = com.amazon.system.drawing.Graphics;

namespace com.selvano.common.library.reader
{
    /// <summary>
    /// Class representing a decoration on a page.
    /// </summary>
    internal class Decoration
    {
        //Visual effect bit masks
        /// <summary>
        /// A note icon is drawn at the end of the decorated text
        /// </summary>
        public const int DECORATION_VISUAL_ICON = 1;
        /// <summary>
        /// Highlighted text is indicated by highlighted background
        /// </summary>
        public const int DECORATION_VISUAL_HIGHLIGHT = 2;

        //Drawing constants
        /// <summary>
        /// Draw highlight below the text
        /// </summary>
        public const int DRAW_BELOW_TEXT = 1;
        /// <summary>
        /// Draw highlight above text
        /// </summary>
        public const int DRAW_ABOVE_TEXT = 2;
        /// <summary>
        /// Draw text and highlight at the same time
        /// </summary>
        public const int DRAW_WITH_TEXT = 3; 

        //The smallest size that a note icon can be
        private const int NOTE_ICON_MIN_SIZE = 11;

        //Position in book of the first character of the text to be highlighted.
        private readonly int beginPos;
        //Position in book of the last character of the text to be highlighted.
        private readonly int endPos;
        //Highlight background color
        private readonly int highlightColor;
        //Number to display in the note icon
        private int number = -1;
        //Color of the note icon
        private readonly int iconColor;
        //Color of the note icon when highlight is active (note editing)
        private readonly int iconSelectedColor;
        //Font of the note number
        private readonly Font noteFont;
        //Collection of FlowElements comprising the page. 
        private readonly List<FlowElement> pageObjects;
        //Visual Effect to be added to the highlighted text. Bitmask of DECORATION_VISUAL values
        private readonly int visualEffect;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="pageObjectsBegin">The starting position of this decoration within pageObjects.</param>
        /// <param name="pageObjectsEnd">The ending position of this decoration within pageObjects.</param>
        /// <param name="pageObjects">The collection of page objects.</param>
        /// <param name="visualEffect">A bitmask of visual effects.</param>
        /// <param name="highlightColor">Color in which to draw highlights.</param>
        /// <param name="iconColor">Color in which to draw the note icon.</param>
        /// <param name="iconSelectedColor">Color of a note icon when selected.</param>
        /// <param name="noteFont">Font to use for draing the number in the note icon.</param>
        public Decoration(int pageObjectsBegin, int pageObjectsEnd, List<FlowElement> pageObjects, int visualEffect,
                          int highlightColor, int iconColor, int iconSelectedColor, Font noteFont)
        {
            this.beginPos = pageObjectsBegin;
            this.endPos = pageObjectsEnd;
            this.pageObjects = pageObjects;
            this.visualEffect = visualEffect;
            this.highlightColor = highlightColor;
            this.iconColor = iconColor;
            this.iconSelectedColor = iconSelectedColor;
            this.noteFont = noteFont;

            if (this.pageObjects == null)
            {
                Log.logAssert(pageObjects != null, "error pageObjects is null.");
            }
        }

        /// <summary>
        /// Draws the highlight (and/or decoration icon) to the given graphics surface
        /// </summary>
        /// <param name="graphics">The graphics surface on which to render the highlight.</param>
        /// <param name="left">Horizontal offset for the highlight.</param>
        /// <param name="top">Vertical offset for the highlight.</param>
        /// <param name="invert">Whether or not to invert the drawing.</param>
        /// <param name="drawingFilter">Filter to prevent drawing in certain conditions.</param>
        public void draw(Graphics graphics, int left, int top, bool invert, int drawingFilter)
        {
            if (pageObjects == null)
            {
                Log.logAssert(pageObjects != null, "error pageObjects is null. Cannot draw decoration.");
                return;
            }

            // beginPos and endPos are indices into pageObjects, not positions in the book, despite
            // what the field comments say.
            List<Rectangle> correspondingRectangles = LayoutedFrame.getCorrespondingRectangles(pageObjects, beginPos,
                                                                                               endPos, left, top);
            if (correspondingRectangles.Count == 0)
            {
                Log.logAssert(correspondingRectangles.Count != 0,
                              "Warning: There are no corresponding rectangles. Cannot draw decoration.");
                return;
            }

            //draw note icon
            if ((visualEffect & DECORATION_VISUAL_ICON) == DECORATION_VISUAL_ICON)
            {
                // The note icon is attached to the last rectangle, which is the end of the
                // decorated span.
                Rectangle correspondingRectangle = correspondingRectangles[correspondingRectangles.Count - 1];
                // The icon is painted only in the pass that runs above the text, or in the
                // combined pass, so the highlight never covers it.
                if (drawingFilter == DRAW_ABOVE_TEXT || drawingFilter == DRAW_WITH_TEXT)
                {
                    drawNoteIcon(graphics, correspondingRectangle, invert, number);
                }
            }

            //draw highlight
            if ((visualEffect & DECORATION_VISUAL_HIGHLIGHT) == DECORATION_VISUAL_HIGHLIGHT)
            {
                for (int i = 0; i < correspondingRectangles.Count; i++)
                {
                    // This filter does not change between iterations, so in a DRAW_ABOVE_TEXT pass
                    // the loop skips every rectangle.
                    if (!(drawingFilter == DRAW_BELOW_TEXT || drawingFilter == DRAW_WITH_TEXT))
                    {
                        continue;
                    }
                    Rectangle renderRectangle = correspondingRectangles[i];
                    if (!invert)
                    {
                        int previousColor = graphics.getColor();
                        graphics.setColor(highlightColor);
                        graphics.fillRect(renderRectangle.x, renderRectangle.y, renderRectangle.width, renderRectangle.height);
                        graphics.setColor(previousColor);
                        // In the combined pass the fill has just painted over text already on
                        // screen. The text is redrawn on top, with endPos + 1 passed as an
                        // exclusive end.
                        if (drawingFilter == DRAW_WITH_TEXT /* text is already drawn*/ )
                        {
                            // This call sits inside the loop, so the text is redrawn once for each
                            // rectangle.
                            LayoutedFrame.drawText(pageObjects, graphics, left, top, beginPos, endPos + 1);
                        }
                    }
                    else
                    {
                        // Inverted mode swaps pixel colours instead of filling, so drawing it a
                        // second time restores the original pixels.
                        graphics.invert(renderRectangle.x, renderRectangle.y, renderRectangle.width, renderRectangle.height);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a note icon at the end of the text
        /// </summary>
        /// <param name="graphics">The graphics surface on which to render the icon.</param>
        /// <param name="rectangle">The text rectangle for the icon to flow from.</param>
        /// <param name="invert">Whether or not to invert the drawing.</param>
        /// <param name="displayNumber">The number to display in the note icon.</param>
        private void drawNoteIcon(Graphics graphics, Rectangle rectangle, bool invert, int displayNumber)
        {
            // The colour is saved before the early return, but only the drawing path restores it.
            int previousColor = graphics.getColor();

            if (noteFont == null)
            {
                Log.logAssert(noteFont != null, "error noteFont is null. Cannot draw note icon.");
                return;
            }

            string displayString = displayNumber.ToString(CultureInfo.InvariantCulture);

            // The digits always use the minimum icon size, whatever size noteFont has.
            Font font = noteFont.derive(NOTE_ICON_MIN_SIZE);
            int textWidth = font.charsWidth(displayString.ToCharArray(), 0, displayString.Length);
            graphics.setFont(font);

            // The icon rectangle is computed with the same font and string as textWidth, so the
            // centring below matches its size.
            Rectangle noteIconRectangle = getNoteIconRectangle(rectangle, displayNumber);

            graphics.setColor(invert ? iconSelectedColor : iconColor);
            graphics.fillRect(noteIconRectangle.x, noteIconRectangle.y, noteIconRectangle.width, noteIconRectangle.height);

            // The digit is white on a selected icon and black otherwise.
            graphics.setColor(invert ? 0xffffff : 0);
            graphics.drawText(displayString.ToCharArray(), 0, displayString.Length,
                              noteIconRectangle.x + ((noteIconRectangle.width - textWidth) / 2), noteIconRectangle.y,
                              noteIconRectangle.width);

            graphics.setColor(previousColor);
        }
        /// <summary>
        /// Return the visual rectangle(s) of the decoration
        /// </summary>
        /// <param name="left">Left position of the parent.</param>
        /// <param name="top">Top position of the parent.</param>
        /// <returns>Collection of visual rectangle(s) of the decoration</returns>
        public List<Rectangle> getDecorationRectangles(int left, int top)
        {
            var rectangles = new List<Rectangle>();
            List<Rectangle> correspondingRectangles = LayoutedFrame.getCorrespondingRectangles(pageObjects, beginPos,
                                                                                               endPos, left, top);
            // Unlike draw(), this method has no null check on pageObjects before it is used.
            if (correspondingRectangles.Count == 0)
            {
                Log.logAssert(correspondingRectangles.Count != 0,
                              "Warning: Cannot find decoration rectangles.");
                return rectangles;
            }
            //get note icon rectangle
            if ((visualEffect & DECORATION_VISUAL_ICON) == DECORATION_VISUAL_ICON)
            {
                Rectangle correspondingRectangle = correspondingRectangles[correspondingRectangles.Count - 1];
                Rectangle noteIconRectangle = getNoteIconRectangle(correspondingRectangle, number);
                rectangles.Add(new Rectangle(noteIconRectangle.x, noteIconRectangle.y, noteIconRectangle.width, noteIconRectangle.height));
            }
            //get text highlight rectangle
            if ((visualEffect & DECORATION_VISUAL_HIGHLIGHT) == DECORATION_VISUAL_HIGHLIGHT)
            {
                for (int i = 0; i < correspondingRectangles.Count; i++)
                {
                    rectangles.Add(correspondingRectangles[i]);
                }
            }
            return rectangles;
        }

        /// <summary>
        /// Returns the bounding rectangle of the note icon
        /// </summary>
        /// <param name="textRectangle"> text rectangle associated with the end of the text to be highlighted</param>
        /// <param name="displayNumber">the number which will be displayed in the note icon.</param>
        /// <returns>The rectangle representing the note icon.</returns>
        private Rectangle getNoteIconRectangle(Rectangle textRectangle, int displayNumber)
        {
            Rectangle noteIconRectangle = new Rectangle(0, 0, 0, 0);
            Font font = noteFont.derive(NOTE_ICON_MIN_SIZE);
            string displayString = displayNumber.ToString(CultureInfo.InvariantCulture);

            // The width is the text width plus one pixel, but never less than 11. So a number of
            // -1 still produces an 11 pixel square when it has not been set.
            int iconWidth = font.charsWidth(displayString.ToCharArray(), 0, displayString.Length) + 1;
            iconWidth = iconWidth >= NOTE_ICON_MIN_SIZE ? iconWidth : NOTE_ICON_MIN_SIZE;

            int iconHeight = font.getHeight();
            iconHeight = iconHeight >= NOTE_ICON_MIN_SIZE ? iconHeight : NOTE_ICON_MIN_SIZE;

            // The icon starts right after the text rectangle and shares its top edge. It may
            // extend past the page edge.
            noteIconRectangle.x = textRectangle.x + textRectangle.width;
            noteIconRectangle.y = textRectangle.y;
            noteIconRectangle.width = iconWidth;
            noteIconRectangle.height = iconHeight;
            return noteIconRectangle;
        }
        /// <summary>
        /// Sets the number for display in the note icon
        /// </summary>
        /// <param name="number">The number.</param>
        public void setDisplayableNumber(int number)
        {
            // Until this is called the icon shows -1.
            this.number = number;
        }
    }
}
