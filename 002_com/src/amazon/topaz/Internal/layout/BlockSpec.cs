/*
 * An abstract layout description of one container. It keeps the container and its common styles,
 * declares geometry and display accessors for subclasses to compute, and offers a createChild
 * factory for the next nested block. isCompatible requires the very same container instance and
 * compatible common styles, and logs the first mismatch at debug level.
 */
namespace com.amazon.topaz.Internal.layout {
    public abstract class BlockSpec {
        public readonly com.amazon.topaz.Internal.book.Container what;
        internal readonly CommonStyles common;

        protected internal BlockSpec(com.amazon.topaz.Internal.book.Container what, CommonStyles common) {
            this.what = what;
            this.common = common;
        }

        /// <summary>
        /// Subclasses check their own fields first and then end with this check.
        /// </summary>
        internal virtual bool isCompatible(BlockSpec other) {
            if (!object.ReferenceEquals(this.what, other.what)) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Container mismatch.");
                return false;
            } else {
                if (!this.common.isCompatible(other.common)) {
                    com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Common style mismatch.");
                    return false;
                } else {
                    return true;
                }
            }
        }

        internal abstract BlockSpec createChild(com.amazon.topaz.Internal.book.Container c, com.amazon.topaz.styles.Style baseStyle, bool popupMode, bool allowJustify, int screenHeight);
        public abstract int getBottomMargin();
        public abstract int getDisplay();
        public abstract int getLeft();
        public abstract int getRight();
        public abstract int getTopMargin();
        public abstract int getWidth();
        /// <summary>
        /// Defaults to false; subclasses decide when a line is added.
        /// </summary>
        public virtual bool shouldAddLine() {
            return false;
        }
    }
}
