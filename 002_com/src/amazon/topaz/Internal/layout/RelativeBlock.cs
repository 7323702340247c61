using com.amazon.foundation.util;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.styles;
using ArrayList = com.amazon.foundation.util.Internal.ArrayList;

namespace com.amazon.topaz.Internal.layout
{
	/// <summary>
	/// A block laid out as on the printed page: its drawables keep their places, scaled from the
	/// container's bounds into the rectangle its spec gives. The outermost relative block sits
	/// below what its reflowing parent has laid out so far; nested ones are placed inside it. All
	/// drawables of an outermost block and its nested blocks end up in one line of the outermost
	/// block, so the block moves and pages as a whole.
	/// </summary>
	internal sealed class RelativeBlock : Block
	{
		private int endY;
		private readonly ArrayList items = new ArrayList();
		/// <summary>
		/// The y of the outermost relative block's top; every spec rectangle counts from there.
		/// </summary>
		private int originY;
		public readonly RelativeBlockSpec spec;
		private int startY;
		private readonly int topMargin;

		public RelativeBlock(MatchRule styleRule, RelativeBlockSpec spec, Block parent, bool started)
			: base(styleRule, spec, parent)
		{
			this.spec = spec;
			if (parent is RelativeBlock)
			{
				originY = ((RelativeBlock)parent).originY;
				startY = originY + spec.getBoundingBox().y;
				topMargin = 0;
			}
			else
			{
				// Like a reflowing block, the top margin is used only at or after the start.
				topMargin = started ? spec.getTopMargin() : 0;
				startY = parent.getEndY() + topMargin;
				originY = startY;
			}
			endY = startY + spec.getHeight();
		}

		private RelativeBlock(RelativeBlock toCopy, MatchRule styleRule, Block parent)
			: base(toCopy, styleRule, parent)
		{
			spec = toCopy.spec;
			originY = toCopy.originY;
			startY = toCopy.startY;
			endY = toCopy.endY;
			topMargin = toCopy.topMargin;
		}

		/// <summary>
		/// Puts the pending drawables of this outermost block into one line of its own and returns
		/// it, or null when nothing was placed.
		/// </summary>
		internal LayoutLine commitLine(List callbacks)
		{
			if (items.isEmpty())
			{
				return null;
			}
			LayoutLine line = new LayoutLine(new ArrayList(items), getBoundingBox(), false, endY, topMargin, false, new ArrayList(callbacks));
			items.clear();
			addLine(line);
			return line;
		}

		internal override Block copyToNewTree(Block parent, MatchRule styleRule)
		{
			return new RelativeBlock(this, styleRule, parent);
		}

		public override Rectangle getBoundingBox()
		{
			return new Rectangle(spec.getLeft(), startY, spec.getWidth(), endY - startY);
		}

		public override int getEndY()
		{
			return endY;
		}

		public override int getStartY()
		{
			return startY;
		}

		protected internal override Block internalCreateChild(MatchRule styleRule, BlockSpec blockSpec, bool started)
		{
			return new RelativeBlock(styleRule, (RelativeBlockSpec)blockSpec, this, started);
		}

		/// <summary>
		/// Places a drawable of this block's container at its scaled position, in the pending line
		/// of the outermost block.
		/// </summary>
		internal void place(Drawable d, ArrayList callbacks)
		{
			Rectangle pos = spec.remap(d.getBounds());
			pos.y += originY;
			RelativeBlock top = this;
			while (top.parent is RelativeBlock)
			{
				top = (RelativeBlock)top.parent;
			}
			top.items.add(new LayoutItem(d, pos, pos.y + pos.height, false, false, callbacks));
		}

		public override void setEndY(int newEndY)
		{
			endY = newEndY;
		}

		public override void shiftCoordinates(int deltaY)
		{
			base.shiftCoordinates(deltaY);
			originY += deltaY;
			startY += deltaY;
			endY += deltaY;
			for (int i = 0; i < items.size(); i++)
			{
				((LayoutItem)items.get(i)).shiftCoordinates(deltaY);
			}
		}
	}
}
