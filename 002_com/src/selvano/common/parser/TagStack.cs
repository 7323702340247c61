using System;
using com.amazon.winphone.util;

namespace com.selvano.common.parser
{
	/// <summary>
	/// A stack of parsed markup tag codes, held as shorts, with the top being the most recently
	/// pushed tag. The methods here read it either from the top or from the bottom.
	/// </summary>
	public class TagStack : Stack<short>
	{
        /// <summary>
        /// Returns the Tag String which lies at the top of the Stack
        /// </summary>
        /// <returns>Tag string</returns>
        public short peekTag()
        {
            return base.peek();
        }

        /// <summary>
        /// Returns the Tag which is positioned after the pos parameter. Pos = 0 is same as calling peekTag
        /// </summary>
        /// <param name="pos">Tag offset</param>
        /// <returns>Tag</returns>
        public short peekTagAt(int pos)
        {
            // Counts down from the top: with three tags and pos 1 this reads index 1, the one just
            // under the top. A pos of Count or more gives a negative index.
            return this[base.Count - 1 - pos];
        }

        /// <summary>
        /// Pops a Tag from the stack, this function is same as pop(), provided to keep the syntax
        /// similar to the other stacks
        /// </summary>
        /// <returns>Tag string</returns>
        public short popTag()
        {
            return pop();
        }

        /// <summary>
        /// Returns the XML TAG which lies at index from bottom
        /// </summary>
        /// <param name="index">index from bottom of the stack</param>
        /// <returns>Tag String</returns>
        public short tagElementAt(int index)
        {
            // Counts up from the bottom, so index 0 is the first tag pushed and Count - 1 is the
            // same tag peekTag returns.
            return (short)this[index];
        }

	}
}
