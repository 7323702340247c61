/*
 * Lays out one page of a parsed book at a time: parser entities are turned into flow elements
 * (text, breaks, list bullets, rules, images, active areas) and fed to a FrameConstructor, or to
 * its table engine while a table is open. One of the init methods (known page, unknown page,
 * previous page, rest of page) must run before renderPage or renderRestOfPage, because
 * initPageConstrutor builds a fresh FrameConstructor and the init method creates or reinitialises
 * the page and positions the parser. createMainFrame is the main loop; during it the page's end
 * tag stack records opening and closing tags so a later page can restore the parser state. Tables
 * that grow past the table limiter's threshold are flattened: the table is marked by its begin
 * position, table parsing is disabled and parsing restarts. cancelPrelayouting sets a flag that
 * stays set until enablePrelayouting clears it, and the loop and renderPageInternal both check it.
 */
using com.amazon.system.drawing;
using com.selvano.common.log;
using com.selvano.common.parser;
using com.selvano.common.library.reader.bookreader;
using com.selvano.common.library.reader.hyphenation;
using com.selvano.common.parser.styles;

namespace com.selvano.common.library.reader {
    using System;
    using System.Collections.Generic;
    using System.Linq;


    /// <summary>
    /// Holds per-layout state (parser, page, frame constructor, pending flags) between an init call
    /// and the following render call, so each call sequence works on a single page at a time.
    /// </summary>
    public class PageConstructor {
        /// <summary>
        /// Layout parameters for one page. initPageConstrutor copies them into a new
        /// FrameConstructor. The layout area starts at (xMargin, yMargin) and is passed width -
        /// xMargin and height - yMargin; for example, width 600 and xMargin 20 give 580.
        /// </summary>
        internal class PageConstructorLayoutSettings {
            /// <summary>
            /// Base style for the parser and the frame constructor; initUnknownPreviousPageParsing
            /// reads its font height to estimate how many characters fit on a page.
            /// </summary>
            internal StyleDescriptor defaultStyle;

            /// <summary>
            /// Copied into the owner's getHighResImages, which decides the attribute search order
            /// in getTagImage.
            /// </summary>
            internal bool getHighResImages;

            /// <summary>
            /// Full page height; given to each new LayoutedFrame and reduced by yMargin for the
            /// layout area.
            /// </summary>
            internal int height;

            /// <summary>
            /// Passed unchanged to the layout of each new FrameConstructor.
            /// </summary>
            internal HyphenationManager hyphenationManager;

            internal int lineSpacing;

            internal int paragraphIndentation;

            internal int paragraphSpacing;

            /// <summary>
            /// Background colour and cell padding are both passed to tableEngine.setDefaultValues.
            /// </summary>
            internal int tableBkgColor;

            internal int tableCellPadding;

            /// <summary>
            /// Full page width; given to each new LayoutedFrame and reduced by xMargin for the
            /// layout area.
            /// </summary>
            internal int width;

            internal int xMargin;

            internal int yMargin;
        }

        /// <summary>
        /// Tag codes compared with the value returned by parser.get_tag.
        /// </summary>
        private const short HTML_TAG = 2;

        private const short HR_TAG = 33;

        private const short PAGE_TAG = 36;

        private const short LI_TAG = 40;

        private const short TABLE_TAG = 44;

        private const short A_TAG = 48;

        private const short IMG_TAG = 50;

        /// <summary>
        /// Lower bound for every backward jump and estimated page start; the cover page also moves
        /// the parser here so the next page begins at the book start.
        /// </summary>
        private int beginBookPosition;

        /// <summary>
        /// Its file header supplies the strict-HTML flag once in the constructor, and it is passed
        /// to every ImageElement.
        /// </summary>
        private EBook currentEBook;

        internal DecorationGenerator decorationGenerator;

        /// <summary>
        /// Null until an init method copies it from the layout settings.
        /// </summary>
        private StyleDescriptor defaultStyle;

        /// <summary>
        /// Forwarded to each FrameConstructor that initPageConstrutor creates.
        /// </summary>
        internal HyphenationHelper expressionSearcher;

        /// <summary>
        /// Replaced on every initPageConstrutor call; null before the first init, which is why
        /// currentPageSettingsHasChanged, getLineSpacing and releaseAll test for null.
        /// </summary>
        private FrameConstructor frameConstructor;

        private ImageFactory imageFactory;

        /// <summary>
        /// True while a title active area (type 6) is open; endOfActiveArea closes a title area
        /// only when this is set, so a closing tag with no matching open title does nothing.
        /// </summary>
        internal bool isActiveAreaWaitingEndOfTitle;

        /// <summary>
        /// Decides the flow-break lookup in getFlowBreakFromTag and whether horizontal rules
        /// produce an element at all.
        /// </summary>
        private bool isStrictHTML;

        /// <summary>
        /// The page being built; init methods and renderCoverPage replace it, and the render
        /// methods return it.
        /// </summary>
        private LayoutedFrame page;

        private EBookParser parser;

        /// <summary>
        /// getMaxMultiJump bounds how often findTableFreePosition jumps backwards; when it is zero,
        /// the table-free search is skipped entirely.
        /// </summary>
        private BookViewManager.UnknownPageLimiter prevPageLimiter;

        /// <summary>
        /// Set by cancelPrelayouting and cleared only by enablePrelayouting, so a cancellation also
        /// stops later renders until it is cleared.
        /// </summary>
        private bool stopLayingOut;

        /// <summary>
        /// Shared with each FrameConstructor; findTableFreePosition also asks it whether a table's
        /// span since its begin position has reached the limit.
        /// </summary>
        private BookViewManager.TableLimiter tableLimiter;

        /// <summary>
        /// When set, createMainFrame and makeParserEvolveUntilPosition first advance the parser
        /// through triggerTheParser; init methods set it after placing the parser.
        /// </summary>
        private bool triggerParserBeforeRendering;

        /// <summary>
        /// Overwritten from the layout settings on every initPageConstrutor call.
        /// </summary>
        private bool getHighResImages = true;

        /// <summary>
        /// Stores collaborators only; currentEBook is dereferenced at once for the strict-HTML
        /// flag, so it must not be null. No page or frame constructor exists until an init method
        /// runs.
        /// </summary>
        internal PageConstructor(DecorationGenerator decorationGenerator, ImageFactory imageFactory, EBook currentEBook, EBookParser parser, BookViewManager.TableLimiter tableLimiter, BookViewManager.UnknownPageLimiter prevPageLimiter, int beginBookPosition, HyphenationHelper expressionSearcher) {
            this.decorationGenerator = decorationGenerator;
            this.isStrictHTML = currentEBook.fileHeader.isStrictHTML();
            this.currentEBook = currentEBook;
            this.beginBookPosition = beginBookPosition;
            this.imageFactory = imageFactory;
            this.parser = parser;
            this.prevPageLimiter = prevPageLimiter;
            this.tableLimiter = tableLimiter;
            this.expressionSearcher = expressionSearcher;
        }

        /// <summary>
        /// Returns whether the element was accepted; createMainFrame stores this in
        /// lastWasInsertedLocal, and a false value ends the layout loop. While a table is open,
        /// elements go to the table engine instead of the frame.
        /// </summary>
        private bool addElement(FlowElement element) {
            if (this.frameConstructor.tableEngine.isTableInProgress()) {
                return this.frameConstructor.tableEngine.addElement(element);
            }
            return this.frameConstructor.addElement(element);
        }

        /// <summary>
        /// Generic type 6 is the title area opened in createMainFrame; flagging it here lets the
        /// matching endOfActiveArea(6) actually close it.
        /// </summary>
        private void beginningOfActiveArea(ActiveArea area, int position) {
            this.frameConstructor.beginningOfActiveArea(area, position);
            if (area.getGenericType() == 6) {
                this.isActiveAreaWaitingEndOfTitle = true;
            }
        }

        /// <summary>
        /// Stops the next createMainFrame iteration and makes renderPageInternal return null until
        /// enablePrelayouting is called.
        /// </summary>
        public void cancelPrelayouting() {
            this.stopLayingOut = true;
        }

        /// <summary>
        /// Pulls entities from the parser and turns them into flow elements until one is refused,
        /// the stream ends (entity 0) or layoutUntilPosition is reached and the frame allows
        /// stopping. Along the way it keeps currentTagAndAttributeStack in step with opened and
        /// closed tags, restarts the parser when a table exceeds its limit or is already cached,
        /// and finally records end information and may signal end of flow.
        /// </summary>
        private void createMainFrame(bool lastWasInserted, TagAndAttributeStack currentTagAndAttributeStack, int layoutUntilPosition) {
            // Tags at or before this position were already replayed from the restored stack;
            // insertTagLink uses it so such link tags only close an area and never reopen one.
            int lastSeenTagPosition = currentTagAndAttributeStack.getLastTagPosition();
            // Every exit path, including the cancellation return inside the loop, calls
            // stopSavingClosedTags with the parser's position at that moment.
            currentTagAndAttributeStack.startSavingClosedTags(this.parser.getPosition());
            int elementType = 0;
            // A pending trigger skips leading type-4 entities and one null entity; otherwise the
            // current entity is reused, and the parser advances only if that entity is 0.
            if (this.triggerParserBeforeRendering) {
                elementType = this.triggerTheParser(this.parser);
            }
            else {
                elementType = this.parser.get_cur_entity();
                if (elementType == 0) {
                    elementType = this.parser.get_next_entity();
                }
            }
            bool lastWasInsertedLocal = lastWasInserted;
            
            // Type 4 entities keep the loop going even after a refused element so the parser still
            // advances past them; entity 0 ends the loop in every case.
            while ((lastWasInsertedLocal || elementType == 4) && elementType != 0) { // NULL_ENTITY
                if (this.stopLayingOut) {
                    Log.log(Log.DEBUG, "Prelayouting stopped : not needed anymore");
                    currentTagAndAttributeStack.stopSavingClosedTags(this.parser.getPosition());
                    return;
                }
                switch (elementType) {
                    case 1: // TEXT_POINTER
                    case 5: { // BREAK_POINTER
                        StyleDescriptor currentStyle = this.parser.getCurrentStyle();
                        StrDescriptor text = this.parser.get_text();
                        Log.log(Log.ERROR, text.length() > 0 && text.charAt(0) == 8204 && !(elementType == 5), "ZWNJ must be a break text");
                        // Text that starts with character 8204 adds no element but still counts as
                        // inserted. For break pointers (type 5), a zero break goes before the text
                        // unless the frame already ends with a space, and another goes after it
                        // when the text was accepted.
                        if (text != null && text.length() > 0 && text.charAt(0) != 8204) {
                            if (elementType == 5 && !this.frameConstructor.isLastElementASpace()) {
                                this.addElement(new BreakElement(0, currentStyle, this.parser.getPosition(), 0));
                            }
                            lastWasInsertedLocal = this.addElement(new TextElement(text, currentStyle, this.parser.getPosition()));
                        }
                        else {
                            lastWasInsertedLocal = true;
                        }
                        if (elementType == 5 && lastWasInsertedLocal) {
                            lastWasInsertedLocal = this.addElement(new BreakElement(0, currentStyle, this.parser.getPosition(), 0));
                        }
                        break;
                    }
                    // Handles one tag in a fixed order: flow break, current style, title active
                    // area, tag-specific element, table component, then tag-stack bookkeeping. Any
                    // refused element clears lastWasInsertedLocal, but the remaining steps for
                    // this tag still run.
                    case 2: { // OPENED_CLOSED_TAG_POINTER
                        // Out parameters of get_tag: index 0 of the first tells whether this is a
                        // closing tag, and index 0 of the second whether the tag is self-closed.
                        bool[] toCloseTab = new bool[1];
                        bool[] toClosedTab = new bool[1];
                        short tag = this.parser.get_tag(toCloseTab, toClosedTab);
                        // Attributes 55 and 54 are read once here and passed to the flow-break,
                        // rule and image helpers in the argument order shown below.
                        int widthAttr = this.parser.getAttributeStack().attributeIntValue((short) 55);
                        int heightAttr = this.parser.getAttributeStack().attributeIntValue((short) 54);
                        if (!this.insertFlowBreak(tag, this.getFlowBreakFromTag(tag, toCloseTab[0]), toCloseTab[0], heightAttr, widthAttr)) {
                            lastWasInsertedLocal = false;
                        }
                        if (!this.frameConstructor.setNewCurrentStyle(this.parser.getCurrentStyle())) {
                            lastWasInsertedLocal = false;
                        }
                        // A tag with attribute 5 and without attribute 59 opens a title active
                        // area. The style receives the title property only when the tag is not
                        // self-closed, because a self-closed tag also closes the area a few lines
                        // below.
                        String title = this.parser.getAttributeStack().attributeStringValue((short) 5);
                        if (!(title == null || this.parser.getAttributeStack().attributeStringValue((short) 59) != null)) {
                            if (!toClosedTab[0]) {
                                this.parser.getCurrentStyle().addTitleProperty(title);
                            }
                            ActiveArea toUse = new ActiveArea(6);
                            toUse.computeTitle(title);
                            this.beginningOfActiveArea(toUse, this.parser.getPosition());
                        }
                        // A closing tag whose style carries no title, or a self-closed tag that
                        // had a title, ends the title area; endOfActiveArea ignores this when no
                        // title area is waiting.
                        if ((toCloseTab[0] && this.parser.getCurrentStyle().getTitle() == null) || (title != null && toClosedTab[0])) {
                            this.endOfActiveArea((byte) 6);
                        }
                        switch (tag) {
                            case HR_TAG: {
                                if (!this.insertTagHR(heightAttr)) {
                                    lastWasInsertedLocal = false;
                                }
                                break;
                            }
                            case LI_TAG: {
                                if (!this.insertTagList(toCloseTab[0])) {
                                    lastWasInsertedLocal = false;
                                }
                                break;
                            }
                            case A_TAG: {
                                this.insertTagLink(lastSeenTagPosition, toCloseTab[0]);
                                break;
                            }
                            case IMG_TAG: {
                                if (!this.insertTagImage(heightAttr, widthAttr)) {
                                    lastWasInsertedLocal = false;
                                }
                                break;
                            }
                        }
                        bool tableTagWasFound = false;
                        // Resetting lastSeenTagPosition means later link tags in this pass are
                        // handled as new, because the parser may be moved from here on.
                        if (EBookDTD.isTagTableComponent(tag)) {
                            lastSeenTagPosition = -1;
                            int currentTagPosition = this.parser.getPosition();
                            int insideParsedTableElementPosition = -1;
                            if (this.page.pageTableData != null && this.page.pageTableData.currentTableData !=
                                null) {
                                insideParsedTableElementPosition = this.page.pageTableData.currentTableData.
                                        isTagInsideParsedTable(currentTagPosition);
                            }
                            // If this tag belongs to a table already parsed into the page cache,
                            // and layout goes at least up to that table's first line, the cached
                            // table is reused instead of being parsed again. The parser jumps to
                            // the position returned by isTagInsideParsedTable, with a stack copy
                            // from which table tags have been stripped.
                            if (insideParsedTableElementPosition > -1 && layoutUntilPosition >= this.page.pageTableData.currentTableData.getTableLineFirstElementPosition(0)) {
                                Log.logFeature("TABLE_FEATURE", "[createMainFrame] Table tag:" + tag + " encountered. Table @" + currentTagPosition + " already parsed. Taking the parser at the end of the table:" + insideParsedTableElementPosition);
                                Log.logFeature("TABLE_FEATURE", "[createMainFrame] Looking inside the TagStack for an opening <table> tag:" + currentTagAndAttributeStack.ToString());
                                // An opening table tag is pushed first, at the table engine's
                                // absolute begin position, so the closeTag below has an entry to
                                // close.
                                if (tag == TABLE_TAG && !toCloseTab[0]) {
                                    currentTagAndAttributeStack.addTag(tag, this.parser.getAttributeStack(), this.frameConstructor.tableEngine.getAbsoluteTableBeginningPosition());
                                }
                                TagAndAttributeStack localCurrentStack = new TagAndAttributeStack(currentTagAndAttributeStack, false);
                                this.removeTableTagsFromStack(localCurrentStack);
                                TagStack outTagStack = new TagStack();
                                StyleStack outStyleStack = new StyleStack();
                                ActiveArea[] localcurrentActiveArea = new ActiveArea[1];
                                localCurrentStack.completeStacks(outTagStack, outStyleStack, this.defaultStyle,
                                    localcurrentActiveArea);
                                localCurrentStack.setLastPositionToLastSeenTagPosition();
                                int lastSeenPositionLocal = localCurrentStack.getLastTagPosition();
                                this.parser.init(insideParsedTableElementPosition, lastSeenPositionLocal, this.defaultStyle, outTagStack, outStyleStack);
                                tableTagWasFound = true;
                                lastWasInsertedLocal =
                                    this.frameConstructor.tableEngine.reuseAlreadyParsedTable(this.parser.
                                        getCurrentStyle());
                                currentTagAndAttributeStack.closeTag(TABLE_TAG, this.parser.getPosition());
                            }
                            else {
                                // Otherwise the table engine parses the component itself, using
                                // the tag's closing and self-closed flags and the raw attributes.
                                lastWasInsertedLocal = this.frameConstructor.tableEngine.insertTableComponent(tag, toCloseTab[0], toClosedTab[0], this.parser.getAttributeStack(), currentTagPosition);
                            }
                        }
                        // Tags inside an open table are tracked by the table engine, so only tags
                        // outside tables, or the table tag itself, touch the page stack.
                        // Self-closed tags are never pushed or closed, and a reused table was
                        // already closed above.
                        if (!this.frameConstructor.tableEngine.isTableInProgress() || tag == TABLE_TAG) {
                            if (!tableTagWasFound) {
                                if (toCloseTab[0]) {
                                    if (!toClosedTab[0]) {
                                        currentTagAndAttributeStack.closeTag(tag, this.parser.getPosition());
                                    }
                                }
                                else if (!toClosedTab[0]) {
                                    currentTagAndAttributeStack.addTag(tag, this.parser.getAttributeStack(), this.parser.getPosition());
                                }
                            }
                        }
                        break;
                    }
                    // A standalone break entity adds a zero break through the three-argument
                    // constructor, unlike the break-pointer case, which passes an extra 0.
                    case 3: { // BREAK_ENTITY
                        lastWasInsertedLocal = this.addElement(new BreakElement(0, this.parser.getCurrentStyle(), this.parser.getPosition()));
                        break;
                    }
                    case 6: {
                        Log.log(Log.ERROR, "CDataContent is not used today");
                        break;
                    }
                    // Types 4 and 7 carry nothing to lay out; the loop just moves to the next
                    // entity.
                    case 4:
                    case 7: {
                        break;
                    }
                    default: {
                        Log.log(Log.ERROR, "type not handled from parser");
                        break;
                    }
                }
                // An open table that exceeds the limit is abandoned. Parsing restarts at the later
                // of the page begin and the table begin: with page 5000 and table 5200 it restarts
                // at 5200, with table 4800 at 5000. The table is flattened and table parsing is
                // disabled, so the second pass lays it out as plain flow.
                if (this.frameConstructor.tableEngine.isTableInProgress() && this.frameConstructor.tableEngine.isTableLimitExceeded()) {
                    int exceededTableID = this.frameConstructor.tableEngine.getTableExceedingLimitID();
                    int pageBeginPosition = this.page.getPageBeginPosition();
                    Log.logFeature("TABLE_FEATURE", "[createMainFrame] Table begin position @" + exceededTableID + " page begin position @" + pageBeginPosition);
                    if (this.page.getPageBeginPosition() < exceededTableID) {
                        pageBeginPosition = exceededTableID;
                        Log.logFeature("TABLE_FEATURE",  "[createMainFrame] The parser will be taken to the beginning of table @" + exceededTableID);
                    }
                    else {
                        pageBeginPosition = this.page.getPageBeginPosition();
                        Log.logFeature("TABLE_FEATURE", "[createMainFrame] The parser will be taken to the beginning of page @" + pageBeginPosition);
                    }
                    // The table tag is closed at the table's begin position before the stacks are
                    // rebuilt, so the restarted parser does not see the table as still open.
                    currentTagAndAttributeStack.closeTag(TABLE_TAG, exceededTableID);
                    TagStack outTagStack2 = new TagStack();
                    StyleStack outStyleStack2 = new StyleStack();
                    ActiveArea[] localCurrentActiveArea2 = new ActiveArea[1];
                    currentTagAndAttributeStack.completeStacks(outTagStack2, outStyleStack2, this.defaultStyle, localCurrentActiveArea2);
                    currentTagAndAttributeStack.setLastPositionToLastSeenTagPosition();
                    int lastSeenPositionLocal2 = currentTagAndAttributeStack.getLastTagPosition();
                    this.parser.init(pageBeginPosition, lastSeenPositionLocal2, this.defaultStyle, outTagStack2, outStyleStack2);
                    Log.logFeature("TABLE_FEATURE", "[createMainFrame] A table which exceed the limit was encountered table id:" + exceededTableID + ". The parser was initialized @" + pageBeginPosition);
                    this.frameConstructor.tableEngine.flushInProgressTable();
                    this.parser.addTableToFlattenID(exceededTableID);
                    this.parser.setTableEnabled(false);
                    // The parser's style was rebuilt by init, so the frame must pick up that style
                    // before more elements arrive.
                    this.frameConstructor.setNewCurrentStyle(this.parser.getCurrentStyle());
                }
                // Reaching the requested position only stops layout once the frame agrees it can
                // stop here; any table still open is flushed so it is not left half built.
                if (this.parser.getPosition() >= layoutUntilPosition && this.frameConstructor.canStopParsing(this.parser.getPosition())) {
                    lastWasInsertedLocal = false;
                    this.frameConstructor.finishPage();
                    if (this.frameConstructor.tableEngine.isTableInProgress()) {
                        this.frameConstructor.tableEngine.flushInProgressTable();
                    }
                }
                elementType = this.parser.get_next_entity();
            }
            // Entity 0 means the content has ended, so a type-1 break closes the last line before
            // the end information is stored.
            if (elementType == 0) { // NULL_ENTITY
                this.addElement(new BreakElement(1, this.parser.getCurrentStyle(), this.parser.getPosition()));
            }
            currentTagAndAttributeStack.stopSavingClosedTags(this.parser.getPosition());
            // setEndInformations is always called first. End of flow is signalled when it returns
            // true at entity 0, or when the loop stopped on a tag (type 2) that is HTML_TAG while
            // no table continues on the next page.
            if (this.frameConstructor.setEndInformations(this.parser.getPosition(), currentTagAndAttributeStack) && elementType == 0 || elementType == 2) {
                if (elementType == 2) {
                    bool[] outIsClosing2 = new bool[1];
                    bool[] outIsClosed2 = new bool[1];
                    if (this.parser.get_tag(outIsClosing2, outIsClosed2) == HTML_TAG && !this.page.isTablePresentOnNextPage()) {
                        this.frameConstructor.endOfFlow();
                        return;
                    }
                }
                else {
                    this.frameConstructor.endOfFlow();
                }
            }
        }

        /// <summary>
        /// Does nothing before the first init, because the frame constructor does not exist yet.
        /// </summary>
        public void currentPageSettingsHasChanged() {
            if (this.frameConstructor != null)
                this.frameConstructor.tableEngine.pageSettingsHasChanged();
        }


        public void enablePrelayouting() {
            this.stopLayingOut = false;
        }

        /// <summary>
        /// Non-title areas are always forwarded. A title area (6) is forwarded only while one is
        /// waiting, and the flag is cleared whenever something is forwarded.
        /// </summary>
        private void endOfActiveArea(int type) {
            if (type != 6 || this.isActiveAreaWaitingEndOfTitle) {
                this.isActiveAreaWaitingEndOfTitle = false;
                this.frameConstructor.endOfActiveArea(type);
            }
        }

        /// <summary>
        /// Searches backwards for a start position from which the text up to endPosition can be
        /// parsed without meeting a table tag the parser will not allow. While backward jumps
        /// remain, the parser reports such tags as entity 8, which triggers a jump of 1000
        /// positions (never below beginBookPosition) and a rescan. Tables found to exceed the limit
        /// during a scan are added to the flatten list. Calling initParserAtPosition reinitialises
        /// the given page.
        /// </summary>
        private int findTableFreePosition(EBookParser parser, int firstPosition, int endPosition,
            StyleDescriptor defaultStyle, LayoutedFrame page, int beginBookPosition) {
            bool multiJumpMode = false;
            int multiJumpCount = 0;
            Log.logFeature("TABLE_FEATURE", "[findTableFreePosition] first Position @" + firstPosition +
                                            " end Position @" + endPosition);
            do
            {
                initParserAtPosition(parser, page, firstPosition, true, defaultStyle);
                multiJumpMode = false;
                // Once the jump budget is used up, entity 8 is no longer reported, so the do-while
                // cannot loop forever.
                parser.setReturnUnautorizedTableTag((multiJumpCount < this.prevPageLimiter.getMaxMultiJump()));
                int tableBeginPosition = -1;
                int currentPosition = parser.getPosition();
                bool readMoreEntity = currentPosition < endPosition;

                // If the parser already stands at or past endPosition, its current entity is
                // inspected instead of advancing.
                int currentEntity = currentPosition >= endPosition ? parser.get_cur_entity() : parser.get_next_entity();
                while (readMoreEntity && currentEntity != 0)
                {
                    switch (currentEntity)
                    {
                        case 1:
                        case 3:
                        case 5:
                            // Text and break entities also check the limit: when an open table
                            // spans at least the limiter's threshold from its begin position, that
                            // table is queued for flattening and no longer tracked.
                            if (tableBeginPosition > -1 && tableLimiter.limitReached(parser.getPosition() - tableBeginPosition) && parser is HTMLEBookParser) {
                                Log.logFeature("TABLE_FEATURE", "[findTableFreePosition]A table which exceed the limit was found (ID:" + tableBeginPosition + ") during step 0. Adding it in the table to flatten array !");
                                ((HTMLEBookParser) parser).addTableToFlattenID(tableBeginPosition);
                                tableBeginPosition = -1;
                            }
                            break;
                        case 2:
                            bool[] toCloseTab = { false };
                            bool[] outIsClosed = { false };
                            int currentElementTag = parser.get_tag(toCloseTab, outIsClosed);
                            // Only the most recent opening table tag is tracked; its closing tag
                            // drops the tracking.
                            if (currentElementTag == TABLE_TAG)
                            {
                                if (!toCloseTab[0])
                                {
                                    tableBeginPosition = parser.getPosition();
                                }
                                else
                                {
                                    tableBeginPosition = -1;
                                }
                            }
                            else if (tableBeginPosition > -1 && tableLimiter.limitReached(parser.getPosition() - tableBeginPosition) && parser is HTMLEBookParser) {
                               Log.logFeature("TABLE_FEATURE", "[findTableFreePosition]A table which exceed the limit was found (ID:" + tableBeginPosition + ") during step 0. Adding it in the table to flatten array !");
                               ((HTMLEBookParser) parser).addTableToFlattenID(tableBeginPosition);
                               tableBeginPosition = -1;
                            }
                            break;
                        case 8:
                            Log.logAssert(multiJumpCount < this.prevPageLimiter.getMaxMultiJump(), "must be in multiJumpTableMode !!!");
                            multiJumpMode = true;
                            readMoreEntity = false;
                            break;
                        default:
                            break;
                    }
                    if (parser.getPosition() >= endPosition)
                    {
                        readMoreEntity = false;
                    }
                    // After endPosition is reached, the loop still continues while more entities
                    // share the current position, or past a type-4 entity, so a position is never
                    // left half read.
                    if (readMoreEntity || parser.hasMoreEntityAtCurrentPosition() || currentEntity == 4)
                    {
                        currentEntity = parser.get_next_entity();
                        readMoreEntity = true;
                    }
                }
                if (multiJumpMode)
                {
                    multiJumpCount += 1;
                    // Example: firstPosition 12000 with beginBookPosition 10500 jumps to 11000,
                    // and the next jump is clamped to 10500.
                    firstPosition = (firstPosition - 1000 > beginBookPosition) ? firstPosition - 1000 : beginBookPosition;
                }
            } while (multiJumpMode);
            parser.setReturnUnautorizedTableTag(false);
            if (firstPosition < beginBookPosition)
            {
                Log.log(Log.WARNING, "[findTableFreePosition] A table free position was found before the book begin position: should not happen !");
                firstPosition = beginBookPosition;
            }
            Log.logFeature("TABLE_FEATURE", "[findTableFreePosition] Table free position @" + firstPosition +
                                            ". To find it " + multiJumpCount + " backward jump was made");
            return firstPosition;
        }

        private ActiveArea getCurrentActiveArea() {
            return this.frameConstructor.getCurrentActiveArea();
        }

        /// <summary>
        /// Maps a flow-break code to a BreakElement, or returns null when the code needs no element
        /// (0, 4, 5, 6 or an unknown code). A new-line break without a width attribute (-1), or on
        /// a table tag, is a plain type-1 break; with a width it becomes an indented type-3 break.
        /// Paragraph breaks get paragraph spacing as their height when opening without a height
        /// attribute.
        /// </summary>
        private BreakElement getFlowBreakElement(int tag, short flowBreak, bool isClosing, int widthAttr,
            int heightAttr) {
            BreakElement toRet = null;
            switch (flowBreak) {
                case (short) 0: // NO_FLOW_BREAK
                case (short) 4: // STRICT_BREAK
                case (short) 5: // PAGE_BREAK
                case (short) 6: { // DIVISION_BREAK
                    break;
                }
                case (short) 1: { // NEW_LINE_BREAK
                    if (widthAttr == -1 || tag == TABLE_TAG) {
                        toRet = new BreakElement(1, this.parser.getCurrentStyle(), this.parser.getPosition());
                    }
                    else {
                        toRet = new BreakElement(3, this.parser.getCurrentStyle(), this.parser.getPosition(), this.frameConstructor.PAR_INDENT);
                        toRet.setWidth(widthAttr, this.frameConstructor.layout.getMaxWidth());
                        // Only values below -1 reach this check: the negated pParagraphIndentation
                        // is passed to addBqIndent on the current style, and that style is
                        // reattached to the element.
                        if (widthAttr < 0) {
                            this.parser.getCurrentStyle().addBqIndent(-toRet.pParagraphIndentation);
                            toRet.setStyleDescriptor(this.parser.getCurrentStyle()); // override current style
                        }
                    }
                    toRet.setHeight(heightAttr, this.frameConstructor.layout.getMaxHeight(), false);
                    break;
                }
                case (short) 2: { // PARAGRAPH_BREAK
                    // Inside a table, a missing width becomes 0, so the negative-width indent
                    // below does not apply and tag 31 gets width 0.
                    if (this.frameConstructor.tableEngine.isTableInProgress() && widthAttr == -1) {
                        widthAttr = 0;
                    }
                    if (tag == 31 && !isClosing) {
                        toRet = new BreakElement(3, this.parser.getCurrentStyle(), this.parser.getPosition(), this.frameConstructor.PAR_INDENT);
                        toRet.setWidth(widthAttr, this.frameConstructor.layout.getMaxWidth());
                        if (widthAttr < 0 && widthAttr != -1) {
                            this.parser.getCurrentStyle().addBqIndent(-toRet.pParagraphIndentation);
                            toRet.setStyleDescriptor(this.parser.getCurrentStyle()); // override current style
                        }
                    }
                    else {
                        toRet = new BreakElement(2, this.parser.getCurrentStyle(), this.parser.getPosition());
                    }
                    // Closing paragraph breaks keep their default height; opening ones use
                    // PAR_SPACING with the true flag, or the explicit height with false.
                    if (!isClosing) {
                        if (heightAttr == -1) {
                            toRet.setHeight(this.frameConstructor.PAR_SPACING, this.frameConstructor.layout.getMaxHeight(), true);
                            return toRet;
                        }
                        toRet.setHeight(heightAttr, this.frameConstructor.layout.getMaxHeight(), false);
                    }
                    break;
                }
                case (short) 3: { // STYLE_BREAK
                    return new BreakElement(4, this.parser.getCurrentStyle(), this.parser.getPosition());
                }
                case (short) 7: { // COVER_BREAK
                    return new BreakElement(5, this.parser.getCurrentStyle(), this.parser.getPosition());
                }
            }
            return toRet;
        }

        private short getFlowBreakFromTag(int tag, bool isClosing) {
            return EBookCSS.isFlowBreakTag(tag, isClosing, this.isStrictHTML);
        }

        /// <summary>
        /// Returns 0 before any init has created a frame constructor.
        /// </summary>
        internal int getLineSpacing() {
            int toRet = 0;
            if (this.frameConstructor != null) {
                toRet = this.frameConstructor.getLineSpacing();
            }
            return toRet;
        }

        /// <summary>
        /// Only strict HTML books draw a rule element; otherwise null is returned, and insertTagHR
        /// treats that as a success.
        /// </summary>
        private MobiImageElement getTagHR(int widthAttr) {
            if (!this.isStrictHTML) {
                return null;
            }
            return new MobiImageElement(1, this.parser.getCurrentStyle(), -1, this.frameConstructor.layout.getMaxWidthWithStyle(this.parser.getCurrentStyle()), widthAttr, this.parser.getAttributeStack().attributeIntValue(52), this.parser.getPosition());
        }

        /// <summary>
        /// Finds the image record index from the first of three attributes whose value is not -1.
        /// Which attribute matched sets the source type: 131 gives 3, 58 gives 2, 130 gives 1. For
        /// example, with low-res ordering, 58 absent and 131 set to 7, i ends at 2, so index 7 with
        /// source type 3. The parser must be an HTMLEBookParser, because of the cast.
        /// </summary>
        private ImageElement getTagImage(int widthAttr, int heightAttr) {
            HTMLEBookParser localParser = (HTMLEBookParser) this.parser;
            
            short[] searchOrder = new short[]{(short) 131, // ImageAlign.RESERVED_ATTR
                    (short) 58, // ImageAlign.IMG_SOURCE_PM_PROP_ATTR
                    (short) 130 // ImageAlign.SOURCE_ATTR
                };
            // Both branches share the last fallback, 130; only the order of 131 and 58 depends on
            // getHighResImages.
            if (this.getHighResImages) {
                searchOrder[0] = (short) 131; // ImageAlign.RESERVED_ATTR
                searchOrder[1] = (short) 58; // ImageAlign.IMG_SOURCE_PM_PROP_ATTR
                searchOrder[2] = (short) 130; // ImageAlign.SOURCE_ATTR
            }
            else {
                searchOrder[0] = (short) 58; // ImageAlign.IMG_SOURCE_PM_PROP_ATTR
                searchOrder[1] = (short) 131; // ImageAlign.RESERVED_ATTR
                searchOrder[2] = (short) 130; // ImageAlign.SOURCE_ATTR
            }
            int imageRecordIndex = -1;
            int i = 0;
            while (imageRecordIndex == -1 && i < searchOrder.Length) {
                imageRecordIndex = localParser.getAttributeStack().attributeIntValue(searchOrder[i]);
                i++;
            }
            if (imageRecordIndex == -1) {
                return null;
            }
            int sourceType;
            switch (searchOrder[i - 1]) {
                case (short) 130: { // ImageAlign.SOURCE_ATTR
                    sourceType = 1; // ImageElement.ATTR_0322_SOURCE_TYPE
                    break;
                }
                case (short) 131: { // ImageAlign.RESERVED_ATTR
                    sourceType = 3; // ImageElement.ATTR_A012_SOURCE_TYPE
                    break;
                }
                case (short) 58: { // ImageAlign.IMG_SOURCE_PM_PROP_ATTR
                    sourceType = 2; // ImageElement.ATTR_03ED_SOURCE_TYPE
                    break;
                }
                default: {
                    Log.log(Log.ERROR, "must not be");
                    sourceType = 2; // ImageElement.ATTR_03ED_SOURCE_TYPE
                    break;
                }
            }
            int imageAlign = localParser.getAttributeStack().attributeIntValue((short) 51); // ImageAlign.VERTICAL_ALIGN_ATTR
            // Missing or non-positive alignment falls back to 26.
            if (imageAlign <= 0) {
                imageAlign = 26; // ImageAlign.BASELINE
            }
            Dimension size;
            // Any missing or oversized dimension replaces both dimensions with the layout maximum
            // rather than scaling: with a 560x800 maximum, attributes 600x300 give 560x800, while
            // 300x200 stay 300x200.
            if (widthAttr <= 0 || heightAttr <= 0) {
                size = new Dimension(this.frameConstructor.layout.getMaxWidth(), this.frameConstructor.layout.getMaxHeight());
            }
            else if (widthAttr > this.frameConstructor.layout.getMaxWidth() || heightAttr > this.frameConstructor.layout.getMaxHeight()) {
                size = new Dimension(this.frameConstructor.layout.getMaxWidth(), this.frameConstructor.layout.getMaxHeight());
            }
            else {
                size = new Dimension(widthAttr, heightAttr);
            }
            return new ImageElement(this.imageFactory, this.parser.getCurrentStyle(), this.currentEBook, imageRecordIndex, imageAlign, sourceType, size, this.parser.getPosition());
        }

        /// <summary>
        /// Only opening list items whose style has bullet type 1 or 2 get a marker. Bullet styles
        /// 100 to 104 map to element type 10, 6 to 4, 1 to 3, and any other style to 2. Attributes
        /// 105 and 52 are passed through to the element.
        /// </summary>
        private MobiImageElement getTagList(bool isClosing) {
            short outElementType;
            short bulletType = this.parser.getCurrentStyle().getBulletType();
            if (isClosing || (bulletType != (short) 1 && bulletType != (short) 2)) { // NUMBERED_LIST = 1; BULLET_LIST = 2;
                return null;
            }
            switch (this.parser.getCurrentStyle().getBulletStyle()) {
                case (short) 100: 
                case (short) 101: 
                case (short) 102: 
                case (short) 103: 
                case (short) 104: {
                    outElementType = (short) 10;
                    break;
                }
                case (short) 6: {
                    outElementType = (short) 4;
                    break;
                }
                case (short) 1: {
                    outElementType = (short) 3;
                    break;
                }
                default: {
                    outElementType = (short) 2;
                    break;
                }
            }
            return new MobiImageElement(outElementType, this.parser.getCurrentStyle(), this.parser.getAttributeStack().attributeIntValue((short) 105), this.frameConstructor.layout.getMaxWidth(), 0, this.parser.getAttributeStack().attributeIntValue((short) 52), this.parser.getPosition());
        }

        /// <summary>
        /// Prepares the parser and a new page whose begin position and tag stack are already known,
        /// for example from the end of the previous page. If the restored stack holds an open
        /// table, the parser starts at that table's begin instead, while the page still records
        /// position as its begin. Returns position unchanged.
        /// </summary>
        internal int initKnownPageParsing(TagAndAttributeStack toUse, int position, PageConstructorLayoutSettings layoutSettings, LayoutedFrame.PageTableData tableCache, int yOffset) {
            initPageConstrutor(layoutSettings);
            Log.log(Log.ERROR, toUse == null || (this.defaultStyle == null && position != this.beginBookPosition) || this.parser == null, "ERROR");
            TagStack outTagStack = new TagStack();
            StyleStack outStyleStack = new StyleStack();
            ActiveArea[] localCurentActiveArea = new ActiveArea[1];
            FlowElement[] initialElements;
            int parserInitialPosition = position;
            // Works on a copy, so the caller's stack is left as it was; lookForTableTag may cut
            // this copy back to the table entry.
            TagAndAttributeStack currentTagAndStack = new TagAndAttributeStack(toUse, false);
            Log.logFeature("TABLE_FEATURE", "[parseKnownPage] Restoring page begin position:" + position);
            int lastTableTagPosition = lookForTableTag(currentTagAndStack, tableCache);
            if (lastTableTagPosition >= 0) {
                Log.logFeature("TABLE_FEATURE", "[parseKnownPage] Table found in the previous page. Table begin position:" + lastTableTagPosition);
                parserInitialPosition = lastTableTagPosition;
            }
            Log.logFeature("TABLE_FEATURE", "[parseKnownPage] Parser begin position:" + parserInitialPosition + ". Restoring page begin position:" + position);
            currentTagAndStack.completeStacks(outTagStack, outStyleStack, this.defaultStyle, localCurentActiveArea);
            currentTagAndStack.setLastPositionToLastSeenTagPosition();
            int lastSeenTagPosition = currentTagAndStack.getLastTagPosition();
            this.parser.init(parserInitialPosition, lastSeenTagPosition, this.defaultStyle, outTagStack, outStyleStack);
            // An active area still open at the page start is re-emitted right after the page-begin
            // break, so links or titles continue across the page boundary.
            if (localCurentActiveArea[0] != null) {
                initialElements = new FlowElement[2];
                initialElements[1] = new ActiveAreaElement(localCurentActiveArea[0], this.parser.getCurrentStyle(), this.parser.getPosition());
                if (localCurentActiveArea[0].getType() == 6) {
                    this.isActiveAreaWaitingEndOfTitle = true;
                }
            }
            else {
                initialElements = new FlowElement[1];
            }
            Log.logFeature("TABLE_FEATURE", "[parseKnownPage] Adding Previous PAGE_BEGIN with position:" + position);
            // The type-6 break marks where the page begins, and it uses the original position even
            // when the parser starts earlier at a table.
            initialElements[0] = new BreakElement(6, this.parser.getCurrentStyle(), position);
            this.page = new LayoutedFrame(this.imageFactory, layoutSettings.width, layoutSettings.height, this.decorationGenerator, tableCache, initialElements, position, currentTagAndStack);
            this.page.setBeginYOffset(yOffset);
            setTriggerParserBeforeRendering(true);
            return position;
        }

        /// <summary>
        /// Every init discards the previous FrameConstructor and its laid-out objects, applies the
        /// settings to a fresh one, clears the title flag and sets the parser trigger.
        /// </summary>
        private void initPageConstrutor(PageConstructorLayoutSettings layoutSettings) {
            this.getHighResImages = layoutSettings.getHighResImages;
            this.defaultStyle = layoutSettings.defaultStyle;
            this.frameConstructor = new FrameConstructor(this.tableLimiter, this.decorationGenerator);
            this.frameConstructor.setDefaultStyle(this.defaultStyle);
            this.frameConstructor.layout.setParagraphSpacing(layoutSettings.paragraphSpacing);
            this.frameConstructor.layout.setParagraphDefaultIndentation(layoutSettings.paragraphIndentation);
            this.frameConstructor.layout.setLineSpacing(layoutSettings.lineSpacing);
            this.frameConstructor.layout.setSize(layoutSettings.xMargin, layoutSettings.yMargin, layoutSettings.width - layoutSettings.xMargin, layoutSettings.height - layoutSettings.yMargin);
            this.frameConstructor.tableEngine.setDefaultValues(layoutSettings.tableBkgColor, layoutSettings.tableCellPadding, this.imageFactory);
            this.frameConstructor.setExpressionSearcher(this.expressionSearcher);
            this.frameConstructor.layout.setHyphenationManager(layoutSettings.hyphenationManager);
            this.isActiveAreaWaitingEndOfTitle = false;
            this.triggerParserBeforeRendering = true;
        }

        /// <summary>
        /// With recover set, the parser may settle on a different position than requested, and the
        /// page begin uses that actual position. The page is reset to a single page-begin break and
        /// a stack holding only the HTML tag at 0.
        /// </summary>
        internal static void initParserAtPosition(EBookParser parser, LayoutedFrame page, int position, bool recover, StyleDescriptor style) {
            int parserInitialPosition;
            parser.init(position, recover, style);
            if (recover) {
                parserInitialPosition = parser.getPosition();
            }
            else {
                parserInitialPosition = position;
            }
            TagAndAttributeStack fakeTagStack = new TagAndAttributeStack();
            fakeTagStack.addTag(2, new AttributeStack(), 0); // HTML_TAG = 2;
            Log.logFeature("TABLE_FEATURE", "[initParserAtPosition(int, bool)] Current page reinit - Current page begin position:" + position + ". Parser end position:" + parserInitialPosition);
            page.reInit(new FlowElement[]{new BreakElement(6, parser.getCurrentStyle(), parserInitialPosition)}, parserInitialPosition, fakeTagStack);
        }

        /// <summary>
        /// Must be called before renderRestOfPage: the known-page init positions the parser at the
        /// old page end, then the incomplete page replaces the freshly created one so layout
        /// continues on it.
        /// </summary>
        internal void initRenderRestOfPage(LayoutedFrame incompletePage, TagAndAttributeStack oldPageTagStack, int oldPageEndPosition, PageConstructorLayoutSettings layoutSettings) {
            initKnownPageParsing(oldPageTagStack, oldPageEndPosition, layoutSettings, incompletePage.pageTableData, 0);
            this.page = incompletePage;
        }

        /// <summary>
        /// Prepares parsing at a position whose tag stack is unknown and returns the page end
        /// position. Without recovery the parser starts at position directly. With recovery it
        /// starts up to 1000 positions earlier (position 5000 gives 4000; 1500 with book begin 800
        /// gives 800), optionally moved to a table-free position, and parses forward without layout
        /// to rebuild the stack. An open table in that stack can move the parser back to the table
        /// begin.
        /// </summary>
        internal int initUnknownPageParsing(int position, PageConstructorLayoutSettings layoutSettings, bool recover, LayoutedFrame.PageTableData tableCache) {
            initPageConstrutor(layoutSettings);
            Log.log(Log.ERROR, this.defaultStyle == null || this.parser == null, "ERROR");
            this.page = new LayoutedFrame(this.imageFactory, layoutSettings.width, layoutSettings.height, this.decorationGenerator, tableCache, null, 0, null);
            TagAndAttributeStack currentTagAndAttributeStack = null;
            if (recover) {
                int pLocalInitParser = (position - 1000 > this.beginBookPosition) ? position - 1000 : this.beginBookPosition;
                if (this.prevPageLimiter.getMaxMultiJump() > 0) {
                    pLocalInitParser = findTableFreePosition(this.parser, pLocalInitParser, position, this.defaultStyle, this.page, this.beginBookPosition);
                }
                Log.logFeature("TABLE_FEATURE", "[gotoPosition] GoToLocation with recovery. To position:" + position + ". Recovering position:" + pLocalInitParser);
                initParserAtPosition(this.parser, this.page, pLocalInitParser, true, this.defaultStyle);
                makeParserEvolveUntilPosition(this.parser, position, this.page);
                currentTagAndAttributeStack = new TagAndAttributeStack(this.page.getEndTagAndAttributeStack(), false);
                lookForTableTag(currentTagAndAttributeStack, tableCache);
                this.page.setTableCache(tableCache);
            }
            else {
                initParserAtPosition(this.parser, this.page, position, true, this.defaultStyle);
                currentTagAndAttributeStack = new TagAndAttributeStack(this.page.getEndTagAndAttributeStack(), false);
            }
            setTriggerParserBeforeRendering(true);
            return this.page.getEndPosition();
        }

        /// <summary>
        /// Finds the start of the page that ends at currentPosition. It steps back by the estimated
        /// characters per page (for example, 20000 minus 1800 gives 18200, clamped to the book
        /// begin), lays out in infinite mode up to currentPosition, then asks the infinite mode
        /// where the last page begins and reinitialises as a known page there with its y offset. If
        /// layout was cancelled, the unknown-page result is returned instead.
        /// </summary>
        internal int initUnknownPreviousPageParsing(int currentPosition, PageConstructorLayoutSettings layoutSettings, LayoutedFrame.PageTableData tableCache) {
            int currentCharHeight = layoutSettings.defaultStyle.getFont().getHeight();
            int pageNewPosition = currentPosition - EBook.getMaxCharPerPage(layoutSettings.width, layoutSettings.height, currentCharHeight);
            if (pageNewPosition < this.beginBookPosition) {
                pageNewPosition = this.beginBookPosition;
            }
            if (this.prevPageLimiter.getMaxMultiJump() > 0) {
                pageNewPosition = findTableFreePosition(this.parser, pageNewPosition, currentPosition, this.defaultStyle, this.page, this.beginBookPosition);
            }
            int toReturn = initUnknownPageParsing(pageNewPosition, layoutSettings, false, tableCache);
            renderPageInternal(currentPosition, true);
            if (!this.stopLayingOut) {
                PageBeginPositionDesc newBeginPositionDesc = this.frameConstructor.infiniteMode.getBeginPosition(currentPosition);
                TagAndAttributeStack neededTagAndAttributeStack = this.page.getEndTagAndAttributeStack().getTagAndAttributeStackAt(newBeginPositionDesc.position);
                toReturn = initKnownPageParsing(neededTagAndAttributeStack, newBeginPositionDesc.position, layoutSettings, tableCache, newBeginPositionDesc.yOffset);
            }
            return toReturn;
        }

        /// <summary>
        /// A null break element means no break was needed, which counts as inserted.
        /// </summary>
        private bool insertFlowBreak(int tag, short flowBreak, bool isClosing, int widthAttr, int heightAttr) {
            BreakElement element = getFlowBreakElement(tag, flowBreak, isClosing, widthAttr, heightAttr);
            return element == null || addElement(element);
        }

        private bool insertTagHR(int widthAttr) {
            bool toRet = true;
            MobiImageElement element = getTagHR(widthAttr);
            if (element != null) {
                toRet = addElement(element);
            }
            return toRet;
        }

        /// <summary>
        /// Only images that report isImageGenerated are added; other images, and tags with no image
        /// attribute, add nothing and count as inserted. A selectable image is wrapped in its own
        /// type-5 active area, unless the current area is already type 3 for the same image record.
        /// </summary>
        private bool insertTagImage(int widthAttr, int heightAttr) {
            bool toRet = true;
            ImageElement element = getTagImage(widthAttr, heightAttr);
            if (element == null) {
                return true;
            }
            if (element.isImageGenerated()) {
                bool isImageSelectable = element.isImageSelectable();
                bool currentActiveAreaisNotThisImage = true;
                if (isImageSelectable) {
                    ActiveArea currentActiveArea = this.getCurrentActiveArea();
                    if (currentActiveArea != null && currentActiveArea.getType() == 3 && currentActiveArea.getImageRecordIndex() == element.getImageRecordIndex()) {
                        currentActiveAreaisNotThisImage = false;
                    }
                    if (currentActiveAreaisNotThisImage) {
                        this.beginningOfActiveArea(new ActiveArea(5), this.parser.getPosition());
                    }
                }
                toRet = this.addElement(element);
                if (isImageSelectable && currentActiveAreaisNotThisImage) {
                    this.endOfActiveArea((byte) 5);
                }
            }
            return toRet;
        }

        /// <summary>
        /// For tags after neutralizeStackPosition, a closing tag ends the link area and an opening
        /// tag opens one only when computeLink accepts the attributes. Tags at or before that
        /// position were restored from the stack, so they may only close an area.
        /// </summary>
        private void insertTagLink(int neutralizeStackPosition, bool isClosing) {
            ActiveArea currentActiveArea = new ActiveArea(0);
            if (this.parser.getPosition() > neutralizeStackPosition) {
                HTMLEBookParser currentParser = (HTMLEBookParser) this.parser;
                if (isClosing) {
                    endOfActiveArea((byte) 0);
                    return;
                }
                else if (currentActiveArea.computeLink(currentParser.getAttributeStack())) {
                    this.parser.getCurrentStyle().addLinkProperties();
                    beginningOfActiveArea(currentActiveArea, this.parser.getPosition());
                    return;
                }
                return;
            }
            if (isClosing) {
                endOfActiveArea((byte) 0);
            }
        }

        private bool insertTagList(bool isClosing) {
            bool toRet = true;
            MobiImageElement element = getTagList(isClosing);
            if (element != null) {
                toRet = addElement(element);
            }
            return toRet;
        }

        /// <summary>
        /// Finds the first table tag in the stack, starting from the bottom. If the cache does not
        /// hold that table yet, the cache is reset and a new table begins there. The stack is then
        /// cut back at that entry and the parser is reinitialised at the table's begin position
        /// with rebuilt stacks. Returns -1, leaving everything untouched, when no table tag is
        /// present.
        /// </summary>
        private int lookForTableTag(TagAndAttributeStack currentTagAndAttributeStack, LayoutedFrame.PageTableData tableCache) {
            int tableTagPosition = -1;
            bool tableTagFound = false;
            Log.logFeature("TABLE_FEATURE", "[lookForTableTag] Looking for <table> tag in the tagStack");
            int i = 0;
            while (i < currentTagAndAttributeStack.size()) {
                if (currentTagAndAttributeStack.tagElementAt(i) == TABLE_TAG) {
                    tableTagPosition = currentTagAndAttributeStack.tagElementPositionAt(i);
                    AttributeStack currentAttributeStack = currentTagAndAttributeStack.attributeStackAt(i);
                    Log.logFeature("TABLE_FEATURE", "[lookForTableTag] Tag <table> found @" + tableTagPosition);
                    int insideParsedTablePosition = -1;
                    if (tableCache != null && tableCache.currentTableData != null) {
                        insideParsedTablePosition = tableCache.currentTableData.isTagInsideParsedTable(tableTagPosition);
                    }
                    if (insideParsedTablePosition == -1) {
                        Log.logFeature("TABLE_FEATURE", "[lookForTableTag] Table @" + tableTagPosition + " was NOT already parsed so creating a new table...");
                        TableLayout table = this.frameConstructor.tableEngine.createTableBegin(TABLE_TAG, false, false, currentAttributeStack, tableTagPosition);
                        tableCache.resetTableData();
                        tableCache.currentTableData = table;
                        tableCache.tableInProgress = true;
                    }
                    else {
                       Log.logFeature("TABLE_FEATURE", "[lookForTableTag] Table @" + tableTagPosition + " was already parsed");
                    }
                    tableTagFound = true;
                    break;
                }
                i += 1;
            }
            if (tableTagFound) {
                currentTagAndAttributeStack.returnToTagElementAt(i);
                Log.logFeature("TABLE_FEATURE", "[lookForTableTag] Returning the TagStack to the position:" + i + ". New TagStack contains:" + currentTagAndAttributeStack.ToString());
                TagStack initialTagStack = new TagStack();
                StyleStack initialStyleStack = new StyleStack();
                ActiveArea[] localCurrentActiveArea = new ActiveArea[1];
                currentTagAndAttributeStack.completeStacks(initialTagStack, initialStyleStack, this.defaultStyle, localCurrentActiveArea);
                currentTagAndAttributeStack.setLastPositionToLastSeenTagPosition();
                int lastSeenTagPosition = currentTagAndAttributeStack.getLastTagPosition();
                Log.logFeature("TABLE_FEATURE", "[lookForTableTag] Taking the parser @" + tableTagPosition + " with neutralizeStackPosition:" + lastSeenTagPosition);
                this.parser.init(tableTagPosition, lastSeenTagPosition, this.defaultStyle, initialTagStack, initialStyleStack);
                setTriggerParserBeforeRendering(true);
            }
            return tableTagPosition;
        }

        /// <summary>
        /// Advances the parser to endPosition without laying anything out, keeping the tag stack
        /// and link active areas in step. Entities sharing the final position, and type-4 entities,
        /// are still consumed before the loop stops.
        /// </summary>
        public void makeParserEvolve(int endPosition, TagAndAttributeStack currentTagAndAttributeStack) {
            bool readMoreEntities = this.parser.getPosition() <= endPosition;

            int currentEntity = this.parser.get_cur_entity();
            while (readMoreEntities && currentEntity != 0) {
                if (currentEntity == 2) {
                    bool[] toCloseTag = { false };
                    bool[] isClosed = { false };
                    short currentTag = this.parser.get_tag(toCloseTag, isClosed);
                    bool toCloseActiveArea = false;
                    if (currentTag == A_TAG) {
                        ActiveArea currentActiveArea = new ActiveArea(0);
                        HTMLEBookParser localParser = (HTMLEBookParser) this.parser;
                        if (!toCloseTag[0]) {
                            // Only an opening link with valid attributes starts an area; a closing
                            // link tag ends the current link area instead.
                            toCloseActiveArea = currentActiveArea.computeLink(localParser.getAttributeStack());
                        }
                        if (toCloseActiveArea) {
                            this.parser.getCurrentStyle().addLinkProperties();
                            this.frameConstructor.setNewCurrentStyle(this.parser.getCurrentStyle());
                            beginningOfActiveArea(currentActiveArea, this.parser.getPosition());
                        }
                        else if (toCloseTag[0]) {
                            endOfActiveArea(0);
                        }
                    }

                    if (toCloseTag[0]) {
                        if (!isClosed[0]) {
                            currentTagAndAttributeStack.closeTag(currentTag, this.parser.getPosition());
                        }
                    }
                    else if (!isClosed[0]) {
                        currentTagAndAttributeStack.addTag(currentTag, this.parser.getAttributeStack(), this.parser.getPosition());
                    }
                }
                if (this.parser.getPosition() >= endPosition) {
                    readMoreEntities = false;
                }
                if (readMoreEntities || this.parser.hasMoreEntityAtCurrentPosition() || currentEntity == 4) {
                    currentEntity = this.parser.get_next_entity();
                    readMoreEntities = true;
                }
            }
        }

        /// <summary>
        /// Parses forward to endPosition while updating the page's own end stack in place. The page
        /// is then reset to start at the reached parser position, with a page-begin break followed
        /// by whatever the frame constructor has already laid out. Returns that parser position.
        /// </summary>
        private int makeParserEvolveUntilPosition(EBookParser localParser, int endPosition, LayoutedFrame localPage) {
            if (this.triggerParserBeforeRendering) {
                this.triggerTheParser(localParser);
            }
            TagAndAttributeStack currentTagAndAttributeStack = localPage.getEndTagAndAttributeStack();
            makeParserEvolve(endPosition, currentTagAndAttributeStack);
            int parserInitialPosition = localParser.getPosition();
            FlowElement[] initialElements = new FlowElement[(this.frameConstructor.layoutedPageObjects.Count + 1)];
            Log.logFeature("TABLE_FEATURE", "[initParserAtPosition] InitParserAtPosition - Current page begin position @" + parserInitialPosition);
            initialElements[0] = new BreakElement(6, localParser.getCurrentStyle(), parserInitialPosition);
            for (int i = 0; i < this.frameConstructor.layoutedPageObjects.Count; i += 1) {
                initialElements[i + 1] = this.frameConstructor.layoutedPageObjects[i];
            }
            localPage.reInit(initialElements, localParser.getPosition(), currentTagAndAttributeStack);
            return parserInitialPosition;
        }

        public void releaseAll() {
            if (this.frameConstructor != null) {
                this.frameConstructor.releaseAll();
            }
        }

        /// <summary>
        /// Each table tag found cuts the stack back to the entry just before it, and the loop then
        /// rereads the shortened stack. A table tag at index 0 is treated as a malformed stack and
        /// cuts back to index 0.
        /// </summary>
        private void removeTableTagsFromStack(TagAndAttributeStack currentTagAndAttributeStack) {
            for (int i = 0; i < currentTagAndAttributeStack.size(); i += 1) {
                if (currentTagAndAttributeStack.tagElementAt(i) == TABLE_TAG) {
                    if (i - 1 < 0) {
                        Log.logFeature("TABLE_FEATURE", "[createMainFrame] ERROR, the TagAndAttributeStack seems to be wrong, unexpected behaviour");
                        Log.log(Log.ERROR, "The TagAndAttribute Stack seems to be wrong, unexpected behaviour");
                        currentTagAndAttributeStack.returnToTagElementAt(0);
                    }
                    else {
                        currentTagAndAttributeStack.returnToTagElementAt(i - 1);
                    }
                    Log.logFeature("TABLE_FEATURE", "[createMainFrame] Tag table found @" + i + ": removing it. New TagStack:" + currentTagAndAttributeStack.ToString()); 
                }
            }
        }

        /// <summary>
        /// Builds a page that holds only the cover image (record index coverImageRecordIdx + 1),
        /// centred vertically by a page break whose height is half of the free space: maximum
        /// height 800 and image height 600 give 100. The parser is then moved to the book begin and
        /// triggered, so the next page starts there with a stack that holds only the HTML tag for
        /// HTML books.
        /// </summary>
        internal LayoutedFrame renderCoverPage(int coverImageRecordIdx, PageConstructorLayoutSettings layoutSettings) {
            initPageConstrutor(layoutSettings);
            TagAndAttributeStack toReturn = new TagAndAttributeStack();
            toReturn.startSavingClosedTags(0);
            this.parser.init(0, false, this.defaultStyle);
            this.page = new LayoutedFrame(this.imageFactory, layoutSettings.width, layoutSettings.height, this.decorationGenerator, null, null, 0, toReturn);
            this.frameConstructor.reInit(this.page);
            bool lastWasInserted = addElement(new BreakElement(6, this.defaultStyle, 0));
            ImageElement element = new ImageElement(this.imageFactory, this.defaultStyle, this.currentEBook, coverImageRecordIdx + 1, 26, 3, new Dimension(this.frameConstructor.layout.getMaxWidth(), this.frameConstructor.layout.getMaxHeight()), 0);
            int marginTop = (this.frameConstructor.layout.getMaxHeight() - element.getHeight()) >> 1;
            short tag = PAGE_TAG;
            bool isClosing = false;
            lastWasInserted &= insertFlowBreak(tag, getFlowBreakFromTag(tag, isClosing), isClosing, -1, marginTop); // NO_SIZE_ATTR
            StyleDescriptor newStyle = new StyleDescriptor(this.defaultStyle);
            // The image is added under a copied style with paragraph style 3, then the frame
            // returns to the default style so later content is not affected.
            newStyle.setParagraphStyle((byte) 3);
            this.frameConstructor.setNewCurrentStyle(newStyle);
            lastWasInserted = lastWasInserted && addElement(element);
            this.frameConstructor.setNewCurrentStyle(this.defaultStyle);
            Log.logAssert(lastWasInserted, "The Cover Image can't be added in the page. Either the image can't be resized or the image can't be created");
            this.parser.init(this.beginBookPosition, false, this.defaultStyle);
            if (HTMLEBookParser.isHtml(this.currentEBook)) {
                toReturn.addTag(HTML_TAG, this.parser.getAttributeStack(), this.beginBookPosition);
            }
            setTriggerParserBeforeRendering(true);
            triggerTheParser(this.parser);
            toReturn.stopSavingClosedTags(this.parser.getPosition());
            this.page.saveEndInformation(this.beginBookPosition, toReturn);
            return this.page;
        }

        /// <summary>
        /// Lays out with no position limit; when layout was cancelled, the current page is returned
        /// unchanged.
        /// </summary>
        public LayoutedFrame renderPage() {
            renderPageInternal(int.MaxValue, false);
            return this.page;
        }

        /// <summary>
        /// setPage seeds the page with its carried-over begin elements and reports whether the loop
        /// may start inserting. Infinite mode is used by initUnknownPreviousPageParsing to lay out
        /// past page boundaries up to layoutUntilPosition.
        /// </summary>
        private LayoutedFrame renderPageInternal(int layoutUntilPosition, bool infiniteMode) {
            if (this.stopLayingOut) {
                return null;
            }
            TagAndAttributeStack currentTagAndAttributeStack = this.page.getEndTagAndAttributeStack();
            this.frameConstructor.setNewCurrentStyle(this.parser.getCurrentStyle());
            bool toUse = this.frameConstructor.setPage(this.page, this.page.getNextPageBeginElements());
            if (infiniteMode) {
                this.frameConstructor.infiniteMode.setInfiniteMode();
            }
            createMainFrame(toUse, currentTagAndAttributeStack, layoutUntilPosition);
            return this.page;
        }

        /// <summary>
        /// Continues an incomplete page prepared by initRenderRestOfPage. A title area that started
        /// earlier and does not end on this page is marked as waiting, so its closing tag can end
        /// it.
        /// </summary>
        internal LayoutedFrame renderRestOfPage(TagAndAttributeStack incompletePageEndTagAndAttributeStack) {
            bool isLastWasInsertedWorking = this.frameConstructor.reinitWithPartialPage(this.page, this.defaultStyle, this.parser.getCurrentStyle());
            ActiveArea localCurrentActiveArea = this.frameConstructor.getOnGoingActiveArea((int) 6);
            if (localCurrentActiveArea != null && !localCurrentActiveArea.isEndingOnPage()) {
                isActiveAreaWaitingEndOfTitle = true;
            }
            createMainFrame(isLastWasInsertedWorking, incompletePageEndTagAndAttributeStack, int.MaxValue);
            return this.page;
        }

        private void setTriggerParserBeforeRendering(bool trigger) {
            this.triggerParserBeforeRendering = trigger;
        }

        /// <summary>
        /// Skips every type-4 entity and at most one null entity, then clears the pending trigger.
        /// Example: the sequence 4, 4, 0, 1 returns 1, while 4, 0, 0 returns 0.
        /// </summary>
        private int triggerTheParser(EBookParser localParser) {
            int toReturn = localParser.get_next_entity();
            while (toReturn == 4) {
                toReturn = localParser.get_next_entity();
            }
            if (toReturn == 0) {
                toReturn = localParser.get_next_entity();
            }
            this.triggerParserBeforeRendering = false;
            return toReturn;
        }
    }

}
