using System;
using com.amazon.foundation.util.Internal;
using com.amazon.topaz.Internal.book;

namespace com.amazon.topaz.Internal.layout
{
	/// <summary>
	/// Lays out the content of relative blocks: nested containers become nested relative blocks
	/// and drawables keep their places (see RelativeBlock). When the outermost relative block
	/// ends, its drawables become one line and layout goes back to the reflow behaviour.
	/// </summary>
	internal sealed class RelativeLayoutBehavior : CreatingLayoutBehavior, LayoutBehavior
	{
		private const int DISPLAY_INLINE = 1;

		private const int DISPLAY_NONE = 3;

		private const int STATUS_OK = 0;

		private const int STATUS_SKIP = 1;

		private readonly BlockStyleManager blockStyleManager;

		private readonly CallbackStack callbackStack;

		private readonly LayoutEngine.Configuration configuration;

		private RelativeBlock curBlock;

		private readonly LayoutEngine engine;

		private ReflowLayoutBehavior reflowBehavior;

		public RelativeLayoutBehavior(LayoutEngine engine, LayoutEngine.Configuration configuration, CallbackStack callbackStack, BlockStyleManager blockStyleManager)
		{
			this.engine = engine;
			this.configuration = configuration;
			this.callbackStack = callbackStack;
			this.blockStyleManager = blockStyleManager;
		}

		/// <summary>
		/// A relative block is laid out whole, so layout never restarts inside one.
		/// </summary>
		public bool canReflowPos(Anchor pos)
		{
			return false;
		}

		/// <summary>
		/// A printed-page layout does not flow on into a continuation, so the chain is skipped.
		/// </summary>
		public int cascadeToContainer(Container root, Container stem)
		{
			return STATUS_SKIP;
		}

		/// <summary>
		/// A nested block hands back to its parent. When the outermost block ends, its line is
		/// made and reported; a block that is not floated also pushes its reflowing parent down
		/// below it, while text flows beside a floated one. Layout then returns to the reflow
		/// behaviour.
		/// </summary>
		public void endChildBlock(Block b)
		{
			RelativeBlock block = (RelativeBlock)b;
			if (block.parent is RelativeBlock)
			{
				curBlock = (RelativeBlock)block.parent;
				return;
			}
			LayoutLine line = block.commitLine(callbackStack.getAllActiveCallbacks());
			curBlock = null;
			if (block.spec.shouldAddLine())
			{
				Block parent = block.parent;
				parent.setEndY(Math.Max(parent.getEndY(), block.getEndY() + block.getSpec().getBottomMargin()));
			}
			if (line != null)
			{
				configuration.invokeListenerHandleLineAdded(line);
			}
			engine.setLayoutBehavior(reflowBehavior);
			reflowBehavior.endChildBlock(block);
		}

		public int endContainer(Container c)
		{
			if (curBlock != null && (object)curBlock.spec.what == (object)c)
			{
				callbackStack.endBlock(curBlock);
				endChildBlock(curBlock);
			}
			return STATUS_OK;
		}

		public bool isEmpty()
		{
			return curBlock == null;
		}

		/// <summary>
		/// Link markers open and close callbacks, line breaks mean nothing here, and every other
		/// drawable at or after the start ID is placed. A hidden block places nothing.
		/// </summary>
		public int layoutDrawable(Container parent, Drawable d)
		{
			if (curBlock.getSpec().getDisplay() == DISPLAY_NONE)
			{
				return STATUS_OK;
			}
			if (d is Link)
			{
				Link l = (Link)d;
				if (l.close())
				{
					callbackStack.endCallback();
				}
				else
				{
					callbackStack.startCallback(l.getCallback());
				}
				return STATUS_OK;
			}
			if (d is LineBreak || (!configuration.isStarted() && d.getID() < configuration.startID))
			{
				return STATUS_OK;
			}
			configuration.setStarted(true);
			curBlock.place(d, new ArrayList(callbackStack.getAllActiveCallbacks()));
			return STATUS_OK;
		}

		public void setCurBlock(RelativeBlock block)
		{
			curBlock = block;
		}

		public void setReflowBehavior(ReflowLayoutBehavior reflowBehavior)
		{
			if (reflowBehavior == null)
			{
				throw new NullReferenceException();
			}
			// The reflow behaviour may be set only once.
			if (this.reflowBehavior != null)
			{
				throw new IllegalStateException();
			}
			this.reflowBehavior = reflowBehavior;
		}

		public void startBlock(Block b)
		{
			curBlock = (RelativeBlock)b;
		}

		/// <summary>
		/// A nested container gets a nested relative block unless it is inline, in which case its
		/// drawables stay in the current block.
		/// </summary>
		public int startContainer(Container what)
		{
			bool started = configuration.isStarted() || what.firstID() >= configuration.startID;
			Block child = curBlock.createChild(what, blockStyleManager, configuration.popupMode, configuration.session.allowJustify, started, configuration.screenHeight);
			if (child.getSpec().getDisplay() != DISPLAY_INLINE)
			{
				callbackStack.startBlock(child);
				curBlock = (RelativeBlock)child;
			}
			return STATUS_OK;
		}
	}
}
