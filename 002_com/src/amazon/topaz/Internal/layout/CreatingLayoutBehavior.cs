/*
 * Extends layout behavior with block start and child-block end hooks.
 */
using com.amazon.topaz.Internal.book;

namespace com.amazon.topaz.Internal.layout
{
	interface CreatingLayoutBehavior : LayoutBehavior
	{
		void endChildBlock(Block b);
		
		void startBlock(Block b);
	}
}
