using com.amazon.topaz.Internal.book;

namespace com.amazon.topaz.Internal.layout
{
	/// <summary>
	/// Joins another, later layout onto this one instead of laying its content out again. The
	/// other layout must use the same coordinates and start where this one stopped. As the book
	/// traversal reaches each drawable, the other layout's lines that end at or before it are
	/// moved into this layout's tree (its blocks are copied around them) and reported to the
	/// listener. After its last line, layout switches back to creating lines, in the block the
	/// copy reached.
	/// </summary>
	internal sealed class AppendingLayoutBehavior : LayoutBehavior
	{
		private const int STATUS_OK = 0;

		private const int STATUS_STOP = 2;

		private readonly CallbackStack callbackStack;

		private readonly LayoutEngine.Configuration configuration;

		private Block curBlock;

		private int currentID;

		private readonly LayoutEngine engine;

		private bool finished;

		private readonly CopyHandler handler;

		private LayoutLine lastLine;

		private Block otherLayout;

		private bool stopRequested;

		private LayoutTraverser traverser;

		public AppendingLayoutBehavior(LayoutEngine engine, LayoutEngine.Configuration configuration, CallbackStack callbackStack, BlockStyleManager blockStyleManager)
		{
			this.engine = engine;
			this.configuration = configuration;
			this.callbackStack = callbackStack;
			handler = new CopyHandler(this);
		}

		/// <summary>
		/// Moves over the other layout's lines that end at or before the given ID. Returns false
		/// when the listener asked to stop.
		/// </summary>
		private bool advance(int id)
		{
			currentID = id;
			if (!finished)
			{
				traverser.traverse(handler);
			}
			if (stopRequested)
			{
				stopRequested = false;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only the part of the other layout not yet moved over can still be reached.
		/// </summary>
		public bool canReflowPos(Anchor pos)
		{
			return otherLayout != null && !finished && otherLayout.containsPos(pos);
		}

		public int cascadeToContainer(Container root, Container stem)
		{
			if (finished)
			{
				return switchBack().cascadeToContainer(root, stem);
			}
			return STATUS_OK;
		}

		public int endContainer(Container c)
		{
			if (finished)
			{
				return switchBack().endContainer(c);
			}
			return STATUS_OK;
		}

		public int layoutDrawable(Container parent, Drawable d)
		{
			if (finished)
			{
				return switchBack().layoutDrawable(parent, d);
			}
			return advance(d.getID()) ? STATUS_OK : STATUS_STOP;
		}

		/// <summary>
		/// Returns false, and appends nothing, when the other layout has no lines.
		/// </summary>
		public bool setLayoutToAppend(Block otherLayout)
		{
			LastLineFinder finder = new LastLineFinder();
			new LayoutTraverser(otherLayout).traverse(finder);
			if (finder.last == null)
			{
				return false;
			}
			this.otherLayout = otherLayout;
			lastLine = finder.last;
			traverser = new LayoutTraverser(otherLayout);
			curBlock = engine.getRootBlock();
			finished = false;
			stopRequested = false;
			return true;
		}

		public int startContainer(Container c)
		{
			if (finished)
			{
				return switchBack().startContainer(c);
			}
			return STATUS_OK;
		}

		private LayoutBehavior switchBack()
		{
			Block block = curBlock;
			otherLayout = null;
			traverser = null;
			lastLine = null;
			curBlock = null;
			finished = false;
			engine.switchToCreatingBehavior(block);
			return engine.curLayoutBehavior_;
		}

		/// <summary>
		/// Copies each block of the other layout as it is entered, and moves its lines over while
		/// they end at or before the current ID. Blocks still open after the last line stay open.
		/// </summary>
		private sealed class CopyHandler : LayoutTraverser.TraversalHandler
		{
			private readonly AppendingLayoutBehavior outer;

			public CopyHandler(AppendingLayoutBehavior outer)
			{
				this.outer = outer;
			}

			public int endBlock(Block b)
			{
				if (outer.stopRequested || outer.finished)
				{
					return LayoutTraverser.TraversalHandlerConstants.RESULT_STOP;
				}
				outer.callbackStack.endBlock(outer.curBlock);
				outer.curBlock = outer.curBlock.parent;
				return LayoutTraverser.TraversalHandlerConstants.RESULT_CONTINUE;
			}

			public int startBlock(Block b)
			{
				if (outer.stopRequested)
				{
					return LayoutTraverser.TraversalHandlerConstants.RESULT_STOP;
				}
				outer.curBlock = outer.curBlock.createChild(b.styleRule, b);
				outer.callbackStack.startBlock(outer.curBlock);
				return LayoutTraverser.TraversalHandlerConstants.RESULT_CONTINUE;
			}

			public int visitLine(Block parent, LayoutLine line)
			{
				if (outer.stopRequested || line.getEndID() > outer.currentID)
				{
					return LayoutTraverser.TraversalHandlerConstants.RESULT_STOP;
				}
				outer.curBlock.addLine(line);
				if (line == outer.lastLine)
				{
					outer.finished = true;
				}
				if (!outer.configuration.invokeListenerHandleLineAdded(line))
				{
					outer.stopRequested = true;
				}
				return LayoutTraverser.TraversalHandlerConstants.RESULT_CONTINUE;
			}
		}

		private sealed class LastLineFinder : LayoutTraverser.TraversalHandler
		{
			public LayoutLine last;

			public int endBlock(Block b)
			{
				return LayoutTraverser.TraversalHandlerConstants.RESULT_CONTINUE;
			}

			public int startBlock(Block b)
			{
				return LayoutTraverser.TraversalHandlerConstants.RESULT_CONTINUE;
			}

			public int visitLine(Block parent, LayoutLine line)
			{
				last = line;
				return LayoutTraverser.TraversalHandlerConstants.RESULT_CONTINUE;
			}
		}
	}
}
