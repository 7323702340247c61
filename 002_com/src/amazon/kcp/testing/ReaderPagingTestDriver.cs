/*
 * Drives a reader paging test: every poll returns action 1 after the fixed delay, with an optional
 * font size, until stopTests clears the running flag. After that, next throws
 * IllegalStateException. getJumpTarget always throws.
 */
using com.amazon.foundation.util.Internal;

namespace com.amazon.kcp.testing {
    public class ReaderPagingTestDriver : IReaderTestDriver {
        private readonly bool _exitAfterLastPage;
        private bool _runningTests;
        private readonly int delay;
        private readonly int fontSize;
        /// <summary>
        /// A font size of -1 is passed when the caller gives none.
        /// </summary>
        public ReaderPagingTestDriver(int delay, bool exitAfterLastPage) : this(delay, exitAfterLastPage, -1) {
        }
        public ReaderPagingTestDriver(int delay, bool exitAfterLastPage, int fontSize) {
            this.fontSize = fontSize;
            this.delay = delay;
            _exitAfterLastPage = exitAfterLastPage;
            _runningTests = true;
        }
        public virtual bool exitAfterLastPage() {
                return _exitAfterLastPage;
        }
        /// <summary>
        /// The action code is a constant 1 whatever the driver's state, so every step asks for the
        /// same action.
        /// </summary>
        public virtual int getAction() {
                return 1;
        }
        public virtual int getActionDelay() {
                return delay;
        }
        public virtual int getFontSize() {
            return fontSize;
        }
        public virtual int getJumpTarget() {
                    throw new IllegalStateException();
        }
        /// <summary>
        /// Does nothing while tests are running; once stopTests has been called, each further call
        /// throws.
        /// </summary>
        public virtual void next() {
                if (!runningTests()) {
                    throw new IllegalStateException();
                }
        }
        public virtual bool runningTests() {
                return _runningTests;
        }
        public virtual void stopTests() {
                _runningTests = false;
        }
    }
}
