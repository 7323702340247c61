/*
 * Lays out a stream of flow elements (text runs, spaces and breaks, tables and active-area
 * markers) into one LayoutedFrame page. It gives each element an x and y and records a
 * LineInformation for each closed line. Callers bind a page with setPage, reInit or
 * reinitWithPartialPage, then pass elements to addElement. Text runs are buffered into a word and
 * hyphenated if they do not fit; each element then goes to addBreakElement or addNonBreakElement,
 * which move the pen and call doLineJump to close a line, choose where it breaks and place it
 * left, right, centered or justified. A false result means the page is full: later elements are
 * only appended, and setEndInformations trims the unfinished tail, cuts active areas and saves
 * where the page ended. The nested Layout sets frame geometry, TableEngine turns table tags into a
 * TableLayout that is closed into a TableElement, and InfiniteMode uses the laid-out lines to find
 * where the previous page should begin.
 */
using System;
using System.Collections.Generic;
using com.amazon.system.drawing;
using com.selvano.common.parser;
using com.selvano.common.parser.styles;
using com.selvano.common.log;

namespace com.selvano.common.library.reader
{
    /// <summary>
    /// Holds the pen position, the index of the line being filled, its break points and its running
    /// height metrics; every add method reads and updates this shared state, so elements are
    /// expected in document order.
    /// </summary>
    public class FrameConstructor
    {
        /// <summary>
        /// Breakable-state values: STATE_NONBREAK follows a content element, STATE_ZWSPACE follows
        /// a zero-width space that came right after content, and STATE_INITIAL covers everything
        /// else; addElementInternal and addNonBreakElement move between them.
        /// </summary>
        private const int STATE_INITIAL = 0;
        private const int STATE_NONBREAK = 1;
        private const int STATE_ZWSPACE = 2;
        /// <summary>
        /// Set when an element's height metrics differ from the line's already measured ones, or by
        /// redimensionTooBigCurrentLine; doLineJump then calls repositionYElements and clears it.
        /// </summary>
        private bool changeHeightLine;
        /// <summary>
        /// Becomes true with the first element that is neither a break nor an active-area marker;
        /// until then page and line breaks jump nothing, and doLineJump adds no line spacing.
        /// </summary>
        internal bool contentInserted;
        /// <summary>
        /// Height metrics of the line being closed. The positioning methods start them at
        /// int.MinValue as an unset marker, and updateLineHeights raises them to the tallest
        /// element.
        /// </summary>
        private int currentBaselineHeight;
        private int currentDescentHeight;
        /// <summary>
        /// Alignment taken from the element that last made the line taller than baseline plus
        /// descent; repositionYElements uses it to place the slack.
        /// </summary>
        private int currentLineAlignment;
        private int currentLineHeight;

        internal StyleDescriptor currentStyle;
        internal DecorationGenerator decorationGenerator;
        /// <summary>
        /// Height of the default style's font, set by setDefaultStyle and scaled by getLineSpacing.
        /// </summary>
        private int defaultFontHeight;
        internal readonly bool disableJustifyIfWhitespaceAreTooBig;
        internal HyphenationHelper hyphenationHelper;
        /// <summary>
        /// Consecutive text runs waiting to be merged into one WordElement, so a word made of
        /// differently styled runs is measured, hyphenated and broken as one unit.
        /// </summary>
        private List<TextElement> bufferedTextElements = new List<TextElement>();

        internal readonly InfiniteMode infiniteMode;
        /// <summary>
        /// Index in layoutedPageObjects where the current line may be cut; elements from this index
        /// on move to the next line when doLineJump runs.
        /// </summary>
        private int lastBreakablePoint;
        /// <summary>
        /// Pen x: right end of the content on the current line, with pXMin and any blockquote
        /// indent included.
        /// </summary>
        internal int lastElementXPosition;
        /// <summary>
        /// Pen y: top of the line being filled; doLineJump moves it down by the line height plus
        /// spacing.
        /// </summary>
        internal int lastElementYPosition;
        internal readonly Layout layout;
        internal LayoutedFrame layoutedPage;
        /// <summary>
        /// The bound page's own element list, set by setPage, reInit or reinitWithPartialPage, so
        /// adding here changes the page directly; releaseAll sets it to null.
        /// </summary>
        internal List<FlowElement> layoutedPageObjects;
        /// <summary>
        /// Active areas opened on the page, with begin and end indexes into layoutedPageObjects;
        /// the last entry is the innermost one.
        /// </summary>
        internal List<ActiveArea> layoutedPageObjectsCachedActiveAreas;
        /// <summary>
        /// Index of the first element of the line being filled.
        /// </summary>
        private int lineStartElementIndex;
        private int pBreakableState;
        /// <summary>
        /// Whether the last content element's first character may not end, or may not start, a
        /// line, as reported by UnicodeUtils.
        /// </summary>
        private bool pCannotEndLine;
        private bool pCannotStartLine;
        internal StyleDescriptor pDefaultStyle;
        internal com.selvano.common.library.reader.hyphenation.HyphenationManager pHyphenationManager;
        internal bool pInfiniteHeightMode;
        private bool pIsZWSpace;
        internal int pLineSpacing;
        /// <summary>
        /// Last break point known to respect the line start and end rules; -1 means none.
        /// doLineJump prefers it over lastBreakablePoint.
        /// </summary>
        private int pLastCorrectBreakablePoint = -1;
        /// <summary>
        /// pCannotEndLine of the element before a zero-width space, saved before the flags are
        /// reset for the next element.
        /// </summary>
        private bool pPreviousCannotEndLine;
        /// <summary>
        /// Cleared after the first failed insertion; addElement then only appends and returns
        /// false.
        /// </summary>
        private bool canInsertMoreElement = true;
        /// <summary>
        /// Frame bounds; the width is pXMax - pXMin and the height is pYMax - pYMin.
        /// </summary>
        internal int pXMax;
        internal int pXMin;
        internal int pYMax;
        internal int pYMin;

        /// <summary>
        /// Justification cap: with 3, a gap may grow by at most 2 whitespace widths before
        /// positionJustifiedElements places the line from the left instead.
        /// </summary>
        internal readonly int disableJustifyMaxSpaceWidth = 3;
        /// <summary>
        /// Paragraph indentation and spacing, also copied into each new TableLayout; Layout can
        /// change them.
        /// </summary>
        public int PAR_INDENT = 15;
        public int PAR_SPACING = 5;
        internal TableEngine tableEngine;

		/// <summary>
		/// Exposes the infinite-height flag, under which line jumps and page breaks do not end the
		/// page, and computes the previous page's start from a page laid out that way.
		/// </summary>
		public class InfiniteMode
		{
			private readonly FrameConstructor outer_class;
			private InfiniteMode() { }
			internal InfiniteMode (FrameConstructor outer_class)
			{
				this.outer_class = outer_class;
			}
			
			/// <summary>
			/// Finds the book position where the page before pageBeginPosition should start, plus a
			/// y offset for a table line cut at its top. It marks one frame height above the bottom
			/// of the laid-out content and walks the lines upward to the first line that begins
			/// above that mark; a table in that line gets line-level handling. As a side effect it
			/// overwrites lastElementYPosition.
			/// </summary>
			internal PageBeginPositionDesc getBeginPosition(int pageBeginPosition)
			{
				Log.logFeature("TABLE_FEATURE", "[getBeginPosition] Calculating the previous page Begin Position - current page BeginPosition:" + pageBeginPosition);
				bool haveTableBeenFound;
				// determine the y position of previous page
				int i = outer_class.layoutedPageObjects.Count-1;
				bool lastVisibleElementFound = false;
				bool displayedY = false;
				PageBeginPositionDesc pageBeginPositionAndYOffset = new PageBeginPositionDesc();
				// Walk back from the last element: break elements are skipped, a page break
				// records its y, and the first other element stops the walk. If a page break
				// followed that element and its y is positive, lastElementYPosition becomes its
				// bottom; otherwise it keeps the pen's value.
				while(lastVisibleElementFound == false && i >= 0) {
					FlowElement e = outer_class.layoutedPageObjects[i];
					if (e is BreakElement) {
						if (e is BreakElement && (e as BreakElement).type == BreakElement.PAGE_BREAK)
						{
							outer_class.lastElementYPosition = e.getY();
							displayedY = true;
						}
					}else{
						lastVisibleElementFound = true;
						if(displayedY && e.getY() > 0)
						{
							outer_class.lastElementYPosition = e.getY()+e.getHeight();
						}
					}
					i--;
				}
				Log.log(Log.LogLevels.LOW_WARNING,(outer_class.lastElementYPosition < (outer_class.pYMax - outer_class.pYMin)), "Normal if previous page reached else, this is not a good previous page, but it must be !");
				// Top of the previous page: one frame height above the content's bottom, clamped
				// at 0. Example: bottom 1500 with a frame from 0 to 600 gives 900.
				int yPreviousPageFirstLine = outer_class.lastElementYPosition - (outer_class.pYMax - outer_class.pYMin);
				if(yPreviousPageFirstLine < 0)
				{
					yPreviousPageFirstLine = 0;
				}
				
				// search corresponding line
				int lineIndex;
				Log.logFeature("TABLE_FEATURE", "[getBeginPosition] Y position of the first line of the previous page should be:" + yPreviousPageFirstLine);
				lineIndex = outer_class.layoutedPage.linesInformation.Count - 1;
				if( lineIndex >= 0){
					while(outer_class.layoutedPage.linesInformation[lineIndex].getHeight() <= 0 && lineIndex>0)
					{
						lineIndex--;
					}
					
					int firstIndexLastRenderedLine = -1;
					haveTableBeenFound = false;

					i = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;
					if(lineIndex > 0)
					{
						firstIndexLastRenderedLine = outer_class.layoutedPage.linesInformation[lineIndex-1].getNextLineFirstElementIndex();
					}else{
						firstIndexLastRenderedLine = i;
					}
					
					for(int m = firstIndexLastRenderedLine ; m <= i; m++)
					{
						if(outer_class.layoutedPageObjects[m].isTableElement())
						{
							haveTableBeenFound = true;
							break;
						}
					}
				}else{
					// No line was recorded: fall back to the first element's position, or to 0
					// when the page holds no element.
					Log.log(Log.LogLevels.INTERNAL_ERROR, "No complete line has been rendered:must never be");
					if(outer_class.layoutedPageObjects.Count > 0)
					{
						pageBeginPositionAndYOffset.position = outer_class.layoutedPageObjects[0].getFirstSubElementBookPosition();
						pageBeginPositionAndYOffset.yOffset = 0;
						return pageBeginPositionAndYOffset;
					}else{
						// best thing we could do
						Log.log(Log.LogLevels.INTERNAL_ERROR, "calculated previous page : no element added to the rendered page: bug but catched");
						pageBeginPositionAndYOffset.position = 0;
						pageBeginPositionAndYOffset.yOffset = 0;
						return pageBeginPositionAndYOffset;
					}
				}

				int previousPageTableYLine = 0;
				// Without a table on the last line, its height plus spacing is counted and the
				// search starts one line higher; with a table it starts on that line.
				if(!haveTableBeenFound && lineIndex > 0)
				{
					previousPageTableYLine = previousPageTableYLine + (outer_class.layoutedPage.linesInformation[lineIndex].getHeight() + outer_class.getLineSpacing());
					lineIndex--;
				}

				Log.log(Log.LogLevels.INTERNAL_ERROR, (outer_class.layoutedPage.linesInformation[lineIndex].getY() < 0), "y of a line < 0, must not be !");
				// Climb while the line's top is at or below the previous page's top, summing
				// heights and spacing into previousPageTableYLine; lineIndex ends on the first
				// line above the mark, and the previous page begins after its last element.
				while(outer_class.layoutedPage.linesInformation[lineIndex].getY() >= yPreviousPageFirstLine && lineIndex > 0)
				{
					previousPageTableYLine = previousPageTableYLine + (outer_class.layoutedPage.linesInformation[lineIndex].getHeight() + outer_class.getLineSpacing());
					lineIndex--;
					Log.log(Log.LogLevels.INTERNAL_ERROR, (outer_class.layoutedPage.linesInformation[lineIndex].getY() < 0), "y of a line < 0, must not be !");
				}
				i = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;
				if(lineIndex>0)
				{
					// If that line holds a table with lines, the result may fall inside the table
					// instead of after the line.
					for(int m = outer_class.layoutedPage.linesInformation[lineIndex-1].getNextLineFirstElementIndex() ; m <= i ; m++)
					{
						if(outer_class.layoutedPageObjects[m].isTableElement())
						{
							TableElement t = (TableElement)outer_class.layoutedPageObjects[m];
							if(t.getTableNumberOfLine() > 0)
							{
								int tableAbsoluteStartPos = t.getAbsoluteTableBeginPosition();
								int tableFirstElementPosition = t.getTableFirstLineBeginningPosition();
								int tableLastElementPosition = t.getTableLastLineClosingPosition();
								Log.logFeature("TABLE_FEATURE", "[getBeginPosition] The previous line contains a table. Table absolute position:"+ tableAbsoluteStartPos+ ". Table first line beginning position:" + tableFirstElementPosition + ". Table last line closing position:" + tableLastElementPosition);
								
								int lastTableLine;
								// The current page begins in the table's opening, before its first
								// line: climb past every line whose last element ends at or after
								// the table start.
								if(pageBeginPosition >= tableAbsoluteStartPos && pageBeginPosition < tableFirstElementPosition)
								{
									if(lineIndex>0)
									{
										lineIndex--;
										i = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;
										while(outer_class.layoutedPageObjects[i].getLastSubElementBookPosition() >= tableAbsoluteStartPos && lineIndex>0)
										{
											lineIndex--;
											Log.log(Log.LogLevels.INTERNAL_ERROR, (outer_class.layoutedPage.linesInformation[lineIndex].getY() < 0), "y of a line < 0, must not be !");
											i = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;
										}
									}
									Log.logFeature("TABLE_FEATURE", "[getBeginPosition] The current page position is between the table absolute position and the table first element position. The previous line is regular, index:"+lineIndex);
									continue;
								}else if (pageBeginPosition >= tableFirstElementPosition)
								{
									lastTableLine = t.getLineIndexFromPosition(pageBeginPosition);
									Log.log(Log.LogLevels.INTERNAL_ERROR, (lastTableLine < 0), "The tableLineDisplayed is negative and this should not happend in this if statement");
									if(lastTableLine > 0 || lastTableLine == TableLayout.POSITION_BEFORE_FIRST_LINE)
									{
										int offsetRespectedLastTable = 0;
										// The offset is the table height below the current page's
										// first table line; it stays 0 when the page begins before
										// the first line.
										if(lastTableLine > 0)
										{
											offsetRespectedLastTable = t.getHeight() - t.getLineYPosition(lastTableLine);
										}
										Log.logFeature("TABLE_FEATURE", "[getBeginPosition] A part of the table is already displayed. The first line displayed on the current page:"+lastTableLine+"  the corresponding offset:"+offsetRespectedLastTable);
										int previousPageFirstVisibleTableLine = t.getTableNumberOfLine()-1;
										// From the last table line upward, look for the topmost
										// line whose y, shifted by the offset and by the height
										// below it (previousPageTableYLine), still reaches the
										// previous page's top; the loop stops one line past it,
										// hence the increment after.
										while(previousPageFirstVisibleTableLine >= 0 && (t.getLineRelativeYPosition(previousPageFirstVisibleTableLine)+offsetRespectedLastTable - previousPageTableYLine) >= yPreviousPageFirstLine)
										{
											previousPageFirstVisibleTableLine--;
										}
										previousPageFirstVisibleTableLine++;
										// No line qualified, as when the last line is taller than
										// the screen: use the last line.
										if(previousPageFirstVisibleTableLine == t.getTableNumberOfLine())
										{
											Log.logFeature("TABLE_FEATURE", "[getBeginPosition] Previous page contains a table which last line is bigger than the screen. So displaying this last line.");
											previousPageFirstVisibleTableLine = t.getTableNumberOfLine() - 1;
										}
										// The previous page never starts on the line the current
										// page starts with.
										if(previousPageFirstVisibleTableLine == lastTableLine)
										{
											Log.logFeature("TABLE_FEATURE", "[getBeginPosition] previous page line calculated is equal to the current displayed line. So decrementing it by one to not display the same line");
											previousPageFirstVisibleTableLine--;
										}
										Log.logFeature("TABLE_FEATURE", "[getBeginPosition] A part of the table is already displayed. Index of the first line of the table on the previous page:"+previousPageFirstVisibleTableLine);

										int value = -1;
										int yOffset = 0;
										if(previousPageFirstVisibleTableLine > -1 && previousPageFirstVisibleTableLine < t.getTableNumberOfLine())
										{
											value = t.getLineBeginPosition(previousPageFirstVisibleTableLine);
											if(t.isLineSpanOnNextPage(previousPageFirstVisibleTableLine))
											{
												// A line that continues onto the next page gets a y
												// offset of its height minus the frame height, plus
												// previousPageTableYLine and the line spacing.
												yOffset = t.getLineHeight(previousPageFirstVisibleTableLine) - outer_class.layout.getMaxHeight() + previousPageTableYLine + outer_class.getLineSpacing();
											}
											Log.logFeature("TABLE_FEATURE", "[getBeginPosition] A part of the table is already displayed. Previous page position:"+value);
										}
										// A positive position is returned directly; otherwise
										// climb lines above the table until their top, shifted by
										// the offset, is above the previous page's top.
										if(value > 0)//already displayed
										{
											pageBeginPositionAndYOffset.position = value;
											pageBeginPositionAndYOffset.yOffset = yOffset;
											return pageBeginPositionAndYOffset;
										}else{
											Log.logFeature("TABLE_FEATURE", "[getBeginPosition] A part of the table is already displayed but the previous line search should continue outside the table before the table");
											while(outer_class.layoutedPage.linesInformation[lineIndex].getY() + offsetRespectedLastTable >= yPreviousPageFirstLine && lineIndex>0)
											{
												lineIndex--;
												Log.log(Log.LogLevels.INTERNAL_ERROR, (outer_class.layoutedPage.linesInformation[lineIndex].getY() < 0), "y of a line < 0, must not be !");
											}
											i = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;
											Log.logFeature("TABLE_FEATURE", "[getBeginPosition] A part of the table is already displayed but the previous page first line isn't a table line");
											continue;
										}
									}else{
										
										// Any other table line index: climb past the lines whose
										// last element reaches the table start.
										if(lineIndex>0)
										{
											lineIndex--;
											i = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;
											while(outer_class.layoutedPageObjects[i].getLastSubElementBookPosition() >= tableAbsoluteStartPos && lineIndex>0)
											{
												lineIndex--;
												Log.log(Log.LogLevels.INTERNAL_ERROR, (outer_class.layoutedPage.linesInformation[lineIndex].getY() < 0), "y of a line < 0, must not be !");
												i = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;
											}
										}

										Log.logFeature("TABLE_FEATURE", "[getBeginPosition] A part of the table is already displayed and the first table line is the first line of the page. Previous page first line is a regular one index:"+lineIndex);
										continue;
									}
								}else{
									// The current page begins before the table start: climb past
									// every line that reaches into the table.
									while(outer_class.layoutedPageObjects[i].getLastSubElementBookPosition() >= tableAbsoluteStartPos && lineIndex>0)
									{
										lineIndex--;
										Log.log(Log.LogLevels.INTERNAL_ERROR, (outer_class.layoutedPage.linesInformation[lineIndex].getY() < 0), "y of a line < 0, must not be !");
										i = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;
									}
									Log.logFeature("TABLE_FEATURE", "[getBeginPosition] The bottom of the table is already displayed. Previous page first line is a regular one index:"+lineIndex);
									continue;
								}
								
							}
						}
					}
				}
				if(lineIndex == 0 && outer_class.layoutedPage.linesInformation[lineIndex].getY() >= yPreviousPageFirstLine)
				{
					bool noPreviousPageLine = true;
					for(int k = outer_class.layoutedPage.linesInformation[lineIndex].getNextLineFirstElementIndex() - 1;k >= 0;k--) {
						
						if(outer_class.layoutedPageObjects[k].getY() < yPreviousPageFirstLine && !outer_class.layoutedPageObjects[k].isBreakElement())
						{
							// this is not a correct previous page not enough lines
							noPreviousPageLine = false;
						}
					}
					if(noPreviousPageLine) {
						pageBeginPositionAndYOffset.position = outer_class.layoutedPageObjects[0].getFirstSubElementBookPosition();
						pageBeginPositionAndYOffset.yOffset = 0;
						return pageBeginPositionAndYOffset;
					}
				}
				// Step back over active-area markers so the position comes from a content or break
				// element.
				while(outer_class.layoutedPageObjects[i].isActiveAreaElement() && i>0)
				{
					i--;
				}

				int previousPageElementPosition = outer_class.layoutedPageObjects[i].getLastSubElementBookPosition();
				// Step back over break elements that end exactly where the next element starts, so
				// the returned position is not shared with the following element.
				if(i+1 < outer_class.layoutedPageObjects.Count)
				{
					int currentPageElementPosition = outer_class.layoutedPageObjects[i+1].getFirstSubElementBookPosition();
					while(i > 0 && outer_class.layoutedPageObjects[i].isBreakElement() && previousPageElementPosition == currentPageElementPosition)
					{
						i--;
						previousPageElementPosition = outer_class.layoutedPageObjects[i].getLastSubElementBookPosition();
					}
				}
				Log.logFeature("TABLE_FEATURE", "[getBeginPosition] The Previous page first line is a regular line. Line found:"+lineIndex+", the previous page position:"+previousPageElementPosition+" and the element index:"+i);
				pageBeginPositionAndYOffset.position = previousPageElementPosition;
				pageBeginPositionAndYOffset.yOffset = 0;
				return pageBeginPositionAndYOffset;
			}

			internal bool isInfiniteModeActivated ()
			{
				return outer_class.pInfiniteHeightMode;
			}
			
			/// <summary>
			/// Once set, it stays on until initPage clears it for the next page.
			/// </summary>
			internal void setInfiniteMode ()
			{
				outer_class.pInfiniteHeightMode = true;
			}
		}

        /// <summary>
        /// Frame geometry and spacing setters that write straight into the outer constructor's
        /// fields.
        /// </summary>
        public class Layout
        {
            FrameConstructor outer_class;

            Layout() { }

            internal Layout(FrameConstructor outer_class)
            {
                this.outer_class = outer_class;
            }

            internal int getMaxHeight()
            {
                return outer_class.pYMax - outer_class.pYMin;
            }

            internal int getMaxWidth()
            {
                return getMaxWidthWithStyle(outer_class.currentStyle);
            }


            /// <summary>
            /// Frame width minus the style's blockquote indent, which is computed from the frame
            /// width. Example: a frame from 0 to 480 with an indent of 40 gives 440.
            /// </summary>
            internal int getMaxWidthWithStyle(StyleDescriptor style)
            {
                return outer_class.pXMax - outer_class.pXMin - style.getBQIndent(outer_class.pXMax - outer_class.pXMin);
            }

            public void setHyphenationManager(com.selvano.common.library.reader.hyphenation.HyphenationManager m)
            {
                outer_class.pHyphenationManager = m;
            }

            internal void setLineSpacing(int lineSpacing)
            {
                outer_class.pLineSpacing = lineSpacing;
            }

            /// <summary>
            /// Keeps pYMin and moves pYMax, so the frame grows or shrinks at the bottom.
            /// </summary>
            internal void setMaxHeight(int height)
            {
                outer_class.pYMax = outer_class.pYMin + height;
            }

            internal void setParagraphDefaultIndentation(int newParagraphIndentation)
            {
                outer_class.PAR_INDENT = newParagraphIndentation;
            }

            internal void setParagraphSpacing(int newParagraphSpacing)
            {
                outer_class.PAR_SPACING = newParagraphSpacing;
            }

            internal void setSize(int xMin, int yMin, int xMax, int yMax)
            {
                Log.log(Log.LogLevels.INTERNAL_ERROR, (xMax - xMin <= 0 || yMax - yMin <= 0), "Frame created with a bad size :width=" + (xMax - xMin) + "; height=" + (yMax - yMin));
                Log.log(Log.LogLevels.INTERNAL_ERROR, (xMin < 0 || yMin < 0 || xMax <= 0 || yMax <= 0), "Bad frame location x=" + xMin + " to " + xMax + "; y=" + yMin + " to " + yMax);
                // A real geometry change tells the table engine to reset the current table's
                // layout; the pen then moves to the frame's top-left corner, without blockquote
                // indent.
                if (xMin != outer_class.pXMin || yMin != outer_class.pYMin || xMax != outer_class.pXMax || yMax != outer_class.pYMax)
                {
                    outer_class.tableEngine.pageSizeHasChanged();
                }
                outer_class.pXMin = xMin;
                outer_class.lastElementXPosition = xMin;
                outer_class.pYMin = yMin;
                outer_class.lastElementYPosition = yMin;
                outer_class.pXMax = xMax;
                outer_class.pYMax = yMax;
            }
        }

        /// <summary>
        /// Builds tables from table tags: beginNewTable starts a TableLayout in pageTableData,
        /// insertTableComponent feeds rows, cells and nested tags into it, addElement routes
        /// content into it while it is open, and closeInProgressTable turns the result into a
        /// TableElement added to the page.
        /// </summary>
        public class TableEngine
        {
            FrameConstructor outer_class;
            int backgroundColor;
            ImageFactory imageFactory;
            internal LayoutedFrame.PageTableData pageTableData;
            int pDefaultCellPadding;
            internal BookViewManager.TableLimiter tableLimiter;
            private bool tableLimitReached;
            private TableEngine() { }

            public TableEngine(FrameConstructor constructor)
            {
                this.outer_class = constructor;
            }

            /// <summary>
            /// Returns true when a table is open and the element went into its layout; the table
            /// limiter then checks how far the element lies past the table start. Example: a table
            /// at 1000 and an element at 1800 pass 800.
            /// </summary>
            internal bool addElement(FlowElement element)
            {
                bool returnValue = false;
                if (outer_class.tableEngine.isTableInProgress())
                {
                    outer_class.tableEngine.getTableLayout().addElement(element, outer_class.currentStyle);
                    returnValue = true;
                    int offsetFromTableStart = element.getFirstSubElementBookPosition() - this.getAbsoluteTableBeginningPosition();
                    if (tableLimiter.limitReached(offsetFromTableStart))
                    {
                        Log.logFeature("TABLE_FEATURE", "[addElement] The table limit was exceeded, setting the variable to true...");
                        tableLimitReached = true;
                    }
                }
                return returnValue;
            }

            /// <summary>
            /// Replaces any current table data, marks a table in progress and clears the limit
            /// flag.
            /// </summary>
            public void beginNewTable(int padding, int border, int width, int tableBgColor, int borderColor,
                    short tableStartTag, AttributeStack tableStartAttributeStack, int tableStartPosition)
            {
                pageTableData.currentTableData = createTableLayout(padding, border, width, tableBgColor, borderColor, tableStartTag, tableStartAttributeStack, tableStartPosition, outer_class.pHyphenationManager);
                Log.logFeature("TABLE_FEATURE", "[pageSettingsHasChanged] Table in progress set to true");
                pageTableData.tableInProgress = true;
                tableLimitReached = false;
            }

            /// <summary>
            /// Returns true when there is no table data, since nothing is added. Otherwise it
            /// records the end position, builds a TableElement sized to the frame and to the
            /// remaining height (-1 in infinite mode), adds it as an ordinary element and returns
            /// that insertion's result.
            /// </summary>
            public bool closeInProgressTable(int parserPosition)
            {
                if (pageTableData.currentTableData == null)
                {
                    // table dropped
                    return true;
                }
                pageTableData.currentTableData.setAbsoluteTableEndPosition(parserPosition);
                int availableHeight = 0;
                if (outer_class.infiniteMode.isInfiniteModeActivated())
                {
                    availableHeight = -1;
                }
                else
                {
                    availableHeight = outer_class.getAvailableHeight();
                }
                int pageBeginPosition = outer_class.layoutedPage.getPageBeginPosition();
                Log.logFeature("TABLE_FEATURE", "[closeInProgressTable] Creating table and adding to FrameConstructor. Table position between @" + pageTableData.currentTableData.getAbsoluteTableBeginningPosition() + " and @" + parserPosition + " \"Previous Page begin\" positon:" + pageBeginPosition);

                // The last argument tells the table whether it is the first content on the page.
                TableElement currentTable = TableElement.create(pageTableData.currentTableData, pageBeginPosition, outer_class.pXMin, outer_class.pYMin, outer_class.pXMax, outer_class.pYMax, outer_class.currentStyle, backgroundColor, outer_class.layout.getMaxWidth(), availableHeight, !outer_class.contentInserted);
                Log.logFeature("TABLE_FEATURE", "[pageSettingsHasChanged] Table in progress set to false");
                pageTableData.tableInProgress = false;
                tableLimitReached = false;

                bool firstInsertionDone = outer_class.addElement(currentTable);
                // An emergency-stopped table only logs differently; both paths return the
                // insertion result.
                if (currentTable.isEmergencyStoppedTable())
                {
                    Log.logFeature("TABLE_FEATURE", "[closeInProgressTable] This is an emergency stopped table, so the break line following position is:" + currentTable.getLastSubElementBookPosition());
                    return firstInsertionDone;
                }
                Log.logFeature("TABLE_FEATURE", "[closeInProgressTable] Adding break line at the end of the table with position:" + parserPosition);
                return firstInsertionDone;
            }

            /// <summary>
            /// Builds a pending TableLayout for an opening TABLE tag only, with defaults: padding
            /// -1 becomes the default cell padding, border -1 becomes 0, and a width of 0 or less
            /// becomes 0; borderColor is passed as read. Any other tag, or a closing one, logs an
            /// error and returns null.
            /// </summary>
            public TableLayout createTableBegin(int tag, bool isClosing, bool stackNeutral, AttributeStack tagAttrStack, int tagPosition)
            {
                TableLayout result = null;
                int tablePadding = tagAttrStack.attributeIntValue(AttributeID.CELLPADDING);
                int tableBorder = tagAttrStack.attributeIntValue(AttributeID.BORDER);
                int tableWidth = tagAttrStack.attributeIntValue(AttributeID.TABLEWIDTH);
                int tableBgcolor = tagAttrStack.attributeIntValue(AttributeID.BGCOLOR);
                int borderColor = tagAttrStack.attributeIntValue(AttributeID.CURRENT_BORDER_COLOR);

                if (tag == TagID.TABLE)
                {
                    if (!isClosing)
                    {
                        if (tablePadding == -1)
                        {
                            tablePadding = this.pDefaultCellPadding;
                        }
                        if (tableBorder == -1)
                        {
                            tableBorder = 0;
                        }
                        if (tableWidth <= 0)
                        {
                            tableWidth = 0;
                        }
                        Log.logFeature("TABLE_FEATURE", "[insertTableComponent] Inserting pending table beginning:" + tagPosition);
                        return createTableLayout(tablePadding, tableBorder, tableWidth, tableBgcolor, borderColor, (short)tag, tagAttrStack, tagPosition, outer_class.pHyphenationManager);
                    }
                    Log.logFeature("TABLE_FEATURE", "[insertTableComponent] ERROR can't insert pending table end");
                    Log.log(Log.LogLevels.INTERNAL_ERROR, "can't insert pending table end");
                    return result;
                }
                Log.logFeature("TABLE_FEATURE", "[insertTableComponent] ERROR Only table beginning tag can be inserted as pending");
                Log.log(Log.LogLevels.INTERNAL_ERROR, "Only table beginning tag can be inserted as pending");
                return result;
            }

            /// <summary>
            /// New TableLayout sharing the frame's image factory, limiter, decoration generator and
            /// hyphenation helper, and copying its paragraph spacing, indentation, line spacing and
            /// default style.
            /// </summary>
            public TableLayout createTableLayout(int padding, int border, int width, int tableBgColor, int borderColor, short tableStartTag, AttributeStack tableStartAttributeStack, int tableStartPosition, com.selvano.common.library.reader.hyphenation.HyphenationManager hyphenationManager)
            {
                TableLayout table = new TableLayout(imageFactory, this.tableLimiter, outer_class.decorationGenerator, outer_class.hyphenationHelper);
                table.setStartTableTag(tableStartTag, tableStartAttributeStack, tableStartPosition);
                table.setBorderWidth(border);
                table.setCellPadding(padding);
                table.setParagraphSpacing(outer_class.PAR_SPACING);
                table.setParagraphIndentation(outer_class.PAR_INDENT);
                table.setLineSpacing(outer_class.pLineSpacing);
                table.setHyphenationManager(hyphenationManager);
                table.setDefaultStyle(outer_class.pDefaultStyle);
                table.setMinTableWidth(width);
                table.setBgColor(tableBgColor);
                table.setBorderColor(borderColor);
                return table;
            }

            /// <summary>
            /// Drops the table data, if any, and clears the limit flag.
            /// </summary>
            public void flushInProgressTable()
            {
                if (pageTableData != null)
                {
                    pageTableData.resetTableData();
                }
                tableLimitReached = false;
            }

            public int getAbsoluteTableBeginningPosition()
            {
                int result = -1;
                if (pageTableData.currentTableData != null)
                {
                    result = pageTableData.currentTableData.getAbsoluteTableBeginningPosition();
                }
                return result;
            }

            public int getAbsoluteTableEndPosition()
            {
                int result = -1;
                if (pageTableData.currentTableData != null)
                {
                    result = pageTableData.currentTableData.getAbsoluteTableEndPosition();
                }
                return result;
            }

            /// <summary>
            /// The table's begin position serves as its id here; the result is -1 when the limit
            /// was not reached.
            /// </summary>
            public int getTableExceedingLimitID()
            {
                int result = -1;
                if (tableLimitReached)
                {
                    result = getAbsoluteTableBeginningPosition();
                }
                return result;
            }

            internal TableLayout getTableLayout()
            {
                if (pageTableData == null)
                {
                    return null;
                }
                return pageTableData.currentTableData;
            }

            /// <summary>
            /// Applies one table tag to the table under construction, then forwards the tag to the
            /// table's tag stack; it returns false only when closing the table fails to add it to
            /// the page.
            /// </summary>
            public bool insertTableComponent(int tag, bool isClosing, bool stackNeutral, AttributeStack tagAttrStack, int tagPosition)
            {
                bool firstInsertionDone = true;
                int tablePadding = tagAttrStack.attributeIntValue(AttributeID.CELLPADDING);
                int tableBorder = tagAttrStack.attributeIntValue(AttributeID.BORDER);
                int cellColSpan = tagAttrStack.attributeIntValue(AttributeID.COLSPAN);
                int cellRowSpan = tagAttrStack.attributeIntValue(AttributeID.ROWSPAN);
                int tableWidth = tagAttrStack.attributeIntValue(AttributeID.TABLEWIDTH);
                int tableBgcolor = tagAttrStack.attributeIntValue(AttributeID.BGCOLOR);
                int borderColor = tagAttrStack.attributeIntValue(AttributeID.CURRENT_BORDER_COLOR);
                int textColor = tagAttrStack.attributeIntValue(AttributeID.CURRENT_TEXT_COLOR);
                // A missing text color (-1) defaults to 0.
                if (textColor == -1)
                {
                    textColor = 0;
                }
                switch (tag)
                {
                    case TagID.TABLE:
                        if (isClosing)
                        {
                            Log.logFeature("TABLE_FEATURE", "[insertTableComponent] End of the table. Table end position:" + tagPosition);
                            firstInsertionDone = closeInProgressTable(tagPosition);
                        }
                        else
                        {
                            if (tablePadding == -1)
                            {
                                tablePadding = this.pDefaultCellPadding;
                            }
                            if (tableBorder == -1)
                            {
                                tableBorder = 0;
                            }
                            // A missing border color takes the current text color.
                            if (borderColor == -1)
                            {
                                borderColor = outer_class.currentStyle.getTextProperties().getTextColor();
                            }
                            if (tableWidth <= 0)
                            {
                                tableWidth = 0;
                            }
                            Log.logFeature("TABLE_FEATURE", "[insertTableComponent] Creating table object. Table absolute begin position:" + tagPosition);
                            beginNewTable(tablePadding, tableBorder, tableWidth, tableBgcolor, borderColor, (short)tag, tagAttrStack, tagPosition);
                        }
                        break;
                    case TagID.TR:
                        // Rows and cells expect an open table; a closing tag without table data
                        // leaves the switch early, but updateTableTagStack still runs.
                        Log.log(Log.LogLevels.INTERNAL_ERROR, ((pageTableData.currentTableData == null) || (pageTableData.currentTableData.isEmergencyStoppedTable())), "should not be in this state");
                        if (isClosing)
                        {
							 if(pageTableData.currentTableData == null)break;
                            pageTableData.currentTableData.closeLine(tagPosition);

                        }
                        else
                        {
                            pageTableData.currentTableData.openLineNoImplicit(tableBgcolor, tagPosition);

                        }
                        break;
                    case TagID.TD:
                    case TagID.TH:
                        Log.log(Log.LogLevels.INTERNAL_ERROR, ((pageTableData.currentTableData == null) || (pageTableData.currentTableData.isEmergencyStoppedTable())), "should not be in this state");
                        if (isClosing)
                        {
							 if(pageTableData.currentTableData == null)break;
                            pageTableData.currentTableData.closeCell();
                        }
                        else
                        {
                            // Spans of 0 or less become 1, and a width of 0 or less becomes 0.
                            if (cellColSpan <= 0)
                            {
                                cellColSpan = 1;
                            }
                            if (cellRowSpan <= 0)
                            {
                                cellRowSpan = 1;
                            }
                            if (tableWidth <= 0)
                            {
                                tableWidth = 0;
                            }
                            pageTableData.currentTableData.openCellNoImplicit(cellColSpan, cellRowSpan, tableWidth, tableBgcolor, textColor, tagPosition);

                        }
                        break;
                    // Section tags need no table action; only the tag stack update below applies.
                    case TagID.THEAD:
                    case TagID.TBODY:
                    case TagID.TFOOT:
                        break;
                    default:
                        Log.logAssert(false, "should not reach");
                        break;
                }
                // updateTableTagStack ignores TABLE itself and acts only while a table is in
                // progress.
                updateTableTagStack(isClosing, stackNeutral, (short)tag, tagAttrStack, tagPosition);
                return firstInsertionDone;
            }

            internal bool isTableInProgress()
            {
                if (pageTableData == null)
                {
                    return false;
                }
                return pageTableData.tableInProgress;
            }

            public bool isTableLimitExceeded()
            {
                return tableLimitReached;
            }

            /// <summary>
            /// Resets the table data when page settings change, dropping any table under
            /// construction.
            /// </summary>
            internal void pageSettingsHasChanged()
            {
                if (pageTableData != null)
                {
                    Log.logFeature("TABLE_FEATURE", "[pageSettingsHasChanged] current table is set to null");
                    pageTableData.resetTableData();
                }
            }

            /// <summary>
            /// Keeps the current table data and only resets its current layout.
            /// </summary>
            internal void pageSizeHasChanged()
            {
                if ((pageTableData != null) && (pageTableData.currentTableData != null))
                {
                    pageTableData.currentTableData.resetCurrentLayout();
                }
            }

            /// <summary>
            /// Applies the style, which may insert a paragraph break, then closes the current,
            /// already parsed table at its recorded end position; returns false when that table was
            /// emergency stopped.
            /// </summary>
            public bool reuseAlreadyParsedTable(StyleDescriptor style)
            {
                Log.logFeature("TABLE_FEATURE", "[reuseAlreadyParsedTable] reusing already parsed table");
                outer_class.setNewCurrentStyle(style);
                closeInProgressTable(pageTableData.currentTableData.getAbsoluteTableEndPosition());
                return !pageTableData.currentTableData.isEmergencyStoppedTable();
            }

            internal void setCurrentPageTableData(LayoutedFrame.PageTableData tableData)
            {
                pageTableData = tableData;
            }

            internal void setDefaultValues(int bgColor, int defaultCellPadding, ImageFactory imageFact)
            {
                backgroundColor = bgColor;
                pDefaultCellPadding = defaultCellPadding;
                imageFactory = imageFact;
            }

            /// <summary>
            /// Mirrors open and close tags other than TABLE into the table's own tag stack,
            /// skipping stack-neutral tags.
            /// </summary>
            public void updateTableTagStack(bool isClosing, bool stackNeutral, short tag, AttributeStack currentAttrStack, int parserPosition)
            {
                if (isTableInProgress() && tag != TagID.TABLE)
                {
                    if (isClosing)
                    {
                        if (!stackNeutral)
                        {
                            pageTableData.currentTableData.closeTag(tag, parserPosition);
                        }
                    }
                    else if (!stackNeutral)
                    {
                        pageTableData.currentTableData.addTag(tag, currentAttrStack, parserPosition);
                    }
                }
            }
        }

        /// <summary>
        /// The element lists created here are replaced by the page's own lists when a page is
        /// bound.
        /// </summary>
        internal FrameConstructor(BookViewManager.TableLimiter limiter, DecorationGenerator decorationGenerator)
        {
            layout = new Layout(this);
            infiniteMode = new InfiniteMode(this);
            pInfiniteHeightMode = false;
            tableEngine = new TableEngine(this);
            tableEngine.pageTableData = new LayoutedFrame.PageTableData();
            tableEngine.tableLimiter = limiter;
            this.decorationGenerator = decorationGenerator;
            layoutedPageObjects = new List<FlowElement>();
            layoutedPageObjectsCachedActiveAreas = new List<ActiveArea>();
        }

        /// <summary>
        /// Appends a break element and applies it; a skipped break is not added and counts as
        /// success. Returns false when the break ends the page.
        /// </summary>
        private bool addBreakElement(BreakElement breakElement)
        {
            bool firstInsertionDone = true;
            if (willSkipElement(breakElement))
            {
                return firstInsertionDone;
            }
            Log.log(Log.LogLevels.INTERNAL_ERROR, ((layoutedPageObjects.Count < 1) && (breakElement.type != BreakElement.PAGE_BEGIN)), "Page Begin not initialized");
            layoutedPageObjects.Add(breakElement);
            switch (breakElement.type)
            {
                case BreakElement.SPACE:
                    // A space may close the line when it reaches the right edge.
                    return addSpace(true, breakElement.getWidth());

                case BreakElement.BREAK:
                case BreakElement.PARAGRAPH_BREAK:
                case BreakElement.INDENT_BREAK:
                    return newParagraph(breakElement);

                case BreakElement.PAGE_BREAK:
                    // Before any content, page and line breaks jump nothing: the line simply
                    // starts after them.
                    if (!contentInserted)
                    {
                        lineStartElementIndex = layoutedPageObjects.Count;
                        return firstInsertionDone;
                    }
                    return addPageJump();

                case BreakElement.LINE_BREAK:
                    if (!contentInserted)
                    {
                        lineStartElementIndex = layoutedPageObjects.Count;
                        return firstInsertionDone;
                    }
                    return addLineJump();

                // Page start: apply the element's text properties, reset the pen and line state,
                // and start the first line after this element.
                case BreakElement.PAGE_BEGIN:
                    Log.log(Log.LogLevels.INTERNAL_ERROR, (layoutedPageObjects.Count > 1), "this is not normal");
                    currentStyle = new StyleDescriptor(currentStyle, breakElement.getTextProperties());
                    initPage();
                    lineStartElementIndex = layoutedPageObjects.Count;
                    return firstInsertionDone;
            }
            Log.log(Log.LogLevels.INTERNAL_ERROR, true, "ERROR");
            return firstInsertionDone;
        }

        /// <summary>
        /// Public entry for each element. Text runs are buffered and return true; any other element
        /// first flushes the buffer as one word and is then laid out. After a false result every
        /// later element is only appended.
        /// </summary>
        internal bool addElement(FlowElement element)
        {
            bool firstInsertionDone = true;

            if (!canInsertMoreElement)
            {
                layoutedPageObjects.Add(element);
                return false;
            }

            // Breaks and active-area markers do not count as content.
            if (!element.isBreakElement() && !element.isActiveAreaElement())
            {
                contentInserted = true;
            }

            // buffered if text element => cannot break current Text with differents styles states
            if (element.isTextElement())
            {
                bufferedTextElements.Add((TextElement)element);
            }
            else
            {
                // A failed flush leaves this element appended without layout.
                firstInsertionDone = processBufferedTextElement();
                if (!firstInsertionDone)
                {
                    layoutedPageObjects.Add(element);
                }
                else
                {
                    firstInsertionDone = addElementInternal(element);
                }
            }

            if (!firstInsertionDone)
            {
                // this will prevent any further insertion, any element added after a false value is ignored
                canInsertMoreElement = false;
            }

            return firstInsertionDone;
        }

        /// <summary>
        /// Routes breaks to addBreakElement and everything else to addNonBreakElement, keeping the
        /// zero-width-space state between them.
        /// </summary>
        private bool addElementInternal(FlowElement element)
        {
            Log.log(Log.LogLevels.INTERNAL_ERROR, ((pXMax - pXMin <= 0) || (pYMax - pYMin <= 0)), "Frame created with a bad size :width=" + (pXMax - pXMin) + "; height=" + (pYMax - pYMin));
            Log.log(Log.LogLevels.INTERNAL_ERROR, ((pXMin < 0 || pYMin < 0 || pXMax <= 0 || pYMax <= 0)), "Bad frame location x=" + pXMin + " to " + pXMax + "; y=" + pYMin + " to " + pYMax);
            if (element.isBreakElement())
            {
                bool firstInsertionDone = addBreakElement((BreakElement)element);
                // After a zero-width space: if it followed content, enter STATE_ZWSPACE so the
                // next element can decide whether breaking there is allowed; otherwise reset to
                // STATE_INITIAL.
                if (firstInsertionDone && pIsZWSpace)
                {
                    if (pBreakableState == STATE_NONBREAK)
                    {
                        pBreakableState = STATE_ZWSPACE;
                    }
                    else
                    {
                        pBreakableState = STATE_INITIAL;
                    }
                }
                return firstInsertionDone;
            }
            // pCannotEndLine still holds the previous content element's flag; save it before both
            // flags are reset for the new element.
            int pStackedBreakableState = pBreakableState;
            if (pStackedBreakableState == STATE_ZWSPACE)
            {
                pPreviousCannotEndLine = pCannotEndLine;
            }
            pCannotEndLine = false;
            pCannotStartLine = false;
            return addNonBreakElement(element);
        }

        /// <summary>
        /// Replays the elements carried over from the previous page onto a new page. The loop stops
        /// after the first failed insertion, except that every text run of one word is still passed
        /// to addElement.
        /// </summary>
        private bool addFlowelementVector(List<FlowElement> v)
        {
            bool firstInsertionDone = true;
            Log.log(Log.LogLevels.INTERNAL_ERROR, ((v == null) || (v.Count < 1)), "wrong call to reInit");
            if (v == null)
            {
                return true;
            }
            int n = v.Count;
            for (int i = 0; (i < n && firstInsertionDone != false); i++)
            {
                // Parse the vector and instantiate the elements
                FlowElement e = v[i];
                // An active area with no end continues beyond this page; either way it begins on
                // this page.
                if (e.isActiveAreaElement())
                {
                    ActiveAreaElement aae = (ActiveAreaElement)e;
                    if (aae.activeArea.getEnd() < 0)
                    {
                        aae.activeArea.setActivAreaCuttingInfo(ActiveArea.CUTTING_INFO_ENDING_NOT_ON_PAGE | ActiveArea.CUTTING_INFO_BEGINNING_ON_PAGE);
                    }
                    else
                    {
                        aae.activeArea.setActivAreaCuttingInfo(ActiveArea.CUTTING_INFO_BEGINNING_ON_PAGE);
                    }
                    beginningOfActiveArea(aae.activeArea, aae.getLastSubElementBookPosition());
                }
                else if (e.isTableElement())
                {
                    // A carried table gets a new view sized to the remaining height and the frame,
                    // and becomes the page's current table data.
                    int currentPageBeginPosition = layoutedPage.getPageBeginPosition();
                    Log.logFeature("TABLE_FEATURE", "[addFlowelementVector] Adding new TableElement view in the current page with current page begin position:" + currentPageBeginPosition);
                    TableElement table = TableElement.create((TableElement)e, getAvailableHeight(), currentPageBeginPosition, new Dimension(layout.getMaxWidth(), layout.getMaxHeight()), !contentInserted);
                    layoutedPage.pageTableData.currentTableData = table.getTableLayout();
                    tableEngine.setCurrentPageTableData(layoutedPage.pageTableData);
                    firstInsertionDone = addElement(table);
                }
                else if (e.isWordElement())
                {
                    // Words are split back into their text runs so buffering and hyphenation run
                    // again on this page.
                    WordElement we = (WordElement)e;
                    for (int j = 0; j < we.getNBTextElements(); j++)
                    {
                        firstInsertionDone &= addElement(we.getTextElements(j));
                    }
                }
                else if (e.isHyphenElement())
                {
                    // in order to rendered correctly, the hyphenElement will be regenerated when parsing the wordElement
                }
                else
                {
                    firstInsertionDone = addElement(e);
                }

                // The style of each replayed element becomes the current style.
                currentStyle = e.getStyleDescriptor();
            }
            return firstInsertionDone;
        }

        /// <summary>
        /// Closes the current line unconditionally: a whitespace-width step puts the break point at
        /// the list end, then a forced jump closes the line without justification.
        /// </summary>
        private bool addLineJump()
        {
            addSpace(false, currentStyle.getFont().getWhitespaceWidth());
            return doLineJump(true);
        }

        /// <summary>
        /// Appends a content element and advances the pen, wrapping lines and detecting the page
        /// end. Returns false when the element does not fit vertically on a page that already shows
        /// content, or when a table can move down.
        /// </summary>
        private bool addNonBreakElement(FlowElement element)
        {
            bool firstInsertionDone = true;
            Log.log(Log.LogLevels.INTERNAL_ERROR, (layoutedPageObjects.Count < 1), "Page Begin not initialized");
            layoutedPageObjects.Add(element);
            if (element.isWordElement() || element.isTextElement())
            {
                char firstCharacter = '\0';
                if (element.isWordElement() && ((WordElement)element)._text.length() > 0)
                {
                    WordElement wordElement = (WordElement)element;
                    firstCharacter = wordElement._text.charAt(0);
                }
                else if (element.isTextElement() && ((TextElement)element)._text.length() > 0)
                {
                    TextElement textElement = (TextElement)element;
                    firstCharacter = textElement._text.charAt(0);
                }
                // The first character (NUL for empty text) sets this element's line start and end
                // flags.
                if (UnicodeUtils.cannotEndLine(firstCharacter))
                {
                    pCannotEndLine = true;
                }
                if (UnicodeUtils.cannotStartLine(firstCharacter))
                {
                    pCannotStartLine = true;
                }
            }
            // A zero-width-space break becomes valid only if the element before it may end a line
            // and this one may start a line.
            if ((pBreakableState == STATE_ZWSPACE))
            {
                if (!pPreviousCannotEndLine && !pCannotStartLine)
                {
                    pLastCorrectBreakablePoint = lastBreakablePoint;
                }
            }
            pBreakableState = STATE_NONBREAK;
            int elementWidth = element.getWidth();
            // Wider than a line: text stays and is cut by line jumps; any other element is removed
            // and counted as width 0.
            if (elementWidth > layout.getMaxWidth())
            {
                if (element.isWordElement() || element.isTextElement())
                {
                    Log.log(Log.LogLevels.LOW_WARNING, "Text Element too large! --> Possible if a text is hyphenated at the end of a screen, and preHyphen was not inserted due to the lack of space and postHyphen element is larger than screen");
                }
                else
                {
                    Log.log(Log.LogLevels.INTERNAL_ERROR, "Element bigger than the screen (not a textElement) --> removed");
                    layoutedPageObjects.RemoveAt(layoutedPageObjects.Count - 1);
                    elementWidth = 0;
                }
            }
            Log.log(Log.LogLevels.INTERNAL_ERROR, (lastElementXPosition > pXMax), "pb");
            bool isInsertable = checkLineInsertable(elementWidth);
            lastElementXPosition += elementWidth;
            if (!isInsertable)
            {
                // Each line jump carries the elements after the break point to a new line; repeat
                // until the pen is back within the frame or the page is full.
                while (lastElementXPosition > pXMax && (firstInsertionDone != false))
                {
                    firstInsertionDone = doLineJump(false);
                }
            }
            // Too tall for the remaining height: if no visible or table line exists yet, the
            // element is accepted at the top; otherwise the page ends.
            if (!pInfiniteHeightMode && element.getHeight() > pYMax - lastElementYPosition)
            {
                bool wrongState = true;
                for (int k = 0; k < layoutedPage.linesInformation.Count; k++)
                {
                    LineInformation li = layoutedPage.linesInformation[k];
                    if (li.isVisible() || li.containsTable())
                    {
                        wrongState = false;
                        break;
                    }
                }
                if (wrongState)
                {
                    lastElementYPosition = pYMin;
                    firstInsertionDone = true;
                }
                else
                {
                    firstInsertionDone = false;
                }
            }
            // A table ends its line; a table that can move down also ends the page.
            if (firstInsertionDone && element.isTableElement())
            {
                doLineJump(false);
                if (((TableElement)element).canMoveDown())
                {
                    firstInsertionDone = false;
                    return firstInsertionDone;
                }
            }

            return firstInsertionDone;
        }

        private bool addPageJump()
        {
            addLineJump();
            if (layoutedPage.linesInformation.Count > 0)
            {
                LineInformation li = layoutedPage.linesInformation[layoutedPage.linesInformation.Count - 1];
                li.setBottomMargin(pYMax - pYMin - li.getHeight());
            }
            lastElementYPosition += pYMax - pYMin;
            return pInfiniteHeightMode;
        }

        /// <summary>
        /// Advances the pen by a space or, with isSpace false, by a fixed step used to close lines,
        /// and updates the break point. Returns false when a space forces a line jump that ends the
        /// page.
        /// </summary>
        private bool addSpace(bool isSpace, int width)
        {
            bool firstInsertionDone = true;
            pIsZWSpace = false;
            int spaceWidth = width;
            Log.log(Log.LogLevels.INTERNAL_ERROR, (lastElementXPosition > pXMax), "pb");
            // A space that starts beyond the right edge adds no width; non-space steps always add
            // theirs.
            if (!isSpace || lastElementXPosition <= pXMax)
            {
                lastElementXPosition += spaceWidth;
                if ((isSpace && width == 0) == true)
                {
                    pIsZWSpace = true;
                }
                // The break point falls after the space; a zero-width space gives a break point
                // that is not marked correct until addNonBreakElement accepts it.
                setLastBreakablePoint(layoutedPageObjects.Count, !pIsZWSpace);
            }
            // A real space reaching the right edge closes the line at once: a visible space first
            // marks the current break point as correct, and after the jump the break point moves
            // to the list end.
            if ((isSpace && lastElementXPosition >= pXMax))
            {
                if (width > 0)
                {
                    pLastCorrectBreakablePoint = lastBreakablePoint;
                }
                firstInsertionDone = doLineJump(false);
                if (width == 0)
                {
                    pIsZWSpace = true;
                }
                setLastBreakablePoint(layoutedPageObjects.Count, !pIsZWSpace);
            }
            return firstInsertionDone;
        }

        /// <summary>
        /// Inside a table the area goes to the table layout. Otherwise the buffer is flushed first
        /// so the marker follows the pending text, and the area begins at the marker's index.
        /// </summary>
        internal void beginningOfActiveArea(ActiveArea activeArea, int position)
        {
            if (tableEngine.isTableInProgress())
            {
                tableEngine.getTableLayout().beginningOfActiveArea(activeArea, position);
                return;
            }

            processBufferedTextElement();
            LayoutedFrame.beginningOfActiveArea(layoutedPageObjectsCachedActiveAreas, activeArea, layoutedPageObjects.Count);
            layoutedPageObjects.Add(new ActiveAreaElement(activeArea, currentStyle, position));
        }

        /// <summary>
        /// Parsing may stop unless a table is open; it may still stop exactly at the open table's
        /// start position.
        /// </summary>
        public bool canStopParsing(int parserPosition)
        {
            bool returnValue = true;
            if (tableEngine.isTableInProgress())
            {
                returnValue = false;
                if ((tableEngine.pageTableData.currentTableData != null) && (parserPosition == tableEngine.pageTableData.currentTableData.getAbsoluteTableBeginningPosition()))
                {
                    returnValue = true;
                }
            }
            return returnValue;
        }

        private bool checkLineInsertable(int elementWidth)
        {
            bool returnValue = true;
            if ((lastElementXPosition + elementWidth) > pXMax)
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Closes the line that ends at the chosen break point: elements after it move to the next
        /// line, the line is aligned and measured, a LineInformation is recorded and the pen moves
        /// down. forced skips justification. Returns false when the line does not fit on the page
        /// outside infinite mode.
        /// </summary>
        private bool doLineJump(bool forced)
        {
            if (pLastCorrectBreakablePoint != -1)
            {
                lastBreakablePoint = pLastCorrectBreakablePoint;
            }
            int usedSpace = 0;
            // No usable break inside the line: cut at the list end instead.
            if (!forced && lastBreakablePoint <= lineStartElementIndex)
            {
                Log.log(Log.LogLevels.LOW_WARNING, (lastElementXPosition < pXMax), "OK if previous page");
                setLastBreakablePoint(layoutedPageObjects.Count, true);
                // One element alone on the line: its preceding break's paragraph indentation is
                // removed from the pen and from that break, and the element stays on this line.
                if ((lastBreakablePoint - lineStartElementIndex) == 1)
                {
                    FlowElement potentialBreakElement = layoutedPageObjects[lineStartElementIndex - 1];
                    Log.log(Log.LogLevels.INTERNAL_ERROR, (!potentialBreakElement.isBreakElement()), "Wrong element as width as authorized detected. --> default behaviour");
                    if (potentialBreakElement.isBreakElement())
                    {
                        BreakElement previousBreakElement = (BreakElement)potentialBreakElement;
                        lastElementXPosition -= previousBreakElement.pParagraphIndentation;
                        previousBreakElement.pParagraphIndentation = 0;
                        Log.log(Log.LogLevels.INTERNAL_ERROR, (lastElementXPosition > pXMax), "Element will be out of the screen (x)");
                    }
                }
                else
                {
                    usedSpace = 0;
                    // No break point inside the line: move the cut back one element at a time
                    // until what stays fits; if even a cut at 0 leaves an overflow, the whole used
                    // width moves.
                    while ((lastBreakablePoint > 0) && ((lastElementXPosition - usedSpace) > pXMax))
                    {
                        setLastBreakablePoint(lastBreakablePoint - 1, true);
                        usedSpace = 0;
                        for (int i = lastBreakablePoint; i < layoutedPageObjects.Count; i++)
                        {
                            usedSpace += layoutedPageObjects[i].getWidth();
                        }
                        if ((lastBreakablePoint == 0) && ((lastElementXPosition - usedSpace) > pXMax))
                        {
                            /// MAJOR bug or to big element or wrong blockquote size : in the 3 case, i remove it all !
                            Log.log(Log.LogLevels.INTERNAL_ERROR, "element bigger than screen or wrong blockquote size.");
                            usedSpace = lastElementXPosition - pXMin;
                        }
                    }
                }
            }
            else
            {
                // usedSpace is the width of the elements carried to the next line; a space just
                // before the cut is taken off the pen too, so the line does not end with it.
                usedSpace = 0;
                for (int i = lastBreakablePoint; i < layoutedPageObjects.Count; i++)
                {
                    usedSpace += layoutedPageObjects[i].getWidth();
                }
                if (lastBreakablePoint > 0)
                {
                    FlowElement fe = layoutedPageObjects[lastBreakablePoint - 1];
                    if (fe.isBreakElement() && ((BreakElement)fe).type == BreakElement.SPACE)
                    {
                        lastElementXPosition -= fe.getWidth();
                    }
                }
            }
            // The pen now marks the right end of the closed line's content.
            lastElementXPosition -= usedSpace;
            Log.log(Log.LogLevels.INTERNAL_ERROR, (((lastElementXPosition > pXMax + currentStyle.getFont().getWhitespaceWidth())) || (lastElementXPosition < 0)), "TO BIG !! --> Element out of the screen (x)");
            // Default alignment resolves to the default style's; non-forced justified lines are
            // justified, all others are placed by positionXElements.
            int alignment = currentStyle.getParagraphStyle();
            if (alignment == StyleTextProperties.STYLE_PG_DEFAULT)
            {
                alignment = pDefaultStyle.getParagraphStyle();
            }
            if ((alignment == StyleTextProperties.STYLE_PG_JUSTIFY) && !forced)
            {
                positionJustifiedElements();
            }
            else
            {
                positionXElements();
            }
            // A line too tall for the remaining height, with nothing displayed above it, moves to
            // the top; if it is taller than the frame, its images are shrunk.
            if ((currentLineHeight > (pYMax - lastElementYPosition)) && noDisplayedElementBeforeThisLine())
            {
                lastElementYPosition = pYMin;
                if (currentLineHeight > pYMax - pYMin)
                {
                    redimensionTooBigCurrentLine();
                }
            }
            if (changeHeightLine)
            {
                repositionYElements();
            }
            int previousPageHeight = 0;
            int previousPageBottomMargin = 0;
            LineInformation previousLine;
            int previousWrittenLineElmtIdx = 0;
            if (layoutedPage.linesInformation.Count > 0)
            {
                previousLine = layoutedPage.linesInformation[layoutedPage.linesInformation.Count - 1];
                previousWrittenLineElmtIdx = previousLine.getNextLineFirstElementIndex();
                // Extra gap between the previous line's bottom plus margin and this line's top,
                // minus the line spacing when the previous line had height. Example: previous line
                // at y 100, height 20, no margin, spacing 4, and this line at 130 give 6.
                previousPageBottomMargin = (lastElementYPosition - (previousLine.getY() + previousLine.getHeight() + previousLine.getBottomMargin()));
                if (previousLine.getHeight() > 0)
                {
                    previousPageBottomMargin = previousPageBottomMargin - getLineSpacing();
                }
            }
            // The line records the index of the next line's first element (the break point) and
            // the gap; it is visible only if a selectable element with height lies in it, and any
            // table in it is attached.
            LineInformation newLine = new LineInformation(lastElementYPosition, currentLineHeight, currentBaselineHeight, currentDescentHeight, lastBreakablePoint, 0, previousPageBottomMargin);
            newLine.setVisible(false);
            for (int i = previousWrittenLineElmtIdx; (i < lastBreakablePoint) && (i < layoutedPageObjects.Count); i++)
            {
                FlowElement subElement = layoutedPageObjects[i];
                if (subElement.isTableElement())
                {
                    newLine.setLineTableElement((TableElement)subElement);
                }
                if (subElement.isSelectable() && subElement.getHeight() > 0)
                {
                    newLine.setVisible(true);
                    break;
                }
            }
            layoutedPage.linesInformation.Add(newLine);
            // The line fits, or the page has infinite height: advance y and start the next line.
            if (((lastElementYPosition + currentLineHeight <= pYMax) && (currentLineHeight <= (pYMax - pYMin))) || pInfiniteHeightMode)
            {
                if (newLine.getHeight() > 0 && contentInserted)
                {
                    // default line spacing
                    lastElementYPosition += currentLineHeight + getLineSpacing();
                }
                changeHeightLine = false;
                // The carried elements already occupy usedSpace on the new line, after its
                // blockquote indent.
                lastElementXPosition = pXMin + usedSpace + layoutedPageObjects[layoutedPageObjects.Count - 1].getStyleDescriptor().getBQIndent(pXMax - pXMin);
                lineStartElementIndex = lastBreakablePoint;
                // After a forced jump the break point sits at the list end, so nothing is pending.
                if (forced)
                {
                    setLastBreakablePoint(layoutedPageObjects.Count, true);
                }
                return true;
            }
            //page end
            if (layoutedPageObjects.Count == 0)
            {
                // The line does not fit, so the page is full; its LineInformation stays recorded.
                return false;
            }
            else if (lineStartElementIndex < 3)
            {
                // page too small
                lineStartElementIndex = lastBreakablePoint;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Inside a table, delegate. Otherwise the buffer is flushed; an area whose marker is the
        /// last element is empty, so the marker is removed, and an area that LayoutedFrame cannot
        /// close ends at its begin index.
        /// </summary>
        internal void endOfActiveArea(int activeAreaType)
        {
            if (tableEngine.isTableInProgress())
            {
                tableEngine.getTableLayout().endOfActiveArea(activeAreaType);
                return;
            }
            processBufferedTextElement();
            ActiveArea areaCutInfo = LayoutedFrame.getLastActiveArea(layoutedPageObjectsCachedActiveAreas, activeAreaType);
            if (areaCutInfo != null && areaCutInfo.getBegin() >= layoutedPageObjects.Count - 1)
            {
                layoutedPageObjects.RemoveAt(areaCutInfo.getBegin());
            }
            if (!LayoutedFrame.endOfActiveArea(layoutedPageObjectsCachedActiveAreas, activeAreaType, layoutedPageObjects, layoutedPageObjects.Count - 1))
            {
                areaCutInfo.setEnd(areaCutInfo.getBegin());
            }
        }

        internal void endOfFlow()
        {
            layoutedPage.setEndOfFlow();
        }

        /// <summary>
        /// Flushes pending text and closes the last line with a non-forced jump.
        /// </summary>
        internal void finishPage()
        {
            processBufferedTextElement();
            addSpace(false, currentStyle.getFont().getWhitespaceWidth());
            doLineJump(false);
        }


        /// <summary>
        /// Space left between the pen's y and the frame bottom; it can be negative once the pen
        /// passes the bottom.
        /// </summary>
        public int getAvailableHeight()
        {
            return pYMax - lastElementYPosition;
        }

        internal ActiveArea getCurrentActiveArea()
        {
            if (tableEngine.isTableInProgress())
            {
                return tableEngine.getTableLayout().getCurrentActiveArea();
            }
            if (layoutedPageObjectsCachedActiveAreas.Count > 0)
            {
                return layoutedPageObjectsCachedActiveAreas[layoutedPageObjectsCachedActiveAreas.Count - 1];
            }
            return null;
        }

        /// <summary>
        /// Line spacing in eighths of the default font height. Example: height 24 and pLineSpacing
        /// 2 give 48 &gt;&gt; 3 = 6.
        /// </summary>
        public int getLineSpacing()
        {
            return (defaultFontHeight * pLineSpacing) >> 3;
        }

        /// <summary>
        /// Character count up to and including the first hyphen, or -1 without one. Example:
        /// "well-known" gives 5.
        /// </summary>
        private int getNaturalHyphenationPosition(WordElement element)
        {
            int selectionIndex = -1;
            string word = element.ToString();
            int hyphenIndex = -1;
            hyphenIndex = word.IndexOf("-", StringComparison.Ordinal);
            if (hyphenIndex > -1)
            {
                selectionIndex = hyphenIndex + 1;
            }
            return selectionIndex;
        }

        internal ActiveArea getOnGoingActiveArea(int activeAreaType)
        {
            return LayoutedFrame.getLastActiveArea(layoutedPageObjectsCachedActiveAreas, activeAreaType);
        }

        /// <summary>
        /// Book position of the last element's end, or -1 when there are no elements.
        /// </summary>
        private int getPositionOfLastElement()
        {
            Log.log(Log.LogLevels.INTERNAL_ERROR, layoutedPageObjects.Count <= 0, "No Elements");
            if (layoutedPageObjects.Count <= 0)
            {
                return -1;
            }
            return ((FlowElement)layoutedPageObjects[layoutedPageObjects.Count - 1]).getLastSubElementBookPosition();
        }

        /// <summary>
        /// Tries to split the buffered word so that its first part plus a hyphen fits in
        /// availSpace. With forceIfNeeded it cuts at the last fitting character; otherwise it uses
        /// a dictionary hyphenation point, or the word's own hyphen when it has one. On success the
        /// first part and a hyphen element are laid out and the rest is rebuffered.
        /// </summary>
        private bool hyphenateAndProcessTextElementBuffer(int availSpace, bool forceIfNeeded)
        {
            bool firstInsertionDone = false;
            bool needToInsertPreTagItem = false;
            int availableWidth = 0;
            int hyphenItemWidth = 0;
            int localeDescription = currentStyle.getTextProperties().getLanguageID();
            // Chinese, Japanese and Korean text (the primary language, the low byte of the
            // locale) is never hyphenated. Returning false makes the caller add the run whole.
            if ((localeDescription & 0xFF) == Locale.CHINESE || (localeDescription & 0xFF) == Locale.JAPANESE || (localeDescription & 0xFF) == Locale.KOREAN)
            {
                return firstInsertionDone;
            }
            WordElement originalStrWord = WordElement.create(bufferedTextElements);
            StrDescriptor hyphenItem = null;
            com.selvano.common.library.reader.hyphenation.HyphenationEngine he = null;
            // Without a manager the hyphen is empty text and no dictionary hyphenation can run.
            if (pHyphenationManager != null)
            {
                he = pHyphenationManager.getHyphenationEngine(localeDescription);
                string strToInsert = he.getHyphenSymbol();
                if (strToInsert == null)
                {
                    strToInsert = "";
                }
                hyphenItem = new StrDescriptor(strToInsert);
            }
            else
            {
                Log.log(Log.LogLevels.LOW_WARNING, "There is no hyphenation manager available.");
                hyphenItem = new StrDescriptor("");
            }
            int splittingIndex = -1;
            // A hyphen already in the word is the preferred split; no hyphen item is added there.
            splittingIndex = getNaturalHyphenationPosition(originalStrWord);
            if (splittingIndex > -1)
            {
                needToInsertPreTagItem = true;
            }
            if (forceIfNeeded)
            {
                WordElement element = originalStrWord;
                for (int i = 0; i < element._text.length(); i++)
                {
                    StyleDescriptor itemStyleDescriptor = element.getNthElementStyleDescriptor(i + 1);
                    availableWidth = element.getTextWidth(0, i + 1);
                    hyphenItemWidth = TextElement.textWidth(hyphenItem, itemStyleDescriptor.getFont());
                    // When the prefix ends with the word's own hyphen, no hyphen width is added.
                    // Example: for "well-known" at i 4, "well-" is measured alone.
                    if (needToInsertPreTagItem && (i == (splittingIndex - 1)))
                    {
                        hyphenItemWidth = 0;
                    }
                    if ((availableWidth + hyphenItemWidth) > availSpace)
                    {
                        if (i > 0)
                        {
                            // At the first overflow: if it comes at or after the natural split,
                            // that split, whose prefix fit, is kept; otherwise the word is cut
                            // after its first i characters and the hyphen item is added.
                            if ((i >= splittingIndex) && (splittingIndex > 0))
                            {
                                break;
                            }
                            splittingIndex = i;
                            needToInsertPreTagItem = false;
                            break;
                        }
                        // Even one character plus the hyphen is too wide; the split keeps its
                        // earlier value.
                        Log.log(Log.LogLevels.INTERNAL_ERROR, "The first character is greater than the screen - can't handle this case");
                        break;
                    }
                }
            }
            else if (splittingIndex > -1 || he == null)
            {
                Log.log(Log.LogLevels.LOW_WARNING, "There is no hyphenation engine available");
            }
            else
            {
                // Hyphenation points are character counts; the loop stops at the first point whose
                // prefix plus hyphen does not fit, and the point before it is used. If none fits,
                // no split is made.
                com.selvano.common.library.reader.hyphenation.Hyphenation hyphenation = he.hyphenate(originalStrWord.ToString());
                int hyphenPoint = 0;
                for (; hyphenPoint < hyphenation.getHyphenationPoints().Length; hyphenPoint++)
                {
                    StyleDescriptor itemStyleDescriptor = originalStrWord.getNthElementStyleDescriptor(hyphenation.getHyphenationPoints()[hyphenPoint]);
                    availableWidth = originalStrWord.getTextWidth(0, hyphenation.getHyphenationPoints()[hyphenPoint]);
                    hyphenItemWidth = TextElement.textWidth(hyphenItem, itemStyleDescriptor.getFont());
                    if ((availableWidth + hyphenItemWidth) > availSpace)
                    {
                        break;
                    }
                }
                if (hyphenPoint > 0)
                {
                    splittingIndex = hyphenation.getHyphenationPoints()[hyphenPoint - 1];
                }
                needToInsertPreTagItem = false;
            }
            if (splittingIndex >= 0)
            {
                availableWidth = originalStrWord.getTextWidth(0, splittingIndex);
                // hyphenItemWidth is the value from the last measurement above.
                if ((hyphenItemWidth + availableWidth) <= availSpace)
                {
                    // Fresh copies of the buffered runs, so the split works on new TextElement
                    // objects.
                    List<TextElement> availVecTextElements = new List<TextElement>();
                    for (int i = 0; i < originalStrWord.getNBTextElements(); i++)
                    {
                        TextElement currentTextElement = originalStrWord.getTextElements(i);
                        availVecTextElements.Add(new TextElement(currentTextElement._text, currentTextElement.getStyleDescriptor(), currentTextElement.getFirstSubElementBookPosition()));
                    }
                    WordElement completeAvailableWordElmt = WordElement.create(availVecTextElements);
                    // remainingWordElmt holds what follows the split width; its runs are
                    // rebuffered below.
                    WordElement remainingWordElmt = WordElement.create(completeAvailableWordElmt, availableWidth);
                    // Book position of the split, searched between the last laid-out element's end
                    // and the remainder's end; when it is not found, the remainder's end is used.
                    int hyphenationPointBookPosition = hyphenationHelper.getEndPosition(completeAvailableWordElmt.ToString(), layoutedPageObjects[layoutedPageObjects.Count - 1].getLastSubElementBookPosition(), remainingWordElmt.getLastSubElementBookPosition());
                    Log.logAssert(hyphenationPointBookPosition > layoutedPageObjects[layoutedPageObjects.Count - 1].getLastSubElementBookPosition() && hyphenationPointBookPosition < remainingWordElmt.getLastSubElementBookPosition(), "");
                    Log.logAssert(hyphenationPointBookPosition != -1, "Cannot find hyphenate occurence " + remainingWordElmt.ToString());
                    if (hyphenationPointBookPosition == -1)
                    {
                        hyphenationPointBookPosition = remainingWordElmt.getLastSubElementBookPosition();
                    }
                    completeAvailableWordElmt.setLastSubElementBookPosition(hyphenationPointBookPosition);
                    completeAvailableWordElmt.getTextElements(completeAvailableWordElmt.getNBTextElements() - 1).setLastSubElementBookPosition(hyphenationPointBookPosition);
                    // The buffer is emptied before inserting, so only the remainder is left for
                    // processBufferedTextElement's next round.
                    bufferedTextElements.Clear();
                    firstInsertionDone = addElementInternal(completeAvailableWordElmt);
                    HyphenElement hyphenElement;
                    // With a natural hyphen the dash already ends the prefix, so the hyphen
                    // element is empty text.
                    if (needToInsertPreTagItem)
                    {
                        hyphenElement = new HyphenElement(new StrDescriptor(""), completeAvailableWordElmt.getLastElementStyleDescriptor(), 0);
                    }
                    else
                    {
                        hyphenElement = new HyphenElement(hyphenItem, completeAvailableWordElmt.getLastElementStyleDescriptor(), 0);
                    }
                    hyphenElement.setLastSubElementBookPosition(completeAvailableWordElmt.getLastSubElementBookPosition());
                    if (firstInsertionDone)
                    {
                        firstInsertionDone = addElementInternal(hyphenElement);
                    }
                    // A correct break point after the hyphen lets the next line jump cut there.
                    setLastBreakablePoint(layoutedPageObjects.Count, true);
                    // Add the elements which were not inserted
                    for (int i = 0; i < remainingWordElmt.getNBTextElements(); i++)
                    {
                        bufferedTextElements.Add(remainingWordElmt.getTextElements(i));
                    }
                    if (!firstInsertionDone)
                    {
                        Log.log(Log.LogLevels.INTERNAL_ERROR, "the hyphenated word and the hyphen string was not added in the line. This should never happen");
                    }
                    return firstInsertionDone;
                }
                Log.log(Log.LogLevels.INTERNAL_ERROR, "the hyphenation failed even if the right hyphenation point was found - should never happen");
            }
            return firstInsertionDone;
        }

        /// <summary>
        /// Resets pen, line and break state for a fresh page; the pen starts at the top-left corner
        /// plus blockquote indent, and infinite mode is turned off.
        /// </summary>
        internal void initPage()
        {
            lastElementXPosition = pXMin + currentStyle.getBQIndent(pXMax - pXMin);
            lastElementYPosition = pYMin;
            changeHeightLine = false;
            lineStartElementIndex = 0;
            lastBreakablePoint = 0;
            contentInserted = false;
            pInfiniteHeightMode = false;
            bufferedTextElements.Clear();
            resetBreakableState();
        }

        /// <summary>
        /// True only when nothing is buffered and the last appended element is a SPACE break.
        /// </summary>
        public bool isLastElementASpace()
        {
            bool isASpace = false;
            if (layoutedPageObjects.Count > 0)
            {
                if (bufferedTextElements.Count == 0)
                {
                    FlowElement lastFlowElement = layoutedPageObjects[layoutedPageObjects.Count - 1];
                    if (lastFlowElement.isBreakElement())
                    {
                        BreakElement lastBreakElement = (BreakElement)lastFlowElement;
                        isASpace = lastBreakElement.type == BreakElement.SPACE;
                    }
                }
            }
            return isASpace;
        }

        /// <summary>
        /// Merges the just-appended paragraph break with the breaks before it, then starts a new
        /// paragraph. Walking back, it takes the earlier breaks' x and y, removes trailing spaces
        /// from the pen and, when an earlier paragraph break is found, undoes its default spacing
        /// and skips the extra line jump. Example: [word, SPACE 5, new break] becomes [word, new
        /// break] with the pen 5 to the left.
        /// </summary>
        private bool newParagraph(BreakElement lastAddedParagraphElement)
        {
            bool firstInsertionDone = true;
            int n = layoutedPageObjects.Count;
            BreakElement be = null;
            bool alreadyJumped = false;
            int i = 2;
            // Any other break type, such as a line break, page break or page start, stops the
            // merge and stays in place.
            while (n >= i && layoutedPageObjects[n - i].isBreakElement())
            {
                be = (BreakElement)layoutedPageObjects[n - i];
                lastAddedParagraphElement.setX(be.getX());
                lastAddedParagraphElement.setY(be.getY());
                if (be.type == BreakElement.SPACE)
                {
                    lastElementXPosition -= be.getWidth();
                }
                else if (be.type == BreakElement.BREAK || be.type == BreakElement.PARAGRAPH_BREAK || be.type == BreakElement.INDENT_BREAK)
                {
                    alreadyJumped = true;
                    if (be.containsDefaultParagraphSpacing())
                    {
                        // The merged break's default paragraph spacing is taken back from y so it
                        // is not added twice.
                        lastElementYPosition -= PAR_SPACING;
                    }
                    if (be.type == BreakElement.INDENT_BREAK)
                    {
                        lastElementXPosition = pXMin;
                    }
                }
                else
                {
                    break;
                }
                i++;
            }
            if (i > n + 1)
            {
                i = n + 1;
            }
            // Drop the merged breaks and the new one, then append the new one, so a single break
            // remains.
            layoutedPageObjects.RemoveRange(n - i + 1, layoutedPageObjects.Count - (n - i + 1));
            layoutedPageObjects.Add(lastAddedParagraphElement);
            // An earlier paragraph break already closed the line, so the line just starts after
            // this break; otherwise the current line is closed.
            if (alreadyJumped)
            {
                setLastBreakablePoint(layoutedPageObjects.Count, true);
                lineStartElementIndex = lastBreakablePoint;
            }
            else
            {
                firstInsertionDone = addLineJump();
            }
            // The break's height moves y down; the pen starts at the left edge plus blockquote
            // indent, plus the paragraph indentation for INDENT_BREAK.
            lastElementYPosition += lastAddedParagraphElement.getHeight();
            if (lastAddedParagraphElement.type == BreakElement.INDENT_BREAK)
            {
                lastElementXPosition = pXMin + lastAddedParagraphElement.pParagraphIndentation + lastAddedParagraphElement.getStyleDescriptor().getBQIndent(pXMax - pXMin);
            }
            else
            {
                lastElementXPosition = pXMin + lastAddedParagraphElement.getStyleDescriptor().getBQIndent(pXMax - pXMin);
            }
            return firstInsertionDone;
        }

        /// <summary>
        /// True when every element before the current line is a break or an active-area marker.
        /// </summary>
        private bool noDisplayedElementBeforeThisLine()
        {
            bool isFirstChild = true;
            for (int i = 0; i < lineStartElementIndex && isFirstChild && layoutedPageObjects.Count > 0; i++)
            {
                FlowElement element = layoutedPageObjects[i];
                if (!element.isBreakElement() && !element.isActiveAreaElement())
                {
                    isFirstChild = false;
                }
            }
            return isFirstChild;
        }

        /// <summary>
        /// Justifies the line up to the break point: the last word is set flush right, the words
        /// before it are spread by a fixed-point share of the free width at each space, and the
        /// line's height metrics are measured on the way.
        /// </summary>
        private void positionJustifiedElements()
        {
            int lastBreakElmtWidth;
            var availableWidth = pXMax;
            int countWidth = 0;
            int nbSpaces = 0;

            for (int idx = lineStartElementIndex; idx < lastBreakablePoint; idx++)
            {
                FlowElement subElmt = layoutedPageObjects[idx];
                if (subElmt.isBreakElement() && (((BreakElement)subElmt).type == BreakElement.SPACE))
                {
                    nbSpaces++;
                }
            }

            if (nbSpaces > 1)
            {
                // Extra width per gap in 8.8 fixed point: the free width over one less than the
                // space count. Example: 30 free and 4 spaces give (30 << 8) / 3 = 2560, so 10 per
                // gap.
                lastBreakElmtWidth = ((pXMax - lastElementXPosition) << 8) / (nbSpaces - 1);
            }
            else
            {
                lastBreakElmtWidth = 0;
            }

            //if whitespaces are too bug cancel justify
            if (disableJustifyIfWhitespaceAreTooBig)
            {
                if (lineStartElementIndex < layoutedPageObjects.Count)
                {
                    Font fontReferenced = layoutedPageObjects[lineStartElementIndex].getTextProperties().getFont();
                    // If a gap would exceed (disableJustifyMaxSpaceWidth - 1) whitespace widths of
                    // the first line element's font, the line is placed from the left instead,
                    // with that capped extra after each break.
                    if (lastBreakElmtWidth >> 8 > fontReferenced.getWhitespaceWidth() * (disableJustifyMaxSpaceWidth - 1))
                    {
                        int forcedWhitespaceWidth = 0;
                        forcedWhitespaceWidth = fontReferenced.getWhitespaceWidth() * (disableJustifyMaxSpaceWidth - 1);
                        positionXElements(forcedWhitespaceWidth);
                        return;
                    }

                }
            }

            bool isARealSpace = false;

            // process of the line informations
            currentLineHeight = int.MinValue;
            currentBaselineHeight = int.MinValue;
            currentDescentHeight = int.MinValue;

            FlowElement lastElmt;
            // to ignore last 
            int lastElmtIndex = lastBreakablePoint - 1;
            // A trailing break element is put at the right edge and left out of the spreading.
            if ((lastElmtIndex >= lineStartElementIndex) && layoutedPageObjects[lastElmtIndex].isBreakElement())
            {
                lastElmt = layoutedPageObjects[lastElmtIndex];
                lastElmt.setX(availableWidth);
                lastElmt.setY(lastElementYPosition);
                lastElmtIndex--;
            }

            // From the end backward, place elements flush right up to and including the last
            // break; break_position ends just before that break.
            int break_position = lastElmtIndex;
            // positioning of element before a space in justified mode
            for (; (break_position >= lineStartElementIndex) && !isARealSpace; break_position--)
            {
                Log.log(Log.LogLevels.INTERNAL_ERROR, ((break_position >= layoutedPageObjects.Count) || (break_position < 0)), "Pb in positionJustifiedElements");
                FlowElement subElmt = layoutedPageObjects[break_position];
                if (subElmt.isBreakElement())
                {
                    isARealSpace = true;
                }
                availableWidth -= subElmt.getWidth();
                Log.log(Log.LogLevels.INTERNAL_ERROR, ((availableWidth + subElmt.getWidth()) > pXMax), "element out of the screen(x)");
                subElmt.setX(availableWidth);
                subElmt.setY(lastElementYPosition);
                updateLineHeights(subElmt);
            }

            // No break in the line: place it left to right from the indent and leave nothing for
            // the spreading loop.
            if (lineStartElementIndex > break_position)
            {
                availableWidth = pXMin;
                if (lineStartElementIndex <= lastElmtIndex)
                {
                    availableWidth += layoutedPageObjects[lineStartElementIndex].getStyleDescriptor().getBQIndent(pXMax - pXMin);
                }
                for (int idx = lineStartElementIndex; idx <= lastElmtIndex; idx++)
                {
                    Log.log(Log.LogLevels.INTERNAL_ERROR, ((idx >= layoutedPageObjects.Count) || (idx < 0)), "Pb in positionJustifiedElements");
                    FlowElement subElmt = layoutedPageObjects[idx];
                    Log.log(Log.LogLevels.INTERNAL_ERROR, ((availableWidth + subElmt.getWidth()) > pXMax), "element out of the screen(x)");
                    subElmt.setX(availableWidth);
                    subElmt.setY(lastElementYPosition);
                    availableWidth = availableWidth + subElmt.getWidth();
                }
                break_position = lineStartElementIndex - 1;
            }
            // Justified algorithm
            availableWidth = pXMin;
            if (lineStartElementIndex <= lastElmtIndex)
            {
                availableWidth += layoutedPageObjects[lineStartElementIndex].getStyleDescriptor().getBQIndent(pXMax - pXMin);
            }

            // there is an indentation of paragraph

            if (((lineStartElementIndex - 1) >= 0) && (layoutedPageObjects[lineStartElementIndex - 1].isBreakElement()))
            {
                // A paragraph indentation on the preceding break shifts the line start.
                BreakElement be = (BreakElement)layoutedPageObjects[lineStartElementIndex - 1];
                availableWidth += be.pParagraphIndentation;
            }

            int nb = 0;
            for (int idx = lineStartElementIndex; idx <= break_position; idx++)
            {
                FlowElement subElmt = layoutedPageObjects[idx];
                if (subElmt.isBreakElement())
                {
                    nb++;
                }
                Log.log(Log.LogLevels.INTERNAL_ERROR, ((availableWidth + (nb * lastBreakElmtWidth >> 8) + subElmt.getWidth()) > pXMax), "element out of the screen(x)");
                // Each element moves right by the extra width times the number of breaks seen so
                // far, itself included.
                subElmt.setX(availableWidth + (nb * lastBreakElmtWidth >> 8));
                subElmt.setY(lastElementYPosition);
                availableWidth = availableWidth + subElmt.getWidth();
                updateLineHeights(subElmt);
                Log.log(Log.LogLevels.INTERNAL_ERROR, (lastElementYPosition + subElmt.getHeight() > pYMax && !pInfiniteHeightMode && !subElmt.isBreakElement()), "element out of the screen(y) !");
            }

            // A line holding only breaks keeps zero metrics.
            if (currentBaselineHeight == int.MinValue)
            {
                currentBaselineHeight = 0;
            }
            if (currentDescentHeight == int.MinValue)
            {
                currentDescentHeight = 0;
            }
            if (currentLineHeight == int.MinValue)
            {
                currentLineHeight = 0;
            }
        }

        private void positionXElements()
        {
            positionXElements(0);
        }

        /// <summary>
        /// Places the line's elements from the left, shifted for right or center alignment and with
        /// additionalSpace added after each break element, and measures the line's heights; a line
        /// without content takes the first element's metrics, or 0.
        /// </summary>
        private void positionXElements(int additionalSpace)
        {
            FlowElement subElmt;
            int decal = 0;
            var availableWidth = pXMin;
            int previousItemIndex = lineStartElementIndex - 1;
            if ((previousItemIndex >= 0) && (previousItemIndex < layoutedPageObjects.Count))
            {
                FlowElement previousElmt = layoutedPageObjects[previousItemIndex];
                int HAlign = currentStyle.getParagraphStyle();
                // Left and justified lines start after the previous element's blockquote indent;
                // for default and every other alignment the indent is taken off the pen x instead,
                // which the right and center offsets use.
                switch (HAlign)
                {
                    case StyleTextProperties.STYLE_PG_DEFAULT:
                        HAlign = pDefaultStyle.getParagraphStyle();
                        lastElementXPosition -= previousElmt.getStyleDescriptor().getBQIndent(pXMax - pXMin);
                        break;
                    case StyleTextProperties.STYLE_PG_LEFT:
                    case StyleTextProperties.STYLE_PG_JUSTIFY:
                        availableWidth += previousElmt.getStyleDescriptor().getBQIndent(pXMax - pXMin);
                        break;
                    default:
                        lastElementXPosition -= previousElmt.getStyleDescriptor().getBQIndent(pXMax - pXMin);
                        break;
                }
                // An INDENT_BREAK before the line adds its indentation at the start of left and
                // justified lines; otherwise it is taken off the pen x.
                if (previousElmt.isBreakElement())
                {
                    BreakElement previousBreakElmt = (BreakElement)layoutedPageObjects[previousItemIndex];
                    if (previousBreakElmt.type == BreakElement.INDENT_BREAK)
                    {
                        if (HAlign == StyleTextProperties.STYLE_PG_LEFT || HAlign == StyleTextProperties.STYLE_PG_JUSTIFY)
                        {
                            availableWidth += previousBreakElmt.pParagraphIndentation;
                        }
                        else
                        {
                            lastElementXPosition -= previousBreakElmt.pParagraphIndentation;
                        }
                    }
                }
            }

            // Right alignment shifts by all the free width, center by half of it with integer
            // division. Example: pXMax 400 and the pen at 300 give 100 or 50.
            if (currentStyle.getParagraphStyle() == StyleTextProperties.STYLE_PG_RIGHT)
            {
                decal = pXMax - lastElementXPosition;
            }
            else if (currentStyle.getParagraphStyle() == StyleTextProperties.STYLE_PG_CENTER)
            {
                decal = (pXMax - lastElementXPosition) / 2;
            }
            currentLineHeight = int.MinValue;
            currentBaselineHeight = int.MinValue;
            currentDescentHeight = int.MinValue;
            for (int idx = lineStartElementIndex; (idx < lastBreakablePoint) && (idx < layoutedPageObjects.Count); idx++)
            {
                Log.log(Log.LogLevels.INTERNAL_ERROR, ((idx >= layoutedPageObjects.Count) || (idx < 0)), "Pb in positionXElements");
                subElmt = layoutedPageObjects[idx];
                Log.log(Log.LogLevels.INTERNAL_ERROR, ((availableWidth + decal + subElmt.getWidth()) > pXMax && !subElmt.isBreakElement()), "element out of the screen(x)");
                subElmt.setX(availableWidth + decal);
                subElmt.setY(lastElementYPosition);
                Log.log(Log.LogLevels.INTERNAL_ERROR, (lastElementYPosition + subElmt.getHeight() > pYMax && !pInfiniteHeightMode && !subElmt.isBreakElement()), "element out of the screen(y) !");
                availableWidth += subElmt.getWidth();
                if (subElmt.isBreakElement())
                {
                    availableWidth += additionalSpace;
                }
                updateLineHeights(subElmt);
            }

            // No content element set the metrics: use the first line element's, or 0 past the list
            // end.
            if (currentBaselineHeight == int.MinValue || currentDescentHeight == int.MinValue || currentLineHeight == int.MinValue)
            {
                if (lineStartElementIndex < layoutedPageObjects.Count)
                {
                    subElmt = layoutedPageObjects[lineStartElementIndex];
                    currentBaselineHeight = subElmt.getBaseLineHeight();
                    currentDescentHeight = subElmt.getDescentHeight();
                    currentLineHeight = subElmt.getHeight();
                }
                else
                {
                    currentBaselineHeight = 0;
                    currentDescentHeight = 0;
                    currentLineHeight = 0;
                }
            }
        }

        /// <summary>
        /// Lays out the buffered runs as words until the buffer is empty. A word that fits is added
        /// whole; one that does not is hyphenated when useful, and if that fails it is added whole
        /// for the line jump to move. Returns the last insertion's result.
        /// </summary>
        internal bool processBufferedTextElement()
        {
            bool firstInsertionDone = true;
            bool isProcessOk = false;
            while (bufferedTextElements.Count > 0)
            {
                WordElement completeWordElmt = WordElement.create(bufferedTextElements);
                isProcessOk = false;

                // if the complete word cannot fit into the line, we check if insert hyphen or not
                if (!checkLineInsertable(completeWordElmt.getWidth()))
                {
                    // If the string size is ok, we can insert the hyphen before
                    if (completeWordElmt.getWidth() <= layout.getMaxWidth())
                    {
                        // Checking if there is enough space (25%) to insert a hyphen. Otherwise, it's not usefull to insert the hyphen and we can let the jump line display the string to the following line
                        if ((pXMax - lastElementXPosition) * 100 / layout.getMaxWidth() > 25)
                        {
                            // Try hyphenating only if more than 25% of the line is left. Example:
                            // width 400 with 120 left is 30%, so it tries; with 80 left (20%) the
                            // word moves down whole.
                            isProcessOk = hyphenateAndProcessTextElementBuffer(pXMax - lastElementXPosition, false);
                        }
                    }
                    else
                    {
                        // A word wider than a whole line is forced apart at the full line width.
                        isProcessOk = hyphenateAndProcessTextElementBuffer(layout.getMaxWidth(), true);
                    }

                    // If the process failed or the hyphenation is not possible because there are not enough_space, the complete text element can be added directly to be displayed later on the next page
                    if (!isProcessOk)
                    {
                        firstInsertionDone = addElementInternal(WordElement.create(bufferedTextElements));
                        bufferedTextElements.Clear();
                    }
                }
                else
                {
                    firstInsertionDone = addElementInternal(completeWordElmt);
                    bufferedTextElements.Clear();
                }
            }
            return firstInsertionDone;
        }

        /// <summary>
        /// Shrinks images on a line taller than the frame: measures the text elements alone, gives
        /// images a baseline and descent that fit the frame height while keeping at least the
        /// text's, and marks the line for repositioning.
        /// </summary>
        private void redimensionTooBigCurrentLine()
        {
            const int NoBaseLine = int.MinValue;
            FlowElement subElmt;
            var maxLineHeight = NoBaseLine;
            var maxBaselineHeight = NoBaseLine;
            var maxDescentHeight = NoBaseLine;
            for (int idx = lineStartElementIndex; idx < lastBreakablePoint; idx++)
            {
                subElmt = layoutedPageObjects[idx];
                if (!subElmt.isBreakElement() && !(subElmt is ImageElement))
                {
                    if (subElmt.getHeight() > maxLineHeight)
                    {
                        maxLineHeight = subElmt.getHeight();
                    }
                    if (subElmt.getBaseLineHeight() > maxBaselineHeight)
                    {
                        maxBaselineHeight = subElmt.getBaseLineHeight();
                    }
                    if (subElmt.getDescentHeight() > maxDescentHeight)
                    {
                        maxDescentHeight = subElmt.getDescentHeight();
                    }
                    if (maxLineHeight < maxBaselineHeight + maxDescentHeight)
                    {
                        maxLineHeight = maxBaselineHeight + maxDescentHeight;
                    }
                }
            }
            Log.log(Log.LogLevels.INTERNAL_ERROR, (maxBaselineHeight == currentBaselineHeight && maxDescentHeight == currentDescentHeight && maxLineHeight == currentLineHeight), "strange strange strange");
            var newBaseLine = maxBaselineHeight;
            var newDescent = maxDescentHeight;
            var newHeight = pYMax - pYMin;

            if (currentBaselineHeight > maxBaselineHeight && currentDescentHeight > maxDescentHeight)
            {
                int avaialbleHeight = newHeight - maxBaselineHeight - maxDescentHeight;
                if ((currentBaselineHeight + currentDescentHeight) == 0)
                {
                    Log.log(Log.LogLevels.LOW_WARNING, "strange resizing");
                    newBaseLine = 0;
                    newDescent = 0;
                }
                else
                {
                    newBaseLine = avaialbleHeight * currentBaselineHeight / (currentBaselineHeight + currentDescentHeight);
                    newDescent = avaialbleHeight * currentDescentHeight / (currentBaselineHeight + currentDescentHeight);
                }
                // Neither part may drop below the text's own; the shortfall is taken from the
                // other part.
                if (newBaseLine < maxBaselineHeight)
                {
                    newDescent -= maxBaselineHeight - newBaseLine;
                    newBaseLine = maxBaselineHeight;
                }
                if (newDescent < maxDescentHeight)
                {
                    newBaseLine -= maxDescentHeight - newDescent;
                    newDescent = maxDescentHeight;
                }
            }
            else if (currentBaselineHeight > maxBaselineHeight)
            {
                // Only the ascent is too big: the baseline takes all the height the text descent
                // leaves.
                newBaseLine = newHeight - maxDescentHeight;
            }
            else if (currentDescentHeight > maxDescentHeight)
            {
                newDescent = newHeight - maxBaselineHeight;
            }
            else
            {
                Log.log(Log.LogLevels.INTERNAL_ERROR, "must not be !");
            }

            // Line metrics restart from the text's maxima and grow again as the resized images are
            // measured.
            currentLineHeight = maxLineHeight;
            currentBaselineHeight = maxBaselineHeight;
            currentDescentHeight = maxDescentHeight;
            for (int idx = lineStartElementIndex; idx < lastBreakablePoint; idx++)
            {
                subElmt = layoutedPageObjects[idx];
                if (subElmt is ImageElement)
                {
                    ((ImageElement)subElmt).redimension(newBaseLine, newDescent, newHeight);
                    updateLineHeights(subElmt);
                }
            }
            changeHeightLine = true;
        }

        /// <summary>
        /// Binds a page and clears its elements for a fresh layout. Pen, line and break state are
        /// not reset here; the PAGE_BEGIN break does that through initPage.
        /// </summary>
        internal void reInit(LayoutedFrame newPage)
        {
            layoutedPage = newPage;
            layoutedPage.clearElements();
            this.tableEngine.setCurrentPageTableData(this.layoutedPage.pageTableData);
            layoutedPageObjects = layoutedPage.pageObjects;
            layoutedPageObjectsCachedActiveAreas = layoutedPage.pageObjectsCachedActiveAreas;
            canInsertMoreElement = true;
            bufferedTextElements.Clear();
        }

        /// <summary>
        /// Continues filling a page that already holds elements: existing elements are treated as
        /// closed lines, areas that did not end on the page are reopened, and y resumes below the
        /// last line. Returns true while height remains.
        /// </summary>
        public bool reinitWithPartialPage(LayoutedFrame newPage, StyleDescriptor defaultStyle, StyleDescriptor currentStyle)
        {
            setDefaultStyle(defaultStyle);
            setNewCurrentStyle(currentStyle);
            initPage();
            layoutedPage = newPage;
            this.tableEngine.setCurrentPageTableData(this.layoutedPage.pageTableData);
            layoutedPageObjects = layoutedPage.pageObjects;
            layoutedPageObjectsCachedActiveAreas = layoutedPage.pageObjectsCachedActiveAreas;
            canInsertMoreElement = true;
            bufferedTextElements.Clear();
            // Line start and both break points sit at the list end, so no existing element is laid
            // out again.
            lineStartElementIndex = layoutedPageObjects.Count;
            lastBreakablePoint = lineStartElementIndex;
            pLastCorrectBreakablePoint = lineStartElementIndex;

            for (int i = 0; i < layoutedPageObjects.Count; i++)
            {
                FlowElement fe = layoutedPageObjects[i];
                if (!fe.isBreakElement() && !fe.isActiveAreaElement())
                {
                    contentInserted = true;
                    break;
                }
            }

            // Areas not ending on this page are reopened with end -1.
            for (int i = 0; i < layoutedPageObjectsCachedActiveAreas.Count; i++)
            {
                ActiveArea aa = layoutedPageObjectsCachedActiveAreas[i];
                if (!aa.isEndingOnPage())
                {
                    aa.setEnd(-1);
                }
            }

            LineInformation li = null;
            if (newPage.linesInformation.Count > 0)
            {
                li = newPage.linesInformation[newPage.linesInformation.Count - 1];
                // y resumes below the last line and its bottom margin, plus the line spacing when
                // that line had height.
                lastElementYPosition = li.getY() + li.getHeight() + li.getBottomMargin();
                if (li.getHeight() > 0)
                {
                    lastElementYPosition = lastElementYPosition + getLineSpacing();
                }

                // A last line holding a table that can move down leaves no room.
                if (li.containsTable() && li.getTableElement().canMoveDown())
                {
                    lastElementYPosition = layout.getMaxHeight();
                }
            }
            bool reInitState = false;

            if (lastElementYPosition < layout.getMaxHeight())
            {
                reInitState = true;
            }

            return reInitState;
        }

        internal void releaseAll()
        {
            layoutedPage = null;
            layoutedPageObjects = null;
            layoutedPageObjectsCachedActiveAreas = null;
            currentStyle = null;
        }

        /// <summary>
        /// Distributes the slack between line height and baseline plus descent by the alignment
        /// that updateLineHeights recorded, then repositions every line element. Example: height
        /// 40, baseline 20, descent 8: bottom gives descent 20, middle gives baseline 26 and
        /// descent 14, baseline gives baseline 32, top gives 20 and 20.
        /// </summary>
        private void repositionYElements()
        {
            if (currentLineHeight > (currentBaselineHeight + currentDescentHeight))
            {
                switch (currentLineAlignment)
                {
                    case TableLayout.LINE_BOTTOM:
                    case TableLayout.LINE_TEXTBOTTOM:
                        currentDescentHeight = currentLineHeight - currentBaselineHeight;
                        break;
                    case TableLayout.LINE_MIDDLE:
                        currentBaselineHeight = (((currentLineHeight - currentBaselineHeight) - currentDescentHeight) >> 1) + currentBaselineHeight;
                        currentDescentHeight = currentLineHeight - currentBaselineHeight;
                        break;
                    case TableLayout.LINE_BASELINE:
                        currentBaselineHeight = currentLineHeight - currentDescentHeight;
                        break;
                    case TableLayout.LINE_TOP:
                    case TableLayout.LINE_TEXTTOP:
                    case TableLayout.LINE_BASEFONT:
                        currentBaselineHeight = currentLineHeight / 2;
                        currentDescentHeight = currentLineHeight - currentBaselineHeight;
                        break;
                    default:
                        Log.log(Log.LogLevels.INTERNAL_ERROR, true, "unknow Alignment");
                        currentBaselineHeight = currentLineHeight / 2;
                        currentDescentHeight = currentLineHeight - currentBaselineHeight;
                        break;
                }
            }
            for (int idx = lineStartElementIndex; idx < lastBreakablePoint; idx++)
            {
                Log.log(Log.LogLevels.INTERNAL_ERROR, ((idx >= layoutedPageObjects.Count) || (idx < 0)), "Pb in positionYElements");
                ((FlowElement)layoutedPageObjects[idx]).reposition(currentBaselineHeight, currentDescentHeight, currentLineHeight);
            }
        }

        private void resetBreakableState()
        {
            pCannotEndLine = false;
            pCannotStartLine = false;
            pIsZWSpace = false;
            pLastCorrectBreakablePoint = -1;
            pBreakableState = STATE_INITIAL;
        }

        /// <summary>
        /// Also resets the current style and the font height used for line spacing.
        /// </summary>
        internal void setDefaultStyle(StyleDescriptor defaultStyle)
        {
            pDefaultStyle = defaultStyle;
            currentStyle = defaultStyle;
            defaultFontHeight = defaultStyle.getFont().getHeight();
        }

        /// <summary>
        /// Fixes where the page ends: finds tables that overflow, cuts the elements after the last
        /// closed line, shortens active areas to the cut, drops lines left without elements and
        /// saves the end position. Returns true when nothing is carried to the next page.
        /// </summary>
        internal bool setEndInformations(int parserEndPosition, TagAndAttributeStack endOfPageTagAndAttrStack)
        {
            bool containsIncompleteTable = false;
            int limit = -1;
            int emergencyLimit = -1;
            for (int itemIndex = 0; itemIndex < layoutedPageObjects.Count; itemIndex++)
            {
                FlowElement currentElement = layoutedPageObjects[itemIndex];
                if (currentElement.isTableElement())
                {
                    TableElement currentTable = (TableElement)currentElement;
                    // A table that overflows: if its last line spans and it is neither the last
                    // element nor on the open line, cut right after it.
                    if (currentTable.canMoveDown() || currentTable.isLastLineSpanOnNextPage())
                    {
                        if (currentTable.isLastLineSpanOnNextPage())
                        {
                            if ((itemIndex < layoutedPageObjects.Count - 1) && (itemIndex < lineStartElementIndex))
                            {
                                emergencyLimit = itemIndex + 1;
                                limit = emergencyLimit;
                            }
                        }
                        // Unless the whole table moved to the next screen, the page is incomplete.
                        if (!currentTable.isTableMovedOnNextScreen())
                        {
                            Log.logFeature("TABLE_FEATURE", "[setEndInformations] A Table which overrun on next page was found so adding it to the next page.");
                            containsIncompleteTable = true;
                        }
                        else
                        {
                            Log.logFeature("TABLE_FEATURE", "[setEndInformations] A Table which overrun on next page was found but the entire table was moved on the next screen.");
                        }
                    }
                }
            }
            // Elements remain on the open line: cut at its start, or one element earlier when that
            // element is a context-dependent line break or an active-area marker, so it goes to
            // the next page as well.
            if (layoutedPageObjects.Count > lineStartElementIndex && lineStartElementIndex > 0 && !pInfiniteHeightMode)
            {
                FlowElement potentialLimit = layoutedPageObjects[lineStartElementIndex - 1];
                if (limit == -1)
                {
                    if ((potentialLimit.isBreakElement() && ((BreakElement)potentialLimit).isLineBreakContextDependant()) || potentialLimit.isActiveAreaElement())
                    {
                        limit = lineStartElementIndex - 1;
                    }
                    else
                    {
                        limit = lineStartElementIndex;
                    }
                    if (limit < layoutedPageObjects.Count)
                    {
                        containsIncompleteTable = true;
                    }
                }
                // From the innermost area outward, adjust areas that end at or after the cut or
                // are still open; the first area ending before the cut stops the walk.
                bool found = false;
                int i = layoutedPageObjectsCachedActiveAreas.Count;
                while (!found && i > 0)
                {
                    i--;
                    int lastCompletedElement = layoutedPageObjectsCachedActiveAreas[i].getEnd();
                    int begin = layoutedPageObjectsCachedActiveAreas[i].getBegin();
                    if (lastCompletedElement >= limit || lastCompletedElement == -1)
                    {
                        // An area ending between the cut and the open line's start is shortened to
                        // end just before the cut.
                        if (lastCompletedElement >= 0 && lastCompletedElement < lineStartElementIndex)
                        {
                            layoutedPageObjectsCachedActiveAreas[i].setEnd(limit - 1);
                        }
                        else
                        {
                            if (begin >= limit)
                            {
                                layoutedPageObjectsCachedActiveAreas.RemoveAt(layoutedPageObjectsCachedActiveAreas.Count - 1);
                            }
                            else
                            {
                                // An area straddling the cut ends just before it and is marked as
                                // ending off the page, which makes the page incomplete.
                                ActiveArea aa = layoutedPageObjectsCachedActiveAreas[i];
                                aa.setEnd(limit - 1);
                                aa.setActivAreaCuttingInfo(aa.getActiveAreaCutInfo() | ActiveArea.CUTTING_INFO_ENDING_NOT_ON_PAGE);
                                containsIncompleteTable = true;
                            }
                        }
                    }
                    else
                    {
                        found = true;
                    }
                }
            }
            if (limit != -1)
            {
                layoutedPageObjects.RemoveRange(limit, layoutedPageObjects.Count - limit);
            }

            // The end position is the last kept element's; with none left, the parser position is
            // used.
            int lastProcessedPosition = getPositionOfLastElement();
            if (lastProcessedPosition < 0)
            {
                Log.log(Log.LogLevels.INTERNAL_ERROR, "unknow position");
                lastProcessedPosition = parserEndPosition;
            }

            // The last line now ends at the list end; lines whose element range became empty are
            // removed, and each new last line is updated the same way.
            if (layoutedPage.linesInformation.Count > 0)
            {
                layoutedPage.linesInformation[layoutedPage.linesInformation.Count - 1].setNextLineFirstElementIndex(layoutedPageObjects.Count);
                while (layoutedPage.linesInformation.Count > 1 && layoutedPage.linesInformation[layoutedPage.linesInformation.Count - 1].getNextLineFirstElementIndex() <= layoutedPage.linesInformation[layoutedPage.linesInformation.Count - 2].getNextLineFirstElementIndex())
                {
                    layoutedPage.linesInformation.RemoveAt(layoutedPage.linesInformation.Count - 1);
                    layoutedPage.linesInformation[layoutedPage.linesInformation.Count - 1].setNextLineFirstElementIndex(layoutedPageObjects.Count);
                }
            }
            layoutedPage.saveEndInformation(lastProcessedPosition, endOfPageTagAndAttrStack);
            return (containsIncompleteTable == false);
        }

        public void setExpressionSearcher(HyphenationHelper expressionSearcher)
        {
            this.hyphenationHelper = expressionSearcher;
        }

        /// <summary>
        /// With correct set, the value also becomes the break point that respects the line rules.
        /// </summary>
        private void setLastBreakablePoint(int value, bool correct)
        {
            lastBreakablePoint = value;
            if (correct)
            {
                pLastCorrectBreakablePoint = value;
            }
        }

        /// <summary>
        /// When the alignment changes after content and the last element is a SPACE or content, a
        /// PARAGRAPH_BREAK with the new style is inserted at the last element's position so the new
        /// alignment starts on its own line. Returns that insertion's result.
        /// </summary>
        internal bool setNewCurrentStyle(StyleDescriptor style)
        {
            bool returnValue = true;
            if (layoutedPageObjects.Count > 0 && currentStyle.getParagraphStyle() != style.getParagraphStyle() && contentInserted)
            {
                bool isStyleSetPossible = true;
                FlowElement lastFlowElement = layoutedPageObjects[layoutedPageObjects.Count - 1];
                if (lastFlowElement.isBreakElement())
                {
                    BreakElement lastBreakElement = (BreakElement)lastFlowElement;
                    if (lastBreakElement.type != BreakElement.SPACE)
                    {
                        isStyleSetPossible = false;
                    }
                }
                if (isStyleSetPossible)
                {
                    returnValue = addElement(new BreakElement(BreakElement.PARAGRAPH_BREAK, style, getPositionOfLastElement()));
                }
            }
            currentStyle = style;
            return returnValue;
        }

        /// <summary>
        /// Binds the page and replays the elements carried from the previous page; returns false if
        /// they already fill it.
        /// </summary>
        internal bool setPage(LayoutedFrame newPage, List<FlowElement> pageBeginElement)
        {
            layoutedPage = newPage;
            layoutedPageObjects = layoutedPage.pageObjects;
            layoutedPageObjectsCachedActiveAreas = layoutedPage.pageObjectsCachedActiveAreas;
            tableEngine.setCurrentPageTableData(layoutedPage.pageTableData);
            return addFlowelementVector(pageBeginElement);
        }

        /// <summary>
        /// Grows the line's height, baseline and descent to cover a content element; the height is
        /// kept at least baseline plus descent. Example: after text 20/15/5, an image 40/40/0 gives
        /// baseline 40, descent 5 and height 45.
        /// </summary>
        private void updateLineHeights(FlowElement currentFlowElement)
        {
            if (!currentFlowElement.isBreakElement() && !currentFlowElement.isActiveAreaElement())
            {
                int formerHeight = currentLineHeight;
                // Different metrics mark the line for repositioning, unless nothing has been
                // measured yet.
                if ((currentLineHeight != currentFlowElement.getHeight()) || (currentBaselineHeight != currentFlowElement.getBaseLineHeight()) || (currentDescentHeight != currentFlowElement.getDescentHeight()))
                {
                    if ((currentDescentHeight != int.MinValue) && (currentLineHeight != int.MinValue) && (currentBaselineHeight != int.MinValue))
                    {
                        changeHeightLine = true;
                    }
                }
                if (currentFlowElement.getHeight() > currentLineHeight)
                {
                    currentLineHeight = currentFlowElement.getHeight();
                }
                if (currentFlowElement.getBaseLineHeight() > currentBaselineHeight)
                {
                    currentBaselineHeight = currentFlowElement.getBaseLineHeight();
                }
                if (currentFlowElement.getDescentHeight() > currentDescentHeight)
                {
                    currentDescentHeight = currentFlowElement.getDescentHeight();
                }
                if (currentLineHeight < currentBaselineHeight + currentDescentHeight)
                {
                    currentLineHeight = currentBaselineHeight + currentDescentHeight;
                }
                // The element that made the line taller than baseline plus descent sets the
                // alignment.
                if ((currentLineHeight > currentBaselineHeight + currentDescentHeight) && (currentLineHeight > formerHeight))
                {
                    currentLineAlignment = currentFlowElement.getAlignment();
                }
            }
        }

        /// <summary>
        /// Decides which breaks are dropped: a space after a visible space, a space at the start of
        /// a line or right after a marker that opens the line, and an INDENT_BREAK whose
        /// indentation is wider than the frame.
        /// </summary>
        private bool willSkipElement(FlowElement element)
        {
            if (!element.isBreakElement())
            {
                return false;
            }
            BreakElement be = (BreakElement)element;
            bool alreadyASpaceInserted = false;
            bool isSpace = false;
            bool isElementDisplayedAtBeginningOfLine = false;
            bool currentIsAnActiveArea = false;
            if (be.type == BreakElement.SPACE)
            {
                isSpace = true;
            }
            if (layoutedPageObjects.Count > 0)
            {
                FlowElement previousElement = (layoutedPageObjects[layoutedPageObjects.Count - 1]);
                if (isSpace)
                {
                    if (previousElement.isBreakElement() && ((BreakElement)previousElement).type == BreakElement.SPACE && ((BreakElement)previousElement).getWidth() != 0)
                    {
                        alreadyASpaceInserted = true;
                    }
                    if (lineStartElementIndex == layoutedPageObjects.Count - 1 && previousElement.isActiveAreaElement())
                    {
                        currentIsAnActiveArea = true;
                    }
                    if (lineStartElementIndex == layoutedPageObjects.Count)
                    {
                        isElementDisplayedAtBeginningOfLine = true;
                    }
                }
            }
            bool rangeOneCondition = isSpace && alreadyASpaceInserted;
            bool rangeTwoCondition = isSpace && (isElementDisplayedAtBeginningOfLine || currentIsAnActiveArea);
            bool rangeThreeCondition = element.isBreakElement() && ((BreakElement)element).type == BreakElement.INDENT_BREAK && ((BreakElement)element).pParagraphIndentation > pXMax - pXMin;
            bool resultBool = rangeOneCondition || rangeTwoCondition || rangeThreeCondition;
            return resultBool;
        }
    }
}
