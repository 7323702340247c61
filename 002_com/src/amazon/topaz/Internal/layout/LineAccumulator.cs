/*
 * Builds one line of laid-out items at a time for the current reflow block. startLine fixes the
 * line's left and right limits and its starting baseline, and add places drawables until one no
 * longer fits. commitLine applies alignment and final item positions, then wraps the items into a
 * LayoutLine that it adds to the block and reports to the configuration's listener. Hidden
 * drawables ride along without width, and callbacks from startCallback or endCallback attach to
 * items or to the committed line.
 */
using System;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.drawing;
using com.amazon.foundation.util.Internal;
using com.amazon.foundation.util;
using com.amazon.system.drawing;

namespace com.amazon.topaz.Internal.layout {

	internal sealed class LineAccumulator {
		/// <summary>
		/// Keeps draw items in insertion order and counts the visible ones, those with a size, so
		/// checks can ignore hidden items.
		/// </summary>
		private class DrawItemsList {
			private readonly ArrayList drawItems = new ArrayList();
			private int _numVisibleDrawItems = 0;

			public void add(DrawItem item) {
				drawItems.add(item);
				if (item.sz != null)
					_numVisibleDrawItems++;
			}

			public void clear() {
				drawItems.clear();
				_numVisibleDrawItems = 0;
			}

			public DrawItem getFirst() {
				if (drawItems.isEmpty())
					throw new NoSuchElementException();
				return (DrawItem) drawItems.get(0);
			}

			public DrawItem getLast() {
				if (drawItems.isEmpty())
					throw new NoSuchElementException();
				return (DrawItem) drawItems.get(drawItems.size() - 1);
			}

			public DrawItem getLastVisibleDrawItem() {
				for (int i = drawItems.size() - 1; i >= 0; --i) {
					DrawItem di = (DrawItem) drawItems.get(i);
					if (di.sz != null)
						return di;
				}
				throw new NoSuchElementException();
			}

			public bool hasAnyDrawItems() {
				return !drawItems.isEmpty();
			}

			public bool hasVisibleDrawItems() {
				return _numVisibleDrawItems > 0;
			}

			public Iterator iterator() {
				return drawItems.iterator();
			}

			public int numVisibleDrawItems() {
				return _numVisibleDrawItems;
			}
		}

		private readonly CallbackStack callbackStack_;

		// Arraylist of Callback
		private readonly ArrayList cbTerminal_;

		// local copies of per-line data.
		private readonly LayoutEngine.Configuration configuration_;

		private ReflowBlock curBlock_;
		private int curBlockOrigBoundsLeft_;

		private readonly DrawItemsList curDrawItems_;
		private int curLeft_;
		private int curLineBaseline_;
		private bool curLineBaselineConstrained_;
		private int curLineHeight_;
		private int curLineOrigTop_;
		private int curPad_;
		private int curRight_;
		private int curWidth_;
		private int lastR_;
		private readonly int lineSpace_;
		private readonly Block rootBlock_;
		private int startPad_;

		public LineAccumulator(LayoutEngine.Configuration configuration,
		    ReflowBlock rootBlock, CallbackStack callbackStack) {
			configuration_ = configuration;
			lineSpace_ = 1;

			curDrawItems_ = new DrawItemsList();
			curLeft_ = 0;
			curRight_ = 0;
			curWidth_ = 0;
			curPad_ = 0;
			curLineBaseline_ = 0;
			curLineBaselineConstrained_ = false;
			curLineHeight_ = 0;
			// Starting at int.MaxValue makes the first accumulated item's top the minimum.
			curLineOrigTop_ = int.MaxValue;

			lastR_ = 0;
			startPad_ = 0;

			cbTerminal_ = new ArrayList();

			callbackStack_ = callbackStack;

			rootBlock_ = rootBlock;
			curBlock_ = rootBlock;
		}

		private void accumulate(Drawable item, Rectangle bounds) {

			curLineOrigTop_ = Math.Min(curLineOrigTop_, bounds.y);

			int tmpHeight = item.getBounds().height;
			int tmpBaseline = item.getBaseline();

			// An item with a smaller baseline than the line's counts as taller by the difference:
			// height 12 with baseline 8 on a line baseline of 10 counts as 14.
			if (tmpBaseline < curLineBaseline_) {
				tmpHeight += (curLineBaseline_ - tmpBaseline);
			} else if ((!curLineBaselineConstrained_) || (tmpHeight > curMinExpansionHeight())) {
				curLineBaseline_ = tmpBaseline;
			}

			curLineHeight_ = Math.Max(curLineHeight_, tmpHeight);

			// The item's x is the current end of the line's content, counting padding already
			// folded into the width; pooled padding is added in commitLine.
			curDrawItems_.add(new DrawItem(item, bounds, curLeft_ + curWidth_));
			curWidth_ += bounds.width;
		}

		public void add(int width) {
			curWidth_ += width;
		}

		public bool add(Drawable item, bool calculatePad, int pad) {
			ReflowBlock curBlock = curBlock_;

			Rectangle bounds = new Rectangle(item.getBounds());

			if (calculatePad) {
				if (curBlock.spec.reflow.preserveWhitespace) {
					// Preserved whitespace keeps the source gap between this item's left edge and
					// the previous right edge. Otherwise the block's tracking goes between visible
					// items, with nothing before the first.
					pad = bounds.x - lastR_;
				} else {
					pad = (curDrawItems_.hasVisibleDrawItems() ? curBlock.spec.reflow.Tracking() : 0);
				}
			}

			// This is updated before the fit test, so a rejected item still moves the reference
			// edge for the next gap.
			lastR_ = RectangleUtils.X2(bounds);

			// An item wider than the whole line is scaled by line width over its width, so a
			// 400-wide item on a 300-wide line becomes 300 wide.
			if (bounds.width > (curRight_ - curLeft_)) {
				bounds = RectangleUtils.divide(RectangleUtils.multiply(bounds, curRight_ - curLeft_), bounds.width);
			}

			// On false, no width, padding or item is added.
			if (curWidth_ + bounds.width + pad > curRight_ - curLeft_ - curPad_) {
				return false;
			}

			// Preserved padding becomes fixed width; other padding is pooled in curPad_, which
			// commitLine adds back to item positions.
			if (curBlock.spec.reflow.preserveWhitespace) {
				curWidth_ += pad;
			} else {
				curPad_ += pad;
			}

			accumulate(item, bounds);

			return true;
		}

		public void addHiddenDrawable(Drawable d) {
			curDrawItems_.add(new DrawItem(d, null, curLeft_ + curWidth_));
		}

		/// <summary>
		/// Commits and restarts the line only in blocks that preserve line breaks. Elsewhere a
		/// break only resets the whitespace reference edge, and only when whitespace is preserved.
		/// </summary>
		public void addLineBreak(bool started) {
			ReflowBlock curBlock = curBlock_;
			if (curBlock.spec.reflow.preserveLineBreaks) {
				commitLine(true);
				startLine(started);
			}

			if (curBlock.spec.reflow.preserveWhitespace) {
				lastR_ = curBlockOrigBoundsLeft_;
			}

		}

		public void addUnderline() {
			if (configuration_.session.underlineLinks && curDrawItems_.hasVisibleDrawItems()) {
				curDrawItems_.getLastVisibleDrawItem().underline = true;
			}
		}

		private void clearDrawItems() {
			curDrawItems_.clear();
		}

		public void commitLine(bool hardBreak) {
			ReflowBlock curBlock = curBlock_;
			// With no visible items, or with block display 3, nothing is committed and the items
			// stay as they are.
			if (curDrawItems_.hasVisibleDrawItems() && curBlock.spec.getDisplay() != 3) {

				int curAlignment = curBlock.spec.alignment;
				// Alignment 3 falls back to 0 on a hard break or with preserved whitespace, so
				// those lines are not stretched.
				if (hardBreak && (curAlignment == 3)) {
					curAlignment = 0;
				}
				if (curBlock.spec.reflow.preserveWhitespace && (curAlignment == 3)) {
					curAlignment = 0;
				}

				int curWidthWithPadding = curLeft_ + curWidth_ + curPad_;

				int x0 = 0;
				switch (curAlignment) {
					case 1:
						x0 = curRight_ - curWidthWithPadding;
						break;
					case 2:
						x0 = (curRight_ - curWidthWithPadding) / 2;
						break;
					case 3:
						// Alignment 3 sets the pool to all remaining width, which stretches the
						// items to the right edge.
						curPad_ = curRight_ - (curLeft_ + curWidth_);
						break;
				}

				// The pool is spread over the visible items after the first startPad_, and the
				// divisor never drops below 1: with 4 visible items, startPad_ 0 and a pool of 30,
				// the offsets are 0, 10, 20 and 30.
				int hackCount = curDrawItems_.numVisibleDrawItems() - 1;
				hackCount -= startPad_;
				if (hackCount < 1) {
					hackCount = 1;
				}

				int k = 0;
				for (Iterator i = curDrawItems_.iterator(); i.hasNext();) {
					DrawItem di = (DrawItem) i.next();
					if (di.sz != null) {
						di.xpos += x0;
						if (k >= startPad_) {
							di.xpos += (curPad_ * (k - startPad_) / hackCount);
						}
						k++;
					}
				}

				int curLineBottom = curBlock.getEndY();
				int curLineY = curLineBottom + curLineBaseline_;
				int maxTop = curLineOrigTop_;

				// A pending topAdjust pushes the line down by how far the line's highest original
				// top lies below it, and it is then cleared so that only this line uses it.
				if (curBlock.topAdjust != 0 && maxTop > curBlock.topAdjust) {
					curLineY += maxTop - curBlock.topAdjust;
				}

				curBlock.topAdjust = 0;

				if (lineSpace_ > 1) {
					int snapped = ((curLineY + (lineSpace_ / 2)) / lineSpace_) * lineSpace_;
					if (curLineBottom + snapped - curLineY < 0) {
						snapped += lineSpace_;
					}
					curLineY = snapped;
				}

				ArrayList l = new ArrayList();

				bool multiLineLink = curBlock.spec.reflow.isMultiLineLink;

				int extBoundsY1 = curLineY;
				int extBoundsY2 = curLineY;

				for (Iterator i = curDrawItems_.iterator(); i.hasNext();) {
					DrawItem di = (DrawItem) i.next();
					Drawable d = di.item;
					bool underline = false;
					// Per-item underlines are dropped in multi-line link blocks; the line-level
					// underline flag covers them.
					if (!curBlock.spec.reflow.isMultiLineLink && di.underline) {
						underline = true;
					}

					LayoutItem li;
					if (di.sz != null) {
						Rectangle drawableBounds = new Rectangle {
							x = di.xpos,
							y = curLineY - d.getBaseline(),
							width = di.sz.width,
							height = di.sz.height
						};

						li = new LayoutItem(d, drawableBounds, curLineY, underline, multiLineLink, di.callbacks);

						// track the extents of the resulting line

						extBoundsY1 = Math.Min(extBoundsY1, drawableBounds.y);
						extBoundsY2 = Math.Max(extBoundsY2, RectangleUtils.Y2(drawableBounds));

					} else {
						li = new LayoutItem(d, null, curLineY, underline, multiLineLink, di.callbacks);
					}
					l.add(li);
				}

				ArrayList cbTerminal = cbTerminal_;
				// Terminal callbacks close the link on every item and on the root block. The line
				// is marked as continuing a multi-line link only when no terminal callback
				// arrived.
				if (curBlock.spec.reflow.isMultiLineLink && !cbTerminal.isEmpty()) {
					for (Iterator i = l.iterator(); i.hasNext();) {
						((LayoutItem) i.next()).closeLink(cbTerminal);
					}
					rootBlock_.closeLink(cbTerminal);
				}
				multiLineLink = curBlock.spec.reflow.isMultiLineLink && cbTerminal.isEmpty();

				int topMargin = 0;
				// Only a block's first line carries its top margin.
				if (curBlock.lines().isEmpty()) {
					topMargin = curBlock.getSpec().getTopMargin();
				}

				// The line's callbacks are the terminal ones followed by every active one on the
				// shared stack.
				ArrayList l2 = new ArrayList(cbTerminal);
				l2.addAll(callbackStack_.getAllActiveCallbacks());

				LayoutLine line = new LayoutLine(l,
				    new Rectangle(curLeft_, extBoundsY1, curRight_ - curLeft_, extBoundsY2 - extBoundsY1),
				    configuration_.session.underlineLinks && curBlock.spec.reflow.isMultiLineLink,
				    curLineY, topMargin, multiLineLink, l2);

				curBlock.addLine(line);
				curBlock.passedFirstLine = true;
				clearDrawItems();
				configuration_.invokeListenerHandleLineAdded(line);
			}

		}

		public bool containsPos(Anchor pos) {
			int posId = pos.id;
			// An id of 0 never matches; otherwise the id must fall between the first and last item
			// ids, hidden items included.
			if (isEmpty() || posId == 0) {
				return false;
			}
			return firstID() <= posId && posId <= lastID();
		}


		private int curMinExpansionHeight() {
			ReflowBlock curBlock = curBlock_;
			// Example: blSpace 20 and blExpand 50 give 20 * 150 / 100 = 30.
			return curBlock.spec.reflow.blSpace * (100 + curBlock.spec.reflow.blExpand) / 100;
		}

		public void endCallback(Callback cb) {
			// adding it here assures last line gets marked for callback.
			cbTerminal_.add(cb);
		}

		public int firstID() {
			return curDrawItems_.getFirst().item.getID();
		}

		public int firstPageNum() {
			return curDrawItems_.getFirst().item.getPageNum();
		}

		public bool fits(Rectangle bounds) {
			// note: the next line attempts to compensate for the word
			// pad, which usually is not included in the bounds we're
			// given
			int padding = curDrawItems_.hasVisibleDrawItems() ? bounds.height / 3 : 0;
			return (bounds.width + padding < getAvailWidth());
		}

		private int getAvailWidth() {
			return (curRight_ - curLeft_ - curWidth_ - curPad_);
		}

		/// <summary>
		/// Each increment keeps one more leading visible item out of the justification spread.
		/// </summary>
		public void hackIncrementStartPad() {
			startPad_++;
		}

		public bool isEmpty() {
			return !curDrawItems_.hasAnyDrawItems();
		}

		public int lastID() {
			return curDrawItems_.getLast().item.getID();
		}

		public int lastPageNum() {
			return curDrawItems_.getLast().item.getPageNum();
		}

		public void setCurBlock(ReflowBlock block) {
			curBlock_ = block;
		}

		public void setCurBlockOrigBoundsLeft(int x) {
			curBlockOrigBoundsLeft_ = x;
		}

		public void startCallback(Callback cb) {
			if (curDrawItems_.hasVisibleDrawItems()) {
				curDrawItems_.getLastVisibleDrawItem().callbacks.add(cb);
			}
		}

		public void startLine(bool started) {
			ReflowBlock curBlock = curBlock_;
			if (curBlock.spec.getDisplay() != 3) {
				// The line spans the block's width narrowed by any floats. A started line adds the
				// indent on the block's first line and the hang on later ones.
				int curLeft = Math.Max(curBlock.spec.getLeft(), curBlock.LeftFloatWidth());
				int curRight = Math.Min(curBlock.spec.getRight(), curBlock.RightFloatWidth());

				if (started) {
					curLeft += (curBlock.passedFirstLine ? curBlock.spec.hang : curBlock.spec.indent);
				}

				curLeft_ = curLeft;
				curRight_ = curRight;
				curPad_ = 0;
				curWidth_ = 0;

				startPad_ = 0;

				lastR_ = curBlockOrigBoundsLeft_;

				curLineOrigTop_ = int.MaxValue;
				curLineHeight_ = 0;

				// After a previous line, the baseline is constrained to keep the block's line
				// spacing: lastBaseline 100, blSpace 20 and endY 110 give 10, and the result never
				// goes below 0.
				if (curBlock.lastBaseline != 0) {
					curLineBaseline_ = Math.Max(0, curBlock.lastBaseline + curBlock.spec.reflow.blSpace
					    - curBlock.getEndY());
					curLineBaselineConstrained_ = true;
				} else {
					curLineBaseline_ = 0;
					curLineBaselineConstrained_ = false;
				}

				// Clears the items and terminal callbacks left from the previous line, whether it
				// was committed or not.
				curDrawItems_.clear();
				cbTerminal_.clear();
			}
		}
	}
}
