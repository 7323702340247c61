/*
 * Implements a depth-first walk that uses explicit stacks and can be resumed. blockStack and
 * childIteratorStack are pushed and popped in pairs. The top iterator first runs over the current
 * block's children and is then swapped for an iterator over its lines, while state records which
 * phase the top is in. traverse repeats traverseOneStep until hasNext is false or a callback stops
 * it. A stop either rewinds the iterator or leaves the block on the stack, so the next traverse
 * call repeats that callback. The root is pushed by the constructor and never popped, so
 * startBlock and endBlock are never called for it.
 */
namespace com.amazon.topaz.Internal.layout {
    using com.amazon.foundation.util;
    using com.amazon.foundation.util.Internal;
    using com.amazon.kcp.Internal;
    using com.selvano.common.log;

    // The LayoutTraverser walks the Blocks and LayoutLines of a layout tree
    // without recursion, presenting them in top-to-bottom drawing order
    // (for example, to assign page numbers).  Within a block the child
    // blocks are visited first, then the block's own lines.
    //
    // The caller implements the TraversalHandler interface and passes it to
    // the "traverse" method.  startBlock is called as a child block comes
    // into view; unless it returns RESULT_CONTINUE the block's contents are
    // skipped.  visitLine is called for each LayoutLine of the current
    // block, and endBlock when the traversal leaves a block.  If any of the
    // callbacks returns RESULT_STOP the traversal ends; calling "traverse"
    // again resumes with the element that was stopped on.
    internal class LayoutTraverser {
        private const int STATE_TRAVERSE_CHILDREN = 1;
        private const int STATE_TRAVERSE_LINES = 2;

        /// <summary>
        /// Updated only when KCPBuildInfo.DEBUG is set, to assert that a block's children are
        /// visited before its lines and that visits arrive under the right parent.
        /// </summary>
        private Block debugCurBlock;
        private LayoutLine debugCurLine;
        private LayoutTraverser.TraversalHandler handler;
        private int state;
        /// <summary>
        /// Always the same depth as childIteratorStack. The top entries are the block being walked
        /// and its current iterator.
        /// </summary>
        private readonly com.amazon.winphone.util.Stack<object> blockStack = new com.amazon.winphone.util.Stack<object>();
        private readonly com.amazon.winphone.util.Stack<object> childIteratorStack = new com.amazon.winphone.util.Stack<object>();

        public LayoutTraverser(Block rootBlock) {
            blockStack.push(rootBlock);
            childIteratorStack.push(rootBlock.children().listIterator());
            state = STATE_TRAVERSE_CHILDREN;
            if (KCPBuildInfo.DEBUG) {
                debugCurBlock = rootBlock;
                debugCurLine = null;
            }
        }

        /// <summary>
        /// True while a block other than the root is open and still needs endBlock, while the top
        /// iterator has items, or while the top block is in its children phase with lines waiting.
        /// It becomes false once the root is in its lines phase and that iterator is exhausted.
        /// </summary>
        public bool hasNext() {
            ListIterator iterator = (ListIterator)childIteratorStack.peek();
            return blockStack.Count >= 2 || iterator.hasNext()
                    || (state == STATE_TRAVERSE_CHILDREN && !((Block)blockStack.peek()).lines().isEmpty());
        }

        /// <summary>
        /// If endBlock returns RESULT_STOP, nothing is popped, so the next traverse call comes back
        /// here and calls endBlock for the same block. After a pop the parent resumes its children
        /// phase, because a child is only pushed while its parent is in that phase.
        /// </summary>
        private bool popOneLevel() {
            Block block = (Block)blockStack.peek();
            if (handler.endBlock(block) == LayoutTraverser.TraversalHandlerConstants.RESULT_STOP) {
                return false;
            }
            if (KCPBuildInfo.DEBUG) {
                debugCurBlock = block.parent;
                debugCurLine = null;
            }
            blockStack.pop();
            childIteratorStack.pop();
            state = STATE_TRAVERSE_CHILDREN;
            return true;
        }

        /// <summary>
        /// The handler is cleared in the finally block, so every call must pass one, including a
        /// resume after a stop.
        /// </summary>
        public void traverse(LayoutTraverser.TraversalHandler handler) {
            this.handler = handler;
            try {
                while (hasNext()) {
                    if (!traverseOneStep()) {
                        return;
                    }
                }
            } finally {
                this.handler = null;
            }
        }

        /// <summary>
        /// Consumes one item from the top iterator. A child block is entered only on
        /// RESULT_CONTINUE. Any other result short of a stop, such as RESULT_SKIP, leaves the
        /// child's contents unvisited and endBlock uncalled for it. On RESULT_STOP the iterator
        /// steps back so the same item comes out again on resume.
        /// </summary>
        private bool traverseChildOrLine() {
            int result;
            ListIterator iterator = (ListIterator)childIteratorStack.peek();
            object next = iterator.next();
            switch (state) {
            case STATE_TRAVERSE_CHILDREN:
                Block child = (Block)next;
                if (KCPBuildInfo.DEBUG) {
                    Log.logAssert(debugCurBlock == child.parent, "LayoutTraverser.traverseChildOrLine: Block parent mismatch!");
                    Log.logAssert(debugCurLine == null, "LayoutTraverser.traverseChildOrLine: Lines should be traversed AFTER blocks!");
                }
                result = handler.startBlock(child);
                if (result == LayoutTraverser.TraversalHandlerConstants.RESULT_CONTINUE) {
                    if (KCPBuildInfo.DEBUG) {
                        debugCurBlock = child;
                        debugCurLine = null;
                    }
                    blockStack.push(child);
                    childIteratorStack.push(child.children().listIterator());
                }
                break;
            case STATE_TRAVERSE_LINES:
                LayoutLine line = (LayoutLine)next;
                Block parent = (Block)blockStack.peek();
                if (KCPBuildInfo.DEBUG) {
                    Log.logAssert(debugCurBlock == parent, "LayoutTraverser.traverseChildOrLine: Line parent mismatch!");
                }
                result = handler.visitLine(parent, line);
                if (KCPBuildInfo.DEBUG && result != LayoutTraverser.TraversalHandlerConstants.RESULT_STOP) {
                    debugCurLine = line;
                }
                break;
            default:
                throw new UnsupportedOperationException();
            }
            if (result == LayoutTraverser.TraversalHandlerConstants.RESULT_STOP) {
                iterator.previous();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: root R has child A, which holds lines a1 and a2, and R holds line r1. The calls
        /// are startBlock(A), visitLine(A,a1), visitLine(A,a2), endBlock(A), visitLine(R,r1), after
        /// which hasNext is false.
        /// </summary>
        private bool traverseOneStep() {
            if (!hasNext()) {
                throw new IllegalStateException();
            }
            ListIterator iterator = (ListIterator)childIteratorStack.peek();
            if (iterator.hasNext()) {
                return traverseChildOrLine();
            }
            switch (state) {
            case STATE_TRAVERSE_CHILDREN:
                List lines = ((Block)blockStack.peek()).lines();
                if (lines.isEmpty()) {
                    return popOneLevel();
                }
                // Replaces the exhausted children iterator with a lines iterator at the same
                // depth, keeping the two stacks paired.
                childIteratorStack.pop();
                childIteratorStack.push(lines.listIterator());
                state = STATE_TRAVERSE_LINES;
                return traverseChildOrLine();
            case STATE_TRAVERSE_LINES:
                return popOneLevel();
            default:
                throw new UnsupportedOperationException();
            }
        }

        public static class TraversalHandlerConstants {
            public static int RESULT_CONTINUE = 0;
            public static int RESULT_SKIP = 1;
            public static int RESULT_STOP = 2;
        }

        public interface TraversalHandler {
            int endBlock(Block b);
            int startBlock(Block b);
            int visitLine(Block parent, LayoutLine line);
        }
    }
}
