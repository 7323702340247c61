using com.amazon.winphone.util;

namespace com.selvano.common.parser.styles
{
    /// <summary>
    /// Represents a stack of styles.
    /// </summary>
    public class StyleStack : Stack<StyleDescriptor>
    {
        /// <summary>
        /// pos 0 is the top. peekAt(1) gives the element just below it. Out of range pos throws
        /// from the list indexer.
        /// </summary>
        public StyleDescriptor peekAt(int pos)
        {
            return this[Count - 1 - pos];
        }
    }
}
