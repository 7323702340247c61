using System;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.styles;

namespace com.amazon.topaz.Internal.layout
{
    /**
 * ReflowBlock is a block subtype that represents text content to be laid out at the
 * paragraph margins.  These blocks are generally either top-level blocks (children of Page optionalBlock
 * for a given page spanning the entire book, or children of these same-level ReflowBlocks.
 */

    internal sealed class ReflowBlock : Block
    {
        private const int FLOAT_NONE = 0;

        private const int FLOAT_LEFT = 1;

        private const int FLOAT_RIGHT = 2;

        /// <summary>
        /// Bottom of the block's content; setEndY also pushes it up to the parent so ancestors
        /// always enclose their children.
        /// </summary>
        private int endY;

        /// <summary>
        /// Baseline of the last line placed; 0 means no baseline yet and is kept at 0 through
        /// margin and shift adjustments.
        /// </summary>
        public int lastBaseline;

        public int lastTop;

        public bool passedFirstLine;

        public readonly ReflowBlockSpec spec;

        private int startY;

        public int topAdjust;

        /**
     * This ctor is invoked only for the root block of a given reflowable page.
     */

        public ReflowBlock(int ll, int rr) : base(MatchRule.EMPTY, new ReflowBlockSpec(ll, rr), null)
        {
            spec = (ReflowBlockSpec) getSpec();
            lastTop = 0;
            lastBaseline = 0;
            topAdjust = 0;
            endY = 0;
            startY = 0;
        }

        /**
     * Copy constructor. Copies all parts of the block needed to properly lay-out the page
     * The passed in block should be a temporary scratch block for layout.
     * @param toCopy The block to be copied
     * @param parent The block that will be the parent of the new copy
     */

        private ReflowBlock(ReflowBlock toCopy, MatchRule styleRule, ReflowBlock parent)
            : base(toCopy, styleRule, parent)
        {
            spec = toCopy.spec;
            topAdjust = toCopy.topAdjust;
            startY = toCopy.startY;
            passedFirstLine = toCopy.passedFirstLine;
            // lastTop and lastBaseline are taken from the new parent, not from the copied block,
            // so the copy continues the parent's flow.
            lastTop = parent.lastTop;
            lastBaseline = parent.lastBaseline;
            // The copy starts empty, so its end equals its start until lines are added.
            setEndY(startY);
        }

        /**
     * This ctor is invoked every time a reflowable block is encountered within
     * a reflowable page.  They are chained following the order of children in the containing block.
     * @param started Indicates whether the content from which this node was generated was actually
     * located at the exact position of the cursor used to generate the page.  Generally, this is
     * only applicable to the first node encountered in the children of a node located at the
     * cursor point when the page is being generated bottom-up to that point.
     * @param styleRule The style rule to use when selecting styles for this object and its descendants.
     * @param spec Specification of the properties of this block instance.
     * @param parent The parent block of this block instance, which must also be a reflowable block instance.
     */

        public ReflowBlock(MatchRule styleRule, ReflowBlockSpec spec, ReflowBlock parent, bool started)
            : base(styleRule, spec, parent)
        {
            this.spec = spec;
            lastTop = parent.lastTop;
            lastBaseline = parent.lastBaseline;
            topAdjust = 0;
            int marginBefore = spec.getTopMargin();
            if (!started)
            {
                //Never use the top margin if we hit the bottom of a section
                marginBefore = 0;
            }
            // The block starts right below what the parent has laid out so far, plus the top
            // margin; e.g. parent end 100 with margin 12 gives 112.
            startY = parent.getEndY() + marginBefore;
            endY = startY;
            // An existing baseline is moved down by the same margin so spacing from the previous
            // line stays consistent.
            if (lastBaseline != 0)
            {
                lastBaseline += marginBefore;
            }
        }

        protected internal override void addChild(Block child)
        {
            base.addChild(child);
            if (child is RelativeBlock)
            {
                RelativeBlock rb = (RelativeBlock) child;
                // A non-floating relative child breaks baseline continuity; a floating one records
                // its vertical offset in topAdjust.
                if ((rb).spec.relative.floatside == FLOAT_NONE)
                {
                    lastBaseline = 0;
                }
                else
                {
                    topAdjust = rb.spec.what.GetBounds().y;
                }
            }
        }

        /// <summary>
        /// Each added line advances the block's end to the line's bottom and becomes the reference
        /// for float overlap checks.
        /// </summary>
        public override void addLine(LayoutLine line)
        {
            base.addLine(line);
            lastBaseline = line.getBaseline();
            lastTop = line.getTopY();
            setEndY(line.getBottomY());
        }

        internal override Block copyToNewTree(Block parent, MatchRule styleRule)
        {
            return new ReflowBlock(this, styleRule, (ReflowBlock) parent);
        }

        public override Rectangle getBoundingBox()
        {
            throw new UnsupportedOperationException();
        }

        public override int getEndY()
        {
            return endY;
        }

        public override int getStartY()
        {
            return startY;
        }

        protected internal override Block internalCreateChild(MatchRule styleRule, BlockSpec childSpec,
                                                              bool started)
        {
            if (childSpec is ReflowBlockSpec)
            {
                return new ReflowBlock(styleRule, (ReflowBlockSpec) childSpec, this, started);
            }
            // Any spec that is not a ReflowBlockSpec is assumed to be a RelativeBlockSpec; another
            // type throws an invalid cast.
            return new RelativeBlock(styleRule, (RelativeBlockSpec) childSpec, this, started);
        }

        /** Returns the right side of the left float. */

        public int LeftFloatWidth()
        {
            int width = 0;
            /* Iterate through our children looking for floated children. */
            Iterator iter = new LayoutIterator(this, 1);
            while (iter.hasNext())
            {
                Block blch = (Block) iter.next();
                if (blch is RelativeBlock)
                {
                    RelativeBlock child = (RelativeBlock) blch;
                    if (child.spec.relative.floatside == FLOAT_LEFT)
                    {
                        // A left float narrows the line only while it reaches below the last
                        // line's top, or whenever topAdjust is non-zero.
                        if (child.getEndY() > lastTop || topAdjust != 0)
                        {
                            width = Math.Max(width, child.spec.getRight());
                        }
                    }
                }
            }
            return width;
        }

        /** Return the left side of the right float, or int.MaxValue when none reaches the line. */

        public int RightFloatWidth()
        {
            int width = int.MaxValue;
            /* Iterate through our children looking for floated children. */
            Iterator iter = new LayoutIterator(this, 1);
            while (iter.hasNext())
            {
                Block blch = (Block) iter.next();
                if (blch is RelativeBlock)
                {
                    RelativeBlock child = (RelativeBlock) blch;
                    // Unlike the left side, right floats ignore topAdjust and count only while
                    // they extend below lastTop.
                    if (child.spec.relative.floatside == FLOAT_RIGHT && child.getEndY() > lastTop)
                    {
                        width = Math.Min(width, child.spec.getLeft());
                    }
                }
            }
            return width;
        }

        /// <summary>
        /// Propagates upward only when the new end is larger, so ancestors never shrink here.
        /// </summary>
        public override void setEndY(int newEndY)
        {
            endY = newEndY;
            if (parent != null)
            {
                parent.setEndY(Math.Max(parent.getEndY(), newEndY));
            }
        }

        public override void shiftCoordinates(int deltaY)
        {
            base.shiftCoordinates(deltaY);
            startY += deltaY;
            endY += deltaY;
            lastTop += deltaY;
            // A zero baseline means none yet and must stay zero.
            if (lastBaseline != 0)
            {
                lastBaseline += deltaY;
            }
        }
    }
}
