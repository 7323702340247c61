using System;

using com.selvano.common.log;
using com.selvano.common.parser.styles;
using com.amazon.system.drawing;
using com.selvano.common.parser;
using System.Collections.Generic;

namespace com.selvano.common.library.reader
{

    /// <summary>
    /// TableElement is used to display a portion of Table
    /// </summary>
    internal class TableElement : FlowElement  {
        //~ Instance fields ----------------------------------------------------------------------------------

        /*
         * These are used to simplify local calculations. They should not be used elsewhere.
         */
        private int pBgColor;
        /// <summary>
        /// The layout is shared, not copied, between every element created from the same table, so
        /// its reset or width layout affects all of them.
        /// </summary>
        private TableLayout pLayout;
        private int pScreenMinX;
        private int pScreenMaxX;
        private int pScreenMinY;

        private int pScreenMaxY;

        /// <summary>
        /// Offset in X for local displacement such as when the document as been scrolled to the left
        /// </summary>
        private int localDrawOffsetX;

        /// <summary>
        /// Offset in Y for local displacement such as when the document as been scrolled to the up
        /// </summary>
        private int localDrawOffsetY;


        /// <summary>
        /// The first cell to be displayed vertically.
        /// </summary>
        private int firstLineDisplayedIndex;

        /// <summary>
        /// The last cell to be displayed vertically.
        /// </summary>
        private int lastLineDisplayedIndex;
        /// <summary>
        /// -1 until a create method sets it; computeVisibleArea maps it to a first line through
        /// getLineIndexFromPosition.
        /// </summary>
        private int pageBeginPositionForTable = -1;

        /// <summary>
        /// determines if the table' lines does not fit on the current screen:
        /// The table will be Moved On The Next Screen Entirely
        /// </summary>
        private bool tableMovedonNextScreen;


        //~ Constructors -------------------------------------------------------------------------------------

        //creates a minimal layout
        private TableElement() {}

        //~ Methods ------------------------------------------------------------------------------------------

        /// <summary>
        /// Checks if a table can be moved on the down after making a move.
        /// </summary>
        public bool canMoveDown() {
            return pLayout.canMoveDown(lastLineDisplayedIndex);
        }

        /// <summary>
        /// Checks if a table can be moved on the left after making a move.
        /// </summary>
        /// <returns>true if it can be moved.</returns>
        public bool canMoveLeft() {
            bool returnValue = false;
            // The X offset only goes negative when scrolled, so zero or more means the left edge
            // is already shown.
            if (localDrawOffsetX < 0) {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Checks if a table can be moved at the right after making a move.
        /// </summary>
        /// <returns>true if it can be moved at the right.</returns>
        public bool canMoveRight() {
            bool returnValue = false;
            // True while the table's right edge, shifted by the horizontal scroll, still lies past
            // the right screen limit.
            if ((getX() + pLayout.getTableWidth() + localDrawOffsetX) > pScreenMaxX) {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Checks if a table can be moved up after making a move.
        /// </summary>
        /// <returns>true if it can be moved at the up.</returns>
        public bool canMoveUp() {
            return pLayout.canMoveUp(firstLineDisplayedIndex);
        }
               

        /// <summary>
        /// For the <code>SelectableActiveArea</code>, computes the Width and Height list of the underlying selectable area
        /// </summary>
        /// <param name="objectIndex">the selectable object index of the line to begin the computation</param>
        /// <param name="lineAdd">true if the computation add following object lines list to preceeding line lists</param>
        public void computeSelectableObjects(int objectIndex, int lineAdd) {
            pLayout.computeSelectableObjects(objectIndex, lineAdd, getX(), getY(), localDrawOffsetX, localDrawOffsetY, pScreenMinX, pScreenMinY, pScreenMaxX, pScreenMaxY);
        }


        /// <summary>
        /// compute the visible area for the display
        /// </summary>
        /// <param name="heightMax">maximim height of the Table to be displayed</param>
        /// <param name="forceDisplayOnCurrentPage">when true, force the display of the Table on the current page</param>
        ///  <returns>height of the visible area</returns>
        private int computeVisibleArea(int heightMax, bool forceDisplayOnCurrentPage) {
            Log.logFeature("TABLE_FEATURE", "[TableElement] Computing the Visible Area of the TableElt(" + this.GetHashCode() + "). Max height available:" + heightMax + ". \"Previous page begin\" position:" + pageBeginPositionForTable);
            // A positive result means the first line does not fit in heightMax but would fit on a
            // fresh screen.
            int firstLineHeights = pLayout.doesFirtLineFitInCurrentScreen(pScreenMaxY-pScreenMinY, heightMax);
            // heightMax of -1 or less means no height limit, so the table is never pushed to the
            // next screen then.
            if (!forceDisplayOnCurrentPage && firstLineHeights > 0 && heightMax > -1) {
                //by setting a table Height lower then the heights between pageBeginPositionForTable and Table Beginning Position, the entire Table will be moved on next screen
                setHeight(firstLineHeights);

                //LocalIndex is computed upon this value
                setLastSubElementBookPosition(pLayout.getLineClosingPosition(0));

                tableMovedonNextScreen = true;

                Log.logFeature("TABLE_FEATURE", "[TableElement] computeVisibleArea: available screen size:" + heightMax + " max screen size:" + (pScreenMaxY-pScreenMinY) + " first line height:" + firstLineHeights);
                Log.logFeature("TABLE_FEATURE", "[TableElement] So the first line of this table better fit on the next screen: the entire table will be moved on next screen");
                return firstLineHeights;
            }
        
            //calculate first line and correct start if needed
            firstLineDisplayedIndex = pLayout.getLineIndexFromPosition(pageBeginPositionForTable);
            // -2 is taken as a position past the last line: the view scrolls so that the last line
            // is the first shown.
            if (firstLineDisplayedIndex == -2) {
                updateYDrawOffset(-pLayout.getBottomYOfLine(pLayout.getMaxNBCellVertical() - 2));
                firstLineDisplayedIndex = pLayout.getMaxNBCellVertical() - 1;
            } else if (firstLineDisplayedIndex == -1) {
                updateYDrawOffset(-pLayout.getBottomYOfLine(-1));
                firstLineDisplayedIndex = 0;
            } else {
                // Scrolls up by the bottom of the previous line so the first displayed line sits
                // at the top of the element.
                updateYDrawOffset(-pLayout.getBottomYOfLine(firstLineDisplayedIndex - 1));
            }


            //calculate display height and last cell to display
            int[] dataIndexHeight = pLayout.moveDown(firstLineDisplayedIndex - 1, heightMax, pScreenMaxY-pScreenMinY);

            lastLineDisplayedIndex = dataIndexHeight[0];
            int tempHeight = dataIndexHeight[1]; //we have the height between begin of the table TableElt and the bottom of the last line to display
            int localTableEndPosition = 0;
            // Before the last line the page ends at that line's closing tag; on the last line it
            // ends at the table's end position.
            if (lastLineDisplayedIndex < pLayout.getMaxNBCellVertical()-1) {
                //we have to add one to include final line in display
                localTableEndPosition = pLayout.getLineClosingPosition(lastLineDisplayedIndex);
            } else {
                localTableEndPosition = pLayout.getAbsoluteTableEndPosition(); //no length to add so we don't use getBottomEndPosition
            }

            setHeight(tempHeight);

            setLastSubElementBookPosition(localTableEndPosition);

            Log.logFeature("TABLE_FEATURE", "[TableElement] Visible Area of the TableElet(" + this.GetHashCode() + ") Computed...");
            Log.logFeature("TABLE_FEATURE", "[TableElement] First line displayed:" + firstLineDisplayedIndex + ". Last line displayed:" + lastLineDisplayedIndex + ". Last position:" + localTableEndPosition + ". TableElement height:" + tempHeight);
            return tempHeight;
        }



        /// <summary>
        /// creates a Table Elements from a model table Element
        /// </summary>
        /// <param name="refElt">the model Table Element</param>
        /// <param name="availableHeight">height available</param>
        /// <param name="forceDisplayOnCurrentPage">when true, force the display of the Table on the current page</param>
        /// <returns>Tablelement Object</returns>
        public static TableElement create(TableElement refElt, int availableHeight, int previousPageBeginPosition, Dimension maxDimension, bool forceDisplayOnCurrentPage) {
			// Copies the layout and scroll state of refElt but restarts paging at
			// previousPageBeginPosition; tableMovedonNextScreen is cleared before the area is
			// recomputed.
			TableElement returnValue = new TableElement();
            returnValue.setStyleDescriptor(refElt.getStyleDescriptor());
            returnValue.pBgColor = refElt.pBgColor;
            returnValue.pLayout = refElt.pLayout;
            returnValue.pScreenMinX = refElt.pScreenMinX;
            returnValue.pScreenMinY = refElt.pScreenMinY;
            returnValue.pScreenMaxX = refElt.pScreenMaxX;
            returnValue.pScreenMaxY = refElt.pScreenMaxY;
            returnValue.localDrawOffsetX = refElt.localDrawOffsetX;
            returnValue.localDrawOffsetY = refElt.localDrawOffsetY;
            returnValue.lastLineDisplayedIndex = refElt.lastLineDisplayedIndex;
            returnValue.firstLineDisplayedIndex = refElt.firstLineDisplayedIndex;
            returnValue.pageBeginPositionForTable = previousPageBeginPosition;
            returnValue.tableMovedonNextScreen = false;

            Log.logFeature("TABLE_FEATURE", "[TableElement] Copying TableElt(" + refElt.GetHashCode() + ") into TableElt(" + returnValue.GetHashCode() + ") with \"previous page begin\" position:" + previousPageBeginPosition + " availableHeight:" + availableHeight + " inherited localDrawOffsetX:" + returnValue.localDrawOffsetX +" inherited localDrawOffsetY:" + returnValue.localDrawOffsetY+ " inherited lastLineDisplayedIndex:" + returnValue.lastLineDisplayedIndex+" inherited firstLineDisplayedIndex:" + returnValue.firstLineDisplayedIndex);


            int heightDone = returnValue.computeVisibleArea(availableHeight, forceDisplayOnCurrentPage);

            // The height is clamped to maxDimension.height and the width to maxDimension.width
            // independently; the layout keeps its real width.
            if (heightDone > maxDimension.height || returnValue.pLayout.getTableWidth() > maxDimension.width) {
                //Table too big

				// Cut the Table in height and width if necessary
                if (returnValue.pLayout.getTableWidth() > maxDimension.width) {
                    //Cut the Table in the Width if necessary
                    returnValue.setWidth(maxDimension.width);
                } else {
                    returnValue.setWidth(returnValue.pLayout.getTableWidth());
                }

                if (heightDone > maxDimension.height) {
                    //Cut the Table in the Height if necessary
                    returnValue.setHeight(maxDimension.height);
                } else {
                    returnValue.setHeight(heightDone);
                }

            } else {
                returnValue.setWidth(returnValue.pLayout.getTableWidth());
                returnValue.setHeight(heightDone);
            }

            Log.logFeature("TABLE_FEATURE", "[TableElement] TableElt(" + refElt.GetHashCode() + ") copyed into TableElt(" + returnValue.GetHashCode() + "). Width:" + returnValue.getWidth() + ". Height:" + returnValue.getHeight());
            return returnValue;
		}


        /// <summary>
        /// Create a Table elements from a TableLayout generated by TableParser
        /// </summary>
        /// <param name="layout">the TableLayout generated by the parsing process</param>
        /// <param name="previousPageBeginPosition">the previous the beginning position on the previous page</param>
        /// <param name="screenMinX">the limit on the left</param>
        /// <param name="screenMinY">the limit on the top</param>
        /// <param name="screenMaxX">the limit on the right</param>
        /// <param name="screenMaxY">the limit on the bottom</param>
        /// <param name="styleDescriptor">the style look of the table</param>
        /// <param name="bgColor">the Background color of the table</param>
        /// <param name="availableWidth">the width available</param>
        /// <param name="availableHeight">the height available</param>
        /// <param name="forceDisplayOnCurrentPage">forces the Element to be displayed on the current page</param>
        /// <returns>a new Tabelelement</returns>
        public static TableElement create(TableLayout layout, int previousPageBeginPosition, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY, StyleDescriptor styleDescriptor, int bgColor, int availableWidth, int availableHeight, bool forceDisplayOnCurrentPage) {
            TableElement objCreated = new TableElement();
            objCreated.setStyleDescriptor(styleDescriptor);

            objCreated.pBgColor = bgColor;
            objCreated.pLayout = layout;
            objCreated.pScreenMinX = screenMinX;
            objCreated.pScreenMinY = screenMinY;
            objCreated.pScreenMaxX = screenMaxX;
            objCreated.pScreenMaxY = screenMaxY;
            objCreated.localDrawOffsetX = 0;
            objCreated.localDrawOffsetY = 0;

            objCreated.pageBeginPositionForTable = previousPageBeginPosition;
            objCreated.firstLineDisplayedIndex = layout.getLineIndexFromPosition(objCreated.pageBeginPositionForTable);
        
            Log.logFeature("TABLE_FEATURE", "[TableElement] Creating new TableElt(" + objCreated.GetHashCode() + ") with \"previous page begin\" position:" + previousPageBeginPosition + " availableWidth:" + availableWidth + " availableHeight:" + availableHeight);

            // The width layout must be computed before computeVisibleArea, since line heights
            // depend on the column widths.
            objCreated.pLayout.computeWidthLayout(availableWidth);
            int heightDone = objCreated.computeVisibleArea(availableHeight, forceDisplayOnCurrentPage);

            if (heightDone > availableHeight || layout.getTableWidth() > availableWidth) {
                //Table too big

				// Cut the Table in height and width if necessary
                if (layout.getTableWidth() > availableWidth) {
                    //Cut the Table in the Width if necessary
                    objCreated.setWidth(availableWidth);
                } else {
                    objCreated.setWidth(layout.getTableWidth());
                }

                // A negative availableHeight means unbounded, so the height is not clamped then.
                if (availableHeight >= 0 && heightDone > availableHeight) {
                    objCreated.setHeight(availableHeight);
                } else {
                    objCreated.setHeight(heightDone);
                }

            } else {
                objCreated.setWidth(layout.getTableWidth());
                objCreated.setHeight(heightDone);
            }


            // Repeats the next-screen test after sizing; when it applies, firstLineDisplayedIndex
            // is set to -1, which getFirstSubElementBookPosition logs as wrong.
            int firstLineHeights = objCreated.pLayout.doesFirtLineFitInCurrentScreen(objCreated.pScreenMaxY-objCreated.pScreenMinY, availableHeight);
            if (!forceDisplayOnCurrentPage && firstLineHeights > 0 && availableHeight > -1) {
                //by setting a table Height lower then the heights between getOffsetInHead and pageBeginPositionForTable, the entire Table will be moved on next screen
                objCreated.setHeight(firstLineHeights);
                objCreated.firstLineDisplayedIndex = -1;
                objCreated.tableMovedonNextScreen = true;

                Log.logFeature("TABLE_FEATURE", "[TableElement] available screen size:" + availableHeight + " max screen size:" + (objCreated.pScreenMaxY-objCreated.pScreenMinY) + " first line height:" + firstLineHeights);
                Log.logFeature("TABLE_FEATURE", "[TableElement] So the first line of this table better fit on the next screen: the entire table will be moved on next screen");
            }


            Log.logFeature("TABLE_FEATURE", "[TableElement] new TableElt(" + objCreated.GetHashCode() + ") created. Width:" + objCreated.getWidth() + ". Height:" + objCreated.getHeight());

            return (objCreated);


        }


        //~ Methods ------------------------------------------------------------------------------------------


        /// <summary>
        /// Draws the Table within the view port and displays the correct portion of the text
        /// </summary>
        /// <param name="graphics">the Graphics object</param>
        /// <param name="offsetX">the offsetX</param>
        /// <param name="offsetY">the offsetY</param>
        public override void draw(Graphics graphics, int offsetX, int offsetY) {
            Log.logFeature("TABLE_FEATURE", "[draw] drawing tableElt(" + this.GetHashCode() + ") getX()+offsetX:" + (getX()+offsetX) + " getY()+offsetY:" + (getY()+offsetY)  + " localDrawOffsetX:" + localDrawOffsetX + " localDrawOffsetY:" + localDrawOffsetY + " pScreenMinX:" + pScreenMinX + " pScreenMinY:" + pScreenMinY + " pScreenMaxX:" + pScreenMaxX + " pScreenMaxY:" + pScreenMaxY);
            // drawInView returns the last line it actually drew; a mismatch with the value from
            // computeVisibleArea is only logged, then the drawn value wins.
            int localLastLineDisplayedIndex = pLayout.drawInView(graphics, getX()+offsetX, getY()+offsetY, localDrawOffsetX, localDrawOffsetY, pScreenMinX, pScreenMinY, pScreenMaxX, pScreenMaxY, pBgColor);
            Log.logAssert(this.lastLineDisplayedIndex == localLastLineDisplayedIndex, "ERROR " + this + " the last line displayed is " + localLastLineDisplayedIndex + " and the expected last line displayed is " + this.lastLineDisplayedIndex);

            this.lastLineDisplayedIndex = localLastLineDisplayedIndex;
        }

        
        /// <summary>
        /// force the table to be displayed on the current screen
        /// </summary>
        public void forceDisplayTableOnCurrentScreen() {
            tableMovedonNextScreen = false;
        }

        
        /// <summary>
        /// return the position of the table in the xml
        /// </summary>
        /// <returns>the position in the xhtml</returns>
        public int getAbsoluteTableBeginPosition() {
            return pLayout.getAbsoluteTableBeginningPosition();
        }


        /// <summary>
        /// Returns the list of Clickable Object of the underlying Selectable type (word, etc.)
        /// </summary>
        /// <returns>a list of ActiveArea</returns>
        public List<DisplayableFrame.SelectableActiveArea> getActiveAreaList() {
            return pLayout.getActiveAreaList(getX(), getY(), localDrawOffsetX, localDrawOffsetY, pScreenMinX, pScreenMinY, pScreenMaxX, pScreenMaxY);
        }

        
        /// <summary>
        /// Get the Y position of the Bottom of the specified LINE index when this table is displayed:
        /// the bottom corresponds to the display area below the text itself of the line.
        /// For the last line of the table, the height of the borders is added to the text height
        /// Return -1 if the line beginning is not in the Table
        /// </summary>
        /// <param name="lineIndex">index of the line to display</param>
        /// <returns>Y position of the Bottom Top Of the Line</returns>
        public int getBottomLineRelativeYPosition(int lineIndex) {
            // Converts a layout-relative bottom to screen Y by adding the element's Y and the
            // vertical scroll, which is negative or zero.
            int returnValue = -1;
            int subValue = pLayout.getBottomYOfLine(lineIndex);
            if (subValue >= 0) {
                returnValue = subValue + getY() + localDrawOffsetY;
            }

            return returnValue;
        }
        /// <summary>
        /// Get the Y position of the Bottom of the specified LINE index
        /// Return -1 if the line beginning is not in the Table
        /// </summary>
        /// <param name="index">index of the line to display</param>
        /// <returns>Y position of the line Beginning</returns>
        public int getBottomYOfLine(int index) {
            return pLayout.getBottomYOfLine(index);
        }

        /// <summary>
        /// get the first line displayed on the screen
        /// </summary>
        /// <returns>an int: the first line displayed</returns>
        public int getFirstDisplayedLine() {
            return firstLineDisplayedIndex;
        }

        
        /// <summary>
        /// Get the book position of the first byte of the first line on the current screen
        /// </summary>
        /// <returns>the position of the first Sub Element on the Screen</returns>
        public override int getFirstSubElementBookPosition() {
            Log.log(Log.ERROR, firstLineDisplayedIndex < 0, "wrong first line displayed index:" + firstLineDisplayedIndex);
            return pLayout.getLineBeginningPosition(firstLineDisplayedIndex);
        }


        /// <summary>
        /// get the last line displayed on the screen
        /// </summary>
        /// <returns>the index of the last line displayed</returns>
        public int getLastDisplayedLine() {
            return lastLineDisplayedIndex;
        }


        /// <summary>
        /// Gets the beginning position of the current LINE according to its index
        /// </summary>
        /// <param name="lineIndex">the current index line</param>
        /// <returns>the position in the document of the beginning of the line</returns>
        public int getLineBeginPosition(int lineIndex) {
            return pLayout.getLineBeginningPosition(lineIndex);
        }


        /// <summary>
        /// Gets the closing position of the current LINE according to its index
        /// </summary>
        /// <param name="idx">the current index line</param>
        /// <returns>the position in the document of the closing of the line</returns>
        public int getLineClosingTagPosition(int idx) {
            return pLayout.getLineClosingPosition(idx);
        }

        /// <summary>
        /// Gets the Height of the specified LINE index
        /// </summary>
        /// <param name="lineIndex">index of the line to display</param>
        /// <returns>Height of the line</returns>
        public int getLineHeight(int lineIndex) {
            return pLayout.getLineHeight(lineIndex);
        }

        /// <summary>
        /// Gets the Line index according to the position of the current element in the document
        /// </summary>
        /// <param name="position">the position to be tested in the document</param>
        /// <returns>the index line according to this position</returns>
        public int getLineIndexFromPosition(int position) {
            return pLayout.getLineIndexFromPosition(position);
        }


        /// <summary>
        /// For the lines displayed, returns the offset in the line if partially displayed
        /// </summary>
        /// <returns>the offset list</returns>
        public List<DisplayableFrame.WordSelection.LineInfo> getLineOffsetList() {
            return pLayout.getLineOffsetList(getX(), getY(), localDrawOffsetX, localDrawOffsetY, pScreenMinX, pScreenMinY, pScreenMaxX, pScreenMaxY);
            
        }

        /// <summary>
        /// Get the Y position of the bottom of the specified LINE index when this table is displayed.
        /// Return -1 if the line beginning is not in the Table
        /// </summary>
        /// <param name="lineIndex">index of the line to display</param>
        /// <returns>Y position of the Bottom of the line</returns>
        public int getLineRelativeBottomYPosition(int lineIndex) {
            int returnValue = -1;
            int subValue = pLayout.getBottomYOfLine(lineIndex);
            if (subValue >= 0) {
                returnValue = subValue + getY() + localDrawOffsetY;
            }

            return returnValue;
        }


        /// <summary>
        /// Gets the Y position of the specified LINE index when this table is displayed (real position on the Screen)
        /// Return -1 if the line beginning is not in the Table
        /// </summary>
        /// <param name="lineIndex">index of the line to display</param>
        /// <returns>Y position of the Beginning of the line</returns>
        public int getLineRelativeYPosition(int lineIndex) {
            int returnValue = -1;
            int subValue = pLayout.getLineYPosition(lineIndex);
            if (subValue >= 0) {
                returnValue = subValue + getY() + localDrawOffsetY;
            }

            return returnValue;
        }
        
        /// <summary>
        /// Gets the Y position of the specified LINE index inside the table before TableElement display process 
        /// Return -1 if the line beginning is not in the Table
        /// </summary>
        /// <param name="lineIndex">index of the line to display</param>
        /// <returns>Y position of the Beginning of the line</returns>
        public int getLineYPosition(int lineIndex) {
            int returnValue = -1;
            int subValue = pLayout.getLineYPosition(lineIndex);
            if (subValue >= 0) {
                returnValue = subValue;
            }

            return returnValue;
        }
        
        
        /// <summary>
        /// get the offset X
        /// </summary>
        /// <returns>the Offset X</returns>
        public int getLocalDrawOffsetX() {
            return localDrawOffsetX;
        }

        
        /// <summary>
        /// get the offset Y
        /// </summary>
        /// <returns>the Offset Y</returns>
        public int getLocalDrawOffsetY() {
            return localDrawOffsetY;
        }


        /// <summary>
        /// get the remaining visible portion of the last line of the Table
        /// </summary>
        /// <returns>the height remaining</returns>
        public int getOffsetOfLastLine() {
            int returnValue = -1;
            int subValue = getLastDisplayedLine();

            // Only lines taller than a whole screen have a partial remainder; otherwise -1 is
            // returned.
            if (getLineHeight(subValue) > pScreenMaxY-pScreenMinY) {
                // Height left on screen below the line's top, floored at 0; with pScreenMaxY 800
                // and line top 650 it is 150.
                returnValue = pScreenMaxY - getLineRelativeYPosition(subValue);
                if (returnValue < 0) {
                    returnValue = 0;
                }
                
                // A remainder larger than the line means the line lies entirely on screen, so it
                // is reported as -1.
                if (returnValue > getLineHeight(subValue)) {
                    returnValue = -1; //do not care, it's the first line of the table
                }
            }

            return returnValue;
        }


        /// <summary>
        /// For the <code>SelectableActiveArea</code>, returns the object list in the underlying area (WordSelection object, etc.)
        /// </summary>
        /// <returns>a list of <code>WordSelection.SelectableObject</code></returns>
        public List<DisplayableFrame.WordSelection.SelectableObject> getSelectableObjects() {
            return pLayout.getSelectableObjects(getX(), getY(), localDrawOffsetX, localDrawOffsetY, pScreenMinX, pScreenMinY, pScreenMaxX, pScreenMaxY);
        }


        /// <summary>
        /// get the starting tag of the table
        /// </summary>
        /// <returns>a TagAndAttribute that is unique to the table = name and attributes of the tag</returns>
        public TagAndAttributeStack getStartTableTag() {
            return pLayout.getStartTableTag();
        }


        /// <summary>
        /// get the Absolute position of the ending position of the table in the xhtml (from the beginning)
        /// </summary>
        /// <returns>the position of the end of the table in the xhtml</returns>
        public int getTableAbsoluteEndPosition() {
            return pLayout.getAbsoluteTableEndPosition();
        }

        
        /// <summary>
        /// get the local Table beginning position on the current screen
        /// </summary>
        /// <returns>the beginning position</returns>
        public int getTableFirstLineBeginningPosition() {
            return getLineBeginPosition(0);
        }


        /// <summary>
        /// Get the closing position of the last line of the Table
        /// </summary>
        /// <returns>the closing position of the last line</returns>
        public int getTableLastLineClosingPosition() {
            return pLayout.getLineClosingPosition(pLayout.getMaxNBCellVertical()-1);
        }


        /// <summary>
        /// get the layout container of the Table
        /// </summary>
        /// <returns>the layout of the Table</returns>
        public TableLayout getTableLayout() {
            return pLayout;
        }

        /// <summary>
        /// Returns the number of Lines
        /// </summary>
        /// <returns>the number of Line of the Table</returns>
        public int getTableNumberOfLine() {
            return pLayout.getMaxNBCellVertical();
        }


        /// <summary>
        /// Returns the real width of the Table
        /// </summary>
        /// <returns>the width of the Table</returns>
        public int getTableWidth() {
            return pLayout.getTableWidth();
        }

        /// <summary>
        /// Returns true if the table's layout was to big to be parsed dynamically.
        /// </summary>
        /// <returns>true if the table has been emergency stopped.</returns>
        public bool isEmergencyStoppedTable() {
            return pLayout.isEmergencyStoppedTable();
        }


        /// <summary>
        /// Checks if the output of the first line of the table does not fit on the screen
        /// </summary>
        /// <returns>true if the first line is above the screen limit</returns>
        public bool isFirstLineSpanOnNextScreen() {
            return isLineSpanOnNextPage(firstLineDisplayedIndex);
        }


        /// <summary>
        /// Checks if the output of the last line of the table does not fit on the screen
        /// </summary>
        /// <returns>true if the last line is below the screen limit</returns>
        public bool isLastLineSpanOnNextPage() {
            return isLineSpanOnNextPage(lastLineDisplayedIndex);
        }


        /// <summary>
        /// Checks if the output of the specified line in the table does not fit on the screen
        /// </summary>
        /// <param name="lineIndex">the index of the line</param>
        /// <returns>true if the specified line is below the screen limit</returns>
        public bool isLineSpanOnNextPage(int lineIndex) {
            bool returnValue = false;
            if (lineIndex < pLayout.getMaxNBCellVertical())  {
                // A table moved to the next screen never reports a line spanning to the next page,
                // even if its bottom is past the limit.
                returnValue = ((getLineRelativeBottomYPosition(lineIndex) > pScreenMaxY) && !(tableMovedonNextScreen));
            }

            return returnValue;
        }


        /// <summary>
        /// Checks whether this SubElement is a Table
        /// </summary>
        /// <returns>true</returns>
        public override bool isTableElement() {
            return true;
        }

        /// <summary>
        /// determines if the table' lines does not fit and starts on the next screen
        /// </summary>
        /// <returns>true if the table must be moved on the next page</returns>
        public bool isTableMovedOnNextScreen() {
            return (tableMovedonNextScreen);
        }
        
        
        /// <summary>
        /// move down one screen: recomputes all offsets. 
        /// </summary>
        /// <returns>when the answer is true, means that the computed table can be displayed, false otherwise (the table has been entirely moved onto the next screen)</returns>
        public bool recomputeVisibleArea() {
            bool returnValue = true;
            int cellIdx = firstLineDisplayedIndex;
            int sumHeight = 0;
            // Skips lines whose bottom has scrolled above the top limit, summing their heights so
            // that Y can advance by that amount.
            while (getBottomLineRelativeYPosition(cellIdx) <= pScreenMinY && cellIdx < pLayout.getMaxNBCellVertical()) {
                sumHeight += pLayout.getLineHeight(cellIdx);
                cellIdx++;
            }
            
            if (sumHeight > 0) {
                // The border width is added once when lines were skipped, to keep the next line
                // aligned below the top border.
                sumHeight += pLayout.pBorderWidth;
            }

            if (cellIdx < pLayout.getMaxNBCellVertical()) {
                pageBeginPositionForTable = pLayout.getLineBeginningPosition(cellIdx);
                returnValue = true;
            } else {
                // With every line consumed, paging resumes at the table end and false tells the
                // caller nothing is left to show.
                pageBeginPositionForTable = pLayout.getAbsoluteTableEndPosition();
                returnValue = false;
            }
            
            setY(getY() + sumHeight);
            // The available height is whatever lies between the new Y and the bottom limit.
            int newHeight = computeVisibleArea(pScreenMaxY - getY(), false);
            
            if (newHeight > pScreenMaxY - getY()) {
                setHeight(pScreenMaxY - getY());
                return returnValue;
            }
            
            setHeight(newHeight);
           
            return returnValue;
        }



        /// <summary>
        /// Resets the current table.
        /// </summary>
        public void reset() {
            pLayout.reset();
        }

        /// <summary>
        /// Resets the view port for the table in order to view the origin
        /// </summary>
        public void resetViewPort() {
            localDrawOffsetX = 0;
            localDrawOffsetY = 0;
        }


        /// <summary>
        /// Sets the list of text decorations to apply
        /// </summary>
        /// <param name="list">the list of annotation</param>
        public void setDecorationList(List<DisplayableAnnotation> list) {
            pLayout.setDecorationList(list, getX(), getY(), localDrawOffsetX, localDrawOffsetY, pScreenMinX, pScreenMinY, pScreenMaxX, pScreenMaxY);
        }

        /// <summary>
        /// Sets the list of text decorations to apply
        /// </summary>
        /// <param name="deco">the range to set as decoration</param>
        public void setTemporaryDecoration(Range deco) {
            pLayout.setTemporaryDecorationList(deco, getX(), getY(), localDrawOffsetX, localDrawOffsetY, pScreenMinX, pScreenMinY, pScreenMaxX, pScreenMaxY);
        }


        /// <summary>
        /// Updates the X local drawing offset
        /// </summary>
        /// <param name="x">the new local drawing offset X</param>
        public void updateXDrawOffset(int x) {
            Log.logFeature("TABLE_FEATURE", "[TableElement] Update of the DrawOffsetX of the TableElt(" + this.GetHashCode() + ") to the following value:" + x);
            localDrawOffsetX = x;
        }

        /// <summary>
        /// updates the Y local drawing Offset
        /// </summary>
        /// <param name="y">the new local drawing offset Y</param>
        public void updateYDrawOffset(int y) {
            Log.logFeature("TABLE_FEATURE", "[TableElement] Update of the DrawOffsetY of the TableElt(" + this.GetHashCode() + ") to the following value:" + y);
            localDrawOffsetY = y;
        }

    }
}
