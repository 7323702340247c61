/*
 * Declares layout hooks: starting and ending a container, cascading from a root to a stem
 * container, and laying a drawable into a parent, each returning an int, plus a bool reflow check
 * for an anchor.
 */
using com.amazon.topaz.Internal.book;

namespace com.amazon.topaz.Internal.layout
{
	interface LayoutBehavior
	{
		bool canReflowPos(Anchor pos);
		
		int cascadeToContainer(Container root, Container stem);
		
		int endContainer(Container c);
		
		int layoutDrawable(Container parent, Drawable d);
		
		int startContainer(Container c);
    }
}
