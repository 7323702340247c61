using com.amazon.system.drawing;
using com.selvano.common.parser;
using com.selvano.common.parser.styles;

namespace com.selvano.common.library.reader
{
    /// <summary>
    /// Page word element.
    /// </summary>
    class TextElement : FlowElement
    {
        /// <summary>
        /// Text content of this FlowElement.
        /// </summary>
        public readonly StrDescriptor _text;

        /// <summary>
        /// Constructor taking the part of toCut that does not fit in maxSize; toCut keeps the part that fits.
        /// </summary>
        /// <param name="toCut"></param>
        /// <param name="maxSize"></param>
        public TextElement(TextElement toCut, int maxSize)
        {
            // cutText shortens toCut._text in place to the part that fits and returns the rest, so
            // this element's text is the overflow and toCut's width must be measured again on the
            // next line.
            _text = cutText(toCut._text, maxSize, toCut.getTextProperties().getFont());
            toCut.setWidth(textWidth(toCut._text, toCut.getTextProperties().getFont()));

            // The style must be set before the width is measured, because getTextProperties and
            // its font come from the style descriptor.
            setStyleDescriptor(toCut.getStyleDescriptor());
            setWidth(textWidth(this._text, getTextProperties().getFont()));
            setHeight(toCut.getHeight());
            setBaseLineHeight(toCut.getBaseLineHeight());
            setDescentHeight(toCut.getDescentHeight());
            setLastSubElementBookPosition(toCut.getLastSubElementBookPosition());
        }

        /// <summary>
        /// Constructor for block whitespace or padding.
        /// </summary>
        /// <param name="nbBlank"></param>
        /// <param name="styleDescriptor"></param>
        public TextElement(int nbBlank, StyleDescriptor styleDescriptor)
        {
            // Builds nbBlank spaces; with nbBlank of zero the text is empty and the width is zero.
            char[] charArray = new char[nbBlank];
            for (int i = 0; i < nbBlank; i++)
            {
                charArray[i] = ' ';
            }

            _text = new StrDescriptor(charArray);
            setStyleDescriptor(styleDescriptor);

            TextProperties textProperties = styleDescriptor._TextProperties;
            // Width is one whitespace width times the count, for example 3 blanks at 4 pixels give
            // 12, without measuring the characters.
            setWidth(textProperties.getFont().getWhitespaceWidth() * nbBlank);
            setHeight(textProperties.getHeight());
            setBaseLineHeight(textProperties.getBaselinePosition());
            setDescentHeight(textProperties.getDescent());
            // Padding has no place in the book text, so the position is -1.
            setLastSubElementBookPosition(-1);
        }

        /// <summary>
        /// Constructor for word element.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="styleDescriptor"></param>
        public TextElement(StrDescriptor text, StyleDescriptor styleDescriptor, int bookPosition)
        {
            // Copies the descriptor so that a later cut or concat on this element does not change
            // the caller's text.
            _text = new StrDescriptor(text);
            setStyleDescriptor(styleDescriptor);

            TextProperties textProperties = styleDescriptor._TextProperties;
            setWidth(textWidth(_text, textProperties.getFont()));
            setHeight(textProperties.getHeight());
            setBaseLineHeight(textProperties.getBaselinePosition());
            setDescentHeight(textProperties.getDescent());
            setLastSubElementBookPosition(bookPosition);
        }

        /// <summary>
        /// Cut text acording to line width.
        /// </summary>
        /// <param name="toCut"></param>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        public StrDescriptor cutText(StrDescriptor toCut, int maxSize, Font font)
        {
            // Keeps the full length so the length of the returned remainder can be worked out
            // after trimming.
            int oldToCutLength = toCut.length();
            // Drops one trailing character at a time until the text fits in maxSize or is empty.
            while (toCut.length() > 0 && font.charsWidth(toCut.content, toCut.start, toCut.length()) > maxSize)
            {
                toCut.setLength(toCut.length() - 1);
            }

            // At least one character always stays on the line, even if it is wider than maxSize,
            // so a narrow column still makes progress.
            if (toCut.length() < 1)
            {
                toCut.setLength(1);
            }

            // The remainder starts just after the kept part in the same content. For example, 10
            // characters of which 6 fit give a remainder starting at start + 6 with length 4.
            return new StrDescriptor(toCut.content, toCut.start + toCut.length(), oldToCutLength - toCut.length());
        }

        /// <summary>
        /// Draw the FlowElement.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public override void draw(Graphics graphics, int offsetX, int offsetY)
        {
            setTextStyle(graphics);
            // The element's own width is passed along with its position, each offset by the
            // caller's origin.
            graphics.drawText(_text.content, _text.start, _text.length(), offsetX + getX(), offsetY + getY(), getWidth());
        }

        /// <summary>
        /// Test if element is Selectable.
        /// </summary>
        /// <returns>true by default</returns>
        public override bool isSelectable()
        {
            return true;
        }

        /// <summary>
        /// Test if this FlowElement is a TextElement.
        /// </summary>
        /// <returns></returns>
        public override bool isTextElement()
        {
            return true;
        }

        /// <summary>
        /// Get text width from a text string.
        /// </summary>
        /// <param name="text">the text to analyse</param>
        /// <param name="font">the font of this text</param>
        /// <returns>the size in pixels</returns>
        public static int textWidth(StrDescriptor text, Font font)
        {
            // Measures only the start..start+length window of the shared content array.
            return font.charsWidth(text.content, text.start, text.length());
        }

        /// <summary>
        /// Text element value.
        /// </summary>
        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
