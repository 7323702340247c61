/*
 * Base of the layout tree. Each block owns ordered child blocks and layout lines, a spec, a style
 * match rule and a parent link, while subclasses supply vertical extent, bounding box, tree
 * copying and child construction. createChild builds a style from the style manager and this
 * block's spec, then lets the subclass construct the child and decides from its display code
 * whether to attach it. Recursive walks handle anchor hit-testing, trimming to a visible band,
 * drawing, closing open multiline links and shifting y coordinates, each visiting children before
 * lines.
 */
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.drawing;
using com.amazon.topaz.styles;
using com.selvano.common.log;

namespace com.amazon.topaz.Internal.layout
{
    /*
     * Class Block is the base class of all types of blocks.  Blocks are laid out in the page
     * in a hierarchical manner.  They are constructed from data present in the book format,
     * primarily the style definitions that govern how the content of the book is laid out.
     * Generally, the container for the top level content of the book (whether it is a page or
     * it is the entire book) is represented by an instance of ReflowBlock at the root of the
     * block tree (which hangs off an instance of Page).
     */

    public abstract class Block
    {
        /// <summary>
        /// Children and lines are exposed only through the read-only views made once in the
        /// constructors; the views share these lists, so later additions show through them.
        /// </summary>
        private readonly CircularArrayList _children;

        private readonly CircularArrayList _lines;

        public readonly Block parent;

        private readonly BlockSpec spec;

        internal readonly MatchRule styleRule;

        private readonly List unmodifiableChildren;

        private readonly List unmodifiableLines;

        internal abstract Block copyToNewTree(Block parent, MatchRule styleRule);

        public abstract Rectangle getBoundingBox();

        public abstract int getEndY();

        public abstract int getStartY();

        protected internal abstract Block internalCreateChild(MatchRule styleRule, BlockSpec blockSpec,
                                                              bool started);

        public abstract void setEndY(int newEndY);

        public Block(MatchRule styleRule, BlockSpec spec) : this(styleRule, spec, null)
        {
        }

        /// <summary>
        /// The copy constructor takes only the spec from toCopy; children and lines start empty,
        /// and the parent and style rule come from the caller.
        /// </summary>
        protected internal Block(Block toCopy, MatchRule styleRule, Block parent)
        {
            this.parent = parent;
            this.styleRule = styleRule;
            spec = toCopy.spec;
            _children = new CircularArrayList();
            _lines = new CircularArrayList();
            unmodifiableLines = Collections.unmodifiableList(_lines);
            unmodifiableChildren = Collections.unmodifiableList(_children);
        }

        protected internal Block(MatchRule styleRule, BlockSpec spec, Block parent)
        {
            this.parent = parent;
            this.styleRule = styleRule;
            this.spec = spec;
            _children = new CircularArrayList();
            _lines = new CircularArrayList();
            unmodifiableLines = Collections.unmodifiableList(_lines);
            unmodifiableChildren = Collections.unmodifiableList(_children);
        }

        /// <summary>
        /// Virtual so that subclasses can update their own state whenever a child is attached.
        /// </summary>
        protected internal virtual void addChild(Block child)
        {
            _children.add(child);
        }

        public virtual void addLine(LayoutLine line)
        {
            _lines.add(line);
        }

        public List children()
        {
            return unmodifiableChildren;
        }

        public void closeLink(List terminalCallbacks)
        {
            internalCloseLink(terminalCallbacks);
        }

        public bool containsPos(Anchor pos)
        {
            // -1 marks a bound as unknown; when the display code is not 3 and there are no lines,
            // only the children are searched.
            int apage = -1;
            int aid = -1;
            int bpage = -1;
            int bid = -1;
            // For display code 3, the id range comes from the spec's container, with both ends on
            // the container's page.
            if (spec.getDisplay() == 3)
            {
                Container parentCont = spec.what;
                aid = parentCont.firstID();
                apage = parentCont.pageNum();
                bid = parentCont.lastID();
                bpage = parentCont.pageNum();
            }
            else if (!_lines.isEmpty())
            {
                LayoutLine first = (LayoutLine) _lines.get(0);
                LayoutLine last = (LayoutLine) _lines.get(_lines.size() - 1);
                apage = first.getStartPageNum();
                aid = first.getStartID();
                bpage = last.getEndPageNum();
                bid = last.getEndID();
            }
            // An anchor id of 0 is matched by page: the position is inside when its page lies
            // after the start page and at or before the end page, or when the container is a Page
            // with that number; for example a start page of 4 and an end page of 6 accept page 5
            // but not page 4 through the first test.
            if (apage != -1 && 0 == pos.id)
            {
                Container what = spec.what;
                if ((apage < pos.page && bpage >= pos.page) || (what is Page && what.pageNum() == pos.page))
                {
                    return true;
                }
            }
            // The id range check is inclusive at both ends.
            if (aid != -1 && aid <= pos.id && pos.id <= bid)
            {
                return true;
            }
            Iterator childIter = _children.iterator();
            while (childIter.hasNext())
            {
                Block child = (Block) childIter.next();
                if (child.containsPos(pos))
                {
                    return true;
                }
            }
            return false;
        }

        internal Block createChild(MatchRule styleRule, Block appendedLayoutCurBlock)
        {
            // The subclass copies the appended block into this tree with this block as parent,
            // then the copy is attached.
            Block childblock = appendedLayoutCurBlock.copyToNewTree(this, styleRule);
            addChild(childblock);
            return childblock;
        }

        public Block createChild(Container what, BlockStyleManager styleManager, bool popupMode, bool allowJustify,
                                 bool started, int screenHeight)
        {
            // The child's style is the manager's base style for the new rule, with the container's
            // own style applied on top.
            MatchRule childStyleRule = styleManager.buildMatchRule(what, styleRule);
            Style.Builder builder = new Style.Builder(styleManager.getBaseStyle(childStyleRule));
            builder.Apply(what.getStyle());
            Style style = builder.build();
            BlockSpec childSpec = spec.createChild(what, style, popupMode, allowJustify, screenHeight);
            Block childBlock = internalCreateChild(childStyleRule, childSpec, started);
            int display = childBlock.getSpec().getDisplay();
            // Display code 1 blocks are returned but never attached; display code 3 blocks are
            // attached, but their rule is not recorded with the style manager.
            if (display != 1)
            {
                addChild(childBlock);
                if (display != 3)
                {
                    styleManager.recordMatchRule(childStyleRule);
                }
            }
            return childBlock;
        }

        public void discardOutside(int y, int height)
        {
            // The index advances only when nothing was removed, because a removal shifts the next
            // element into slot i. A child is dropped when it ends above y or starts below y +
            // height; with y 100 and height 50, a child spanning 140 to 200 is kept.
            for (int i = 0; i < _children.size(); )
            {
                Block child = (Block) _children.get(i);
                if (child.getEndY() < y || child.getStartY() > y + height)
                {
                    Log.log(Log.DEBUG, "Discarding child " + child);
                    _children.remove(i);
                }
                else
                {
                    i++;
                }
            }
            // Only the children that survived are trimmed in turn.
            Iterator childIter = _children.iterator();
            while (childIter.hasNext())
            {
                Block child = (Block) childIter.next();
                child.discardOutside(y, height);
            }
            for (int i = 0; i < _lines.size(); )
            {
                LayoutLine line = (LayoutLine) _lines.get(i);
                if (line.getBottomY() < y || line.getTopY() > y + height)
                {
                    Log.log(Log.DEBUG, "Discarding line: " + line);
                    _lines.remove(i);
                }
                else
                {
                    i++;
                }
            }
        }

        public bool draw(Rectangle clipRegion, Canvas c, Drawable markerArrow, ICancelRequester cancelRequester)
        {
            Iterator childIter = _children.iterator();
            // Children are drawn before lines, so lines paint over them; cancellation is checked
            // before each item.
            while (childIter.hasNext() && !cancelRequester.cancelRequested())
            {
                Block child = (Block) childIter.next();
                child.draw(clipRegion, c, markerArrow, cancelRequester);
            }
            Iterator lineIter = _lines.iterator();
            while (lineIter.hasNext() && !cancelRequester.cancelRequested())
            {
                LayoutLine line = (LayoutLine) lineIter.next();
                // The marker arrow is drawn only for lines that carry callbacks. It sits against
                // the right edge of the book width with its bottom on the line's baseline, and
                // only when it meets the clip region.
                if (markerArrow != null && !line.getCallbacks().isEmpty())
                {
                    Rectangle bounds = new Rectangle(markerArrow.getBounds());
                    bounds.x = c.getBookWidth() - bounds.width;
                    bounds.y = line.getBaseline() - bounds.height;
                    if (RectangleUtils.rectanglesIntersect(clipRegion, bounds))
                    {
                        markerArrow.draw(c, bounds);
                    }
                }
                line.draw(clipRegion, c, cancelRequester);
            }
            // The root block, which has no parent, draws no boundary or background.
            if (parent != null && !cancelRequester.cancelRequested())
            {
                // This draws the block boundary and background, if any
                int dpToScreen = c.screenToBook(-2);
                Rectangle areaRect = new Rectangle(spec.getLeft(), getStartY(), spec.getWidth(),
                                                   getEndY() - getStartY());
                if (RectangleUtils.rectanglesIntersect(clipRegion, areaRect))
                {
                    // Display code 3 blocks get no block boundary meta, though their background
                    // shading and inversion still apply.
                    if (spec.getDisplay() != 3)
                    {
                        Rectangle expansion = new Rectangle(dpToScreen, dpToScreen, -2*dpToScreen, -2*dpToScreen);
                        c.drawMeta(TopazStrings.CANVAS_TYPE_BLOCK, null, RectangleUtils.sum(areaRect, expansion));
                    }
                    // A colour with zero alpha means no shading; the same holds for inversion
                    // below.
                    if (spec.common.bgColor.getAlpha() != 0)
                    {
                        c.shade(spec.common.bgColor, areaRect);
                    }
                    if (spec.common.invertColor.getAlpha() != 0)
                    {
                        c.invert(spec.common.invertColor, areaRect);
                    }
                }
            }
            // Returns false whenever cancellation was requested, including partway through
            // drawing.
            return !cancelRequester.cancelRequested();
        }

        public BlockSpec getSpec()
        {
            return spec;
        }

        private bool internalCloseLink(List terminalCallbacks)
        {
            // Walks backwards, last child first and then the last lines first, and stops at the
            // first line that is not an open multiline link; returning false then stops every
            // enclosing block too.
            for (int i = _children.size() - 1; i >= 0; i--)
            {
                Block block = (Block) _children.get(i);
                if (!block.internalCloseLink(terminalCallbacks))
                {
                    return false;
                }
            }
            for (int i = _lines.size() - 1; i >= 0; i--)
            {
                LayoutLine line = (LayoutLine) _lines.get(i);
                if (line.isOpenMultilineLink())
                {
                    line.closeLink(terminalCallbacks);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public List lines()
        {
            return unmodifiableLines;
        }

        /// <summary>
        /// The base version moves only children and lines; subclasses shift their own stored
        /// coordinates.
        /// </summary>
        public virtual void shiftCoordinates(int deltaY)
        {
            Iterator childIter = _children.iterator();
            while (childIter.hasNext())
            {
                Block child = (Block) childIter.next();
                child.shiftCoordinates(deltaY);
            }
            Iterator lineIter = _lines.iterator();
            while (lineIter.hasNext())
            {
                LayoutLine line = (LayoutLine) lineIter.next();
                line.shiftCoordinates(deltaY);
            }
        }

        public override string ToString()
        {
            return
                "(Block IDs " + spec.what.firstID() + "-" + spec.what.lastID() + " coordinates " +
                getStartY() + "-" + getEndY() + ")";
        }
    }
}
