/*
 * Holds one laid-out line as fixed data: a start and end ID, a bounding rectangle, read-only lists
 * of its elements and callbacks, and a flag for a multiline link left open. All fields are set
 * once in the constructor and only read afterwards. The position is never handed out directly; a
 * new Rectangle is built from it both on entry and on each read.
 */
namespace com.amazon.topaz {
    using com.amazon.foundation.util;
    using com.amazon.system.drawing;
    
    public class Line {
        private List elements;
        private readonly int endID;
        private bool open_multiline_link;
        private readonly Rectangle pos;
        private readonly int startID;
        private readonly List unmodifiableCallbacks;
        /// <summary>
        /// Null elements or callbacks become empty unmodifiable lists, so neither getter ever
        /// returns null.
        /// </summary>
        public Line(int startID, int endID, Rectangle pos, List elements, bool openLink, List callbacks) {
            this.startID = startID;
            this.endID = endID;
            this.pos = new Rectangle(pos);
            if (elements != null) {
                this.elements = Collections.unmodifiableList(elements);
            }
            else {
                this.elements = Collections.unmodifiableList(new com.amazon.foundation.util.Internal.ArrayList());
            }
            open_multiline_link = openLink;
            if (callbacks != null) {
                unmodifiableCallbacks = Collections.unmodifiableList(callbacks);
                return;
            }
            unmodifiableCallbacks = Collections.unmodifiableList(new com.amazon.foundation.util.Internal.ArrayList());
        }
        public List GetCallbacks() {
            return unmodifiableCallbacks;
        }
        public List GetElements() {
            return elements;
        }
        public int GetEndID() {
            return endID;
        }
        /// <summary>
        /// Builds a new Rectangle from the stored one on every call, so callers never receive the
        /// field itself.
        /// </summary>
        public Rectangle GetPos() {
            return new Rectangle(pos);
        }
        public int GetStartID() {
            return startID;
        }
        public bool IsOpenMultilineLink() {
            return open_multiline_link;
        }
    }
}
