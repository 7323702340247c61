/*
 * An immutable position in a book, given by a page and an id; a zero id means the anchor is known
 * only by its page. Ordering, equality and hashing all prefer the id. When both ids are non-zero
 * only the ids count; otherwise the page decides the order.
 */
namespace com.amazon.topaz.Internal {
    public sealed class Anchor : com.amazon.foundation.util.Comparable {
        public static readonly Anchor ZERO = new Anchor(0, 0);
        public readonly int id;
        public readonly int page;

        public Anchor(int page, int id) {
            this.page = page;
            this.id = id;
        }

        public int compareTo(object a) {
            // A null argument throws NullReferenceException, and a non-Anchor argument throws
            // InvalidCastException.
            if (a == null) {
                throw new System.NullReferenceException();
            } else {
                if (!(a is Anchor)) {
                    throw new System.InvalidCastException();
                } else {
                    Anchor other = (Anchor)a;
                    return this.compareTo(other.page, other.id);
                }
            }
        }

        /// <summary>
        /// Example: (page 5, id 0) against (page 3, id 9) has a zero id, so pages decide and the
        /// result is 1. (page 1, id 4) against (page 9, id 2) returns 1 by id alone.
        /// </summary>
        public int compareTo(int otherPage, int otherId) {
            if (this.id != 0 && otherId != 0) {
                if (this.id < otherId) {
                    return -1;
                }

                if (this.id > otherId) {
                    return 1;
                }

                return 0;
            }

            if (this.page < otherPage) {
                return -1;
            }

            if (this.page > otherPage) {
                return 1;
            }

            return 0;
        }

        public override bool Equals(object obj) {
            if (this == obj) {
                return true;
            }

            if (obj == null) {
                return false;
            }

            if (!(obj is Anchor)) {
                return false;
            }

            Anchor other = (Anchor)obj;
            // When both ids are set, the page is ignored. Otherwise both fields must match, so an
            // anchor with an id never equals one without.
            if (this.id != 0 && other.id != 0) {
                return this.id == other.id;
            } else {
                return this.page == other.page && this.id == other.id;
            }
        }

        public override int GetHashCode() {
            int prime = 31;
            int result = 1;
            result = prime * result + this.id;
            // The page is mixed in only for id 0, to match Equals ignoring the page when ids are
            // set. Id 7 hashes to 38 on any page, while id 0 on page 4 gives 31 * 31 + 4 = 965.
            if (this.id == 0) {
                result = prime * result + this.page;
            }

            return result;
        }
    }
}
