/*
 * Wraps an ActiveArea as a flow element that takes no vertical space: height, baseline and descent
 * are all zero. Only its style and book position are recorded, and it reports itself as an
 * active-area element.
 */
using com.selvano.common.parser.styles;

namespace com.selvano.common.library.reader
{
    internal class ActiveAreaElement : FlowElement
    {
        public ActiveArea activeArea;

        public ActiveAreaElement(ActiveArea activeArea, StyleDescriptor styleDescriptor, int bookPosition)
        {
            this.activeArea = activeArea;
            base.setStyleDescriptor(styleDescriptor);
            base.setHeight(0);
            base.setBaseLineHeight(0);
            base.setDescentHeight(0);
            base.setLastSubElementBookPosition(bookPosition);
        }

        public override bool isActiveAreaElement()
        {
            return true;
        }
    }
}
