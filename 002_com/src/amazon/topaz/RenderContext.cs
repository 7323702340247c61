/*
 * Gathers what a view needs to render a book: the renderer, session, optional popup items, a zoom
 * factor from screen to book units, and margins and a marker icon converted with that factor.
 * Views are created from it and receive it. It also navigates containers. One walk goes backward
 * across pages, following continuation links to the container where a paragraph starts. The other
 * goes forward within one page to its first container that is not a continuation.
 */
namespace com.amazon.topaz {
    using System;
    using com.amazon.foundation.util;
    using com.amazon.topaz.Internal.book;
    using com.amazon.topaz.Internal.layout;
    using com.amazon.topaz.Internal.performance;
    using com.selvano.common.log;
    
    public class RenderContext {
        public readonly int bMarginL;
        public readonly int bMarginR;
        public readonly Drawable markerArrow;
        public readonly List popupItems;
        public readonly Renderer renderer;
        public readonly com.amazon.topaz.Internal.Session session;
        public readonly ZoomFactor zoomFactor;
        public RenderContext(Renderer renderer, List popupItems, com.amazon.topaz.Internal.Session session, int screenDPI, int sMarginL, int sMarginR) {
            this.renderer = renderer;
            this.popupItems = popupItems;
            this.session = session;
            // Must come before the margin and marker conversions below, since each of them calls
            // zoomFactor.screenToBook.
            zoomFactor = computeZoomFactor(screenDPI, popupItems);
            bMarginL = zoomFactor.screenToBook(sMarginL);
            bMarginR = zoomFactor.screenToBook(sMarginR);
            markerArrow = this.session.getMarkerIcon(zoomFactor.screenToBook(this.session.width));
        }
        /// <summary>
        /// With popup items, scales both DPIs by the book's font size and by the popup size stored
        /// under the first item's match type plus a suffix. For example, screen 160, font 10, book
        /// 300 and popup 6 give ZoomFactor(1600, 1800). If either value is empty or zero, the plain
        /// DPIs are used. A non-null popupItems must have a Container at index 0.
        /// </summary>
        private ZoomFactor computeZoomFactor(int screenDPI, List popupItems) {
            int bookDPI = renderer.book.getDPI();
            if (popupItems != null) {
                String matchType = ((Container) popupItems.get(0)).getStyleRule().get(com.amazon.topaz.Internal.TopazStrings.MATCHRULEKEY_TYPE);
                String str_fontSize = renderer.book.getMetadata(com.amazon.topaz.Internal.TopazStrings.METADATA_FONTSIZE);
                String str_popupSize = renderer.book.getMetadata(matchType + com.amazon.topaz.Internal.TopazStrings.METADATA_POPUPSIZE_SUFFIX);
                // Empty metadata counts as zero; any other non-numeric text makes int.Parse throw.
                int fontSize = com.amazon.topaz.Internal.TopazStrings.EMPTY.Equals(str_fontSize) ? 0 : int.Parse(str_fontSize);
                int popupSize = com.amazon.topaz.Internal.TopazStrings.EMPTY.Equals(str_popupSize) ? 0 : int.Parse(str_popupSize);
                if (fontSize != 0 && popupSize != 0) {
                    screenDPI *= fontSize;
                    bookDPI *= popupSize;
                }
            }
            return new ZoomFactor(screenDPI, bookDPI);
        }
        public View createView(int topMargin, int bottomMargin, int pageNum, int location, bool reflowFriendly) {
            Log.log(Log.DEBUG, "TOPAZ RENDER CONTEXT: Creating view");
            return new View(this, topMargin, bottomMargin, pageNum, location, reflowFriendly);
        }
        /// <summary>
        /// Finds the page that covers id, then follows continuesFrom links back to the container
        /// that begins the paragraph. With loadPages false, it stops at the first continuation that
        /// has no link to a predecessor. With true, it loads earlier pages until the link appears.
        /// Returns null if no page covers id. The timer is stopped in finally, even on early
        /// returns.
        /// </summary>
        public Container findEarliestContainerInParagraph(int pageNum, int id, bool loadPages) {
            TopazInstrumentation.OPS.FIND_PARAGRAPH_START.startCallStackTimer(id);
            Container result;
            try {
                // A negative pageNum means the page is unknown, so it is looked up from the book
                // by id.
                if (pageNum < 0) {
                    pageNum = renderer.book.pageForID(id);
                }
                Page page = null;
                int paragraphStart = -1;
                int pageStart = -1;
                // Steps back while the page has no IDs (lastID negative) or id lies before its
                // first ID. The walk ends when a page covers id or a page is missing.
                do {
                    page = renderer.book.getPage(pageNum);
                    if (page != null) {
                        paragraphStart = page.lastID();
                        pageStart = page.firstID();
                        if (paragraphStart < 0 || id < pageStart) {
                            Log.log(Log.DEBUG, "TOPAZ FIND PARAGRAPH: Reading previous page looking for ID " + id);
                            --pageNum;
                        }
                    }
                } while (page != null && (paragraphStart < 0 || id < page.firstID()));
                if (page == null) {
                    return null;
                }
                // Clamps to the page's last ID; for example, id 120 on a page spanning 80 to 100
                // becomes 100.
                if (id > paragraphStart) {
                    id = paragraphStart;
                }
                Container startContainer;
                for (startContainer = page.getContainer(id); startContainer.isContinuation(); startContainer = startContainer.continuesFrom()) {
                    if (!loadPages && startContainer.continuesFrom() == null) {
                        break;
                    }
                    // Keeps moving to earlier pages and calling forceParaCont until continuesFrom
                    // is set. If no earlier page exists, it returns the current container.
                    while (startContainer.continuesFrom() == null) {
                        Log.log(Log.DEBUG, "TOPAZ FIND PARAGRAPH: Reading previous page looking for beginning of paragraph...");
                        // Skips missing pages down to page zero; a continuation with no earlier
                        // page present stops at the earliest container found.
                        do {
                            --pageNum;
                            page = renderer.book.getPage(pageNum);
                        } while (page == null && pageNum > 0);
                        if (page == null) {
                            return startContainer;
                        }
                        page.forceParaCont();
                    }
                }
                result = startContainer;
            }
            finally {
                TopazInstrumentation.OPS.FIND_PARAGRAPH_START.stopCallStackTimer();
            }
            return result;
        }
        /// <summary>
        /// Scans the paragraph's page from its first ID, skipping containers that continue from an
        /// earlier page, and returns the first one that begins on this page. If the scan finds
        /// none, it returns the paragraph itself.
        /// </summary>
        public Container findStartOfPage(Container paragraph) {
            Log.logAssert(!paragraph.isContinuation(), "TOPAZ FIND PAGE START: Paragraph passed in should not be a continuation.");
            Page page = renderer.book.getPage(paragraph.pageNum());
            int id = page.firstID();
            Container retContainer = null;
            do {
                retContainer = getContainerForID(page, id);
                if (retContainer != null) {
                    // Jumps past the whole container so the next lookup starts at the ID after it.
                    id = retContainer.lastID() + 1;
                }
            } while (retContainer != null && retContainer.isContinuation());
            Log.logAssert(retContainer != null && !retContainer.isContinuation(), "TOPAZ FIND PAGE START: Shouldn't have found a paragraph that was a continuation.");
            if (retContainer != null && !retContainer.isContinuation()) {
                return retContainer;
            }
            return paragraph;
        }
        public Container findStartOfParagraph(int pageNum, int id) {
            return findEarliestContainerInParagraph(pageNum, id, true);
        }
        /// <summary>
        /// Returns the first container at or after id, up to the page's last ID, or null if there
        /// is none. For example, id 5 on a page ending at 10 with a container only at 7 yields that
        /// container.
        /// </summary>
        private Container getContainerForID(Page page, int id) {
            Container container = null;
            int lastPageID = page.lastID();
            int curID = id;
            do {
                container = page.getContainer(curID);
                ++curID;
            } while (container == null && curID <= lastPageID);
            return container;
        }
    }
}
