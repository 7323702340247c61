using com.amazon.system.drawing;
using com.selvano.common.log;
using com.selvano.common.parser;
using com.selvano.common.parser.styles;
using System.Collections.Generic;

namespace com.selvano.common.library.reader
{
    /// <summary>
    /// A Word is a FlowElement that contains a set of TextElements.
    /// </summary>
    internal class WordElement : FlowElement
    {
        /// <summary>
        /// Holds the concatenated text of all child elements; it stays null until the first element
        /// is added.
        /// </summary>
        private StrDescriptor text = null;

        /// <summary>
        /// The list of TextElements of this Word, separated by white spaces
        /// </summary>
        private List<TextElement> textElementsVector;

        /// <summary>
        /// Private constructor for factory
        /// </summary>
        private WordElement()
        {
            textElementsVector = new List<TextElement>();
        }

        /// <summary>
        /// Add text element and update size of this Word.
        /// </summary>
        /// <param name="textElement">TextElement to add</param>
        public void addTextElements(TextElement textElement)
        {
            if (textElement != null)
            {
                textElementsVector.Add(textElement);
                // Only the new element is folded into width, height, baseline and text; updateInfo
                // expects it at the last index.
                updateInfo(textElementsVector.Count - 1);
            }
        }

        /// <summary>
        /// Create a WordElement containing the given TextElements.
        /// </summary>
        /// <param name="elements"></param>
        /// <returns>the WordElement</returns>
        public static WordElement create(List<TextElement> elements)
        {
            WordElement word = new WordElement();
            foreach (TextElement element in elements)
            {
                word.addTextElements(element);
            }
            return word;
        }

        /// <summary>
        /// Create a simple WordElement containing one TextElement.
        /// </summary>
        /// <param name="textElement"></param>
        /// <returns>the WordElement</returns>
        public static WordElement create(TextElement textElement)
        {
            WordElement element = new WordElement();
            element.addTextElements(textElement);
            return element;
        }

        /// <summary>
        /// Cut a WordElement in two pieces acording to column width. Given word is now first part.
        /// </summary>
        /// <param name="wordElementToCut">WordElement to cut</param>
        /// <param name="maxSize"></param>
        /// <returns>the end of wordElementToCut</returns>
        public static WordElement create(WordElement wordElementToCut, int maxSize)
        {
            WordElement wordElement = new WordElement();

            int wordSize = 0;
            bool cutTested = false;
            // The loop counter moves back after each removal, so the null check and the count
            // bound are both tested on every pass.
            for (int i = 0; wordElementToCut.getTextElements(i) != null && i < wordElementToCut.getNBTextElements(); i++)
            {
                TextElement current = wordElementToCut.getTextElements(i);
                wordSize += current.getWidth();

                // Do not cut textElement by textElement. Worst case, one char per line
                if (!cutTested && wordSize >= maxSize)
                {
                    // This is the part of the current element that still fits. For example, with
                    // widths 30 and 50 and maxSize 60, wordSize is 80 and the space left is 50 -
                    // 20 = 30.
                    int remainningDisplaySpace = current.getWidth() - (wordSize - maxSize);
                    // This constructor cuts current's text in place, so current keeps the fitting
                    // part and intersection gets the overflow.
                    TextElement intersection = new TextElement(current, remainningDisplaySpace);

                    // When an element after the first had to be cut, its kept part and overflow
                    // are joined again and moved whole to the next line, so a word is not broken
                    // inside a later styled piece.
                    if (current.getWidth() > (remainningDisplaySpace) && i != 0)
                    {
                        StrDescriptor beforeIntersection = new StrDescriptor(current._text);

                        if (intersection._text.length() > 0)
                        {
                            beforeIntersection.concat(intersection._text);
                        }

                        // The rebuilt element takes current's style and book position, so it
                        // measures and renders like the uncut piece.
                        intersection = new TextElement(beforeIntersection, current.getStyleDescriptor(), current.getLastSubElementBookPosition());
                        wordElementToCut.removeElementFromIndex(i);
                        // Stepping back one index makes up for the removal, so the element that
                        // moved into this index is not skipped.
                        i--;
                    }
                    // An empty overflow, where everything fitted, adds nothing to the second word.
                    if (intersection._text.length() > 0)
                    {
                        wordElement.addTextElements(intersection);
                    }
                    cutTested = true;
                }
                else if (cutTested)
                {
                    // Every element after the cut point goes to the second word in order and is
                    // taken out of the first.
                    wordElement.addTextElements(current);
                    wordElementToCut.removeElementFromIndex(i);
                    i--;
                }
            }
            // The first word's totals are rebuilt from the elements left, because the cut changed
            // widths and removed elements.
            wordElementToCut.updateInfos();

            Log.log(Log.DEBUG, "Word cutted: 1st:" + wordElementToCut.ToString() + " 2nd:" + wordElement.ToString());

            return wordElement;
        }

        /// <summary>
        /// Draw the Word.
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="offsetX"></param>
        /// <param name="offsetY"></param>
        public override void draw(Graphics graphics, int offsetX, int offsetY)
        {
            for (int i = 0; i < textElementsVector.Count; i++)
            {
                textElementsVector[i].draw(graphics, offsetX, offsetY);
            }
        }

        /// <summary>
        /// Get the offset of the first displayable character of the underlying text content.
        /// </summary>
        /// <returns></returns>
        public override int getFirstSubElementBookPosition()
        {
            int position = 0;
            if (textElementsVector.Count > 0)
            {
                position = textElementsVector[0].getFirstSubElementBookPosition();
            }

            return position;
        }

        /// <summary>
        /// Get the StyleDescriptor of its last element (last nth character displayable)
        /// </summary>
        public StyleDescriptor getLastElementStyleDescriptor()
        {
            StyleDescriptor descriptor = null;

            if (_text.length() > 0)
            {
                // Asks for the style of the last character, which is position length (1-based).
                descriptor = getNthElementStyleDescriptor(_text.length());
            }

            return descriptor;
        }

        /// <summary>
        /// Get the last element Y
        /// </summary>
        public int getLastElementY()
        {
            int y = 0;

            if (textElementsVector.Count > 0)
            {
                y = textElementsVector[textElementsVector.Count - 1].getY();
            }

            return y;
        }

        /// <summary>
        /// Get the number of TextElements in this Word
        /// </summary>
        /// <returns>the number of TextElements</returns>
        public int getNBTextElements()
        {
            return textElementsVector.Count;
        }

        /// <summary>
        /// Get the StyleDescriptor of its last element (nth character displayable)
        /// </summary>
        ///	@return The nth element of the word, if exists, null otherwise.
        public StyleDescriptor getNthElementStyleDescriptor(int nthPosition)
        {
            StyleDescriptor descriptor = null;
            // Positions are 1-based; 0, negative values or values past the text length give null.
            if (nthPosition <= 0 || nthPosition > _text.length())
            {
                return descriptor;
            }

            int cpt = 0;
            int i = 0;
            do
            {
                // Adds up element text lengths until the total reaches the position, so the
                // element at i - 1 holds that character.
                cpt += this.textElementsVector[i]._text.length();
                i++;
            } while (i < textElementsVector.Count && cpt < nthPosition);

            return this.textElementsVector[i - 1].getStyleDescriptor();
        }

        public TextElement getTextElements(int index)
        {
            TextElement element = null;
            if (index >= 0 && index < textElementsVector.Count)
            {
                element = textElementsVector[index];
            }

            return element;
        }

        internal StrDescriptor _text
        {
            get
            {
                return text;
            }
            private set
            {
            }
        }

        /// <summary>
        /// Computes and gets the width from the beginning of this Word to endIndex.
        /// </summary>
        /// <param name="endIndex">the index of the last character to relate to.</param>
        /// <returns>the 'text' width, in pixel.</returns>
        public int getTextWidth(int beginIndex, int endIndex)
        {
            int size = 0;
            int wordIndex = 0;
            int widthIndex = 0;

            // A begin index that is out of range falls back to 0 instead of failing.
            if (beginIndex < 0 || beginIndex > endIndex || beginIndex > _text.length())
            {
                beginIndex = 0;
            }

            if (endIndex > _text.length())
            {
                endIndex = _text.length();
            }

            // wordIndex is the running end offset of each element; widthIndex is its start offset,
            // which is updated at the end of the loop.
            for (int i = 0; i < textElementsVector.Count && wordIndex < (endIndex + 1); i++)
            {
                StrDescriptor subString = null;
                TextElement element = textElementsVector[i];
                wordIndex += element.ToString().Length;

                // Case where the begin index falls inside this element. The substring starts at
                // the local offset and ends at the end index if it also falls inside.
                if (wordIndex > beginIndex && beginIndex >= widthIndex)
                {
                    if (wordIndex > endIndex)
                    {
                        subString = new StrDescriptor(element._text);
                        subString.substring(beginIndex - widthIndex, endIndex - widthIndex);
                    }
                    else
                    {
                        subString = new StrDescriptor(element._text);
                        subString.substring(beginIndex - widthIndex);
                    }
                }
                else if (wordIndex > endIndex)
                {
                    subString = new StrDescriptor(element._text);
                    subString.substring(0, endIndex - widthIndex);
                }
                else if (wordIndex <= endIndex && wordIndex > beginIndex)
                {
                    subString = element._text;
                }
                else
                {
                    // Elements before the begin index add zero width.
                    subString = new StrDescriptor(0);
                }

                size += TextElement.textWidth(subString, element.getTextProperties().getFont());
                widthIndex += element.ToString().Length;
            }

            return size;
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
        /// Return true
        /// </summary>
        /// <returns></returns>
        public override bool isWordElement()
        {
            return true;
        }

        /// <summary>
        /// Remove the element at the given index
        /// </summary>
        /// <param name="index">the index of the element to remove.</param>
        private void removeElementFromIndex(int index)
        {
            if (index < textElementsVector.Count)
            {
                textElementsVector.RemoveAt(index);
            }
        }

        /// <summary>
        /// Realign element vertically when a new word is incoming.
        /// </summary>
        /// <param name="currentBaselineHeight">baseline height of the line</param>
        /// <param name="currentDescentHeight">descent of the line</param>
        /// <param name="currentLineHeight">height of the line</param>
        public override void reposition(int currentBaselineHeight, int currentDescentHeight, int currentLineHeight)
        {
            // Only elements shorter than the line are moved, so the baselines line up. For
            // example, a line baseline of 20 and an own baseline of 14 move the element down by 6.
            if (getHeight() < currentLineHeight)
            {
                setY(getY() + currentBaselineHeight - getBaseLineHeight());
            }
        }

        /// <summary>
        /// Set x-coordinate of element (only valid during rendering).
        /// For the Word (that doesn't contain displayable text), we use
        /// recursive call to set the x of the sub-elements, instead of
        /// setting its own x.
        /// </summary>
        /// <param name="newX">New value for the x-coordinate.</param>
        public override void setX(int newX)
        {
            // Children are placed one after another, each at newX plus the widths of the children
            // before it.
            base.setX(newX);
            int relativeX = 0;

            for (int i = 0; i < textElementsVector.Count; i++)
            {
                if (i > 0)
                {
                    relativeX += textElementsVector[i - 1].getWidth();
                }

                textElementsVector[i].setX(newX + relativeX);
            }
        }

        /// <summary>
        /// Set y-coordinate of element (only valid during rendering).
        /// For the Word (that doesn't contain displayable text), we use
        /// recursive call to set the y of the sub-elements, instead of
        /// setting its own y.
        /// </summary>
        /// <param name="newY">New value for the y-coordinate.</param>
        public override void setY(int newY)
        {
            // The offset is taken before base.setY changes getY, then it is applied to every child
            // so that their relative vertical offsets are kept.
            int diff = newY - getY();
            int subElementY = 0;

            base.setY(newY);
            for (int i = 0; i < textElementsVector.Count; i++)
            {
                subElementY = textElementsVector[i].getY();
                textElementsVector[i].setY(subElementY + diff);
            }
        }

        /// <summary>
        /// Word element value.
        /// </summary>
        public override string ToString()
        {
            if (_text != null)
            {
                return _text.ToString();
            }

            return "";
        }

        /// <summary>
        /// Update WordElement information.
        /// </summary>
        /// <param name="index">the index of the child textElement to update</param>
        private void updateInfo(int index)
        {
            if (textElementsVector.Count > 0)
            {
                bool maxHeightUpdating = false;
                TextElement addedTextElement = textElementsVector[index];
                setLastSubElementBookPosition(addedTextElement.getLastSubElementBookPosition());

                // The first element sets every metric and replaces the text, which is why
                // updateInfos can rebuild from scratch by starting at index 0.
                if (index == 0)
                {
                    setStyleDescriptor(addedTextElement.getStyleDescriptor());
                    // base.setX and base.setY are used so the overrides do not move the children
                    // again.
                    base.setX(addedTextElement.getX());
                    base.setY(addedTextElement.getY());
                    setHeight(addedTextElement.getHeight());
                    setBaseLineHeight(addedTextElement.getBaseLineHeight());
                    setDescentHeight(addedTextElement.getDescentHeight());
                    setWidth(addedTextElement.getWidth());
                    text = new StrDescriptor(addedTextElement._text);
                }
                else
                {
                    setWidth(getWidth() + addedTextElement.getWidth());

                    if (getHeight() < addedTextElement.getHeight())
                    {
                        setHeight(addedTextElement.getHeight());
                        maxHeightUpdating = true;
                    }

                    if (getBaseLineHeight() < addedTextElement.getBaseLineHeight())
                    {
                        setBaseLineHeight(addedTextElement.getBaseLineHeight());
                        maxHeightUpdating = true;
                    }
                    if (getDescentHeight() < addedTextElement.getDescentHeight())
                    {
                        setDescentHeight(addedTextElement.getDescentHeight());
                        maxHeightUpdating = true;
                    }
                    // Height is at least baseline plus descent, since the tallest ascent and the
                    // deepest descent can come from different elements.
                    if (getHeight() < (getBaseLineHeight() + getDescentHeight()))
                    {
                        setHeight(getBaseLineHeight() + getDescentHeight());
                    }

                    // If it is impossible to add a further element on the same line
                    if (maxHeightUpdating)
                    {
                        base.setY(textElementsVector[index].getY());
                    }

                    // The word's own copy of the text grows in place, and the child's descriptor
                    // is left unchanged.
                    _text.concat(addedTextElement._text);

                    // recompute the position of the previous TextElement : Align them bottom
                    for (int idx = 0; idx < textElementsVector.Count; idx++)
                    {
                        TextElement tmp_te = textElementsVector[idx];

                        // Shorter children are aligned to the word's baseline so that mixed font
                        // sizes share one baseline.
                        if (tmp_te.getHeight() < getHeight())
                        {
                            tmp_te.setY(getY() + getBaseLineHeight() - tmp_te.getBaseLineHeight());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Update information for all TextElements child of this Word.
        /// </summary>
        private void updateInfos()
        {
            for (int i = 0; i < textElementsVector.Count; i++)
            {
                updateInfo(i);
            }
        }
    }
}
