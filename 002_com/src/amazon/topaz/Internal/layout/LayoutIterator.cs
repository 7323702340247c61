using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.topaz.Internal.layout
{
	/// <summary>
	/// Walks the blocks below a block, parents before their children, going at most maxDepth
	/// levels down: a depth of 1 gives the direct children only.
	/// </summary>
	internal sealed class LayoutIterator : Iterator
	{
		private readonly int maxDepth;
		private readonly com.amazon.winphone.util.Stack<Iterator> levels = new com.amazon.winphone.util.Stack<Iterator>();

		public LayoutIterator(ReflowBlock block, int maxDepth)
		{
			this.maxDepth = maxDepth;
			if (maxDepth > 0)
			{
				levels.push(block.children().iterator());
			}
		}

		public bool hasNext()
		{
			while (levels.size() > 0 && !levels.peek().hasNext())
			{
				levels.pop();
			}
			return levels.size() > 0;
		}

		public object next()
		{
			if (!hasNext())
			{
				throw new NoSuchElementException();
			}
			Block b = (Block)levels.peek().next();
			if (levels.size() < maxDepth)
			{
				levels.push(b.children().iterator());
			}
			return b;
		}

		public void remove()
		{
			throw new UnsupportedOperationException();
		}
	}
}
