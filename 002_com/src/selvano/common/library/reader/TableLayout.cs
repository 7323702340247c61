/*
 * Builds and lays out a table from parsed flow elements and tags. Rows (TableLineLayout) and cells
 * (TableCellLayout) are opened explicitly or implicitly as content arrives, and dummy cells fill
 * the grid slots that colspan and rowspan cover. computeWidthLayout turns each cell's min, max and
 * requested widths into column widths and cell x positions. Row heights are computed lazily:
 * asking a row for its height or y renders its cells through a fresh FrameConstructor, spreads
 * rowspan heights over the following rows, and places the row below the previous one. Drawing,
 * selection, active area and decoration calls then walk rendered on-screen rows and forward to
 * their visible non-dummy cells.
 */
using System;
using System.Collections.Generic;
using com.selvano.common.library.reader;
using com.selvano.common.library.reader.hyphenation;
using com.selvano.common.log;
using com.selvano.common.parser.styles;
using com.selvano.common.util;
using Graphics = com.amazon.system.drawing.Graphics;
using ImageFactory = com.amazon.system.drawing.ImageFactory;
using AttributeStack = com.selvano.common.parser.AttributeStack;
using HyphenationHelper = com.selvano.common.parser.HyphenationHelper;
using TagAndAttributeStack = com.selvano.common.parser.TagAndAttributeStack;

namespace com.selvano.common.library.reader
{
    /// <summary>
    /// Holds the parse-time state (open row, open cell, implicit flags) and the table-wide settings
    /// that its nested row and cell classes read directly when they render and draw.
    /// </summary>
    public class TableLayout
    {
        /// <summary>
        /// Vertical alignments of an element in its line, as the align keywords of the book
        /// encode them (LINE_BASELINE is the default).
        /// </summary>
        public const int LINE_TOP = 23;
        public const int LINE_BASEFONT = 24;
        public const int LINE_BOTTOM = 25;
        public const int LINE_BASELINE = 26;
        public const int LINE_MIDDLE = 27;
        public const int LINE_TEXTBOTTOM = 28;
        public const int LINE_TEXTTOP = 29;

        /// <summary>
        /// What getLineIndexFromPosition gives for a position before the first row.
        /// </summary>
        public const int POSITION_BEFORE_FIRST_LINE = -1;

        /// <summary>
        /// Passed to every FrameConstructor and LayoutedFrame created when a cell renders.
        /// </summary>
        internal DecorationGenerator decorationGenerator;
        /// <summary>
        /// Set by setAsEmergencyStoppedTable and read by isEmergencyStoppedTable; the layout code
        /// here does not consult it.
        /// </summary>
        private bool emergencyStoppedTable = false;
        /// <summary>
        /// Given to each cell's FrameConstructor as its expression searcher in
        /// TableLineLayout.render.
        /// </summary>
        internal HyphenationHelper hyphenationHelper;
        /// <summary>
        /// Table background, -1 while unset. drawInView uses it in place of the caller's colour,
        /// and openLineNoImplicit uses it as the default for an explicit row opened with -1.
        /// </summary>
        private int pBgColor = -1;
        /// <summary>
        /// Border colour, -1 while unset. Cells then derive a border from their own background, or
        /// fall back to 0.
        /// </summary>
        internal int pBorderColor = -1;
        /// <summary>
        /// Used as the gap between columns and between rows, as the table's outer margin, and as
        /// the number of nested rectangles drawn around each cell.
        /// </summary>
        public int pBorderWidth;
        /// <summary>
        /// Copied into each cell when it is created, so setCellPadding has to be called before
        /// cells are opened. A cell adds it on both sides of its min and max widths and uses it as
        /// the inset of its content.
        /// </summary>
        private int pCellPadding = 0;
        /// <summary>
        /// Cell that receives elements and active-area markers. It is null between cells, and
        /// getCurrentActiveArea needs it to be set.
        /// </summary>
        private TableCellLayout pCurrentCell = null;
        /// <summary>
        /// Row that openCell appends to. closeLine sets it to null, and the next cell then opens a
        /// new implicit row.
        /// </summary>
        private TableLineLayout pCurrentLineCellsElt = null;
        internal StyleDescriptor pDefaultStyle;
        /// <summary>
        /// True while a cell is open. openCellImplicit opens a new cell only when this is false.
        /// </summary>
        private bool pGotCellContext = false;
        /// <summary>
        /// True while a row is open. openLineImplicit opens a new row only when this is false.
        /// </summary>
        private bool pGotLineContext = false;
        internal HyphenationManager pHyphenationManager;
        internal ImageFactory pImageFactory;
        /// <summary>
        /// True when the open cell was created implicitly. closeImplicitCell closes the cell only
        /// in that case.
        /// </summary>
        private bool pImplicitCellContext = false;
        /// <summary>
        /// True when the open row was created implicitly. closeImplicitLine closes the row only in
        /// that case.
        /// </summary>
        private bool pImplicitLineContext = false;
        internal int pLineSpacing;
        /// <summary>
        /// Rows in document order. The list index is the row index that every line-index method
        /// takes and returns.
        /// </summary>
        private List<TableLineLayout> pLineList = new List<TableLineLayout>();
        /// <summary>
        /// Cell count of the widest row, dummies included. openCell raises it as cells are added,
        /// and it is the number of columns that computeWidthLayout works with.
        /// </summary>
        private int pMaxNBCellHoriztontal = 0;
        internal int pParagraphIndent;
        internal int pParagraphSpacing;
        /// <summary>
        /// Raw requested table width from setMinTableWidth. It may carry the percentage bit that
        /// calculateWidthHelper resolves against the screen width.
        /// </summary>
        private int pRawRequestedTableWidthValue = 0;
        private int pTableAbsoluteEndPosition;
        /// <summary>
        /// Set at the end of computeWidthLayout to the right edge of the last column, including the
        /// trailing border.
        /// </summary>
        private int pTableWidth = 0;
        /// <summary>
        /// Holds the single opening table tag recorded by setStartTableTag. The asserts elsewhere
        /// expect exactly one entry with tag value 44.
        /// </summary>
        private TagAndAttributeStack startTableTag = null;
        /// <summary>
        /// Passed to every FrameConstructor that renders a cell.
        /// </summary>
        internal BookViewManager.TableLimiter tableLimiter;
        /// <summary>
        /// Collects the tags seen inside the table through addTag and closeTag, apart from the cell
        /// contents.
        /// </summary>
        private TagAndAttributeStack tagAndAttributeStack = null;

        /// <summary>
        /// Starts with no rows or cells. Border, padding, style and spacing come later through the
        /// setters.
        /// </summary>
        internal TableLayout(ImageFactory imageFactory, BookViewManager.TableLimiter limiter, DecorationGenerator decorationGenerator, HyphenationHelper hyphenationHelper)
        {
            pImageFactory = imageFactory;
            tableLimiter = limiter;
            tagAndAttributeStack = new TagAndAttributeStack();
            startTableTag = new TagAndAttributeStack();
            emergencyStoppedTable = false;
            this.decorationGenerator = decorationGenerator;
            this.hyphenationHelper = hyphenationHelper;
        }

        /// <summary>
        /// A break element of type 0 that arrives while no cell is open is dropped, so it cannot
        /// create an empty implicit row and cell. Any other element opens an implicit row and cell
        /// as needed, positioned at the element's last sub-element book position, and is then
        /// stored with its style.
        /// </summary>
        internal void addElement(FlowElement element, StyleDescriptor style)
        {
            if (pCurrentCell == null && element.isBreakElement())
            {
                BreakElement be = (BreakElement)element;
                if (be.type == 0)
                {
                    return;
                }
            }
            openCellImplicit(element.getLastSubElementBookPosition());
            pCurrentCell.addElement(element, style);
        }

        /// <summary>
        /// Records the tag in the table's own stack, not in the current cell.
        /// </summary>
        public void addTag(short tag, AttributeStack attributeStack, int position)
        {
            tagAndAttributeStack.addTag(tag, attributeStack, position);
        }

        /// <summary>
        /// Opens an implicit cell if needed, so the marker always has a cell. The cell stores it as
        /// pending at its current element count.
        /// </summary>
        public void beginningOfActiveArea(ActiveArea area, int position)
        {
            openCellImplicit(position);
            pCurrentCell.beginningOfActiveArea(area, position);
        }

        /// <summary>
        /// A non-negative width with bit 0x20000000 set is read as a percentage: the bit is cleared
        /// and the rest is scaled by screenSize / 100 with truncation. For example, (0x20000000 |
        /// 50) with a screenSize of 600 gives 300. Other values, negatives included, are returned
        /// unchanged as pixels.
        /// </summary>
        private int calculateWidthHelper(int width, int screenSize)
        {
            if (width >= 0 && (0x20000000 & width) != 0)
            {
                width = width & ~0x20000000;
                width = (width * (screenSize)) / 100;
            }
            return width;
        }

        /// <summary>
        /// True when a row exists after lastLineDisplayedIndex. With 5 rows, index 3 gives true and
        /// index 4 gives false. A negative index gives true whenever there are rows.
        /// </summary>
        public bool canMoveDown(int lastLineDisplayedIndex)
        {
            bool res = false;
            if (pLineList.Count > 0)
            {
                if (lastLineDisplayedIndex < pLineList.Count - 1)
                {
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// True only for an index between 1 and Count - 1, meaning at least one row lies above it.
        /// </summary>
        public bool canMoveUp(int firstLineDisplayedIndex)
        {
            bool res = false;
            if ((pLineList.Count > 0) && (firstLineDisplayedIndex > 0) && (firstLineDisplayedIndex < pLineList.Count))
            {
                res = true;
            }
            return res;
        }

        /// <summary>
        /// Clears the cell context whether the cell was opened explicitly or implicitly. The next
        /// element then opens a new implicit cell in the same row.
        /// </summary>
        public void closeCell()
        {
            pCurrentCell = null;
            pGotCellContext = false;
            pImplicitCellContext = false;
        }

        /// <summary>
        /// An explicitly opened cell is left alone here. openCell then replaces pCurrentCell
        /// anyway.
        /// </summary>
        private void closeImplicitCell()
        {
            if (pImplicitCellContext)
            {
                closeCell();
            }
        }

        /// <summary>
        /// An explicit row is left open. openLine then appends the next row after it.
        /// </summary>
        private void closeImplicitLine(int parserPosition)
        {
            if (pImplicitLineContext)
            {
                closeLine(parserPosition);
            }
        }

        /// <summary>
        /// Stores the closing position on the row, which getLineIndexFromPosition depends on. It
        /// then drops the row context so the next cell starts a new row.
        /// </summary>
        public void closeLine(int lineClosingPosition)
        {
            Log.log(Log.DEBUG, "close line");
            if (pCurrentLineCellsElt != null)
            {
                pCurrentLineCellsElt.closeLine(lineClosingPosition);
            }
            pCurrentLineCellsElt = null;
            pGotLineContext = false;
            pImplicitLineContext = false;
        }

        public void closeTag(short tag, int position)
        {
            tagAndAttributeStack.closeTag(tag, position);
        }

        /// <summary>
        /// Finds the last row index that fits a page of maxHeight after lastLineDisplayedIndex and
        /// returns {that index, scroll amount}. Rows up to lastLineDisplayedIndex belong to the
        /// previous page, and the bottom of the last of them becomes the origin. Later rows are
        /// tested with -origin as the draw offset. getLineY and getLineHeight render rows on
        /// demand.
        /// </summary>
        private int[] computeHeightLayout(int lastLineDisplayedIndex, int maxHeight, int screenHeight)
        {
            // A negative maxHeight is used by its magnitude.
            if (maxHeight < 0)
            {
                maxHeight = -maxHeight;
            }

            int lastRowHeight = 0, accumulatedHeight = 0;
            bool mustContinue = true, lastStart = true;
            int n_lastLineDisplayedIndex = 0, n_vecSize, i;
            TableLineLayout ln = null;
            n_vecSize = pLineList.Count;

            for (i = 0; (i < n_vecSize) && (mustContinue != false); i++)
            {
                ln = (TableLineLayout)pLineList[i];

                // While inside the previous page, the origin moves to each row's bottom.
                // Afterwards accumulatedHeight holds the distance from the origin to the current
                // row's bottom.
                if ((lastLineDisplayedIndex >= 0) && (i <= lastLineDisplayedIndex))
                {
                    lastRowHeight = ln.getLineY() + ln.getLineHeight();
                }
                else
                {
                    accumulatedHeight = ln.getLineY() + ln.getLineHeight() - lastRowHeight;
                }

                // Example: maxHeight 500 and a previous-page bottom of 300. A row whose bottom is
                // 600 tests -300 + 600 = 300 < 500 and fits. A row whose bottom is 900 tests 600
                // and does not fit.
                if (ln.isLineInTheScreen(-lastRowHeight, 0, 0, maxHeight))
                {
                    n_lastLineDisplayedIndex = i;
                }
                else if (ln.isLineBiggerThanScreen(screenHeight))
                {
                    // A row taller than the screen is taken even though it does not fit, and the
                    // walk stops there, so an oversized row still gets a page of its own.
                    n_lastLineDisplayedIndex = i;
                    mustContinue = false;
                }
                else if (n_lastLineDisplayedIndex <= lastLineDisplayedIndex)
                {
                    // When no row past the previous page has fit yet, this row is taken anyway and
                    // the walk continues, so each call advances by at least one row.
                    n_lastLineDisplayedIndex = i;
                    mustContinue = true;
                }
                else
                {
                    // A row fitted past the previous page and this one does not fit, so the page
                    // ends on the row before it.
                    mustContinue = false;
                }
            }
            int decalageHeight = 0;
            // When rows remain after the chosen one, the scroll is a full maxHeight. On the last
            // page it is accumulatedHeight, the height still left from the origin to the bottom of
            // the final row walked.
            if (canMoveDown(n_lastLineDisplayedIndex))
            {
                decalageHeight = maxHeight;
            }
            else
            {
                decalageHeight = accumulatedHeight;
            }

            int[] res = { n_lastLineDisplayedIndex, decalageHeight };

            return res;
        }

        /// <summary>
        /// Renders every row and returns {row count, bottom of the last row}. With no rows it
        /// returns {0, 0}.
        /// </summary>
        public int[] computeHeightLayoutInfiniteMode()
        {
            int lastRowHeight = 0;
            int n_vecSize = pLineList.Count;
            int i = 0;
            TableLineLayout ln = null;
            for (i = 0; i < n_vecSize; i++)
            {
                ln = (TableLineLayout)pLineList[i];
                lastRowHeight = ln.getLineY() + ln.getLineHeight();
            }

            int[] res = { i, lastRowHeight };

            return res;
        }

        /// <summary>
        /// objectIndex and lineAdd are running counters. Each visible cell starts numbering at the
        /// current values, then the counters grow by that cell's line and selectable-object counts,
        /// so numbering continues across cells in row-major order. The final counters stay local.
        /// The cell loop indexes up to the column count, so rows must already be padded by
        /// computeWidthLayout.
        /// </summary>
        public void computeSelectableObjects(int objectIndex, int lineAdd, int tableX, int tableY, int localDrawOffsetX, int localDrawOffsetY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
        {
            int n_vecSize = pLineList.Count;
            for (int i = 0; i < n_vecSize; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                if (ln.lineRendered && ln.displayTheLineOnTheScreen(localDrawOffsetY, tableY, screenMinY, screenMaxY))
                {
                    for (int cell = 0; cell < getMaxNBCellHorizontal(); cell++)
                    {
                        TableCellLayout element = (TableCellLayout)ln.elementAt(cell);
                        if (!element.isDummy() && element.isRendered() && element.isVisible(localDrawOffsetX, 
                                localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY))
                        {
                            element.computeSelectableObjects(objectIndex, lineAdd, element.cellX + localDrawOffsetX + tableX, element.cellY + localDrawOffsetY + tableY);
                            lineAdd += element.getLineOffsetList().Count;
                            objectIndex += element.getSelectableObjects().Count;
                        }
                    }
                }
            }
        }

        public void computeWidthLayout(int screenWidth)
        {
            int i;
            // Table width request in pixels after resolving a percentage. It is 0 when none was
            // set.
            int n_tableWidth = calculateWidthHelper(pRawRequestedTableWidthValue, screenWidth);

            //  case rowspan: we must pad the table while rowspan == 1
            int maxHeight = getMaxNBCellVertical();

            // The first pass pads every row with dummy cells up to the column count, so later
            // passes can call elementAt(j) for any column. It also clips a rowspan that would run
            // past the last row: with 5 rows, rowspan 3 on row 4 (index 3) becomes 2.
            for (i = 0; i < maxHeight; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                for (int j = 0; j < getMaxNBCellHorizontal(); j++)
                {
                    if (j < ln.size())
                    {
                        TableCellLayout element = ln.elementAt(j);
                        // maxHeight here is the row count, so i + rowspan may reach it but not
                        // exceed it.
                        if ((i + element.rowspan) > maxHeight)
                        {
                            element.rowspan = (maxHeight - i);
                        }
                    }
                    else
                    {
                        // Padding dummies take the border width where real cells take the cell
                        // padding. They are 1x1, have no requested width and no book position.
                        TableCellLayout element = new TableCellLayout(this, 1, 1, pBorderWidth, 0, -1, 0, true, -1, pDefaultStyle);
                        ln.addCell(element);
                    }
                }
            }

            //  case rowspan: we set the render flag in each element
            for (i = 0; i < maxHeight; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                for (int j = 0; j < getMaxNBCellHorizontal(); j++)
                {
                    TableCellLayout element = ln.elementAt(j);
                    if (!element.isDummy())
                    {
                        // Fills cellMinWidth and cellMaxWidth of every real cell from its content
                        // before the column measures are gathered.
                        element.computeWidth();
                    }
                }
            }

            // Per-column measures: the widest minimum, the widest maximum and the largest
            // requested width, each in pixels.
            int[] n_cellMinWidthList = new int[getMaxNBCellHorizontal()];
            int[] n_cellMaxWidthList = new int[getMaxNBCellHorizontal()];
            int[] n_cellRawRequestedWidthList = new int[getMaxNBCellHorizontal()];


            for (i = 0; i < maxHeight; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                for (int j = 0; j < getMaxNBCellHorizontal(); j++)
                {
                    TableCellLayout element = ln.elementAt(j);
                    // Single-column cells set their column's measures as maxima over all rows.
                    // Requested widths are resolved from percentages against the screen width.
                    if (!element.isDummy() && (element.colspan == 1))
                    {
                        if (element.cellMinWidth > n_cellMinWidthList[j])
                        {
                            n_cellMinWidthList[j] = element.cellMinWidth;
                        }
                        if (element.cellMaxWidth > n_cellMaxWidthList[j])
                        {
                            n_cellMaxWidthList[j] = element.cellMaxWidth;
                        }
                        int rawRequestedTableWidthValue = calculateWidthHelper(element.pRawRequestWidthValue, screenWidth);
                        if (rawRequestedTableWidthValue > n_cellRawRequestedWidthList[j])
                        {
                            n_cellRawRequestedWidthList[j] = rawRequestedTableWidthValue;
                        }
                    }
                    else if (!element.isDummy() && (element.colspan != 1))
                    {
                        // A spanning cell supplies its own measures to its starting column only
                        // while that column is still zero and no row has a real single-column cell
                        // starting there. This gives a column made only of spanning cells a
                        // nonzero base.
                        bool setDataHere = true;
                        if ((n_cellMinWidthList[j] == 0) || (n_cellMaxWidthList[j] == 0))
                        {
                            for (int k = 0; k < pLineList.Count; k++)
                            {
                                TableCellLayout elementRoot = ((TableLineLayout)pLineList[k]).elementAt(j);
                                if (!elementRoot.isDummy() && (elementRoot.colspan == 1))
                                {
                                    setDataHere = false;
                                    break;
                                }
                            }
                            if (setDataHere)
                            {
                                if (element.cellMinWidth > n_cellMinWidthList[j])
                                {
                                    n_cellMinWidthList[j] = element.cellMinWidth;
                                }
                                if (element.cellMaxWidth > n_cellMaxWidthList[j])
                                {
                                    n_cellMaxWidthList[j] = element.cellMaxWidth;
                                }
                                int rawRequestedTableWidthValue = calculateWidthHelper(element.pRawRequestWidthValue, screenWidth);
                                if (rawRequestedTableWidthValue > n_cellRawRequestedWidthList[j])
                                {
                                    n_cellRawRequestedWidthList[j] = rawRequestedTableWidthValue;
                                }
                            }
                        }
                    }
                }
            }
            // colspan:
            for (i = 0; i < maxHeight; i++)
            {
                // A spanning cell is reconciled with the columns it covers. If the columns' sum
                // exceeds the cell's width, the cell is widened. Otherwise the nonzero columns are
                // scaled up in proportion: columns 40 and 60 under a cell of min 200 become 80 and
                // 120. Zero columns are skipped, so a zero sum never reaches the division.
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                for (int j = 0; j < getMaxNBCellHorizontal(); j++)
                {
                    TableCellLayout element = ln.elementAt(j);
                    if (!element.isDummy() && (element.colspan > 1))
                    {
                        int colMinSize = 0;
                        int colMaxSize = 0;

                        for (int k = 0; k < element.colspan; k++)
                        {
                            colMinSize += n_cellMinWidthList[j + k];
                            colMaxSize += n_cellMaxWidthList[j + k];
                        }
                        if (colMinSize > element.cellMinWidth)
                        {
                            element.cellMinWidth = colMinSize;
                        }
                        else
                        {
                            for (int k = 0; k < element.colspan; k++)
                            {
                                if (n_cellMinWidthList[j + k] != 0)
                                {
                                    n_cellMinWidthList[j + k] = n_cellMinWidthList[j + k] * element.cellMinWidth / colMinSize;
                                }
                            }
                        }
                        if (colMaxSize > element.cellMaxWidth)
                        {
                            element.cellMaxWidth = colMaxSize;
                        }
                        else
                        {
                            for (int k = 0; k < element.colspan; k++)
                            {
                                if (n_cellMaxWidthList[j + k] != 0)
                                {
                                    n_cellMaxWidthList[j + k] = n_cellMaxWidthList[j + k] * element.cellMaxWidth / colMaxSize;
                                }
                            }
                        }
                    }
                }
            }

            // Totals start with the leading border and add one border after each column. Example:
            // 3 columns, border 2, minima 50 each gives 2 + 3 * 52 = 158.
            int totalMinWidth = pBorderWidth;
            int totalMaxWidth = pBorderWidth;

            for (i = 0; i < getMaxNBCellHorizontal(); i++)
            {
                totalMinWidth += n_cellMinWidthList[i] + pBorderWidth;
                totalMaxWidth += n_cellMaxWidthList[i] + pBorderWidth;
            }

            // A request smaller than its column's minimum is dropped. The content could not fit in
            // it.
            for (i = 0; i < getMaxNBCellHorizontal(); i++)
            {
                if (n_cellRawRequestedWidthList[i] < n_cellMinWidthList[i])
                {
                    n_cellRawRequestedWidthList[i] = 0;
                }
            }

            // Width the table would have if the surviving requests were honoured, using the
            // minimum for columns without a request.
            int totalRawRequestedWidth = pBorderWidth;
            for (i = 0; i < getMaxNBCellHorizontal(); i++)
            {
                if (n_cellRawRequestedWidthList[i] > 0)
                {
                    totalRawRequestedWidth += n_cellRawRequestedWidthList[i] + pBorderWidth;
                }
                else
                {
                    totalRawRequestedWidth += n_cellMinWidthList[i] + pBorderWidth;
                }
            }
            // When that width fits the screen, each request raises its column's minimum, and the
            // maximum too if the maximum falls below it. When it does not fit, every request is
            // cleared, so the later table-width scaling treats every column as unrequested.
            if (totalRawRequestedWidth <= screenWidth)
            {
                for (i = 0; i < getMaxNBCellHorizontal(); i++)
                {
                    if (n_cellRawRequestedWidthList[i] > n_cellMinWidthList[i])
                    {
                        n_cellMinWidthList[i] = n_cellRawRequestedWidthList[i];
                        if (n_cellMaxWidthList[i] < n_cellMinWidthList[i])
                        {
                            n_cellMaxWidthList[i] = n_cellMinWidthList[i];
                        }
                    }
                }
            }
            else
            {
                for (i = 0; i < getMaxNBCellHorizontal(); i++)
                {
                    n_cellRawRequestedWidthList[i] = 0;
                }
            }

            //Calcul de la largeur des cellules, a partir des masures min et max

            //  1/ Si la largeur minimum calculee est plus grande que l'ecran, on coupe en
            //  fonction de cette min
            //  2/ Si la largeur max calculee est plus petite que l'ecran, on coupe en
            //  fonction de cette max
            //  3/ Sinon on calcul comme ceci pour chaque colonne

            int[] n_cellWidthList = new int[getMaxNBCellHorizontal()];

            Log.log(Log.DEBUG, "TableMinWidth:" + totalMinWidth + " TableMaxWidth:" + totalMaxWidth + " ScreenWidth:" + screenWidth + " pMinTableWidth:" + n_tableWidth);
            // Case 1: the minimum already fills or exceeds the screen, so columns take their
            // minimum and the table may end up wider than the screen.
            if (totalMinWidth >= screenWidth)
            {
                for (i = 0; i < getMaxNBCellHorizontal(); i++)
                {
                    n_cellWidthList[i] = n_cellMinWidthList[i];
                }
            }
            else if (totalMaxWidth <= screenWidth)
            {
                // Case 2: everything fits at maximum width, so columns take their maximum.
                for (i = 0; i < getMaxNBCellHorizontal(); i++)
                {
                    n_cellWidthList[i] = n_cellMaxWidthList[i];
                }

                //  largeur minimale || pourcentage : On garde la table a X% de la taille de l'ecran.
                if (n_tableWidth > 0)
                {
                    // With a table width requested, the width left after requested columns (mt2)
                    // is shared among unrequested nonzero columns in proportion to their width,
                    // and a border share, the ceiling of pBorderWidth / columns, is subtracted
                    // where it fits. Example: request 600, unrequested columns 100 and 200, border
                    // 3, 2 columns: 200 and 400, share 2, giving 198 and 398. The scaling can
                    // shrink columns as well as widen them.
                    int mt2 = n_tableWidth, tmp_width = 0;
                    for (i = 0; i < getMaxNBCellHorizontal(); i++)
                    {
                        if (n_cellRawRequestedWidthList[i] == 0)
                        {
                            tmp_width += n_cellWidthList[i];
                        }
                        else
                        {
                            mt2 -= n_cellWidthList[i];
                        }
                    }
                    //  if something to do
                    int border = (pBorderWidth / getMaxNBCellHorizontal());
                    if ((pBorderWidth % getMaxNBCellHorizontal()) != 0)
                    {
                        border++;
                    }
                    for (i = 0; i < getMaxNBCellHorizontal(); i++)
                    {
                        if ((n_cellRawRequestedWidthList[i] == 0) && (n_cellWidthList[i] != 0))
                        {
                            n_cellWidthList[i] = n_cellWidthList[i] * mt2 / tmp_width;
                            if (n_cellWidthList[i] > border)
                            {
                                n_cellWidthList[i] -= border;
                            }
                        }
                    }
                }
            }
            else
            {
                // Case 3: the screen lies strictly between the total minimum and maximum, so
                // difTotalMaxTotalMin is positive. Each column gets its minimum plus a part of the
                // spare screen width in proportion to its own max - min range.
                int difScreenTotalMinWidth = screenWidth - totalMinWidth;
                int difTotalMaxTotalMin = totalMaxWidth - totalMinWidth;
                int border = (pBorderWidth / getMaxNBCellHorizontal());

                if ((pBorderWidth % getMaxNBCellHorizontal()) != 0)
                {
                    border++;
                }
                border += pBorderWidth;

                // The subtracted amount is the rounded-up border share plus a whole border.
                // Example: screen 500, totals 300 and 700, column 100..300, border 2, 3 columns:
                // 100 + 200 * 200 / 400 = 200, minus 1 + 2 gives 197.
                for (i = 0; i < getMaxNBCellHorizontal(); i++)
                {
                    int difMaxColMin = n_cellMaxWidthList[i] - n_cellMinWidthList[i];

                    n_cellWidthList[i] = n_cellMinWidthList[i] + (difMaxColMin * difScreenTotalMinWidth / difTotalMaxTotalMin);
                    if (n_cellWidthList[i] > border)
                    {
                        n_cellWidthList[i] -= border;
                    }
                }
            }

            // Real cells get their final width. A spanning cell covers its columns plus the
            // borders between them, so colspan 2 over 100 and 80 with border 2 gives 182.
            for (i = 0; i < maxHeight; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                for (int j = 0; j < getMaxNBCellHorizontal(); j++)
                {
                    TableCellLayout element = ln.elementAt(j);
                    if (!element.isDummy())
                    {
                        if (element.colspan > 1)
                        {
                            int cellWidth = 0;
                            for (int k = 0; k < element.colspan; k++)
                            {
                                cellWidth += n_cellWidthList[j + k];
                            }
                            // colspan - 1 interior borders are added because the border after the
                            // last spanned column lies outside the cell.
                            element.cellWidth = cellWidth + pBorderWidth * (element.colspan - 1);
                        }
                        else
                        {
                            element.cellWidth = n_cellWidthList[j];
                        }
                    }
                }
            }

            // x positions start at the border and advance by column width plus border. Dummies
            // keep their x, which is unused when drawing. The same positions are recomputed for
            // each row.
            int lineX = 0;
            for (i = 0; i < maxHeight; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                lineX = pBorderWidth;
                for (int j = 0; j < getMaxNBCellHorizontal(); j++)
                {
                    TableCellLayout element = ln.elementAt(j);
                    if (!element.isDummy())
                    {
                        element.cellX = lineX;
                    }
                    lineX += n_cellWidthList[j] + pBorderWidth;
                }
            }
            // Right edge of the table including the trailing border. With no rows the x loop never
            // runs and the width stays 0.
            pTableWidth = lineX;
        }

        /// <summary>
        /// Returns the first row's height plus one border when that row does not fit the available
        /// height but the next screen is taller than the available height. Returns -1 when there
        /// are no rows, when the row fits, or when the next screen is not taller. Example: row 250,
        /// border 2, available 200, next 600 gives 252. Asking for the height renders the first
        /// row.
        /// </summary>
        public int doesFirtLineFitInCurrentScreen(int nextScreenSize, int availableHeightSize)
        {
            int res = -1;
            if (pLineList.Count > 0)
            {
                TableLineLayout elt = (TableLineLayout)pLineList[0];
                int lineHeight = elt.getLineHeight() + pBorderWidth;
                if ((lineHeight >= availableHeightSize) && (nextScreenSize > availableHeightSize))
                {
                    res = lineHeight;
                }
            }
            return res;
        }

        /// <summary>
        /// The table background replaces the caller's unless it is -1, as it is until set. The
        /// method returns the index of the last row drawn, or -1 when no row was drawn.
        /// </summary>
        public int drawInView(Graphics g, int tableX, int tableY, int localDrawOffsetX, int localDrawOffsetY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY, int bgColor)
        {
            if (pBgColor != -1)
            {
                bgColor = pBgColor;
            }
            bool mustContinue = true;
            int n_lastLineDisplayedIndex = -1;
            int n_vecSize = pLineList.Count;
            // drawLine skips rows not yet rendered instead of rendering them, so heights must
            // already have been computed, for example through moveDown. The returned index is the
            // last row that drew itself.
            for (int i = 0; (i < n_vecSize) && (mustContinue != false); i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                if (ln.drawLine(g, bgColor, localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY))
                {
                    n_lastLineDisplayedIndex = i;
                }
            }
            return n_lastLineDisplayedIndex;
        }

        /// <summary>
        /// The end marker is stored against the cell's current element count, so it is replayed
        /// before the next element added to that cell.
        /// </summary>
        public void endOfActiveArea(int type)
        {
            if (pCurrentCell != null) //might happen if a text is badly formatted
            {
                pCurrentCell.endOfActiveArea(type);
            }
        }

        /// <summary>
        /// Position of the stored opening tag, or -1 when setStartTableTag has not been called. The
        /// assert only logs when the stack does not hold exactly the expected tag.
        /// </summary>
        public int getAbsoluteTableBeginningPosition()
        {
            Log.logAssert(((startTableTag.size() == 1) && (startTableTag.tagElementAt(0) == 44)), "table tag in incorrect state");
            if (startTableTag.size() > 0)
            {
                return startTableTag.tagElementPositionAt(0);
            }
            return -1;
        }

        public int getAbsoluteTableEndPosition()
        {
            return pTableAbsoluteEndPosition;
        }

        /// <summary>
        /// Concatenates the rows' lists in row order. Each row filters to rendered, on-screen,
        /// visible real cells and updates their displayable offset before collecting.
        /// </summary>
        internal List<DisplayableFrame.SelectableActiveArea> getActiveAreaList(int tableX, int tableY, int localDrawOffsetX, int localDrawOffsetY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
        {
            List<DisplayableFrame.SelectableActiveArea> res = new List<DisplayableFrame.SelectableActiveArea>();
            int n_vecSize = pLineList.Count;
            for (int i = 0; i < n_vecSize; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                List<DisplayableFrame.SelectableActiveArea> start = (List<DisplayableFrame.SelectableActiveArea>)ln.getActiveAreaList(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY);
                VectorUtils.addAll(res, start);
            }
            return res;
        }

        /// <summary>
        /// Bottom of the row relative to the table's top. It is 0 for an out-of-range index and may
        /// render rows on demand.
        /// </summary>
        public int getBottomYOfLine(int lastLineDisplayedIndex)
        {
            int max = 0;
            if (((lastLineDisplayedIndex >= 0)) && (lastLineDisplayedIndex < pLineList.Count))
            {
                TableLineLayout elt = (TableLineLayout)pLineList[lastLineDisplayedIndex];
                max = elt.getLineY() + elt.getLineHeight(); //compute is done in this method
            }
            return max;
        }

        /// <summary>
        /// Returns the most recent marker of the open cell, begin or end. An end marker carries no
        /// area, so the result can be null. A cell must be open.
        /// </summary>
        internal ActiveArea getCurrentActiveArea()
        {
            return pCurrentCell.getCurrentActiveArea();
        }

        /// <summary>
        /// Walks rows while beginFramePosition lies beyond the row's first selectable position and
        /// returns the first row whose position is at or after it, or the last row's. A row without
        /// selectable elements reports -1 and is passed over. Example: firsts 10, 50, 90 and begin
        /// 40 give 50, and begin 100 gives 90.
        /// </summary>
        public int getFirstVisibleElementPosition(int beginFramePosition)
        {
            if (pLineList.Count <= 0)
            {
                return -1;
            }

            int n_vecSize = pLineList.Count;
            int i = 0;
            TableLineLayout ln = (TableLineLayout)pLineList[i++];
            for (; (i < n_vecSize) && (beginFramePosition > ln.getFirstVisibleElementPosition()); i++)
            {
                ln = (TableLineLayout)pLineList[i];
            }

            return ln.getFirstVisibleElementPosition();
        }

        /// <summary>
        /// Returns 0 when the index is out of range.
        /// </summary>
        public int getLineBeginningPosition(int lineIndex)
        {
            int res = 0;
            if (lineIndex >= 0 && lineIndex < pLineList.Count)
            {
                res = ((TableLineLayout)pLineList[lineIndex]).getLineBeginningTagPosition();
            }
            return res;
        }

        /// <summary>
        /// Returns 0 when the index is out of range.
        /// </summary>
        public int getLineClosingPosition(int lineIndex)
        {
            int res = 0;
            if (lineIndex >= 0 && lineIndex < pLineList.Count)
            {
                res = ((TableLineLayout)pLineList[lineIndex]).getLineClosingTagPosition();
            }
            return res;
        }

        /// <summary>
        /// Returns -1 when the index is out of range. Otherwise the row is rendered if needed.
        /// </summary>
        public int getLineHeight(int lineIndex)
        {
            int res = -1;
            if (lineIndex >= 0 && lineIndex < pLineList.Count)
            {
                res = ((TableLineLayout)pLineList[lineIndex]).getLineHeight();
            }
            return res;
        }

        /// <summary>
        /// Returns -1 before the first row's opening tag and -2 at or after the last row's closing
        /// tag. Otherwise it returns the first row whose closing tag lies beyond the position, and
        /// a position exactly on a closing tag belongs to the next row. Example with closings 100,
        /// 200, 300 and the first row opening at 10: 150 gives 1, 200 gives 2, 300 gives -2.
        /// </summary>
        public int getLineIndexFromPosition(int position)
        {
            int res = -1;
            int count = pLineList.Count; //some optimization
            if (count == 0) return -1;
            if (position < ((TableLineLayout)pLineList[0]).getLineBeginningTagPosition()) return -1;
            if (position >= ((TableLineLayout)pLineList[count - 1]).getLineClosingTagPosition()) return -2;
            int closingTagIndex;
            for (int i = 0; i < count; i++)
            {
                closingTagIndex = ((TableLineLayout)pLineList[i]).getLineClosingTagPosition();
                if (position < closingTagIndex)
                {
                    return i;
                }
                else if (position == closingTagIndex)
                {
                    res = i + 1;
                    if (res >= count)
                    {
                        res = -2;
                    }
                    return res;
                }
            }
            return res;
        }

        internal List<DisplayableFrame.WordSelection.LineInfo> getLineOffsetList(int tableX, int tableY, int localDrawOffsetX, int localDrawOffsetY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
        {
            List<DisplayableFrame.WordSelection.LineInfo> res = new List<DisplayableFrame.WordSelection.LineInfo>();
            int n_vecSize = pLineList.Count;
            for (int i = 0; i < n_vecSize; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                List<DisplayableFrame.WordSelection.LineInfo> start = (List<DisplayableFrame.WordSelection.LineInfo>)ln.getLineOffsetList(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY);
                VectorUtils.addAll(res, start);
            }
            return res;
        }

        /// <summary>
        /// Returns -1 when the index is out of range. Otherwise the row is rendered if needed.
        /// </summary>
        public int getLineYPosition(int lineIndex)
        {
            int res = -1;
            if (lineIndex >= 0 && lineIndex < pLineList.Count)
            {
                res = ((TableLineLayout)pLineList[lineIndex]).getLineY();
            }
            return res;
        }

        public int getMaxNBCellHorizontal()
        {
            return pMaxNBCellHoriztontal;
        }

        /// <summary>
        /// The vertical cell count is simply the row count.
        /// </summary>
        public int getMaxNBCellVertical()
        {
            return pLineList.Count;
        }

        /// <summary>
        /// Finds the row by Equals from the front. Returns null when the row is the last one or is
        /// not in the list, since i then ends at size.
        /// </summary>
        internal TableLineLayout getNextLine(TableLineLayout currentLine)
        {
            TableLineLayout res = null;
            int size = pLineList.Count;
            int i;
            for (i = 0; i < size; i++)
            {
                if (pLineList[i].Equals(currentLine))
                {
                    break;
                }
            }
            if (i < size - 1)
            {
                res = (TableLineLayout)pLineList[i + 1];
            }
            return res;
        }

        /// <summary>
        /// Searches from the back. Returns null when the row is the first one or is not found,
        /// since i then ends at -1.
        /// </summary>
        internal TableLineLayout getPreviousLine(TableLineLayout currentLine)
        {
            TableLineLayout res = null;
            int size = pLineList.Count;
            int i;
            for (i = size - 1; i >= 0; i--)
            {
                if (pLineList[i].Equals(currentLine))
                {
                    break;
                }
            }
            if (i >= 1)
            {
                res = (TableLineLayout)pLineList[i - 1];
            }
            return res;
        }

        internal List<DisplayableFrame.WordSelection.SelectableObject> getSelectableObjects(int tableX, int tableY, int localDrawOffsetX, int localDrawOffsetY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
        {
            List<DisplayableFrame.WordSelection.SelectableObject> res = new List<DisplayableFrame.WordSelection.SelectableObject>();
            int n_vecSize = pLineList.Count;
            for (int i = 0; i < n_vecSize; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                List<DisplayableFrame.WordSelection.SelectableObject> start = (List<DisplayableFrame.WordSelection.SelectableObject>)ln.getSelectableObjects(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY);
                VectorUtils.addAll(res, start);
            }
            return res;
        }

        /// <summary>
        /// Returns the stored stack itself, so changes made by the caller affect this table.
        /// </summary>
        public TagAndAttributeStack getStartTableTag()
        {
            Log.logAssert(((startTableTag.size() == 1) && (startTableTag.tagElementAt(0) == 44)), "table tag in incorrect state");
            return startTableTag;
        }

        /// <summary>
        /// Returns 0 for an out-of-range index and -1 when no real cell of the row holds an
        /// element.
        /// </summary>
        public int getTableLineFirstElementPosition(int firstRowDisplayedIndex)
        {
            int res = 0;
            if (firstRowDisplayedIndex >= 0 && firstRowDisplayedIndex < pLineList.Count)
            {
                res = ((TableLineLayout)pLineList[firstRowDisplayedIndex]).getLineFirstElementPosition();
            }
            return res;
        }

        /// <summary>
        /// Returns 0 for an out-of-range index and -1 when no real cell of the row holds an
        /// element.
        /// </summary>
        public int getTableLineLastElementPosition(int lastRowDisplayedIndex)
        {
            int res = 0;
            if (lastRowDisplayedIndex >= 0 && lastRowDisplayedIndex < pLineList.Count)
            {
                res = ((TableLineLayout)pLineList[lastRowDisplayedIndex]).getLineLastElementPosition();
            }
            return res;
        }

        /// <summary>
        /// Returns the live stack, not a copy.
        /// </summary>
        public TagAndAttributeStack getTableTagAndAttributeStack()
        {
            return tagAndAttributeStack;
        }

        public int getTableWidth()
        {
            return pTableWidth;
        }

        //  recupere la cellule directement au dessus de la cellule d'index index dans la table
        private TableCellLayout getUpperCell(int index)
        {
            // The row being built is the last in the list, so the row above it is at nbLine - 2.
            // Returns null for the first row, or when that row has no cell at this column.
            int nbLine = pLineList.Count;
            if (nbLine <= 1)
            {
                return null;
            }
            else
            {
                TableLineLayout elt = (TableLineLayout)pLineList[nbLine - 2];
                if (index >= elt.size())
                {
                    return null;
                }
                else
                {
                    return elt.elementAt(index);
                }
            }
        }

        public bool isEmergencyStoppedTable()
        {
            return emergencyStoppedTable;
        }

        /// <summary>
        /// Returns the table's end position when tagPosition lies within the table's begin and end
        /// positions, bounds included. Returns -1 otherwise.
        /// </summary>
        public int isTagInsideParsedTable(int tagPosition)
        {
            int res = -1;
            if (getAbsoluteTableBeginningPosition() <= tagPosition && getAbsoluteTableEndPosition() >= tagPosition)
            {
                res = getAbsoluteTableEndPosition();
            }
            return res;
        }

        /// <summary>
        /// A negative heightMax selects infinite mode, which renders every row and reports the full
        /// height. Otherwise the layout is paged.
        /// </summary>
        public int[] moveDown(int lastLineDisplayedIndex, int heightMax, int screenHeight)
        {
            if (heightMax < 0)
            {
                return computeHeightLayoutInfiniteMode();
            }
            return computeHeightLayout(lastLineDisplayedIndex, heightMax, screenHeight);
        }

        /// <summary>
        /// A background of -1 inherits the row's. Before the new cell is added, any cell above in
        /// the same column that still spans into this row gets dummies for its columns, so the new
        /// cell lands after it. Each dummy keeps the remaining colspan and rowspan - 1, which the
        /// next row reads in turn. Example: an above cell of colspan 2, rowspan 3 gives dummies
        /// (2,2) and (1,2), then (2,1) and (1,1) in the next row, then none.
        /// </summary>
        private void openCell(int colspan, int rowspan, int width, int bgColor, int vAlign, int bookPosition)
        {
            pGotCellContext = true;
            if (bgColor == -1)
            {
                bgColor = pCurrentLineCellsElt.getBgColor();
            }

            TableCellLayout upperCell = getUpperCell(pCurrentLineCellsElt.size());

            int i;
            if (upperCell != null)
            {
                int n = upperCell.rowspan - 1; //-1 because we add a line already
                if (n > 0)
                {
                    for (i = 0; i < upperCell.colspan; i++)
                    {
                        TableCellLayout td = new TableCellLayout(this, (upperCell.colspan - i), upperCell.rowspan - 1, pCellPadding, 0, -1, 0, true, bookPosition, pDefaultStyle);
                        pCurrentLineCellsElt.addCell(td);
                    }
                }
            }

            // The real cell, followed by colspan - 1 dummies with decreasing remaining colspan and
            // the same rowspan. The column count is raised after each addition.
            TableCellLayout res = new TableCellLayout(this, colspan, rowspan, pCellPadding, width, bgColor, vAlign, false, bookPosition, pDefaultStyle);
            pCurrentLineCellsElt.addCell(res);
            if (pCurrentLineCellsElt.size() > pMaxNBCellHoriztontal)
            {
                pMaxNBCellHoriztontal = pCurrentLineCellsElt.size();
            }
            for (i = 0; i < (colspan - 1); i++)
            {
                TableCellLayout td = new TableCellLayout(this, (colspan - 1 - i), rowspan, pCellPadding, 0, -1, 0, true, bookPosition, pDefaultStyle);
                pCurrentLineCellsElt.addCell(td);
                if (pCurrentLineCellsElt.size() > pMaxNBCellHoriztontal)
                {
                    pMaxNBCellHoriztontal = pCurrentLineCellsElt.size();
                }
            }

            pCurrentCell = res;
        }

        /// <summary>
        /// Opens an implicit row if needed, then an implicit 1x1 cell with no requested width, the
        /// row's background and vAlign 0.
        /// </summary>
        private void openCellImplicit(int bookPosition)
        {
            openLineImplicit(bookPosition);
            if (!pGotCellContext)
            {
                pImplicitCellContext = true;
                openCell(1, 1, 0, -1, 0, bookPosition);
            }
        }

        /// <summary>
        /// Closes only an implicit cell. A row is opened only when none is open, so explicit cells
        /// can follow implicit content in the same row.
        /// </summary>
        public void openCellNoImplicit(int colspan, int rowspan, int width, int bgColor, int vAlign, int bookPosition)
        {
            closeImplicitCell();
            openLineImplicit(bookPosition);
            openCell(colspan, rowspan, width, bgColor, vAlign, bookPosition);
        }

        /// <summary>
        /// Rows start with y at the border width. render recomputes y once the rows above are
        /// known.
        /// </summary>
        private void openLine(int bgColor, int lineBeginningTagPosition)
        {
            Log.log(Log.DEBUG, "add line");
            pGotLineContext = true;
            TableLineLayout newLine = new TableLineLayout(this, this, bgColor, lineBeginningTagPosition);
            pLineList.Add(newLine);
            pCurrentLineCellsElt = newLine;
        }

        private void openLineImplicit(int lineBeginningTagPosition)
        {
            if (!pGotLineContext)
            {
                pImplicitLineContext = true;
                openLine(-1, lineBeginningTagPosition);
            }
        }

        public void openLineNoImplicit(int bgColor, int lineBeginningTagPosition)
        {
            // Closes only an implicit row, using this row's start as the implicit row's closing
            // position.
            closeImplicitLine(lineBeginningTagPosition);
            if (bgColor == -1)
            {
                bgColor = pBgColor;
            }
            openLine(bgColor, lineBeginningTagPosition);
        }

        /// <summary>
        /// Clears selection state on the displayed pages of rendered real cells. The layout is
        /// kept. The column loop assumes each row holds a cell per column, as computeWidthLayout
        /// ensures.
        /// </summary>
        public void reset()
        {
            int n_vecSize = pLineList.Count;
            for (int i = 0; i < n_vecSize; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                for (int j = 0; j < getMaxNBCellHorizontal(); j++)
                {
                    TableCellLayout element = ln.elementAt(j);
                    if (!element.isDummy() && element.isRendered())
                    {
                        element.reset();
                    }
                }
            }
        }

        /// <summary>
        /// Marks every row and cell as unrendered and zeroes their sizes and positions. cellWidth
        /// and cellX are zeroed as well, so computeWidthLayout has to run again before heights are
        /// asked for, or cells would render at the padding-only width.
        /// </summary>
        public void resetCurrentLayout()
        {
            Log.logFeature("TABLE_FEATURE", "[resetCurrentLayout] Table Layouting has been reseted.");
            int n_vecSize = pLineList.Count;
            for (int index = 0; index < n_vecSize; index++)
            {
                ((TableLineLayout)(pLineList[index])).resetRendered();
            }
        }

        public void setAbsoluteTableEndPosition(int tableAbsoluteEndPosition)
        {
            pTableAbsoluteEndPosition = tableAbsoluteEndPosition;
        }

        public void setAsEmergencyStoppedTable(bool isEmergencyStopped)
        {
            emergencyStoppedTable = isEmergencyStopped;
        }

        public void setBgColor(int color)
        {
            pBgColor = color;
        }

        public void setBorderColor(int color)
        {
            pBorderColor = color;
        }

        public void setBorderWidth(int border)
        {
            pBorderWidth = border;
        }

        public void setCellPadding(int padding)
        {
            pCellPadding = padding;
        }

        /// <summary>
        /// Forwards the list to rendered rows that are on screen. Each row passes it to its visible
        /// real cells.
        /// </summary>
        internal void setDecorationList(List<DisplayableAnnotation> list, int tableX, int tableY, int localDrawOffsetX, int localDrawOffsetY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
        {
            int n_vecSize = pLineList.Count;
            for (int i = 0; i < n_vecSize; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                if (ln.lineRendered && ln.displayTheLineOnTheScreen(localDrawOffsetY, tableY, screenMinY, screenMaxY))
                {
                    ln.setDecorationList(list, localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY);
                }
            }

        }

        public void setDefaultStyle(StyleDescriptor style)
        {
            pDefaultStyle = style;
        }

        public void setHyphenationManager(HyphenationManager hyphenationManager)
        {
            pHyphenationManager = hyphenationManager;
        }

        public void setLineSpacing(int lineSpacing)
        {
            pLineSpacing = lineSpacing;
        }

        /// <summary>
        /// The value may carry the percentage bit and is resolved in computeWidthLayout.
        /// </summary>
        public void setMinTableWidth(int minTableWidth)
        {
            pRawRequestedTableWidthValue = minTableWidth;
        }

        public void setParagraphIndentation(int paragraphIndent)
        {
            pParagraphIndent = paragraphIndent;
        }

        public void setParagraphSpacing(int paragraphSpacing)
        {
            pParagraphSpacing = paragraphSpacing;
        }

        /// <summary>
        /// popAll empties the stack first, so after the call it holds this single tag even when the
        /// asserts, which only log, fail. A null attribute stack is stored as null.
        /// </summary>
        public void setStartTableTag(short tableStartTag, AttributeStack tableStartAttributeStack, int tableStartPosition)
        {
            Log.logAssert(startTableTag.size() == 0, "table tag in incorrect state");
            Log.logAssert(tableStartTag == 44, "wrong tag starting table");
            startTableTag.popAll();
            AttributeStack attributeStackTemp = tableStartAttributeStack != null ? tableStartAttributeStack.cloneAttributeStack() : null;
            startTableTag.addTag(tableStartTag, attributeStackTemp, tableStartPosition);
        }

        /// <summary>
        /// Forwards the range to rendered on-screen rows, whose visible cells add it to their word
        /// selection.
        /// </summary>
        internal void setTemporaryDecorationList(Range deco, int tableX, int tableY, int localDrawOffsetX, int localDrawOffsetY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
        {
            int n_vecSize = pLineList.Count;
            for (int i = 0; i < n_vecSize; i++)
            {
                TableLineLayout ln = (TableLineLayout)pLineList[i];
                if (ln.lineRendered && ln.displayTheLineOnTheScreen(localDrawOffsetY, tableY, screenMinY, screenMaxY))
                {
                    ln.setTemporaryDecorationList(deco, localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY);
                }
            }

        }

        /// <summary>
        /// One grid slot. Dummy cells hold no content and fill slots that a spanning cell covers or
        /// that pad a short row. A real cell collects elements, styles and active-area markers
        /// while parsing. render lays them out into its own LayoutedFrame, wrapped in a
        /// DisplayableFrame that drawing and selection use afterwards.
        /// </summary>
        internal class TableCellLayout
        {
            /// <summary>
            /// Set from the rendered height and raised by the row so that cells in a row, and
            /// across a rowspan, line up.
            /// </summary>
            public int cellHeight;
            public int cellMaxHeight;
            /// <summary>
            /// Widest line of content plus padding on both sides, from computeWidth. The colspan
            /// pass may raise it.
            /// </summary>
            public int cellMaxWidth;
            /// <summary>
            /// Widest unbreakable run plus padding on both sides, from computeWidth. The colspan
            /// pass may raise it.
            /// </summary>
            public int cellMinWidth;
            public int cellWidth;
            public int cellX;
            public int cellY;
            /// <summary>
            /// For a dummy this is the number of columns still covered from this slot, counting the
            /// slot itself.
            /// </summary>
            public int colspan;
            private bool dummy;
            internal List<FlowElement> elementList;
            private readonly TableLayout outer_class;
            private List<PendingActiveArea> pActiveAreaList;
            private int pBgColor;
            private int pBookPosition;
            private int pCellPadding;
            /// <summary>
            /// Null until render runs. Every method that reads it requires the cell to be rendered.
            /// </summary>
            private DisplayableFrame pDisplayedPage;
            /// <summary>
            /// Raw requested cell width, possibly with the percentage bit.
            /// </summary>
            internal int pRawRequestWidthValue;
            /// <summary>
            /// Content bottom plus bottom padding from the last render. applyHeight aligns against
            /// it.
            /// </summary>
            private int pRenderedHeight;
            /// <summary>
            /// Value 1 centres the content vertically and 2 aligns it to the bottom. Any other
            /// value leaves it at the top.
            /// </summary>
            private int pVAlign;
            private bool rendered;
            /// <summary>
            /// For a dummy this is the number of rows still covered from this slot, counting the
            /// slot's own row.
            /// </summary>
            public int rowspan;
            private List<StyleDescriptor> styleList;

            private TableCellLayout()
            {
            }

            /// <summary>
            /// The book position starts the cell's frame and the break given to it. defaultStyle is
            /// not kept; render receives the table's style instead.
            /// </summary>
            public TableCellLayout(TableLayout layout, int colspan, int rowspan, int cellPadding, int width, int bgColor, int vAlign, bool dummy, int bookPosition, StyleDescriptor defaultStyle)
            {
                outer_class = layout;
                this.colspan = colspan;
                this.rowspan = rowspan;
                this.elementList = new List<FlowElement>();
                this.styleList = new List<StyleDescriptor>();
                pCellPadding = cellPadding;
                pRawRequestWidthValue = width;
                this.pVAlign = vAlign;
                this.dummy = dummy;
                this.pBookPosition = bookPosition;
                this.pActiveAreaList = new List<PendingActiveArea>();
                pBgColor = bgColor;
            }

            /// <summary>
            /// Styles and elements are kept in parallel lists, index for index.
            /// </summary>
            public void addElement(FlowElement element, StyleDescriptor style)
            {
                styleList.Add(style);
                elementList.Add(element);
            }

            /// <summary>
            /// Replays at most one marker, and only when it was recorded at this element index. It
            /// returns the index advanced by one when a marker was replayed, which is what the
            /// caller's loop watches. Markers are replayed in recorded order.
            /// </summary>
            public int addPendingActiveArea(FrameConstructor constructor, int index, int currentActiveAreaIndex)
            {
                if (currentActiveAreaIndex < pActiveAreaList.Count)
                {
                    PendingActiveArea aa = (PendingActiveArea)pActiveAreaList[currentActiveAreaIndex];
                    if (aa.getIndex() != index)
                    {
                        return currentActiveAreaIndex;
                    }
                    if (aa.isBegin())
                    {
                        constructor.beginningOfActiveArea(aa.getActiveArea(), aa.getPosition());
                    }
                    else
                    {
                        constructor.endOfActiveArea(aa.getType());
                    }
                    currentActiveAreaIndex++;
                }
                return currentActiveAreaIndex;
            }

            public void addToConstructor(FrameConstructor constructor)
            {
                int currentActiveAreaIndex = 0;
                FlowElement lastElement = null;
                StyleDescriptor lastElementStyle = null;
                int count = elementList.Count;
                int index;
                // Before each element, the while loop replays every marker recorded at that index.
                // The left operand is read before the call assigns the new value, so the loop
                // stops when a call replays nothing.
                for (index = 0; index < count; index++)
                {
                    while (currentActiveAreaIndex != (currentActiveAreaIndex = addPendingActiveArea(constructor, index, currentActiveAreaIndex))) ;
                    StyleDescriptor style = (StyleDescriptor)styleList[index];
                    FlowElement ele = (FlowElement)elementList[index];
                    constructor.setNewCurrentStyle(style);
                    constructor.addElement(ele);
                    lastElement = ele;
                    lastElementStyle = style;
                }
                // One call replays a marker recorded after the last element.
                addPendingActiveArea(constructor, index, currentActiveAreaIndex);
                if (lastElement != null)
                {
                    // A closing break of type 1, with the last element's style and position, ends
                    // the cell's flow. An empty cell gets none.
                    constructor.addElement(new BreakElement(1, lastElementStyle, lastElement.getLastSubElementBookPosition()));
                }
                // The rendered height is the lowest bottom among the laid-out objects, at least
                // the padding, plus the padding again. Example: padding 4 and bottoms 20 and 58
                // give 62.
                int n_cellHeight = pCellPadding;
                int n_layoutedPageObjectsSize = constructor.layoutedPageObjects.Count;
                for (index = 0; index < n_layoutedPageObjectsSize; index++)
                {
                    FlowElement ele = (FlowElement)constructor.layoutedPageObjects[index];
                    if ((ele.getY() + ele.getHeight()) > n_cellHeight)
                    {
                        n_cellHeight = ele.getY() + ele.getHeight();
                    }
                }
                pRenderedHeight = n_cellHeight + pCellPadding;
                rendered = true;
            }

            /// <summary>
            /// Sets the page height to cellHeight and shifts the content for vertical alignment.
            /// Example: cellHeight 100 and rendered 60 shift by 20 when centred and by 40 when
            /// bottom-aligned. The shift is applied to the current y of each object.
            /// </summary>
            public void applyHeight()
            {
                pDisplayedPage.layoutedPage.height = cellHeight;
                int decalageY;
                switch (pVAlign)
                {
                    case 1:
                        decalageY = (cellHeight - getRenderedHeight()) / 2;
                        for (int i = 0; i < pDisplayedPage.layoutedPage.pageObjects.Count; i++)
                        {
                            FlowElement ele = (FlowElement)pDisplayedPage.layoutedPage.pageObjects[i];
                            ele.setY(ele.getY() + decalageY);
                        }
                        break;

                    case 2:
                        decalageY = cellHeight - getRenderedHeight();
                        for (int i = 0; i < pDisplayedPage.layoutedPage.pageObjects.Count; i++)
                        {
                            FlowElement ele = (FlowElement)pDisplayedPage.layoutedPage.pageObjects[i];
                            ele.setY(ele.getY() + decalageY);
                        }
                        break;
                }
            }

            /// <summary>
            /// The index is the current element count, so the marker is replayed just before the
            /// next element added to this cell.
            /// </summary>
            public void beginningOfActiveArea(ActiveArea activeArea, int position)
            {
                PendingActiveArea aa = new PendingActiveArea(activeArea, elementList.Count, position);
                pActiveAreaList.Add(aa);
            }

            public void computeSelectableObjects(int objectIndex, int lineAdd, int offsetX, int offsetY)
            {
                pDisplayedPage.wordSelection.computeSelectableObjects(objectIndex, lineAdd, offsetX, offsetY);
            }

            /// <summary>
            /// Minimum: consecutive text or word widths add up to a run, and any other element
            /// resets the run and counts its own width. Maximum: widths add up along a line that
            /// breaks at break elements of a type other than 0, and the break's width is counted in
            /// the new line. Example: words 30, 40, a zero-width break, word 50, padding 5: min 70
            /// + 10 = 80, max 70 + 10 = 80.
            /// </summary>
            public void computeWidth()
            {
                int i;
                int n_elementListSize = elementList.Count;
                cellMinWidth = 0;
                cellMaxWidth = 0;
                int line_max_size = 0;
                int line_min_size = 0;
                for (i = 0; i < n_elementListSize; i++)
                {
                    FlowElement element = (FlowElement)elementList[i];
                    //  calcul du minium
                    if (element.isTextElement() || element.isWordElement())
                    {
                        line_min_size += element.getWidth();
                        if (line_min_size > cellMinWidth)
                        {
                            cellMinWidth = line_min_size;
                        }
                    }
                    else
                    {
                        line_min_size = 0;
                        if (element.getWidth() > cellMinWidth)
                        {
                            cellMinWidth = element.getWidth();
                        }
                    }
                    if (element.isBreakElement())
                    {
                        BreakElement be = (BreakElement)element;
                        if (be.type != 0)
                        {
                            updateMaxWidth(line_max_size);
                            line_max_size = 0;
                        }
                    }
                    line_max_size += element.getWidth();
                }
                updateMaxWidth(line_max_size);
                cellMinWidth += 2 * pCellPadding;
                cellMaxWidth += 2 * pCellPadding;
            }

            /// <summary>
            /// Returns false without drawing when the cell is off screen. A cell background
            /// replaces the one passed in. When the cell has a background and no border colour is
            /// given, each channel is halved: 0x80C0FF gives 0x40607F. Otherwise a missing border
            /// colour becomes 0.
            /// </summary>
            public bool draw(Graphics graphics, int localDrawOffsetX, int localDrawOffsetY, int tableX, int tableY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY, int borderWidth, int bgColor, int borderColor)
            {
                if (!isVisible(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY))
                {
                    return false;
                }
                if (pBgColor != -1)
                {
                    bgColor = pBgColor;
                    if (borderColor == -1)
                    {
                        int b_red = (255 & (bgColor >> 16)) / 2;
                        int b_green = (255 & (bgColor >> 8)) / 2;
                        int b_blue = (255 & bgColor) / 2;
                        borderColor = (b_red << 16) + (b_green << 8) + b_blue;
                    }
                }
                if (borderColor == -1)
                {
                    borderColor = 0;
                }
                graphics.setColor(borderColor);
                // Draws borderWidth one-pixel rectangles, each one pixel further outside the cell
                // box, then the cell's page at its screen position.
                for (int i = 1; i <= borderWidth; i++)
                {
                    graphics.drawRect(cellX + tableX + localDrawOffsetX - i, cellY + tableY + localDrawOffsetY - i,
                                      cellWidth + i * 2 - 1, cellHeight + i * 2 - 1);
                }
                pDisplayedPage.drawPage(graphics, cellX + tableX + localDrawOffsetX, cellY + tableY + localDrawOffsetY, cellWidth, cellHeight, bgColor, false);
                return true;
            }

            public void endOfActiveArea(int activeAreaType)
            {
                PendingActiveArea aa = new PendingActiveArea(activeAreaType, elementList.Count);
                pActiveAreaList.Add(aa);
            }

            public List<DisplayableFrame.SelectableActiveArea> getActiveAreaList()
            {
                return pDisplayedPage.activeAreaSelection.getActiveAreaList();
            }

            internal ActiveArea getCurrentActiveArea()
            {
                if (pActiveAreaList.Count > 0)
                {
                    return ((PendingActiveArea)pActiveAreaList[pActiveAreaList.Count - 1]).pAa;
                }
                return null;
            }

            public List<DisplayableFrame.WordSelection.LineInfo> getLineOffsetList()
            {
                return pDisplayedPage.wordSelection.getLineOffsetList();
            }

            public int getRenderedHeight()
            {
                return pRenderedHeight;
            }

            public List<DisplayableFrame.WordSelection.SelectableObject> getSelectableObjects()
            {
                return pDisplayedPage.wordSelection.getSelectableObjects();
            }

            public bool isDummy()
            {
                return dummy;
            }

            public bool isRendered()
            {
                return rendered;
            }

            /// <summary>
            /// A cell is rejected when it lies fully left of, above, right of or below the screen.
            /// A cell taller than the space from tableY to screenMaxY that still overlaps the
            /// screen on both axes is accepted even so.
            /// </summary>
            public bool isVisible(int localDrawOffsetX, int localDrawOffsetY, int tableX, int tableY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
            {
                bool isVisible = true;
                if ((tableX + localDrawOffsetX + cellX + cellWidth) <= screenMinX) isVisible = false;
                else if ((tableY + localDrawOffsetY + cellY + cellHeight) <= screenMinY) isVisible = false;
                else if ((tableX + localDrawOffsetX + cellX) > screenMaxX) isVisible = false;
                else if ((tableY + localDrawOffsetY + cellY) > screenMaxY) isVisible = false;

                if (((cellHeight > screenMaxY - tableY)) && (tableY + localDrawOffsetY + cellY < screenMaxY) && (tableY + localDrawOffsetY + cellY + cellHeight > screenMinY)
                    && (tableX + localDrawOffsetX + cellX < screenMaxX) && (tableX + localDrawOffsetX + cellX + cellWidth > screenMinX))
                {
                    isVisible = true;
                }
                return isVisible;
            }

            /// <summary>
            /// Lays out the content in a frame of cellWidth and unbounded height. The box starts at
            /// (padding, padding) with width cellWidth - padding, clamped to the padding when
            /// negative. The constructor runs in infinite mode, receives the elements and is ended,
            /// and the cell height becomes the rendered height.
            /// </summary>
            public void render(FrameConstructor constructor, ImageFactory imageFactory, StyleDescriptor defaultStyle)
            {
                int maxPageHeight = int.MaxValue;
                FlowElement[] extraArray = { new BreakElement(6, defaultStyle, pBookPosition) };
                LayoutedFrame anotherFrame = new LayoutedFrame(imageFactory, cellWidth, maxPageHeight, false, outer_class.decorationGenerator,
                    null, extraArray, pBookPosition, new TagAndAttributeStack());
                int n_boxWidth = cellWidth - pCellPadding;
                if (n_boxWidth < 0)
                {
                    n_boxWidth = pCellPadding;
                }
                constructor.layout.setSize(pCellPadding, pCellPadding, n_boxWidth, maxPageHeight);
                constructor.setPage(anotherFrame, anotherFrame.getNextPageBeginElements());
                constructor.infiniteMode.setInfiniteMode();
                addToConstructor(constructor);
                constructor.endOfFlow();
                cellHeight = getRenderedHeight();
                pDisplayedPage = new DisplayableFrame();
                pDisplayedPage.setPage(anotherFrame);
            }

            /// <summary>
            /// Requires render to have run, since it uses the displayed page.
            /// </summary>
            public void reset()
            {
                pDisplayedPage.wordSelection.reset();
                pDisplayedPage.activeAreaSelection.reset();
            }

            /// <summary>
            /// Clears sizes and element positions so a later render starts fresh. Elements, styles
            /// and pending markers stay.
            /// </summary>
            public void resetRendered()
            {
                rendered = false;
                pRenderedHeight = 0;
                cellMinWidth = 0;
                cellMaxWidth = 0;
                cellMaxHeight = 0;
                cellX = 0;
                cellY = 0;
                cellWidth = 0;
                cellHeight = 0;
                int n_elementListSize = elementList.Count;
                for (int i = 0; i < n_elementListSize; i++)
                {
                    FlowElement element = (FlowElement)elementList[i];
                    element.setX(0);
                    element.setY(0);
                }
            }

            public void setDecorationList(List<DisplayableAnnotation> list)
            {
                pDisplayedPage.layoutedPage.setDecorationList(list);
            }

            public void setTemporaryDecorationList(Range deco)
            {
                pDisplayedPage.wordSelection.addDecoration(deco);
            }

            public void updateDisplayableOffset(int offsetX, int offsetY)
            {
                pDisplayedPage.setOffset(offsetX, offsetY);
            }

            public void updateMaxWidth(int width)
            {
                if (width > cellMaxWidth)
                {
                    cellMaxWidth = width;
                }
            }

            /// <summary>
            /// A begin marker (area and book position) or an end marker (type), tied to the element
            /// index it precedes.
            /// </summary>
            private class PendingActiveArea
            {
                internal ActiveArea pAa = null;
                private int pIndex;
                private bool pIsBegin = false;
                private int pPosition;
                private int pType;

                public PendingActiveArea(int type, int index)
                {
                    pIsBegin = false;
                    pType = type;
                    pIndex = index;
                }

                public PendingActiveArea(ActiveArea aa, int index, int position)
                {
                    pIsBegin = true;
                    pAa = aa;
                    pIndex = index;
                    pPosition = position;
                }

                public ActiveArea getActiveArea()
                {
                    return pAa;
                }

                public int getIndex()
                {
                    return pIndex;
                }

                public int getPosition()
                {
                    return pPosition;
                }

                public int getType()
                {
                    return pType;
                }

                public bool isBegin()
                {
                    return pIsBegin;
                }
            }
        }

        /// <summary>
        /// One table row. Rendering is lazy: getLineHeight, getLineY, getLineMaxHeight and
        /// getRowSpanHeight render on demand. height is the shared height of the row's cells, and
        /// maxHeight is the tallest cell including spanning cells.
        /// </summary>
        internal class TableLineLayout
        {
            private List<TableCellLayout> cellList;
            private int height;
            private int lineBeginningTagPosition;
            private int lineClosingTagPosition;
            internal bool lineRendered;
            /// <summary>
            /// Top of the row relative to the table, set by render.
            /// </summary>
            private int lineY;
            private int maxHeight;
            /// <summary>
            /// openLine passes the owning table for both this and tableLayout, so the two
            /// references are the same object there.
            /// </summary>
            private readonly TableLayout outer_class;
            private int pBgColor;
            private TableLayout tableLayout;

            private TableLineLayout()
            {
            }

            public TableLineLayout(TableLayout layout, TableLayout tableLayout, int bgColor, int lineBeginningTagPosition)
            {
                outer_class = layout;
                cellList = new List<TableCellLayout>();
                pBgColor = bgColor;
                height = 0;
                this.tableLayout = tableLayout;
                lineY = tableLayout.pBorderWidth;
                this.lineBeginningTagPosition = lineBeginningTagPosition;
            }

            public void addCell(TableCellLayout cell)
            {
                cellList.Add(cell);
            }

            public void closeLine(int closingTagPosition)
            {
                lineClosingTagPosition = closingTagPosition;
            }

            /// <summary>
            /// Uses the non-short-circuit operator, so both tests run. A row taller than the screen
            /// counts as on screen.
            /// </summary>
            internal bool displayTheLineOnTheScreen(int localDrawOffsetY, int tableY, int screenMinY, int screenMaxY)
            {
                return
                       isLineInTheScreen(localDrawOffsetY, tableY, screenMinY, screenMaxY) |
                       isLineBiggerThanScreen(screenMaxY - screenMinY);
            }

            /// <summary>
            /// Returns true once a rendered on-screen row has been handled, whether or not any cell
            /// drew. The row's own colour reaches cells only through openCell, which copies it into
            /// cells opened with -1.
            /// </summary>
            public bool drawLine(Graphics g, int bgColor, int localDrawOffsetX, int localDrawOffsetY, int tableX, int tableY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
            {
                bool res = false;
                if (!lineRendered || !displayTheLineOnTheScreen(localDrawOffsetY, tableY, screenMinY, screenMaxY))
                {
                    return res;
                }
                int n_cellListSize = cellList.Count;
                for (int i = 0; i < n_cellListSize; i++)
                {
                    TableCellLayout element = elementAt(i);
                    if (!element.isDummy() && element.isRendered())
                    {
                        element.draw(g, localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY,
                             outer_class.pBorderWidth, bgColor, outer_class.pBorderColor);
                    }
                }
                return true;
            }

            public TableCellLayout elementAt(int index)
            {
                return (TableCellLayout)cellList[index];
            }

            public List<DisplayableFrame.SelectableActiveArea> getActiveAreaList(int localDrawOffsetX, int localDrawOffsetY, int tableX, int tableY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
            {
                List<DisplayableFrame.SelectableActiveArea> res = new List<DisplayableFrame.SelectableActiveArea>();
                if (lineRendered && displayTheLineOnTheScreen(localDrawOffsetY, tableY, screenMinY, screenMaxY))
                {
                    int n_cellListSize = cellList.Count;
                    for (int i = 0; i < n_cellListSize; i++)
                    {
                        TableCellLayout element = elementAt(i);
                        if (!element.isDummy() && element.isRendered() && element.isVisible(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY))
                        {
                            element.updateDisplayableOffset(element.cellX + localDrawOffsetX + tableX, element.cellY + localDrawOffsetY + tableY);
                            List<DisplayableFrame.SelectableActiveArea> start = (List<DisplayableFrame.SelectableActiveArea>)element.getActiveAreaList();
                            VectorUtils.addAll(res, start);
                        }
                    }
                }
                return res;
            }

            public int getBgColor()
            {
                return pBgColor;
            }

            /// <summary>
            /// Scans cells in order, dummies included since they hold no elements, for the first
            /// selectable element. Returns -1 when there is none.
            /// </summary>
            public int getFirstVisibleElementPosition()
            {
                int n_cellListSize = cellList.Count;
                for (int cell = 0; cell < n_cellListSize; cell++)
                {
                    TableCellLayout element = (TableCellLayout)cellList[cell];
                    int n_elementListSize = element.elementList.Count;
                    for (int ele = 0; ele < n_elementListSize; ele++)
                    {
                        FlowElement inner = (FlowElement)element.elementList[ele];
                        if (inner.isSelectable())
                        {
                            return inner.getFirstSubElementBookPosition();
                        }
                    }
                }
                return -1;
            }

            public int getLineBeginningTagPosition()
            {
                return lineBeginningTagPosition;
            }

            public int getLineClosingTagPosition()
            {
                return lineClosingTagPosition;
            }

            /// <summary>
            /// Takes the first element of the first real cell that has any elements, or -1 when
            /// there is none.
            /// </summary>
            public int getLineFirstElementPosition()
            {
                int iRes = -1;
                bool shouldBreak = false;

                for (int cell = 0, n_cellListSize = cellList.Count; cell < n_cellListSize && !shouldBreak; cell++)
                {
                    TableCellLayout element = elementAt(cell);
                    if (!element.isDummy())
                    {
                        for (int ele = 0, n_elementListSize = element.elementList.Count; ele < n_elementListSize && !shouldBreak; ele++)
                        {
                            shouldBreak = true;
                            iRes = ((FlowElement)element.elementList[ele]).getFirstSubElementBookPosition();
                        }
                    }
                }
                return iRes;
            }

            /// <summary>
            /// render reaches the rows above through getPreviousLine, so asking a late row for its
            /// height renders all rows before it.
            /// </summary>
            public int getLineHeight()
            {
                if (!lineRendered)
                {
                    render();
                }
                return height;
            }

            /// <summary>
            /// Takes the last element of the last real cell that has any elements, scanning
            /// backwards, or -1 when there is none.
            /// </summary>
            public int getLineLastElementPosition()
            {
                int iRes = -1;
                bool shouldBreak = false;

                for (int cell = cellList.Count - 1; (cell >= 0) && (!shouldBreak); cell--)
                {
                    TableCellLayout element = elementAt(cell);
                    if (!element.isDummy())
                    {
                        for (int ele = element.elementList.Count - 1; (ele >= 0) && (!shouldBreak); ele--)
                        {
                            shouldBreak = true;
                            iRes = ((FlowElement)element.elementList[ele]).getLastSubElementBookPosition();
                        }
                    }
                }
                return iRes;
            }

            public int getLineMaxHeight()
            {
                if (!lineRendered)
                {
                    render();
                }
                return maxHeight;
            }

            public List<DisplayableFrame.WordSelection.LineInfo> getLineOffsetList(int localDrawOffsetX, int localDrawOffsetY, int tableX, int tableY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
            {
                List<DisplayableFrame.WordSelection.LineInfo> res = new List<DisplayableFrame.WordSelection.LineInfo>();
                if (lineRendered && displayTheLineOnTheScreen(localDrawOffsetY, tableY, screenMinY, screenMaxY))
                {
                    int n_cellListSize = cellList.Count;
                    for (int i = 0; i < n_cellListSize; i++)
                    {
                        TableCellLayout element = elementAt(i);
                        if (!element.isDummy() && element.isRendered() && element.isVisible(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY))
                        {
                            List<DisplayableFrame.WordSelection.LineInfo> start = (List<DisplayableFrame.WordSelection.LineInfo>)element.getLineOffsetList();
                            VectorUtils.addAll(res, start);
                        }
                    }
                }
                return res;
            }

            internal int getLineY()
            {
                if (!lineRendered)
                {
                    render();
                }
                return lineY;
            }

            /// <summary>
            /// For a column beyond this row's cells it returns the row height read before any
            /// render. Otherwise it renders if needed and returns that cell's height.
            /// </summary>
            internal int getRowSpanHeight(int cellNum)
            {
                int rowSpanHeight = height;
                int n_cellListSize = cellList.Count;
                if (cellNum >= n_cellListSize)
                {
                    return rowSpanHeight;
                }
                if (!lineRendered)
                {
                    render();
                }
                return elementAt(cellNum).cellHeight;
            }

            public List<DisplayableFrame.WordSelection.SelectableObject> getSelectableObjects(int localDrawOffsetX, int localDrawOffsetY, int tableX, int tableY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
            {
                List<DisplayableFrame.WordSelection.SelectableObject> res = new List<DisplayableFrame.WordSelection.SelectableObject>();
                if (lineRendered && displayTheLineOnTheScreen(localDrawOffsetY, tableY, screenMinY, screenMaxY))
                {
                    int n_cellListSize = cellList.Count;
                    for (int i = 0; i < n_cellListSize; i++)
                    {
                        TableCellLayout element = elementAt(i);
                        if (!element.isDummy() && element.isRendered() && element.isVisible(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY))
                        {
                            List<DisplayableFrame.WordSelection.SelectableObject> start = (List<DisplayableFrame.WordSelection.SelectableObject>)element.getSelectableObjects();
                            VectorUtils.addAll(res, start);
                        }
                    }
                }
                return res;
            }

            /// <summary>
            /// True when either the shared height or the tallest cell, plus one border, reaches the
            /// screen height.
            /// </summary>
            internal bool isLineBiggerThanScreen(int screenHeight)
            {
                bool res = false;
                if (height + outer_class.pBorderWidth >= screenHeight)
                {
                    res = true;
                }
                if (maxHeight + outer_class.pBorderWidth >= screenHeight)
                {
                    res = true;
                }
                return res;
            }

            internal bool isLineInTheScreen(int localDrawOffsetY, int tableY, int screenMinY, int screenMaxY)
            {
                // A row fits when both its shared bottom and its tallest cell's bottom, offset by
                // tableY and localDrawOffsetY, lie above screenMaxY.
                bool res = true;
                // the line is higher than the screen.
                if (tableY + localDrawOffsetY + lineY + height >= screenMaxY)
                {
                    return false;
                }
                else if (tableY + localDrawOffsetY + lineY + maxHeight >= screenMaxY)
                {
                    res = false;
                }
                return res;
            }

            /// <summary>
            /// Each unrendered real cell gets its own FrameConstructor configured from the table's
            /// settings. A single-row cell either raises the row height, which also stretches the
            /// other cells, or is stretched to the row height.
            /// </summary>
            public void render()
            {
                int n_cellListSize = cellList.Count;
                for (int cell = 0; cell < n_cellListSize; cell++)
                {
                    TableCellLayout element = elementAt(cell);
                    if (!element.isDummy() && !element.isRendered())
                    {
                        FrameConstructor constructor = new FrameConstructor(outer_class.tableLimiter, outer_class.decorationGenerator);
                        constructor.setExpressionSearcher(tableLayout.hyphenationHelper);
                        constructor.setDefaultStyle(tableLayout.pDefaultStyle);
                        constructor.layout.setParagraphSpacing(tableLayout.pParagraphSpacing);
                        constructor.layout.setParagraphDefaultIndentation(tableLayout.pParagraphIndent);
                        constructor.layout.setLineSpacing(tableLayout.pLineSpacing);
                        constructor.layout.setHyphenationManager(tableLayout.pHyphenationManager);

                        element.render(constructor, tableLayout.pImageFactory, tableLayout.pDefaultStyle);
                        if (element.rowspan == 1)
                        {
                            if (element.cellHeight > height)
                            {
                                updateHeight(element.cellHeight); // impact height and cell height if not rowspan
                            }
                            else
                            {
                                element.cellHeight = height;
                            }
                        }
                        else
                        {
                            // For a spanning cell, the following rows are rendered and e_height
                            // adds their heights at this column, this row's height and the borders
                            // between the rows. A cell shorter than that is stretched to fill it.
                            int e_height = 0;
                            TableLineLayout next_line = this;
                            for (int n = 1; n < element.rowspan; n++)
                            {
                                next_line = tableLayout.getNextLine(next_line);
                                next_line.render();
                                int next_cell_height = next_line.getRowSpanHeight(cell);
                                e_height += next_cell_height;
                            }
                            e_height += height + tableLayout.pBorderWidth * (element.rowspan - 1);
                            if (e_height > element.cellHeight)
                            {
                                element.cellHeight = e_height;
                            }
                            else
                            {
                                //  on reparti la sauce sur les lignes successives
                                next_line = this;
                                // A spanning cell taller than its rows spreads its height over
                                // them in proportion, with the last row taking the rest and one
                                // border removed per later row. Example: cell 300, rows 100 and
                                // 50, border 2, e_height 152: row 0 gets 197 and row 1 gets 300 -
                                // 197 - 2 = 101.
                                int rel_height = element.cellHeight;
                                int accHeight = 0;
                                for (int n = 0; n < element.rowspan && next_line != null; n++)
                                {
                                    int local_height = next_line.getLineHeight() * rel_height / e_height;
                                    if (n == (element.rowspan - 1))
                                    {
                                        local_height = rel_height - accHeight;
                                    }
                                    if (n != 0)
                                    {
                                        local_height -= tableLayout.pBorderWidth;
                                    }
                                    next_line.updateHeight(local_height);
                                    next_line.updateRowSpanCellHeight(element.rowspan, rel_height);
                                    accHeight += local_height;
                                    next_line = tableLayout.getNextLine(next_line);
                                }

                            }
                        }
                    }
                }
                // search line y position
                TableLineLayout prev_line = tableLayout.getPreviousLine(this);
                // Rows above are rendered first through getLineY and getLineHeight. The first row
                // starts at the border width.
                int prev_y = 0;
                if (prev_line != null)
                {
                    prev_y = prev_line.getLineY() + prev_line.getLineHeight();
                }
                updateLineY(prev_y + tableLayout.pBorderWidth);
                lineRendered = true;
                // Runs after the cell heights are settled. It only raises maxHeight.
                updateMaxHeight();
            }

            /// <summary>
            /// Resets the row and then its cells, dummies included, so the next height query
            /// re-renders them.
            /// </summary>
            public void resetRendered()
            {
                lineRendered = false;
                height = 0;
                maxHeight = 0;
                lineY = 0;
                int n_cellListSize = cellList.Count;
                for (int i = 0; i < n_cellListSize; i++)
                {
                    elementAt(i).resetRendered();
                }
            }

            public void setDecorationList(List<DisplayableAnnotation> list, int localDrawOffsetX, int localDrawOffsetY, int tableX, int tableY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
            {
                for (int i = 0; i < outer_class.getMaxNBCellHorizontal(); i++)
                {
                    TableCellLayout element = elementAt(i);
                    if (!element.isDummy() && element.isRendered() && element.isVisible(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY))
                    {
                        element.setDecorationList(list);
                    }
                }
            }

            public void setTemporaryDecorationList(Range deco, int localDrawOffsetX, int localDrawOffsetY, int tableX, int tableY, int screenMinX, int screenMinY, int screenMaxX, int screenMaxY)
            {
                for (int i = 0; i < outer_class.getMaxNBCellHorizontal(); i++)
                {
                    TableCellLayout element = elementAt(i);
                    if (!element.isDummy() && element.isRendered() && element.isVisible(localDrawOffsetX, localDrawOffsetY, tableX, tableY, screenMinX, screenMinY, screenMaxX, screenMaxY))
                    {
                        element.setTemporaryDecorationList(deco);
                    }
                }
            }

            public int size()
            {
                return cellList.Count;
            }

            /// <summary>
            /// Only grows. Every cell lower than the new height, dummies included, is raised, and
            /// rendered real cells are re-aligned through applyHeight.
            /// </summary>
            internal void updateHeight(int localHeight)
            {
                if (localHeight > height)
                {
                    int n_cellListSize = cellList.Count;
                    for (int cell = 0; cell < n_cellListSize; cell++)
                    {
                        TableCellLayout element = elementAt(cell);
                        if (localHeight > element.cellHeight)
                        {
                            element.cellHeight = localHeight;
                            if (!element.isDummy() && element.isRendered())
                            {
                                element.applyHeight();
                            }
                        }
                    }
                    height = localHeight;
                }
            }

            /// <summary>
            /// Every cell shares the row's top.
            /// </summary>
            internal void updateLineY(int localLineY)
            {
                int n_cellListSize = cellList.Count;
                for (int cell = 0; cell < n_cellListSize; cell++)
                {
                    elementAt(cell).cellY = localLineY;
                }
                lineY = localLineY;
            }

            internal void updateMaxHeight()
            {
                int n_cellListSize = cellList.Count;
                for (int cell = 0; cell < n_cellListSize; cell++)
                {
                    TableCellLayout element = elementAt(cell);
                    if (element.cellHeight > maxHeight)
                    {
                        maxHeight = element.cellHeight;
                    }
                }
            }

            /// <summary>
            /// Matches cells by rowspan value alone, so dummies whose remaining rowspan equals it
            /// are raised too. Only rendered real cells are re-aligned.
            /// </summary>
            internal void updateRowSpanCellHeight(int rowSpan, int height)
            {
                int n_cellListSize = cellList.Count;
                for (int cell = 0; cell < n_cellListSize; cell++)
                {
                    TableCellLayout element = elementAt(cell);
                    if (element.rowspan == rowSpan)
                    {
                        if (height > element.cellHeight)
                        {
                            element.cellHeight = height;
                            if (!element.isDummy() && element.isRendered())
                            {
                                element.applyHeight();
                            }
                        }
                    }
                }
            }
        }
    }
}
