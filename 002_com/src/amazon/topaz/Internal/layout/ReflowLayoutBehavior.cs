/*
 * Lays out reflowable content into lines: the engine feeds drawables through layoutDrawable and
 * reports container starts and ends, and this behavior turns those into ReflowBlocks and
 * LineAccumulator calls. Nothing is laid out until the configuration is marked started; items
 * whose ID is below startID are passed over until the first item at or after it arrives, which
 * opens the first line with the block's indent or hang. A failed add commits the current line and
 * opens a new one, and callers retry once. Child blocks that are RelativeBlocks are handed to a
 * relative behavior, which must be set once beforehand. A small callback that goes back in the
 * viewer and logs failures follows.
 */
using System;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util.Internal;
using com.amazon.topaz;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal.book;
using com.selvano.common.log;


namespace com.amazon.topaz.Internal.layout
{
    internal sealed class ReflowLayoutBehavior : CreatingLayoutBehavior, LayoutBehavior
    {
        /// <summary>
        /// Display value of a block that produces no laid-out child; startContainer returns
        /// straight after creating it.
        /// </summary>
        private const int DISPLAY_NONE = 1;

        /// <summary>
        /// Display value whose blocks get no lines from this behavior: add, reflow and
        /// endChildBlock skip accumulator work for them.
        /// </summary>
        private const int DISPLAY_TOPLEVEL = 3;

        /// <summary>
        /// Status codes returned to the engine from the container and drawable handlers.
        /// </summary>
        private const int STATUS_OK = 0;

        private const int STATUS_NEW_BLOCK = 1;

        private const int STATUS_CANCEL = 2;

        private const int LOG_WARN = 4;

        private readonly LayoutEngine.Configuration configuration;

        private readonly LineAccumulator accumulator;

        private readonly BlockStyleManager blockStyleManager;

        private readonly CallbackStack callbackStack;

        private readonly LayoutEngine engine;

        private RelativeLayoutBehavior relativeBehavior;

        /// <summary>
        /// Block currently receiving content; setCurBlock keeps the accumulator pointed at the same
        /// block.
        /// </summary>
        private ReflowBlock curBlock;

        /// <summary>
        /// Last word accepted by add, used to tell whether a foreign or derived word continues it.
        /// </summary>
        private Word lastWord;

        public ReflowLayoutBehavior(LayoutEngine engine,
                LayoutEngine.Configuration configuration,
                ReflowBlock rootBlock,
                CallbackStack callbackStack,
                BlockStyleManager blockStyleManager)
        {
            this.engine = engine;
            this.configuration = configuration;
            this.blockStyleManager = blockStyleManager;
            this.callbackStack = callbackStack;
            this.curBlock = rootBlock;
            this.accumulator = new LineAccumulator(configuration, rootBlock, callbackStack);
        }

        /// <summary>
        /// Lets the accumulator work out the padding itself.
        /// </summary>
        private bool add(Drawable item)
        {
            return this.add(item, true, 0);
        }

        /// <summary>
        /// Returns false only when the accumulator rejects the item, after committing the line and
        /// opening a new one so an immediate retry can succeed. For example, with startID 100 and
        /// nothing started, item 90 is skipped with true and marks the block as past its first
        /// line; item 100 then opens a line with the hang instead of the indent and sets started.
        /// </summary>
        private bool add(Drawable item, bool calculatePad, int pad)
        {
            int reqID = item.getID();
            Block block = this.curBlock;
            // Top-level blocks accept the item without adding anything.
            if (block.getSpec().getDisplay() != DISPLAY_TOPLEVEL)
            {
                if (reqID < this.configuration.startID && !this.configuration.isStarted())
                {
                    if (block is ReflowBlock)
                    {
                        ((ReflowBlock)block).passedFirstLine = true;
                    }
                    return true;
                }

                if (!this.configuration.isStarted() && block is ReflowBlock)
                {
                    // passedFirstLine chooses hang over indent, because skipped items mean this
                    // line is not the block's true first line.
                    this.accumulator.add(((ReflowBlock)block).passedFirstLine ? ((ReflowBlock)block).spec.hang : ((ReflowBlock)block).spec.indent);
                    this.accumulator.startLine(true);
                }

                this.configuration.setStarted(true);
                if (!this.accumulator.add(item, calculatePad, pad))
                {
                    // The line is committed as not final before a fresh line is started for the
                    // retry.
                    this.accumulator.commitLine(false);
                    this.accumulator.startLine(this.configuration.isStarted());
                    return false;
                }
            }

            return true;
        }

        private void addIcon(System.String name, int pageNum, int id)
        {
            // The icon is requested at the configured layout width.
            Drawable iconImg = this.configuration.session.getIcon(name, this.configuration.width, pageNum, id);
            if (iconImg != null)
            {
                if (!this.add(iconImg, false, 0))
                {
                    // The first failure already moved to a new line, so the second add is expected
                    // to succeed.
                    Log.logAssert(this.add(iconImg, false, 0), "Expected retry of add to work.");
                }
            }
        }

        /// <summary>
        /// True when the accumulated lines contain the position, or it matches the last page and ID
        /// added; false whenever nothing is accumulated.
        /// </summary>
        public bool canReflowPos(Anchor pos)
        {
            if (this.accumulator.isEmpty())
            {
                return false;
            }

            return this.accumulator.containsPos(pos) || pos.compareTo(this.accumulator.lastPageNum(), this.accumulator.lastID()) == 0;
        }

        /// <summary>
        /// When started and the current block cascades, the stem continues the same block: its left
        /// edge becomes the block's left bound and a line break is added. Otherwise the engine is
        /// told a new block is needed.
        /// </summary>
        public int cascadeToContainer(Container root, Container stem)
        {
            ReflowBlock block = this.curBlock;
            if (this.configuration.isStarted() && block.spec.reflow.cascade)
            {
                this.accumulator.setCurBlockOrigBoundsLeft(stem.GetBounds().x);
                this.accumulator.addLineBreak(this.configuration.isStarted());
                return STATUS_OK;
            }

            return STATUS_NEW_BLOCK;
        }

        /// <summary>
        /// Moves back to the parent block. A non-top-level child hands its last baseline up once
        /// layout has started, and a new line is begun.
        /// </summary>
        public void endChildBlock(Block childBlock)
        {
            this.setCurBlock((ReflowBlock)childBlock.parent);
            ReflowBlock block = this.curBlock;
            if (childBlock.getSpec().getDisplay() != DISPLAY_TOPLEVEL)
            {
                if (this.configuration.isStarted() && childBlock is ReflowBlock)
                {
                    block.lastBaseline = ((ReflowBlock)childBlock).lastBaseline;
                }

                this.accumulator.startLine(this.configuration.isStarted());
            }
        }

        /// <summary>
        /// Acts only when c is the container that opened the current block, compared by reference;
        /// other containers end with no effect.
        /// </summary>
        public int endContainer(Container c)
        {
            ReflowBlock block = this.curBlock;
            if ((object)block.spec.what == (object)c)
            {
                // Commits the final line of the block.
                this.accumulator.commitLine(true);
                if (block.spec.getDisplay() != DISPLAY_TOPLEVEL && this.configuration.isStarted())
                {
                    // The bottom margin is added to the block's end once layout has started.
                    block.setEndY(block.getEndY() + block.getSpec().getBottomMargin());
                }

                // The callback stack is closed for this block before the current block moves to
                // its parent.
                this.callbackStack.endBlock(block);
                this.endChildBlock(block);
            }

            return STATUS_OK;
        }

        public bool isEmpty()
        {
            return this.accumulator.isEmpty();
        }

        /// <summary>
        /// Words and images get one retry after a failed add unless cancellation was requested, in
        /// which case STATUS_CANCEL is returned instead. Links and line breaks are not checked for
        /// failure.
        /// </summary>
        public int layoutDrawable(Container parent, Drawable d)
        {
            if (d is Word)
            {
                if (!this.reflow((Word)d))
                {
                    if (this.configuration.cancelRequested())
                    {
                        return STATUS_CANCEL;
                    }

                    Log.logAssert(this.reflow((Word)d), "Expected retry of add to work.");
                }
            }
            else if (d is Image)
            {
                if (!this.add(d))
                {
                    if (this.configuration.cancelRequested())
                    {
                        return STATUS_CANCEL;
                    }

                    Log.logAssert(this.add(d), "Expected retry of add to work.");
                }
            }
            else if (d is Link)
            {
                this.reflow((Link)d);
            }
            else if (d is LineBreak)
            {
                this.reflow((LineBreak)d);
            }
            else
            {
                throw new UnsupportedOperationException();
            }

            return STATUS_OK;
        }

        /// <summary>
        /// The break is always given to the accumulator, but it is recorded as a hidden drawable
        /// only after start or when its ID reaches startID, and never in top-level blocks.
        /// </summary>
        private void reflow(LineBreak lb)
        {
            if (this.curBlock.getSpec().getDisplay() != DISPLAY_TOPLEVEL)
            {
                if (this.configuration.isStarted() || lb.getID() >= this.configuration.startID)
                {
                    this.accumulator.addHiddenDrawable(lb);
                }
            }

            this.accumulator.addLineBreak(this.configuration.isStarted());
        }

        private void reflow(Link l)
        {
            Block block = this.curBlock;

            // A closing link pops its callback. A null result means the link opened before reflow
            // started, so nothing reaches the accumulator.
            if (l.close())
            {
                Callback cb = this.callbackStack.endCallback();
                // cb is null if above the start of reflow
                if (cb != null && this.configuration.isStarted())
                {
                    this.accumulator.endCallback(cb);
                }
            }
            else
            { // start link
                // An opening link pushes its callback and underline even before start, so a close
                // that comes later pairs with it.
                this.callbackStack.startCallback(l.getCallback());
                this.accumulator.addUnderline();
            }

            if (block.getSpec().getDisplay() != DISPLAY_TOPLEVEL && (this.configuration.isStarted()
                    || l.getID() >= this.configuration.startID))
            {
                this.accumulator.addHiddenDrawable(l);
            }
        }

        /// <summary>
        /// With preserveLineBreaks the word is added unchanged. Otherwise a foreign or derived word
        /// that does not come from the last accepted word is only recorded as hidden and counts as
        /// added.
        /// </summary>
        private bool reflow(Word w)
        {
            Word actualWord;
            ReflowBlock block = this.curBlock;

            bool retVal = false;

            if (block.spec.reflow.preserveLineBreaks)
            {
                retVal = this.add(w);
                if (retVal)
                {
                    this.lastWord = w;
                }
                return retVal;
            }

            if (this.configuration.isStarted())
            {
                if (w.isForeign() || w.comesFrom() != null)
                {
                    // Reference comparison: only a word derived from the exact word last added is
                    // laid out.
                    if ((object)w.comesFrom() != (object)this.lastWord)
                    {
                        this.accumulator.addHiddenDrawable(w);
                        return true;
                    }
                }
            }
            Word glommedWord = null;
            try
            {
                // If reading the glommed form fails, the warning is logged and the hyphenated word
                // w is used.
                glommedWord = w.glommed();
            }
            catch (TopazException te)
            {
                Log.log(LOG_WARN, "TOPAZ REFLOW LAYOUT: Failed to read glommed word...falling back to hyphenated version. Error: " + te.Message);
            }
            catch (System.IO.IOException io)
            {
                Log.log(LOG_WARN, "TOPAZ REFLOW LAYOUT: Failed to read glommed word...falling back to hyphenated version. Error: " + io.Message);
            }
            // The glommed form wins unless it does not fit while w does. If neither fits the
            // glommed form is used, the add fails, the line is committed and the caller's retry
            // puts it on the new line.
            if (glommedWord == null || (!this.accumulator.fits(glommedWord.getBounds()) && this.accumulator.fits(w.getBounds())))
            {
                actualWord = w;
            }
            else
            {
                actualWord = glommedWord;
            }
            retVal = this.add(actualWord);
            if (retVal)
            {
                this.lastWord = actualWord;
            }
            return retVal;
        }

        public void setCurBlock(ReflowBlock block)
        {
            this.curBlock = block;
            this.accumulator.setCurBlock(block);
        }

        /// <summary>
        /// May be set only once, and only to a non-null behavior.
        /// </summary>
        public void setRelativeBehavior(RelativeLayoutBehavior relativeBehavior)
        {
            if (relativeBehavior == null)
            {
                throw new NullReferenceException();
            }

            if (this.relativeBehavior != null)
            {
                throw new IllegalStateException();
            }
            this.relativeBehavior = relativeBehavior;
        }

        /// <summary>
        /// A block starting a new page is shifted down by one screen height, but only after layout
        /// has started. Its container's left x becomes the block's left bound before a line is
        /// begun.
        /// </summary>
        public void startBlock(Block b)
        {
            ReflowBlock block = (ReflowBlock)b;
            this.setCurBlock(block);
            if (block.spec.common.newPage && this.configuration.isStarted())
            {
                block.shiftCoordinates(this.configuration.screenHeight);
            }
            this.accumulator.setCurBlockOrigBoundsLeft(block.spec.what.GetBounds().x);
            this.accumulator.startLine(this.configuration.isStarted());
        }

        public int startContainer(Container what)
        {
            ReflowBlock block = this.curBlock;
            // A cascading continuation asks the engine for a new block rather than a nested child.
            if (this.configuration.isStarted() && block.spec.reflow.cascade && what.isContinuation())
            {
                return STATUS_NEW_BLOCK;
            }

            if (what == null)
            {
                throw new NullReferenceException();
            }

            int minID = what.firstID();
            // True if the calling code wants to start at a particular ID, or this
            // section starts after that ID
            bool chkID = this.configuration.isStarted() || minID >= this.configuration.startID;

            Block childBlock = block.createChild(what, this.blockStyleManager,
                    this.configuration.popupMode, this.configuration.session.allowJustify, chkID,
                    this.configuration.screenHeight);

            // No child layout happens. The only effect is the start pad increment when spaceAfter
            // is zero.
            if (childBlock.getSpec().getDisplay() == DISPLAY_NONE)
            {
                // Account for paragraphs that end with a line-breaking instruction,
                // which will break the stream of correct spacing behavior when the
                // paragraph ends.
                if (childBlock is ReflowBlock && ((ReflowBlock)childBlock).spec.reflow.spaceAfter == 0)
                {
                    this.accumulator.hackIncrementStartPad();
                }
                return STATUS_OK;
            }

            // Entering an iconified child from a non-iconified parent wraps its content in a popup
            // callback.
            if (childBlock.getSpec().common.iconified && !block.getSpec().common.iconified)
            {
                ShowPopupCallback cb = new ShowPopupCallback("Show item");
                cb.addItem(what);
                this.callbackStack.startCallback(cb);
            }

            // A container whose first drawable is an image gets an image callback around its
            // content.
            if (what.hasDrawables() && what.getDrawable(0) is Image)
            {
                this.callbackStack.startCallback(new ImageCallback((Image)what.getDrawable(0)));
            }

            if (childBlock.getSpec().common.iconified && childBlock.getSpec().getDisplay() == DISPLAY_TOPLEVEL
                    && !"".Equals(childBlock.getSpec().common.iconImage))
            {
                // The icon is placed with the container's page number and first ID.
                addIcon(childBlock.getSpec().common.iconImage, what.pageNum(), what.firstID());
            }

            if (childBlock is ReflowBlock && childBlock.getSpec().getDisplay() != DISPLAY_TOPLEVEL)
            {
                // The open line is committed so the reflow child begins on its own line.
                this.accumulator.commitLine(true);
            }
            this.callbackStack.startBlock(childBlock);
            // The engine is switched to the behavior that will lay out the child, and startBlock
            // is called on that same behavior.
            CreatingLayoutBehavior behavior = this;
            if (childBlock is RelativeBlock)
            {
                behavior = this.relativeBehavior;
            }
            engine.setLayoutBehavior(behavior);
            behavior.startBlock(childBlock);

            return STATUS_OK;
        }

        public void startLine(bool started)
        {
            this.accumulator.startLine(started);
        }


    }

    /// <summary>
    /// A simple callback that goes back in the viewer and logs any failure.
    /// </summary>
    public sealed class GoBackCallback : Callback
    {
        private const int LOG_ERROR = 8;

        private static System.String LABEL = "Go Back";

        public GoBackCallback() : base(LABEL) { }
        /// <summary>
        /// Errors from goBack are logged, not rethrown, and the empty string is returned in every
        /// case.
        /// </summary>
        public override System.String run(Viewer v)
        {
            try
            {
                v.goBack();
            }
            catch (TopazException error)
            {
                Log.log(LOG_ERROR, "GoCallBack Topaz", error);
            }
            catch (System.IO.IOException error)
            {
                Log.log(LOG_ERROR, "GoCallBack IO error", error);
            }
            return TopazStrings.EMPTY;
        }
    }
}
