/*
 * A mutable width and height pair with value equality. Two instances are equal when they have
 * exactly the same runtime type and the same height and width, and the hash code mixes those same
 * two fields.
 */
namespace com.amazon.system.drawing {
    public class Dimension {
        public int height;
        public int width;

        public Dimension() {
            this.width = 0;
            this.height = 0;
        }

        public Dimension(Dimension dim) {
            this.width = dim.width;
            this.height = dim.height;
        }

        public Dimension(int width, int height) {
            this.width = width;
            this.height = height;
        }

        public override bool Equals(object obj) {
            if (this != obj) {
                if (obj == null) {
                    return false;
                }

                // The runtime types must match exactly, so a subclass instance never equals a
                // plain Dimension, even with the same sizes.
                if (this.GetType() != obj.GetType()) {
                    return false;
                }

                Dimension other = (Dimension)obj;
                if (this.height != other.height) {
                    return false;
                }

                if (this.width != other.width) {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode() {
            // Mixes height first, then width. For example, height 2 and width 3 give 31 * (31 + 2)
            // + 3 = 1026.
            int prime = 31;
            int result = 1;
            result = prime * result + this.height;
            result = prime * result + this.width;
            return result;
        }

        /// <summary>
        /// Builds a new instance on every read, so a caller that changes the public fields does not
        /// affect anyone else.
        /// </summary>
        public static Dimension UNLIMITED {
            get {
                return new Dimension(int.MaxValue, int.MaxValue);
            }
        }
    }
}
