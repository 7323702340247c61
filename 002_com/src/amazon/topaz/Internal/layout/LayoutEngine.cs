/*
 * Lays out a sequence of book containers into a tree of blocks rooted at a single reflow block. It
 * walks the items with a BookTraverser whose handler forwards each container and drawable to
 * whichever layout behavior is current. The reflow, relative and appending behaviors share one
 * Configuration, callback stack and style manager. The engine switches between them through
 * setLayoutBehavior, append and switchToCreatingBehavior. Each reflow call installs a cancel
 * requester and listener in the Configuration for one traversal and clears both afterwards, and
 * completion is reported only when the traverser has no items left.
 */
using System;
using com.amazon.kcp.Internal;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.performance;
using com.amazon.topaz.styles;

namespace com.amazon.topaz.Internal.layout
{
    public class LayoutEngine
    {
        /// <summary>
        /// State shared by the engine, its traversal handler and all three behaviors: the fixed
        /// geometry, session and popup flag, plus the per-pass cancel requester and listener and
        /// whether layout has started.
        /// </summary>
        public sealed class Configuration
        {
            public bool cancelRequested()
            {
                // With no requester installed, layout is never reported as cancelled.
                return this.cancelRequester != null && this.cancelRequester.cancelRequested();
            }

            public void invokeListenerHandleLayoutComplete()
            {
                if (this.layoutListener != null)
                {
                    this.layoutListener.handleLayoutComplete();
                }
            }

            public bool invokeListenerHandleLineAdded(LayoutLine line)
            {
                // Without a listener every line is accepted, so the result defaults to true.
                return this.layoutListener == null || this.layoutListener.handleLineAdded(line);
            }

            public bool isStarted()
            {
                return this.started;
            }

            /// <summary>
            /// Only null can replace an installed requester: setting a second non-null one while
            /// another is set throws IllegalStateException, so reflow clears it in its finally
            /// block before the next pass.
            /// </summary>
            public void setCancelRequester(com.amazon.foundation.Internal.ICancelRequester cancelRequester)
            {
                if (cancelRequester != null && this.cancelRequester != null)
                {
                    throw new com.amazon.foundation.util.Internal.IllegalStateException();
                }
                this.cancelRequester = cancelRequester;
            }

            /// <summary>
            /// Same single-owner rule as setCancelRequester: a non-null listener may only be set
            /// when none is installed.
            /// </summary>
            public void setLayoutListener(LayoutEngine.LayoutListener layoutListener)
            {
                if (layoutListener != null && this.layoutListener != null)
                {
                    throw new com.amazon.foundation.util.Internal.IllegalStateException();
                }
                this.layoutListener = layoutListener;
            }

            /// <summary>
            /// The LAYOUT_SKIP timer started by reflow is stopped on the first transition from not
            /// started to started. Later calls with true, or any call with false, leave the timer
            /// alone.
            /// </summary>
            public void setStarted(bool started)
            {
                if (started && !this.started)
                {
                    TopazInstrumentation.OPS.LAYOUT_SKIP.stopCallStackTimer();
                }
                this.started = started;
            }

            public com.amazon.foundation.Internal.ICancelRequester cancelRequester;

            public LayoutEngine.LayoutListener layoutListener;

            public readonly bool popupMode;

            public readonly int screenHeight;

            public readonly Session session;

            /// <summary>
            /// Becomes true only through setStarted; reflow reads it to decide whether to start and
            /// stop the LAYOUT_SKIP timer itself.
            /// </summary>
            private bool started;

            public int startID;

            public readonly int width;

            public Configuration(int startID, int width, int screenHeight, Session sess, bool popupMode)
            {
                this.startID = startID;
                this.width = width;
                this.screenHeight = screenHeight;
                this.session = sess;
                this.popupMode = popupMode;
                this.started = false;
                this.cancelRequester = null;
                this.layoutListener = null;
            }
        }

        /// <summary>
        /// Bridges the traverser to the engine's current behavior, reading curLayoutBehavior_ on
        /// every call so a behavior switch during traversal applies from the next callback on.
        /// </summary>
        internal sealed class LayoutEngineTraversalHandler : BookTraverser.TraversalHandler
        {
            private LayoutEngine outer_LayoutEngine;

            public LayoutEngineTraversalHandler(LayoutEngine engine)
            {
                this.outer_LayoutEngine = engine;
            }

            public int cascadeToContainer(com.amazon.topaz.Internal.book.Container root, com.amazon.topaz.Internal.book.Container stem)
            {
                // Start-type callbacks check for cancellation first and return 2 instead of
                // consulting the behavior; end callbacks are forwarded without that check.
                if (this.outer_LayoutEngine.configuration_.cancelRequested())
                {
                    return 2;
                }
                return this.outer_LayoutEngine.curLayoutBehavior_.cascadeToContainer(root, stem);
            }

            public int endContainer(com.amazon.topaz.Internal.book.Container c)
            {
                return this.outer_LayoutEngine.curLayoutBehavior_.endContainer(c);
            }

            public int endDrawable(com.amazon.topaz.Internal.book.Container parent, com.amazon.topaz.Internal.book.Drawable d)
            {
                // Returns 0 without involving the behavior; startContainerDrawables does the same.
                return 0;
            }

            public int endPage(com.amazon.topaz.Internal.book.Page p)
            {
                // Pages are handled as containers: endPage and startPage delegate to endContainer
                // and startContainer.
                return this.endContainer(p);
            }

            public int startContainer(com.amazon.topaz.Internal.book.Container c)
            {
                if (this.outer_LayoutEngine.configuration_.cancelRequested())
                {
                    return 2;
                }
                return this.outer_LayoutEngine.curLayoutBehavior_.startContainer(c);
            }

            public int startContainerDrawables(com.amazon.topaz.Internal.book.Container c)
            {
                return 0;
            }

            public int startDrawable(com.amazon.topaz.Internal.book.Container parent, com.amazon.topaz.Internal.book.Drawable d)
            {
                if (this.outer_LayoutEngine.configuration_.cancelRequested())
                {
                    return 2;
                }
                return this.outer_LayoutEngine.curLayoutBehavior_.layoutDrawable(parent, d);
            }

            public int startPage(com.amazon.topaz.Internal.book.Page p)
            {
                if (this.outer_LayoutEngine.configuration_.cancelRequested())
                {
                    return 2;
                }
                return this.startContainer(p);
            }
        }

        /// <summary>
        /// Wraps another handler and forwards every callback unchanged; the engine constructor
        /// installs it only when PERFORMANCE_PROFILING is on.
        /// </summary>
        private sealed class TimingTraversalHandler : BookTraverser.TraversalHandler
        {
            private readonly BookTraverser.TraversalHandler inner;

            public TimingTraversalHandler(BookTraverser.TraversalHandler inner_0)
            {
                // A null inner handler is rejected up front rather than failing on the first
                // callback.
                if (inner_0 == null)
                {
                    throw new System.NullReferenceException();
                }
                this.inner = inner_0;
            }

            public int cascadeToContainer(com.amazon.topaz.Internal.book.Container root, com.amazon.topaz.Internal.book.Container stem)
            {
                return this.inner.cascadeToContainer(root, stem);
            }

            public int endContainer(com.amazon.topaz.Internal.book.Container container)
            {
                return this.inner.endContainer(container);
            }

            public int endDrawable(com.amazon.topaz.Internal.book.Container parent, com.amazon.topaz.Internal.book.Drawable drawable)
            {
                return this.inner.endDrawable(parent, drawable);
            }

            public int endPage(com.amazon.topaz.Internal.book.Page page)
            {
                return this.inner.endPage(page);
            }

            public int startContainer(com.amazon.topaz.Internal.book.Container container)
            {
                return this.inner.startContainer(container);
            }

            public int startContainerDrawables(com.amazon.topaz.Internal.book.Container container)
            {
                return this.inner.startContainerDrawables(container);
            }

            public int startDrawable(com.amazon.topaz.Internal.book.Container parent, com.amazon.topaz.Internal.book.Drawable drawable)
            {
                return this.inner.startDrawable(parent, drawable);
            }

            public int startPage(com.amazon.topaz.Internal.book.Page page)
            {
                return this.inner.startPage(page);
            }
        }

        /// <summary>
        /// Receives each line as behaviors produce it, plus a completion notice; the bool from
        /// handleLineAdded is what Configuration.invokeListenerHandleLineAdded returns.
        /// </summary>
        public interface LayoutListener
        {
            void handleLayoutComplete();

            bool handleLineAdded(LayoutLine line);
        }

        private readonly AppendingLayoutBehavior appendingBehavior_;

        private readonly CallbackStack callbackStack_;

        internal readonly Configuration configuration_;

        /// <summary>
        /// Behavior that receives every traversal callback; it starts as the reflow behavior.
        /// </summary>
        internal LayoutBehavior curLayoutBehavior_;

        /// <summary>
        /// Behavior saved by append before switching to the appending behavior;
        /// switchToCreatingBehavior restores it on null and clears it in every case.
        /// </summary>
        private LayoutBehavior lastLayoutBehavior_;

        private readonly ReflowLayoutBehavior reflowBehavior_;

        private readonly RelativeLayoutBehavior relativeBehavior_;

        private readonly Block rootBlock_;

        private readonly BookTraverser traverser_;

        public LayoutEngine(com.amazon.foundation.util.ListIterator items, int startID, int width, int screenHeight, StyleSheet ss, Session sess, bool popup, int left, int right)
        {
            BookTraverser.TraversalHandler traversalHandler = new LayoutEngineTraversalHandler(this);
            if (KCPConditionalLinking.PERFORMANCE_PROFILING)
            {
                traversalHandler = new TimingTraversalHandler(traversalHandler);
            }
            this.traverser_ = new BookTraverser(items, traversalHandler);
            this.configuration_ = new Configuration(startID, width, screenHeight, sess, popup);
            BlockStyleManager styleMan = new BlockStyleManager(ss);
            // With markers shown, the right margin grows to at least the menu icon width plus 2
            // pixels, converted to twips against the layout width. For example, right 100 and an
            // icon converting to 300 twips gives right 300.
            if (this.configuration_.session.showMarkers)
            {
                right = System.Math.Max(right, this.configuration_.session.pixelsToTwips(Session.getIconWidth(TopazStrings.ICONNAME_MENU) + 2, this.configuration_.width));
            }
            this.callbackStack_ = new CallbackStack();
            // The root block is built from left and width - right, so with width 10000 and right
            // 300 its second argument is 9700.
            this.rootBlock_ = new ReflowBlock(left, width - right);
            this.callbackStack_.startBlock(this.rootBlock_);
            this.reflowBehavior_ = new ReflowLayoutBehavior(this, this.configuration_, (ReflowBlock)this.rootBlock_, this.callbackStack_, styleMan);
            this.relativeBehavior_ = new RelativeLayoutBehavior(this, this.configuration_, this.callbackStack_, styleMan);
            this.appendingBehavior_ = new AppendingLayoutBehavior(this, this.configuration_, this.callbackStack_, styleMan);
            // The reflow and relative behaviors hold references to each other, so both must exist
            // before either link is set.
            this.reflowBehavior_.setRelativeBehavior(this.relativeBehavior_);
            this.relativeBehavior_.setReflowBehavior(this.reflowBehavior_);
            this.curLayoutBehavior_ = this.reflowBehavior_;
        }

        /// <summary>
        /// Hands otherLayout to the appending behavior and reflows. Only an engine whose reflow and
        /// relative behaviors are both empty accepts it; otherwise an error is logged and nothing
        /// changes. The switch and reflow happen only when setLayoutToAppend returns true, and the
        /// previous behavior is saved so switchToCreatingBehavior(null) can restore it.
        /// </summary>
        public void append(Block otherLayout, com.amazon.foundation.Internal.ICancelRequester cancelRequester, LayoutListener listener)
        {
            if (!this.reflowBehavior_.isEmpty())
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "TOPAZ LAYOUT APPEND: Cannot append to this layout because ReflowBehavior has content.");
                return;
            }
            if (!this.relativeBehavior_.isEmpty())
            {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "TOPAZ LAYOUT APPEND: Cannot append to this layout because RelativeBehavior has content.");
                return;
            }
            if (this.appendingBehavior_.setLayoutToAppend(otherLayout))
            {
                this.lastLayoutBehavior_ = this.curLayoutBehavior_;
                this.curLayoutBehavior_ = this.appendingBehavior_;
                this.reflow(cancelRequester, listener);
            }
        }

        public bool canReflowPos(Anchor pos)
        {
            // True if the root block already contains the anchor or the current behavior reports
            // that it can reflow it.
            return this.rootBlock_.containsPos(pos) || this.curLayoutBehavior_.canReflowPos(pos);
        }

        public Block getRootBlock()
        {
            return this.rootBlock_;
        }

        public int getStartID()
        {
            return this.configuration_.startID;
        }

        public void nuke()
        {
            // Always throws UnsupportedOperationException.
            throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
        }

        /// <summary>
        /// Runs one traversal pass with the given requester and listener installed in the
        /// Configuration. If layout has not started, the LAYOUT_SKIP timer runs for the pass.
        /// setStarted(true) stops it during traversal, and the finally block skips its own stop
        /// when started became true meanwhile.
        /// </summary>
        public void reflow(com.amazon.foundation.Internal.ICancelRequester cancelRequester, LayoutListener listener)
        {
            bool layoutSkipTimer_SHOULD_BE_STOPPED = !this.configuration_.isStarted();
            if (layoutSkipTimer_SHOULD_BE_STOPPED)
            {
                TopazInstrumentation.OPS.LAYOUT_SKIP.startCallStackTimer(this.configuration_.startID);
            }
            this.configuration_.setCancelRequester(cancelRequester);
            this.configuration_.setLayoutListener(listener);
            try
            {
                this.traverser_.traverse();
                if (!this.traverser_.hasNext())
                {
                    // Completion goes straight to the listener argument rather than through
                    // Configuration.invokeListenerHandleLayoutComplete.
                    listener.handleLayoutComplete();
                }
            }
            finally
            {
                if (layoutSkipTimer_SHOULD_BE_STOPPED && !this.configuration_.isStarted())
                {
                    TopazInstrumentation.OPS.LAYOUT_SKIP.stopCallStackTimer();
                }
                // Clearing both is required, since the setters throw if the next pass installs new
                // non-null values while these remain.
                this.configuration_.setCancelRequester(null);
                this.configuration_.setLayoutListener(null);
            }
        }

        internal void setLayoutBehavior(LayoutBehavior newLayoutBehavior)
        {
            this.curLayoutBehavior_ = newLayoutBehavior;
        }

        public bool started()
        {
            return this.configuration_.isStarted();
        }

        /// <summary>
        /// Null restores the behavior saved by append. A ReflowBlock or RelativeBlock becomes the
        /// current block of the matching behavior, which then becomes current. A block of any other
        /// type leaves the current behavior unchanged.
        /// </summary>
        public void switchToCreatingBehavior(Block leftTreeCurBlock)
        {
            if (leftTreeCurBlock == null)
            {
                this.curLayoutBehavior_ = this.lastLayoutBehavior_;
            }
            else
            {
                if (leftTreeCurBlock is ReflowBlock)
                {
                    this.reflowBehavior_.setCurBlock((ReflowBlock)leftTreeCurBlock);
                    // A reflow block resumes by starting a new line before further content is laid
                    // out.
                    this.reflowBehavior_.startLine(true);
                    this.curLayoutBehavior_ = this.reflowBehavior_;
                }
                else
                {
                    if (leftTreeCurBlock is RelativeBlock)
                    {
                        this.relativeBehavior_.setCurBlock((RelativeBlock)leftTreeCurBlock);
                        this.curLayoutBehavior_ = this.relativeBehavior_;
                    }
                }
            }
            this.lastLayoutBehavior_ = null;
        }
    }
}
