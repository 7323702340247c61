using com.selvano.common.log;
using System.Collections.Generic;

namespace com.selvano.common.library.reader
{
    /// <summary>
    /// Line information.
    /// </summary>
    /// <see>BookPage</see>
    public class LineInformation
    {
        /// <summary>
        /// Every metric starts at -1 until the constructor sets it.
        /// </summary>
        private int baseline = -1;
        private int bottomMargin = -1;

        /// <summary>
        /// Unused element for line in which table is displayed
        /// </summary>
        private bool isLineVisible = false;

        /// <summary>
        /// Unused element for line in which table is displayed
        /// </summary>
        private TableElement tableElement;

        private int descent = -1;
        private int height = -1;
        private int nextLineFirstElementIndex = -1;
        private int topMargin = -1;
        private int y = -1;

        /// <summary>
        /// Create line information.
        /// </summary>
        /// <param name="y">position of the end of the line.</param>
        /// <param name="height">height of separator before the line.</param>
        /// <param name="baseline">line baseline height.</param>
        /// <param name="descent">line descent height.</param>
        /// <param name="endLineIndex">position of the End_of_line index when the linebreaker was called.</param>
        /// <param name="bottomMargin">the amount of blank space at the bottom of the line</param>
        /// <param name="topMargin">the amount of blank space at the top of the line</param>
        public LineInformation(int y, int height, int baseline, int descent, int endLineIndex, int bottomMargin, int topMargin)
        {
            this.y = y;
            this.height = height;
            this.baseline = baseline;
            this.descent = descent;
            this.nextLineFirstElementIndex = endLineIndex;
            this.bottomMargin = bottomMargin;
            this.topMargin = topMargin;

            // Logs at level 8 when the next-line index is not positive; the value is still stored.
            Log.log(
                8,
                !(nextLineFirstElementIndex > 0),
                "Invalid value for the index of the first element of next line:" + nextLineFirstElementIndex
            );
        }

        /// <summary>
        /// Test whether a line contains a table
        /// </summary>
        /// <returns>true if the line contains a table, false otherwise</returns>
        public bool containsTable()
        {
            // Only a non-null table element set by setLineTableElement counts as a table.
            return tableElement != null;
        }

        /// <summary>
        /// Get the line baseline height.
        /// </summary>
        /// <returns>the baseline height.</returns>
        public int getBaseline()
        {
            return baseline;
        }

        /// <summary>
        /// Get the line bottom margin.
        /// </summary>
        /// <returns>the bottom margin.</returns>
        public int getBottomMargin()
        {
            return bottomMargin;
        }

        /// <summary>
        /// Get the line descent height.
        /// </summary>
        /// <returns>the descent height.</returns>
        public int getDescent()
        {
            return descent;
        }

        /// <summary>
        /// Get the line height.
        /// </summary>
        /// <returns>the height.</returns>
        public int getHeight()
        {
            return height;
        }

        /// <summary>
        /// Get last character of this line. Stripped up empty text element
        /// This index is used for selection purpose
        /// </summary>
        /// <param name="pageObjectVector">the element list</param>
        /// <returns>the last selectable element index of this line</returns>
        internal int getLastSelectableElement(List<FlowElement> pageObjectVector)
        {
            int index = 0;
            // The element just before the next line's first element is treated as this line's
            // last, when that index is in range.
            if ((nextLineFirstElementIndex - 1 < pageObjectVector.Count) && (nextLineFirstElementIndex - 1 >= 0))
            {
                FlowElement lastObj = pageObjectVector[nextLineFirstElementIndex - 1];
                // A trailing break or active-area element cannot be selected, so the index steps
                // back one more.
                if (lastObj.isBreakElement() || lastObj.isActiveAreaElement())
                {
                    index = nextLineFirstElementIndex - 2;
                }
                else
                {
                    index = nextLineFirstElementIndex - 1;
                }
            }
            else
            {
                // For the last line it may happen that all the remaining elements are end of paragraph elements
                index = pageObjectVector.Count - 1;
            }
            // Stepping back can go below zero on a one-element line, so the result is clamped to
            // 0.
            if (index < 0)
            {
                return 0;
            }

            return index;
        }

        /// <summary>
        /// Get position of the End_of_line index when the linebreaker was called.
        /// This could be the index of the last character of the line,
        /// or it could be a bit further in the stream(i.e. not correlated by anything in this class).
        /// </summary>
        /// <returns>the index of the first element of the next line, or, the index just on the next line.</returns>
        public int getNextLineFirstElementIndex()
        {
            return nextLineFirstElementIndex;
        }

        /// <summary>
        /// Unused element for line in which table is displayed
        /// </summary>
        /// <returns></returns>
        internal TableElement getTableElement()
        {
            return tableElement;
        }

        /// <summary>
        /// Get the line top margin.
        /// </summary>
        /// <returns>the top margin.</returns>
        public int getTopMargin()
        {
            return topMargin;
        }

        /// <summary>
        /// Get the line position.
        /// </summary>
        /// <returns>the position.</returns>
        public int getY()
        {
            return y;
        }

        /// <summary>
        /// Unused element for line in which table is displayed
        /// </summary>
        public bool isVisible()
        {
            return isLineVisible;
        }

        /// <summary>
        /// Set the line baseline height.
        /// </summary>
        /// <param name="baseline">the baseline height.</param>
        public void setBaseline(int baseline)
        {
            this.baseline = baseline;
        }

        /// <summary>
        /// Set the line bottom margin.
        /// </summary>
        /// <param name="bottomMargin">the bottom margin.</param>
        public void setBottomMargin(int bottomMargin)
        {
            this.bottomMargin = bottomMargin;
        }

        /// <summary>
        /// Set the line descent height.
        /// </summary>
        /// <param name="descent">the descent.</param>
        public void setDescent(int descent)
        {
            this.descent = descent;
        }

        /// <summary>
        /// Set the line height.
        /// </summary>
        /// <param name="height">the height.</param>
        public void setHeight(int height)
        {
            this.height = height;
        }

        /// <summary>
        /// Set line has table element
        /// </summary>
        /// <param name="elt">a table element</param>
        internal void setLineTableElement(TableElement elt)
        {
            tableElement = elt;
        }

        /// <summary>
        /// Set position of the End_of_line index when the linebreaker was called.
        /// </summary>
        /// <param name="elementIdx">the index to set.</param>
        public void setNextLineFirstElementIndex(int elementIdx)
        {
            nextLineFirstElementIndex = elementIdx;

            // This is the same positivity check the constructor uses.
            Log.log(
                8,
                !(nextLineFirstElementIndex > 0),
                "Invalid value for the index of the first element of next line:" + nextLineFirstElementIndex
            );
        }

        /// <summary>
        /// Unused element for line in which table is displayed
        /// </summary>
        /// <param name="isVisible"></param>
        public void setVisible(bool isVisible)
        {
            isLineVisible = isVisible;
        }

        /// <summary>
        /// Set the line position.
        /// </summary>
        /// <param name="y">the position.</param>
        public void setY(int y)
        {
            // Only the stored value changes; the elements already placed on the line are not
            // moved.
            this.y = y;
        }
    }
}
