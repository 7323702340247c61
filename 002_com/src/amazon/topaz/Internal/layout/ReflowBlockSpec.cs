/*
 * Works out and stores the horizontal extent, margins, indent, hang, alignment and display of a
 * reflowed block from its style and its parent spec. createChild reads each child container's
 * layout attribute and builds either another ReflowBlockSpec or a RelativeBlockSpec. isCompatible
 * reports whether another spec matches on every stored setting, logging the first mismatch it
 * finds. The two-int constructor makes a root spec that has only left and right edges.
 */
using System;

namespace com.amazon.topaz.Internal.layout
{
	using com.amazon.@system.drawing;
	using RectangleUtils = com.amazon.topaz.Internal.drawing.RectangleUtils;
	using Internal = com.amazon.foundation.util.Internal;
	using Container = com.amazon.topaz.Internal.book.Container;
	using Style = com.amazon.topaz.styles.Style;
	sealed class ReflowBlockSpec : BlockSpec
	{
		public readonly int alignment;
		private readonly int bottomMargin;
		private readonly int display;
		public readonly int hang;
		public readonly int indent;
		private readonly int left;
		public readonly ReflowStyles reflow;
		internal readonly RelativeStyles relative;
		private readonly int right;
		private readonly int topMargin;

		/// <summary>
		/// Integer codes used only inside createChild. Spill is turned into one of the other two
		/// before the switch.
		/// </summary>
		private class Layout
		{
			public const int L_REFLOW = 0;
			public const int L_RELATIVE = 1;
			public const int L_SPILL = 2;
		}


		/// <summary>
		/// Root spec: no container, default common styles, the given left and right edges, and zero
		/// for every other setting.
		/// </summary>
		internal ReflowBlockSpec(int ll, int rr) : base(null, new CommonStyles())
		{
			relative = new RelativeStyles();
			reflow = new ReflowStyles();
			display = 0;
			alignment = 0;
			indent = 0;
			hang = 0;
			left = ll;
			right = rr;
			topMargin = 0;
			bottomMargin = 0;
		}

		internal ReflowBlockSpec(Container what, Style rawStyle, ReflowBlockSpec parent, bool popupMode, bool allowJustify) : base(what, new CommonStyles(rawStyle, parent.common))
		{
			relative = new RelativeStyles(rawStyle, parent.relative, false);
			reflow = new ReflowStyles(what, rawStyle, parent.common, parent.reflow);

			// Margins are resolved against the parent's width. The left edge moves in by margin.x,
			// and the right edge moves in by X2 of the margin, its x plus width.
			Rectangle margin = common.getMargin(parent.getWidth());
			int ll = parent.getLeft() + margin.x;
			int rr = parent.getRight() - RectangleUtils.X2(margin);

			Rectangle bounds = what.GetBounds();
			// Applies when a block that keeps line breaks is narrower than the space and sits in a
			// parent that does not keep them. The block is placed within the spare width by its
			// horizontal alignment. setLeft keeps the margin's right edge, so only ll moves.
			if (reflow.preserveLineBreaks && bounds.width < (rr - ll) && !parent.reflow.preserveLineBreaks)
			{
				int alignX = common.computeHorizontalPosition(margin.x, (rr - ll) - bounds.width);
				RectangleUtils.setLeft(margin, alignX);
				ll = parent.getLeft() + margin.x;
			}

			int minWidth = what.GetMinWidth();
			// Widening goes right first, up to the parent's right edge, then left, down to the
			// parent's left edge. With a parent spanning 0..100, ll 80 and minWidth 40, rr becomes
			// 100 and then ll becomes 60.
			if (rr - ll < minWidth)
			{
				rr = System.Math.Min(parent.getRight(), ll + minWidth);
			}
			if (rr - ll < minWidth)
			{
				ll = System.Math.Max(parent.getLeft(), rr - minWidth);
			}

			// Indent and hang are given only the slack beyond the minimum width.
			this.indent = reflow.GetIndent((rr - ll) - minWidth);
			this.hang = reflow.GetHang((rr - ll) - minWidth);

			this.left = ll;
			this.right = rr;
			this.topMargin = margin.y;
			// bottomMargin is the margin's y plus its height, not its height alone.
			this.bottomMargin = RectangleUtils.Y2(margin);

			display = common.getDisplay(popupMode, false);
			alignment = reflow.GetAlignment(allowJustify);
		}

		internal override BlockSpec createChild(Container what, Style rawStyle, bool popupMode, bool allowJustify, int screenHeight)
		{
			int layout;
			if (rawStyle.hasAttribute(TopazStrings.STYLEATTRIB_LAYOUT, TopazStrings.STYLE_LAYOUT_REFLOW))
			{
				layout = Layout.L_REFLOW;
			}
			else if (rawStyle.hasAttribute(TopazStrings.STYLEATTRIB_LAYOUT, TopazStrings.STYLE_LAYOUT_RELATIVE))
			{
				layout = Layout.L_RELATIVE;
			}
			else if (rawStyle.hasAttribute(TopazStrings.STYLEATTRIB_LAYOUT, TopazStrings.STYLE_LAYOUT_SPILL))
			{
				layout = Layout.L_SPILL;
			}
			else
			{
				layout = Layout.L_REFLOW;
			}

			// Change spill to reflow or relative according to the size of the element
			if (layout == Layout.L_SPILL)
			{
				Rectangle bounds = what.GetBounds();

				// A spill element wider than this block is reflowed; one that fits is laid out
				// relatively.
				if (bounds.width > getWidth())
				{
					layout = Layout.L_REFLOW;
				}
				else
				{
					layout = Layout.L_RELATIVE;
				}
			}

			switch (layout)
			{
				case Layout.L_REFLOW:
					return new ReflowBlockSpec(what, rawStyle, this, popupMode, allowJustify);
				case Layout.L_RELATIVE:
					return new RelativeBlockSpec(what, rawStyle, this, popupMode, screenHeight);
				default: // should never reach here
					throw new Internal.IllegalStateException();
			}
		}

		public override int getBottomMargin()
		{
			return bottomMargin;
		}

		public override int getDisplay()
		{
			return display;
		}

		public override int getLeft()
		{
			return left;
		}

		public override int getRight()
		{
			return right;
		}

		public override int getTopMargin()
		{
			return topMargin;
		}

		public override int getWidth()
		{
			return right - left;
		}

		/// <summary>
		/// Checks run in a fixed order and stop at the first mismatch, which is logged at debug
		/// level. The base comparison runs only after every local field agrees.
		/// </summary>
		internal override bool isCompatible(BlockSpec blockSpec)
		{
			if (!(blockSpec is ReflowBlockSpec))
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Block type mismatch.");
				return false;
			}

			ReflowBlockSpec thatBlockSpec = (ReflowBlockSpec)blockSpec;
			if (!reflow.IsCompatible(thatBlockSpec.reflow))
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Reflow style mismatch.");
				return false;
			}
			if (alignment != thatBlockSpec.alignment)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Alignment mismatch.");
				return false;
			}
			if (!relative.isCompatible(thatBlockSpec.relative))
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Piggyback relative styles mismatch.");
				return false;
			}
			if (display != thatBlockSpec.display)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Display mismatch.");
				return false;
			}
			if (indent != thatBlockSpec.indent)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Indent mismatch.");
				return false;
			}
			if (hang != thatBlockSpec.hang)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Hang mismatch.");
				return false;
			}
			if (topMargin != thatBlockSpec.topMargin)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Top margin mismatch.");
				return false;
			}
			if (bottomMargin != thatBlockSpec.bottomMargin)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Bottom margin mismatch.");
				return false;
			}
			if (left != thatBlockSpec.left)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Left margin mismatch.");
				return false;
			}
			if (right != thatBlockSpec.right)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ BLOCK SPEC COMPATIBILITY: Right margin mismatch.");
				return false;
			}

			return base.isCompatible(thatBlockSpec);
		}
	}

}
