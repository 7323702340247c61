using com.amazon.system.drawing;

namespace com.selvano.common.library.reader
{
    /// <summary>
    /// Represents a Horizontal Rule or a list item marker on the screen.
    /// </summary>
    internal class MobiImageElement : FlowElement
    {
        public const short TYPE_CIRCLE = 3;
        public const short TYPE_DECIMAL = 10;
        public const short TYPE_DISC = 2;
        public const short TYPE_HR = 1;
        public const short TYPE_SQUARE = 4;

        /// <summary>List number, only relevant for numbered lists</summary>
        private readonly int _Number;

        /// <summary>Draw color</summary>
        private readonly int pColor;

        /// <summary>Size of the list item</summary>
        private readonly int pDrawWidth;

        /// <summary>Type of the element</summary>
        private readonly short pType;

        /// <summary>
        /// Creates the element.
        /// </summary>
        /// <param name="type">List type</param>
        /// <param name="styleDescriptor">Descriptor of the style</param>
        /// <param name="number">For numbered lists: the number of the item</param>
        /// <param name="maxWidth">Maximum width available</param>
        /// <param name="width">Suggested width</param>
        /// <param name="color">Character color</param>
        /// <param name="bookPosition">The position in book</param>
        internal MobiImageElement(short type, com.selvano.common.parser.styles.StyleDescriptor styleDescriptor,
            int number, int maxWidth, int width, int color, int bookPosition)
        {
            pType = type;

            _Number = number;

            // Unsupported types are only logged here. The object is still built, and draw() logs
            // again and draws nothing.
            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR,
                pType != TYPE_HR && pType != TYPE_DISC && pType != TYPE_CIRCLE
                && pType != TYPE_SQUARE && pType != TYPE_DECIMAL, "type not supported for MobiImageElement");

            if (pType == TYPE_HR)
            {
                // A rule always takes the full available width, and draw() centres the shorter
                // pDrawWidth inside it.
                setWidth(maxWidth);
                setDescentHeight(0);
                // getHeight() is read here before setHeight() is called further down, so the
                // baseline comes from whatever height was set before that call.
                setBaseLineHeight(getHeight());
                // A color of zero or less falls back to mid grey for rules. The check is "> 0", so
                // pure black (0) also falls back to grey.
                pColor = color > 0 ? color : 0x888888;
            }
            else
            {
                setWidth(width);
                setDescentHeight(styleDescriptor._TextProperties.getFont().getDescent());
                setBaseLineHeight(styleDescriptor._TextProperties.getFont().getBaselinePosition());
                // List markers fall back to black, which gives the same value as passing 0.
                pColor = color > 0 ? color : 0;
            }

            setHeight(styleDescriptor._TextProperties.getFont().getHeight());

            setStyleDescriptor(styleDescriptor);
            // A width of -1 means no suggested width, so the marker draws across nine tenths of
            // maxWidth. For example, a maxWidth of 600 gives 540.
            pDrawWidth = width != -1 ? getRealSize(width, maxWidth, getHeight()) : 9*maxWidth/10;
            setLastSubElementBookPosition(bookPosition);
        }

        /// <see cref="FlowElement.draw"/>
        public override void draw(Graphics graphics, int offsetX, int offsetY)
        {
            int previousColor, baseLine, startX;

            // Default HR type
            if (pType == TYPE_HR)
            {
                // Get default color
                previousColor = graphics.getColor();

                // Set HR color
                graphics.setColor(pColor);

                // Draw horizontal line
                baseLine = getY() + (getHeight() >> 1);
                startX = getX() + ((getWidth() - pDrawWidth) >> 1);
                // The top line runs one pixel past each end of the centred span, so it covers
                // startX - 1 through startX + pDrawWidth.
                graphics.drawLine(offsetX + startX - 1, offsetY + baseLine, offsetX + startX + pDrawWidth,
                                  offsetY + baseLine);

                // Draw line below to get 3D effect
                graphics.setColor(getMiddleColor(pColor, 0));
                // The shadow line sits one row lower and one pixel to the right of the top line.
                // Its colour is pColor blended five eighths toward black.
                graphics.drawLine(offsetX + startX, offsetY + baseLine + 1, offsetX + startX + pDrawWidth + 1,
                                  offsetY + (baseLine + 1));

                // Restore default color
                graphics.setColor(previousColor);
            }
            else
            {
                // Set text style
                setTextStyle(graphics);

                // The marker's top edge sits at half the baseline height below the element top,
                // not at the baseline itself.
                int baseLinePosition = getY() + (getBaseLineHeight() >> 1);
                
                // Disc, circle and square markers measure a quarter of the line height. For
                // example, a height of 20 gives a 5 pixel marker.
                int squareSize = getHeight() >> 2;
        
                // List types
                if (pType == TYPE_DISC)
                { 
                    // The marker is placed half a line height to the left of the element, in the
                    // margin before the item text.
                    graphics.fillArc(offsetX + getX() - (getHeight() >> 1), offsetY + baseLinePosition, squareSize,
                                     squareSize, 0, 360);
                }
                else if (pType == TYPE_CIRCLE)
                { 
                    graphics.drawArc(offsetX + getX() - (getHeight() >> 1), offsetY + baseLinePosition, squareSize,
                                     squareSize, 0, 360);
                }
                else if (pType == TYPE_SQUARE)
                { 
                    graphics.fillRect(offsetX + getX() - (getHeight() >> 1), offsetY + baseLinePosition, squareSize,
                                      squareSize);
                }
                else if (pType == TYPE_DECIMAL)
                {
                    // Negative numbers draw no decimal marker at all.
                    if( _Number >= 0)
                    {
                        // The number being rendered, followed by a '.'
                        char[] writeChars = (_Number + ".").ToCharArray();
                        // lastFont is read after setTextStyle, so the width is measured with the
                        // font that was just applied.
                        int numberWidth = lastFont.charsWidth(writeChars, 0, writeChars.Length);

                        // The number is right-aligned so that it ends a quarter line height before
                        // the element's x position.
                        graphics.drawText(writeChars, 0,writeChars.Length, offsetX + getX() - (getHeight() >> 2) - numberWidth, offsetY + getY(),numberWidth);
                    }
                }
                else
                {
                    com.selvano.common.log.Log.log(
                        8,
                        "type not supported");
                }
            }
        }

        /// <summary>
        /// Gets the color between the background and text color
        /// </summary>
        /// <param name="bgColor">The background color</param>
        /// <param name="textColor">The text color</param>
        /// <returns>The color between the two colors</returns>
        internal static int getMiddleColor(int bgColor, int textColor)
        {
            var ret = 0;
            // The loop handles the three 8-bit channels from lowest to highest. Bits above 24 are
            // dropped from the result.
            for (var i = 0; i < 3; i++)
            {
                var b1 = bgColor & 0xff;
                var b2 = textColor & 0xff;
                // Each channel is weighted 5:3 toward bgColor and divided by 8. For example, 0x88
                // and 0 give (136*5)>>3 = 85.
                var middleB = (b1*5 + b2*3) >> 3;
                ret += (middleB << (i*8));
                bgColor >>= 8;
                textColor >>= 8;
            }

            return ret;
        }

        /// <see cref="FlowElement.isSelectable"/>
        public override bool isSelectable()
        {
            // Only horizontal rules can be selected. List markers cannot.
            return pType == TYPE_HR;
        }
    }
}
