/*
 * A text element that reports itself as a hyphen through isHyphenElement and prints as an empty
 * string, while the base keeps its text, style and book position.
 */
using System;
using com.selvano.common.parser;
using com.selvano.common.parser.styles;

namespace com.selvano.common.library.reader
{
    internal class HyphenElement : TextElement
    {
        public HyphenElement(StrDescriptor text, StyleDescriptor styleDescriptor, int bookPosition)
            : base(text, styleDescriptor, bookPosition)
        {
        }

        public override bool isHyphenElement()
        {
            return true;
        }

        public override String ToString()
        {
            return String.Empty;
        }
    }
}
