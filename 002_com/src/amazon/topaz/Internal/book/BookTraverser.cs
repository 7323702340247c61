/*
 * Walks a tree of containers and drawables depth first, calling a TraversalHandler on the way down
 * and up. It can stop at any handler call and later resume where it stopped. Two parallel stacks
 * hold the current path: nodeStack holds the nodes entered, and childIteratorStack holds the
 * iterator over what comes next at each level, with a null node and the top-level iterator at the
 * bottom. A single state field says whether the top level is walking child containers (0) or
 * drawables (1). After a container's drawables, its continued() chain may be cascaded into before
 * the container ends.
 */
namespace com.amazon.topaz.Internal.book {
    public class BookTraverser {
        /// <summary>
        /// A shared stateless empty iterator, put in place of a container's drawables when the
        /// handler skips them.
        /// </summary>
        private static com.amazon.foundation.util.ListIterator EMPTY_ITERATOR = new BookTraverser.ListIteratorImpl();
        private const int STATE_TRAVERSE_CHILDREN = 0;
        private const int STATE_TRAVERSE_DRAWABLES = 1;
        /// <summary>
        /// The last continuation cascaded into for the container on top of the stack. It is cleared
        /// whenever a container or page ends.
        /// </summary>
        private Container cascadingContainer;
        private com.amazon.winphone.util.Stack<object> childIteratorStack;
        private BookTraverser.TraversalHandler handler;
        private com.amazon.winphone.util.Stack<object> nodeStack;
        /// <summary>
        /// One value for the whole traverser, not per level. It is reset to 0 when a container or
        /// page ends, so the parent's walk over its children picks up again.
        /// </summary>
        private int state;

        public BookTraverser(com.amazon.foundation.util.ListIterator topLevelContainers, BookTraverser.TraversalHandler handler) {
            if (topLevelContainers == null || handler == null) {
                throw new System.NullReferenceException();
            } else {
                this.nodeStack = new com.amazon.winphone.util.Stack<object>();
                this.childIteratorStack = new com.amazon.winphone.util.Stack<object>();
                // The null sentinel keeps both stacks the same height, and a height of 1 tells
                // hasNext it is at the top level.
                this.nodeStack.push(null);
                this.childIteratorStack.push(topLevelContainers);
                this.handler = handler;
                this.state = 0;
            }
        }

        /// <summary>
        /// Called once the top container's drawables are exhausted. A continuation that is the
        /// container itself counts as none, and with no continuation the container is ended.
        /// </summary>
        private bool attemptCascade() {
            Container current = (Container)this.nodeStack.peek();
            Container next;
            if (this.cascadingContainer == null) {
                next = current.continued();
            } else {
                next = this.cascadingContainer.continued();
            }
            if (object.ReferenceEquals(next, current)) {
                next = null;
            }
            if (next == null) {
                return this.popOneLevel();
            } else {
                int action = this.handler.cascadeToContainer(current, next);
                switch(action) {
                // Continue: keeps the same node on the stack and walks the continuation's
                // drawables in its place, staying in state 1. The next exhausted pass cascades
                // from this continuation.
                case 0:  {
                    this.cascadingContainer = next;
                    this.childIteratorStack.pop();
                    this.childIteratorStack.push(this.cascadingContainer.drawables().listIterator());
                    break;
                }
                // Skip: jumps to the last link of the chain, so the next attempt finds no
                // continuation and ends the container without visiting the skipped drawables.
                case 1:  {
                    this.cascadingContainer = next;
                    while (this.cascadingContainer.continued() != null) {
                        this.cascadingContainer = this.cascadingContainer.continued();
                    }

                    break;
                }
                // Stop: nothing changes, so a later traverse() asks the handler again.
                case 2:  {
                    return false;
                }
                default:  {
                    throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
                }
                }

                return true;
            }
        }

        /// <summary>
        /// Called when the top container's children are exhausted; the exhausted child iterator is
        /// replaced unless the handler stops.
        /// </summary>
        private bool beginTraversingDrawables() {
            Container container = (Container)this.nodeStack.peek();
            int action = this.handler.startContainerDrawables(container);
            switch(action) {
            case 0:  {
                this.childIteratorStack.pop();
                this.childIteratorStack.push(container.drawables().listIterator());
                this.state = 1;
                break;
            }
            // Skip: puts the empty iterator in place of the drawables and leaves state at 0.
            case 1:  {
                this.childIteratorStack.pop();
                this.childIteratorStack.push(BookTraverser.EMPTY_ITERATOR);
                break;
            }
            case 2:  {
                return false;
            }
            default:  {
                throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
            }
            }

            return true;
        }

        /// <summary>
        /// Below the top level there are still end calls pending. At the top level, the walk goes
        /// on only while top-level containers remain.
        /// </summary>
        public bool hasNext() {
            com.amazon.foundation.util.ListIterator iterator = (com.amazon.foundation.util.ListIterator)this.childIteratorStack.peek();
            return this.nodeStack.size() > 1 || iterator.hasNext();
        }

        /// <summary>
        /// Ends the top node with endPage, endContainer or endDrawable. Page is tested before
        /// Container, and a drawable's parent is the entry just below it. Only stop (2) keeps the
        /// stacks unchanged, so the same end call repeats on resume; continue and skip both pop.
        /// </summary>
        private bool popOneLevel() {
            int result;
            object node = this.nodeStack.peek();
            if (node is Page) {
                result = this.handler.endPage((Page)node);
                if (result != 2) {
                    this.state = 0;
                    this.cascadingContainer = null;
                }
            } else {
                if (node is Container) {
                    result = this.handler.endContainer((Container)node);
                    if (result != 2) {
                        this.state = 0;
                        this.cascadingContainer = null;
                    }
                } else {
                    Container parent = (Container)this.nodeStack[this.nodeStack.size() - 2];
                    result = this.handler.endDrawable(parent, (Drawable)node);
                }
            }

            if (result != 2) {
                this.nodeStack.pop();
                this.childIteratorStack.pop();
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Runs steps until none are left or a handler stops. Calling it again resumes from the
        /// same place.
        /// </summary>
        public void traverse() {
            while (this.hasNext()) {
                if (!this.traverseOneStep()) {
                    return ;
                }
            }
        }

        /// <summary>
        /// Enters the next child container or drawable. A container is pushed with its children
        /// iterator; a drawable is pushed with a null iterator, so the next step ends it at once.
        /// </summary>
        private bool traverseChildOrDrawable() {
            int result;
            com.amazon.foundation.util.ListIterator iterator = (com.amazon.foundation.util.ListIterator)this.childIteratorStack.peek();
            object node = iterator.next();
            com.amazon.foundation.util.ListIterator childIterator = null;
            switch(this.state) {
            case 0:  {
                Container container = (Container)node;
                childIterator = container.children().listIterator();
                if (!(container is Page)) {
                    result = this.handler.startContainer(container);
                } else {
                    result = this.handler.startPage((Page)container);
                }

                break;
            }
            case 1:  {
                // The container whose drawables are being walked is on top of nodeStack.
                Container parent = (Container)this.nodeStack[this.nodeStack.size() - 1];
                result = this.handler.startDrawable(parent, (Drawable)node);
                break;
            }
            default:  {
                throw new com.amazon.foundation.util.Internal.IllegalStateException();
            }
            }

            // Continue enters the node. Skip leaves it unentered, so no end call follows for it.
            switch(result) {
            case 0:  {
                this.nodeStack.push(node);
                this.childIteratorStack.push(childIterator);
                break;
            }
            // Rewinds the iterator so the same node is offered again on resume.
            case 2:  {
                iterator.previous();
                return false;
            }
            case 1:  {
                break;
            }
            default:  {
                throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
            }
            }

            return true;
        }

        /// <summary>
        /// Throws IllegalStateException when called with nothing left. A null iterator marks an
        /// entered drawable, which is then ended. An exhausted iterator moves on to the drawables
        /// in state 0, or to cascading in state 1.
        /// </summary>
        private bool traverseOneStep() {
            if (!this.hasNext()) {
                throw new com.amazon.foundation.util.Internal.IllegalStateException();
            } else {
                com.amazon.foundation.util.ListIterator iterator = (com.amazon.foundation.util.ListIterator)this.childIteratorStack.peek();
                if (iterator == null) {
                    return this.popOneLevel();
                } else {
                    if (iterator.hasNext()) {
                        return this.traverseChildOrDrawable();
                    } else {
                        switch(this.state) {
                        case 0:  {
                            return this.beginTraversingDrawables();
                        }
                        case 1:  {
                            return this.attemptCascade();
                        }
                        default:  {
                            throw new com.amazon.foundation.util.Internal.IllegalStateException();
                        }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Always empty: next and previous throw NoSuchElementException, and add, remove and set
        /// throw UnsupportedOperationException.
        /// </summary>
        private class ListIteratorImpl : com.amazon.foundation.util.ListIterator, com.amazon.foundation.util.Iterator {
            public void add(object o) {
                throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
            }

            public bool hasNext() {
                return false;
            }

            public bool hasPrevious() {
                return false;
            }

            public object next() {
                throw new com.amazon.foundation.util.Internal.NoSuchElementException();
            }

            public int nextIndex() {
                return 0;
            }

            public object previous() {
                throw new com.amazon.foundation.util.Internal.NoSuchElementException();
            }

            public int previousIndex() {
                return -1;
            }

            public void remove() {
                throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
            }

            public void set(object o) {
                throw new com.amazon.foundation.util.Internal.UnsupportedOperationException();
            }

            public ListIteratorImpl() {
                
            }
        }

        public class TraversalHandlerConstants {
            public const int RESULT_CONTINUE = 0;
            public const int RESULT_SKIP = 1;
            public const int RESULT_STOP = 2;

            public TraversalHandlerConstants() {
                
            }
        }

        /// <summary>
        /// Each method returns one of TraversalHandlerConstants. cascadeToContainer receives the
        /// container on the stack and the continuation being offered.
        /// </summary>
        public interface TraversalHandler {
            int cascadeToContainer(Container root, Container stem);
            int endContainer(Container container);
            int endDrawable(Container parent, Drawable drawable);
            int endPage(Page page);
            int startContainer(Container container);
            int startContainerDrawables(Container container);
            int startDrawable(Container parent, Drawable drawable);
            int startPage(Page page);
        }
    }
}
