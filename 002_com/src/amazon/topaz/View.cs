using System;
using com.amazon.foundation.Internal;
using com.amazon.foundation.util;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.layout;
using ArrayList = com.amazon.foundation.util.Internal.ArrayList;

namespace com.amazon.topaz
{
	/// <summary>
	/// One screen of the laid-out book, starting at a location (the ID of the first thing on the
	/// screen), between a top and a bottom margin given in pixels. Lines are laid out on demand
	/// into a render segment, which starts at the beginning of the page the location's paragraph
	/// starts on when the view is reflow friendly, so a location always gets the same line
	/// breaks. The screen holds the line containing the location and the lines after it that fit
	/// wholly. Paging forward starts at the first line that did not fit; paging back lays out
	/// earlier pages until a screen of lines ends just above the current first line.
	/// </summary>
	public class View
	{
		private const int MAX_LINES_ABOVE = 100;

		private readonly RenderContext context;
		private int location;
		private int pageNum;
		private bool reflowFriendly;
		private readonly int sBottomMargin;
		private RenderSegment segment;
		private readonly int sTopMargin;

		/// <summary>
		/// A location of 0 (none) opens the book view at the first location of its page, page 1
		/// at the earliest.
		/// </summary>
		public View(RenderContext context, int topMargin, int bottomMargin, int pageNum, int location, bool reflowFriendly)
		{
			this.context = context;
			sTopMargin = topMargin;
			sBottomMargin = bottomMargin;
			if (location <= 0 && context.popupItems == null)
			{
				pageNum = Math.Max(1, pageNum);
				location = context.renderer.book.firstID(pageNum);
			}
			setLocation(pageNum, location, reflowFriendly);
		}

		/// <summary>
		/// The screen height in book units, without the margins.
		/// </summary>
		private int bScreenHeight()
		{
			return Math.Max(1, context.zoomFactor.screenToBook(context.session.height - sTopMargin - sBottomMargin));
		}

		public Location createLocation()
		{
			return new Location(pageNum, location);
		}

		/// <summary>
		/// A segment that begins earlier than the given one: for a popup, the one starting at its
		/// first item; in the book, one starting at the last page with content before the given
		/// page. Null when there is nothing earlier. The page the new segment starts at is passed
		/// back, so each call goes further back.
		/// </summary>
		private RenderSegment earlierSegment(RenderSegment s, ref int beforePage)
		{
			if (s.containsBeginning())
			{
				return null;
			}
			if (context.popupItems != null)
			{
				Container first = (Container)context.popupItems.get(0);
				RenderSegment fromFirst = new RenderSegment(context, first.pageNum(), first.firstID(), false);
				fromFirst.markAsBeginning();
				return fromFirst;
			}
			int page = beforePage - 1;
			while (page >= 1 && context.renderer.book.firstID(page) <= 0)
			{
				page--;
			}
			if (page < 1)
			{
				return null;
			}
			beforePage = page;
			return new RenderSegment(context, page, context.renderer.book.firstID(page), true);
		}

		/// <summary>
		/// The index of the first line after the top one that reaches below the screen, or -1 when
		/// none has been laid out.
		/// </summary>
		private int firstLineBelow(RenderSegment s, int top)
		{
			int bottom = s.getLine(top).getTopY() + bScreenHeight();
			for (int j = top + 1; j < s.numLines(); j++)
			{
				if (s.getLine(j).getBottomY() > bottom)
				{
					return j;
				}
			}
			return -1;
		}

		/// <summary>
		/// The lines of the screen in screen coordinates, or an empty list if cancelled.
		/// </summary>
		public List getLines(ICancelRequester cancelRequester)
		{
			List result = new ArrayList();
			if (!layoutScreen(cancelRequester))
			{
				return result;
			}
			RenderSegment s = getSegment();
			int top = topIndex(s, location);
			if (top < 0)
			{
				return result;
			}
			int bTop = s.getLine(top).getTopY();
			for (int i = top; i <= lastOnScreen(s, top); i++)
			{
				LayoutLine line = s.getLine(i);
				List elements = new ArrayList();
				Iterator it = line.getItems().iterator();
				while (it.hasNext())
				{
					LayoutItem item = (LayoutItem)it.next();
					if (item.pos != null)
					{
						elements.add(new LineElement(item.item.getID(), toScreen(item.pos, bTop), item.isOpenMultilineLink(), item.getCallbacks()));
					}
				}
				result.add(new Line(line.getStartID(), line.getEndID(), toScreen(line.getPos(), bTop), elements, line.isOpenMultilineLink(), new ArrayList(line.getCallbacks())));
			}
			return result;
		}

		public int getLocation()
		{
			return location;
		}

		public int getPageNum()
		{
			return pageNum;
		}

		private RenderSegment getSegment()
		{
			if (segment == null)
			{
				segment = new RenderSegment(context, pageNum, location, reflowFriendly);
			}
			return segment;
		}

		/// <summary>
		/// The whole laid-out part of the segment as one image, or null when nothing is laid out.
		/// </summary>
		public BufferedImageExtended getWholeBuffer()
		{
			layoutScreen(new SimpleCanceler());
			return getSegment().getWholeBuffer();
		}

		private int lastOnScreen(RenderSegment s, int top)
		{
			int below = firstLineBelow(s, top);
			return (below < 0 ? s.numLines() : below) - 1;
		}

		/// <summary>
		/// Lays out until the screen is full and the next screen's first line is known, or the
		/// content ends. Returns false if cancelled.
		/// </summary>
		private bool layoutScreen(ICancelRequester cancelRequester)
		{
			RenderSegment s = getSegment();
			return layoutUntil(s, delegate
			{
				int top = topIndex(s, location);
				return top >= 0 && firstLineBelow(s, top) >= 0;
			}, cancelRequester);
		}

		private static bool layoutUntil(RenderSegment s, Func<bool> done, ICancelRequester cancelRequester)
		{
			Until callback = new Until(done);
			while (!done() && !s.containsEnd())
			{
				if (!s.layout(cancelRequester, callback))
				{
					return false;
				}
			}
			return true;
		}

		public int nextLineLocation(ICancelRequester cancelRequester)
		{
			RenderSegment s = getSegment();
			if (!layoutUntil(s, delegate
			{
				int t = topIndex(s, location);
				return t >= 0 && t + 1 < s.numLines();
			}, cancelRequester))
			{
				return -1;
			}
			int top = topIndex(s, location);
			return top >= 0 && top + 1 < s.numLines() ? s.getLine(top + 1).getStartID() : -1;
		}

		/// <summary>
		/// The location of the next screen, or -1 at the end of the content or if cancelled.
		/// </summary>
		public int nextPageLocation(ICancelRequester cancelRequester)
		{
			if (!layoutScreen(cancelRequester))
			{
				return -1;
			}
			RenderSegment s = getSegment();
			int top = topIndex(s, location);
			int below = top < 0 ? -1 : firstLineBelow(s, top);
			return below < 0 ? -1 : s.getLine(below).getStartID();
		}

		/// <summary>
		/// Draws the screen into the segment's canvas ahead of render. Returns false if cancelled.
		/// </summary>
		public bool prerender(ICancelRequester cancelRequester)
		{
			if (!layoutScreen(cancelRequester))
			{
				return false;
			}
			RenderSegment s = getSegment();
			int top = topIndex(s, location);
			if (top < 0)
			{
				return true;
			}
			int bTop = s.getLine(top).getTopY();
			return s.preRender(bTop, screenContentHeight(s, top), cancelRequester);
		}

		/// <summary>
		/// Finds the line before the screen, or the start of the screen that ends just above this
		/// one, laying out earlier pages while there are too few lines above. Returns -1 at the
		/// beginning or if cancelled.
		/// </summary>
		private int prevLocation(ICancelRequester cancelRequester, bool wholeScreen)
		{
			if (!layoutScreen(cancelRequester))
			{
				return -1;
			}
			RenderSegment s = getSegment();
			int top = topIndex(s, location);
			if (top < 0)
			{
				return -1;
			}
			int topID = s.getLine(top).getStartID();
			int startPage = s.getLine(0).getStartPageNum();
			while (top == 0 || (wholeScreen && s.getLine(top - 1).getBottomY() - s.getLine(0).getTopY() <= bScreenHeight()))
			{
				RenderSegment earlier = earlierSegment(s, ref startPage);
				if (earlier == null)
				{
					break;
				}
				if (!layoutUntil(earlier, delegate { return topIndex(earlier, topID) >= 0; }, cancelRequester))
				{
					return -1;
				}
				int earlierTop = topIndex(earlier, topID);
				if (earlierTop < 0)
				{
					break;
				}
				s = earlier;
				top = earlierTop;
			}
			if (top <= 0)
			{
				return -1;
			}
			if (!wholeScreen)
			{
				return s.getLine(top - 1).getStartID();
			}
			int bottom = s.getLine(top - 1).getBottomY();
			int first = top - 1;
			while (first > 0 && bottom - s.getLine(first - 1).getTopY() <= bScreenHeight())
			{
				first--;
			}
			return s.getLine(first).getStartID();
		}

		public int prevLineLocation(ICancelRequester cancelRequester)
		{
			return prevLocation(cancelRequester, false);
		}

		public int prevPageLocation(ICancelRequester cancelRequester)
		{
			return prevLocation(cancelRequester, true);
		}

		/// <summary>
		/// Draws the screen's lines below the top margin and clears the rest of the screen to the
		/// graphics' background; with clearFirst the whole screen is cleared before drawing.
		/// Returns false if cancelled.
		/// </summary>
		public bool render(GraphicsExtended g, bool clearFirst, ICancelRequester cancelRequester)
		{
			if (!layoutScreen(cancelRequester))
			{
				return false;
			}
			int sWidth = context.session.width;
			int sHeight = context.session.height;
			if (clearFirst)
			{
				g.clearRect(0, 0, sWidth, sHeight);
			}
			int sDrawn = 0;
			RenderSegment s = getSegment();
			int top = topIndex(s, location);
			if (top >= 0)
			{
				int bTop = s.getLine(top).getTopY();
				int bHeight = screenContentHeight(s, top);
				s.render(bTop, bHeight, g, sTopMargin, cancelRequester);
				if (cancelRequester.cancelRequested())
				{
					return false;
				}
				sDrawn = context.zoomFactor.bookToScreen(bHeight);
				s.discardRenderDataOutside(top, lastOnScreen(s, top));
			}
			g.clearRect(0, 0, sWidth, sTopMargin);
			g.clearRect(0, sTopMargin + sDrawn, sWidth, sHeight - sTopMargin - sDrawn);
			return true;
		}

		/// <summary>
		/// The height of the lines that fit on the screen, from the top of the first; at most a
		/// screen, for a first line taller than the screen.
		/// </summary>
		private int screenContentHeight(RenderSegment s, int top)
		{
			int height = s.getLine(lastOnScreen(s, top)).getBottomY() - s.getLine(top).getTopY();
			return Math.Min(height, bScreenHeight());
		}

		/// <summary>
		/// Moves the view. A negative page means the page is looked up from the location. The laid
		/// out lines are kept when they already hold the location.
		/// </summary>
		public void setLocation(int pageNum, int location, bool reflowFriendly)
		{
			if (pageNum < 0)
			{
				pageNum = context.renderer.book.pageForID(location);
			}
			this.pageNum = pageNum;
			this.location = location;
			this.reflowFriendly = reflowFriendly;
			if (segment != null && !segment.containsLocation(location))
			{
				segment = null;
			}
			// Lines far above the screen are dropped, so reading on through a book does not keep
			// its whole layout; paging back lays them out again when needed.
			int top = segment == null ? -1 : topIndex(segment, location);
			if (top > MAX_LINES_ABOVE)
			{
				segment.discardLayoutDataOutside(top - MAX_LINES_ABOVE, -1);
			}
		}

		/// <summary>
		/// Book coordinates to screen pixels, with the screen's first line at the top margin.
		/// </summary>
		private Rectangle toScreen(Rectangle bRect, int bTop)
		{
			Rectangle r = context.zoomFactor.bookToScreen(new Rectangle(bRect.x, bRect.y - bTop, bRect.width, bRect.height));
			r.y += sTopMargin;
			return r;
		}

		/// <summary>
		/// The index of the line holding the location, or of the first line after it; -1 when no
		/// such line has been laid out.
		/// </summary>
		private static int topIndex(RenderSegment s, int location)
		{
			for (int i = 0; i < s.numLines(); i++)
			{
				if (s.getLine(i).getEndID() >= location)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// A place in the book: a page and a location on it.
		/// </summary>
		public sealed class Location
		{
			public readonly int location;
			public readonly int pageNum;

			public Location(int pageNum, int location)
			{
				this.pageNum = pageNum;
				this.location = location;
			}
		}

		/// <summary>
		/// Keeps layout going until the condition holds.
		/// </summary>
		private sealed class Until : RenderSegment.LayoutCallback
		{
			private readonly Func<bool> done;

			public Until(Func<bool> done)
			{
				this.done = done;
			}

			public bool shouldContinueLayout(LayoutLine lastLine)
			{
				return !done();
			}
		}
	}
}
