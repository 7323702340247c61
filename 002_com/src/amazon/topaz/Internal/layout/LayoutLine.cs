/*
 * One laid-out line: its ordered LayoutItems, bounding box, baseline, top margin, underline flag,
 * and whether a link spanning several lines is still open. draw clears the margin strip above the
 * line, then paints the items and the underline inside the clip region, stopping as soon as
 * cancellation is requested. closeLink passes callbacks to the line and to each item once the link
 * ends. shiftCoordinates moves everything vertically. The ID and page getters read the first and
 * last items, so they need a non-empty item list.
 */
namespace com.amazon.topaz.Internal.layout {
    public class LayoutLine {
        private readonly bool _underlined;
        private int baseline;
        /// <summary>
        /// Grows when closeLink adds the callbacks of a link that has just ended.
        /// </summary>
        private readonly com.amazon.foundation.util.List callbacks;
        private readonly com.amazon.foundation.util.List items;
        private bool open_multiline_link;
        /// <summary>
        /// The constructor stores the caller's rectangle without copying it, so shiftCoordinates
        /// also moves that object. getPos hands out copies.
        /// </summary>
        private readonly com.amazon.system.drawing.Rectangle pos;
        private readonly int topMargin;
        public LayoutLine(com.amazon.foundation.util.List items, com.amazon.system.drawing.Rectangle pos, bool underlined, int baseline, int topMargin, bool openLink, com.amazon.foundation.util.List callbacks) {
            this.items = items;
            this.pos = pos;
            _underlined = underlined;
            this.baseline = baseline;
            this.topMargin = topMargin;
            open_multiline_link = openLink;
            this.callbacks = callbacks;
        }
        /// <summary>
        /// Allowed only while the link is open, and it closes the link, so a second call throws
        /// UnsupportedOperationException. The callbacks are added to this line's list and to each
        /// item.
        /// </summary>
        public void closeLink(com.amazon.foundation.util.Collection callbacks) {
            if (!open_multiline_link) {
                throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
            }
            this.callbacks.addAll(callbacks);
            com.amazon.foundation.util.Iterator iterator = items.iterator();
            while (iterator.hasNext()) {
                ((LayoutItem)iterator.next()).closeLink(callbacks);
            }
            open_multiline_link = false;
        }
        /// <summary>
        /// True when id lies in the inclusive range from the first item's ID to the last item's ID.
        /// </summary>
        public bool containsID(int id) {
            return getStartID() <= id && !(id > getEndID());
        }
        /// <summary>
        /// The margin strip is the topMargin rows above pos.y, starting at x 0 with width
        /// int.MaxValue so that it covers any clip width. Items are drawn only when the line's box
        /// meets the clip, and cancellation is checked before each item. The return value is false
        /// when cancelled, so callers can stop drawing further lines.
        /// </summary>
        public bool draw(com.amazon.system.drawing.Rectangle clipRegion, com.amazon.topaz.Internal.drawing.Canvas c, com.amazon.foundation.Internal.ICancelRequester cancelRequester) {
            if (topMargin > 0) {
                com.amazon.system.drawing.Rectangle marginRect = new com.amazon.system.drawing.Rectangle(0, pos.y - topMargin, int.MaxValue, topMargin);
                if (com.amazon.topaz.Internal.drawing.RectangleUtils.rectanglesIntersect(clipRegion, marginRect)) {
                    c.clearRect(marginRect);
                }
            }
            if (com.amazon.topaz.Internal.drawing.RectangleUtils.rectanglesIntersect(clipRegion, pos)) {
                com.amazon.foundation.util.Iterator iterator = items.iterator();
                while (iterator.hasNext() && !cancelRequester.cancelRequested()) {
                    ((LayoutItem)iterator.next()).draw(clipRegion, c);
                }
                if (_underlined && !cancelRequester.cancelRequested()) {
                    com.amazon.system.drawing.Rectangle underline = null;
                    com.amazon.system.drawing.Rectangle lastPos = null;
                    // The underline runs to the right edge of the last item that has a position;
                    // items with a null pos are skipped.
                    for (int i = items.size() - 1; i >= 0; i--) {
                        LayoutItem item = (LayoutItem)items.@get(i);
                        if (item.pos != null) {
                            lastPos = item.pos;
                            break;
                        }
                    }
                    if (lastPos != null) {
                        // Copies pos, then overrides y, width and height: a 1-pixel line at
                        // baseline + 20 whose width runs from the line's x to RectangleUtils.X2 of
                        // the last positioned item. For example, with pos.x 10 and X2 210 the
                        // width is 200.
                        underline = new com.amazon.system.drawing.Rectangle(pos){y = baseline + 20, width = com.amazon.topaz.Internal.drawing.RectangleUtils.X2(lastPos) - pos.x, height = 1};
                        com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "Drawing UNDERLINE w/ color " + c.getColor().color);
                        c.draw(c.getColor(), underline);
                    }
                }
            }
            return !cancelRequester.cancelRequested();
        }
        public int getBaseline() {
            return baseline;
        }
        public int getBottomY() {
            return pos.y + pos.height;
        }
        public com.amazon.foundation.util.List getCallbacks() {
            return callbacks;
        }
        /// <summary>
        /// Needs at least one item, as getEndPageNum, getStartID and getStartPageNum do.
        /// </summary>
        public int getEndID() {
            return ((LayoutItem)items.@get(items.size() - 1)).item.getID();
        }
        public int getEndPageNum() {
            return ((LayoutItem)items.@get(items.size() - 1)).item.getPageNum();
        }
        public int getHeight() {
            return pos.height;
        }
        public com.amazon.foundation.util.List getItems() {
            return items;
        }
        /// <summary>
        /// Returns a copy so callers cannot move the line's stored box.
        /// </summary>
        public com.amazon.system.drawing.Rectangle getPos() {
            return new com.amazon.system.drawing.Rectangle(pos);
        }
        public int getStartID() {
            return ((LayoutItem)items.@get(0)).item.getID();
        }
        public int getStartPageNum() {
            return ((LayoutItem)items.@get(0)).item.getPageNum();
        }
        public int getTopMargin() {
            return topMargin;
        }
        public int getTopY() {
            return pos.y;
        }
        /// <summary>
        /// Checks the fields in a fixed order and logs only the first mismatch. Items match only
        /// when both lines refer to the very same item object; equal contents are not enough.
        /// </summary>
        public bool isCompatible(LayoutLine line) {
            if (_underlined != line._underlined) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ LINE COMPATIBILITY - Underlined mismatch.");
                return false;
            }
            if (topMargin != line.topMargin) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ LINE COMPATIBILITY - Top margin mismatch.");
                return false;
            }
            if (baseline != line.baseline) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ LINE COMPATIBILITY - Baseline mismatch.");
                return false;
            }
            if (open_multiline_link != line.open_multiline_link) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ LINE COMPATIBILITY - Multiline link mismatch.");
                return false;
            }
            if (!com.amazon.topaz.Internal.drawing.RectangleUtils.Equals(pos, line.pos)) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ LINE COMPATIBILITY - Total bounding box mismatch.");
                return false;
            }
            if (items.size() != line.items.size()) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ LINE COMPATIBILITY - Num items mismatch.");
                return false;
            }
            for (int i = 0; i < items.size(); i++) {
                LayoutItem mine = (LayoutItem)items.@get(i);
                LayoutItem theirs = (LayoutItem)line.items.@get(i);
                if ((object)mine.item != (object)theirs.item) {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ LINE COMPATIBILITY - Item mismatch.");
                    return false;
                }
            }
            return true;
        }
        public bool isOpenMultilineLink() {
            return open_multiline_link;
        }
        /// <summary>
        /// Moves the baseline, the box's y and every item by deltaY. Height and topMargin are
        /// unchanged, so the margin strip moves with the line.
        /// </summary>
        public void shiftCoordinates(int deltaY) {
            baseline += deltaY;
            pos.y += deltaY;
            com.amazon.foundation.util.Iterator iterator = items.iterator();
            while (iterator.hasNext()) {
                ((LayoutItem)iterator.next()).shiftCoordinates(deltaY);
            }
        }
        /// <summary>
        /// Joins the items' strings with single spaces; an empty line gives "".
        /// </summary>
        public override string ToString() {
            string result = "";
            for (int i = 0; i < items.size(); i++) {
                if (i > 0) {
                    result += " ";
                }
                result += items.@get(i).ToString();
            }
            return result;
        }
        public bool underlined() {
            return _underlined;
        }
    }
}
