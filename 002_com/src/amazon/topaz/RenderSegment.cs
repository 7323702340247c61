/*
 * Manages one contiguous stretch of the book for display. A LayoutEngine lays out lines on demand,
 * listener objects collect them into an ordered list, and a RollingCanvas is filled lazily with
 * the book-coordinate y range that rendering asks for. bRenderedTopY and bRenderedHeight record
 * which range the canvas holds; preRender extends it upward and downward while the render
 * discarder trims it. Lines must be laid out before they can be found, rendered or discarded, and
 * append lets one segment take in another segment's laid-out lines and canvas.
 */
using System;
using com.amazon.foundation.Internal;
using com.amazon.kcp.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.drawing;
using com.amazon.topaz.Internal.layout;
using com.amazon.topaz.Internal.performance;
using com.selvano.common.log;

namespace com.amazon.topaz
{
	internal class RenderSegment
	{
		/// <summary>
		/// _containsBeginning is set only by markAsBeginning. _containsEnd is set when a layout
		/// pass exhausts the items and makes later layout calls return at once.
		/// </summary>
		private bool _containsBeginning;
		private bool _containsEnd;
		/// <summary>
		/// Book-coordinate y range already drawn into the canvas, from bRenderedTopY down
		/// bRenderedHeight units; a height of 0 means nothing is recorded as drawn.
		/// </summary>
		private int bRenderedHeight;
		private int bRenderedTopY;

		// The canvas holds rendered data for the book in BOOK coordinates.
		private RollingCanvas canvas;

		private RenderContext context;

		/// <summary>
		/// First container ID of the items, or -1 when there are none; used only as the ID for the
		/// layout timer.
		/// </summary>
		private int debugFirstID;

		// The layout engine holds layout data for the book in BOOK coordinates.
		private LayoutEngine engine;

		/// <summary>
		/// layoutDataDiscarder trims layout blocks and the line list, while renderDataDiscarder
		/// trims the canvas and rendered range; discardDataOutside passes either one the same
		/// bounds.
		/// </summary>
		private Discarder layoutDataDiscarder;
		// The ordered list of lines laid out so far.
		private com.amazon.foundation.util.List lines;

		private bool reflowFriendly;

		private Discarder renderDataDiscarder;

		public RenderSegment(RenderContext context, int startPage, int startID, bool reflowFriendly)
		{
			this.context = context;

			// Cannot create these in field initialization context because they need reference to outer object.
			this.renderDataDiscarder = new DiscarderCallbackImpl(
				(EventProviderCallback<LayoutLine, int, LayoutLine, int>)delegate(LayoutLine firstLine, int minY, LayoutLine lastLine, int maxY)
				{
					if (this.canvas != null)
					{
						Log.log(Log.DEBUG, "Discarding render data outside y coordinates" + minY + "-" + maxY);
						this.canvas.discardOutside(minY, maxY - minY);
					}
					// Clamp the recorded range to minY..maxY. A range of 100..600 with minY 200
					// and maxY 450 loses 100 at the top, giving top 200 and height 400, then 150
					// at the bottom, giving 200..450.
					if (this.bRenderedTopY < minY)
					{
						var discardFromTop = minY - this.bRenderedTopY;
						this.bRenderedHeight -= discardFromTop;
						this.bRenderedTopY += discardFromTop;
					}
					if (this.bRenderedTopY + this.bRenderedHeight > maxY)
					{
						int discardFromBottom = (this.bRenderedTopY + this.bRenderedHeight) - maxY;
						this.bRenderedHeight -= discardFromBottom;
					}
				}
			);

			this.layoutDataDiscarder = new DiscarderCallbackImpl(
				(EventProviderCallback<LayoutLine, int, LayoutLine, int>)delegate(LayoutLine firstLine, int minY, LayoutLine lastLine, int maxY)
				{
					Log.log(Log.DEBUG, "Discarding layout data outside y coordinates" + minY + "-" + maxY);
					engine.getRootBlock().discardOutside(minY, maxY - minY);
					if (lastLine != null)
					{
						// Walks backward from the end, removing lines until lastLine is reached,
						// so lastLine itself stays.
						for (int i = numLines() - 1; i >= 0; i--)
						{
							if (getLine(i) == lastLine)
								break;
							lines.remove(i);
						}
					}
					// Then drops lines from the front until firstLine sits at index 0; the
					// assertions check that both ends now match.
					while (numLines() > 0 && getLine(0) != firstLine)
					{
						lines.remove(0);
					}
					Log.logAssert(firstLine == null || getLine(0) == firstLine, "Failed to remove lines before.");
					Log.logAssert(lastLine == null || getLine(numLines() - 1) == lastLine, "Failed to remove lines after.");
				}
			);

			// A negative page is replaced by the page holding startID.
			if (startPage < 0)
			{
				/* we can't trust our input has valid values. assuming the same is checked in all calls thru API might be too risky. */
				startPage = (this.context.renderer.book.pageForID(startID));
			}

			this.reflowFriendly = reflowFriendly;
			// Reflow-friendly segments begin at the start of the page that holds the start of
			// startID's paragraph, so both startPage and startID move back there.
			if (this.reflowFriendly)
			{
				Container first = this.context.findStartOfParagraph(startPage, startID);
				first = this.context.findStartOfPage(first);
				startPage = first.pageNum();
				startID = first.firstID();
			}

			com.amazon.foundation.util.ListIterator pIter;
			// Popup items, when present, replace the book's pages and also put the engine in popup
			// mode.
			if (this.context.popupItems == null)
				pIter = new PageIterator(this.context.renderer.book, startPage);
			else
				pIter = this.context.popupItems.listIterator();

			// Peeks at the first item for debugFirstID, then steps back so the engine still starts
			// at that item.
			if (pIter.hasNext())
			{
				this.debugFirstID = ((Container) pIter.next()).firstID();
				pIter.previous();
			}
			else
			{
				this.debugFirstID = -1;
			}

			// Width and height are converted from screen to book units by the zoom factor, since
			// layout works in book coordinates.
			this.engine = new LayoutEngine(
					pIter, startID,
					this.context.zoomFactor.screenToBook(this.context.session.width),
					this.context.zoomFactor.screenToBook(this.context.session.height),
					this.context.renderer.styleSheet, this.context.session,
					this.context.popupItems != null,
					this.context.bMarginL, this.context.bMarginR
			);

			lines = new com.amazon.foundation.util.Internal.ArrayList();
		}

		/// <summary>
		/// Lays out nextSegment's root block after this segment's lines, up to nextSegment's line
		/// lineNum, or its last line when lineNum is negative. Either segment being empty returns
		/// false at once. The result is true only if the last line added here is the target line;
		/// then, if this segment has no canvas, it reuses nextSegment's canvas and rendered range.
		/// </summary>
		public bool append(RenderSegment nextSegment, int lineNum, ICancelRequester cancelRequester)
		{
			if (this.numLines() == 0 || nextSegment.numLines() == 0)
				return false;

			TopazInstrumentation.OPS.APPEND.startCallStackTimer(
				nextSegment.getLine(0).getStartID()
			);
			try
			{
				if (lineNum < 0)
					lineNum = nextSegment.numLines() - 1;
				LayoutLine targetLastLine = nextSegment.getLine(lineNum);

				engine.append(
					nextSegment.engine.getRootBlock(),
					cancelRequester,
					new AppendLayoutListenerImpl(this, targetLastLine)
				);

				// If the engine refused the append or stopped short, the last line differs from
				// the target and a zero-length APPEND_FAILED timer event is recorded.
				LayoutLine realLastLine = getLine(this.numLines() - 1);
				if (realLastLine != targetLastLine)
				{
					TopazInstrumentation.OPS.APPEND_FAILED.startCallStackTimer(0);
					TopazInstrumentation.OPS.APPEND_FAILED.stopCallStackTimer();
				}
				else if (this.canvas == null)
				{
					this.canvas = nextSegment.canvas;
					this.bRenderedTopY = nextSegment.bRenderedTopY;
					this.bRenderedHeight = nextSegment.bRenderedHeight;
				}

				return realLastLine == targetLastLine;
			}
			finally
			{
				TopazInstrumentation.OPS.APPEND.stopCallStackTimer();
			}
		}

		public bool containsBeginning()
		{
			return _containsBeginning;
		}

		public bool containsEnd()
		{
			return _containsEnd;
		}

		public bool containsLocation(int location)
		{
			for (int i = 0; i < lines.size(); i++)
			{
				LayoutLine curLine = (LayoutLine) lines.get(i);
				if (i == 0 && location < curLine.getStartID())
				{
					return false;
				}
				if (location <= curLine.getEndID())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Maps line indexes to y bounds and hands them to a discarder; a negative index leaves
		/// that side unbounded at Int32.MinValue or Int32.MaxValue. The lower bound includes the
		/// first line's top margin, so with top 120 and margin 20, minY is 100.
		/// </summary>
		private void discardDataOutside(int firstIndex, int lastIndex, Discarder discarder)
		{
			LayoutLine firstLine = null;
			LayoutLine lastLine = null;
			int minY = Int32.MinValue;
			int maxY = Int32.MaxValue;
			if (firstIndex >= 0)
			{
				firstLine = this.getLine(firstIndex);
				if (firstIndex > 0)
				{
					int firstID = this.getLine(0).getStartID();
					Log.log(Log.DEBUG, (("Discarding data for locations " + firstID) + "-") + (firstLine.getStartID() - 1));
				}
				minY = firstLine.getTopY() - firstLine.getTopMargin();
			}
			if (lastIndex >= 0)
			{
				lastLine = this.getLine(lastIndex);
				if (lastIndex < this.numLines() - 1)
				{
					int lastID = this.getLine(this.numLines() - 1).getEndID();
					Log.log(Log.DEBUG, (("Discarding data for locations " + (lastLine.getEndID() + 1)) + "-") + lastID);
				}
				maxY = lastLine.getBottomY();
			}
			discarder.discardData(firstLine, minY, lastLine, maxY);
		}

		public void discardLayoutDataOutside(int firstIndex, int lastIndex)
		{
			discardDataOutside(firstIndex, lastIndex, this.layoutDataDiscarder);
		}

		public void discardRenderDataOutside(int firstIndex,int lastIndex)
		{
			discardDataOutside(firstIndex, lastIndex, this.renderDataDiscarder);
		}

		public int findLineForID(int id)
		{
			for (int i = 0; i < lines.size(); i++)
			{
				LayoutLine curLine = (LayoutLine) lines.get(i);
				if (id < curLine.getStartID())
				{
					return i - 1;
				}

				if (id <= curLine.getEndID())
				{
					return i;
				}
			}

			return -1;
		}

		public LayoutLine getLine(int index)
		{
			return (LayoutLine) lines.get(index);
		}

		public LayoutLine getLineForID(int id)
		{
			int i = findLineForID(id);
			return i >= 0 ? getLine(i) : null;
		}

		public LayoutLine getLineForYCoordinate(int coordinate)
		{
			// A line covers its top minus top margin down to its bottom; a coordinate above the
			// first line or below the last gives null.
			for (int i = 0; i < lines.size(); i++)
			{
				LayoutLine curLine = (LayoutLine) lines.get(i);
				if (i == 0 && coordinate < curLine.getTopY() - curLine.getTopMargin())
				{
					return null;
				}
				if (coordinate < curLine.getBottomY())
				{
					return curLine;
				}
			}

			return null;
		}

		/// <summary>
		/// Renders every laid-out line into one new image. With first line top 100, top margin 20
		/// and last bottom 1100, the book range 80..1100 (height 1020) is pre-rendered with a fresh
		/// canceler that nothing cancels, then drawn at the zoomed height.
		/// </summary>
		public BufferedImageExtended getWholeBuffer()
		{
			if (engine != null && lines.size() > 0)
			{
				LayoutLine firstLine = (LayoutLine)lines.get(0);
				LayoutLine lastLine = (LayoutLine)lines.get(lines.size() - 1);
				int sHeight = context.zoomFactor.bookToScreen(lastLine.getBottomY() - firstLine.getTopY() + firstLine.getTopMargin());
				preRender(firstLine.getTopY() - firstLine.getTopMargin(), lastLine.getBottomY() - firstLine.getTopY() + firstLine.getTopMargin(), new SimpleCanceler());
				WritableImage img = new WritableImage(context.session.width, sHeight, 1);
				img.setColor(context.session.textColor.color);
				img.setBackground(context.session.backgroundColor);
				img.clear();
				BufferedImageExtended bufferedImage = img.getBufferedImage();
				canvas.draw(bufferedImage.createGraphics(),
							canvas.bookToScreen(firstLine.getTopY() - firstLine.getTopMargin()),sHeight,0);
				return bufferedImage;
			}
			return null;
		}

		private void initCanvas()
		{
			// Creates the canvas only once; a fresh canvas starts with an empty rendered range.
			if (this.canvas == null)
			{
				Log.log(Log.DEBUG, "TOPAZ RENDER SEGMENT: Creating canvas.");
				this.canvas = new RollingCanvas(this.context.renderer.book.dict,
					this.context.session.width, this.context.session.height, this.context.renderer.format);
				this.canvas.setColor(this.context.session.textColor);
				this.canvas.setBackgroundColor(this.context.session.backgroundColor);
				this.canvas.setZoomFactor(this.context.zoomFactor);
				this.canvas.clear();
				this.bRenderedTopY = 0;
				this.bRenderedHeight = 0;
			}
		}

		public bool isReflowFriendly()
		{
			return reflowFriendly;
		}

		/// <summary>
		/// Runs one layout pass unless the end was already reached. Lines arrive through
		/// LayoutListenerImpl, and when the callback asks to stop, the local canceler is cancelled
		/// so the traversal handler returns 2 at its next check. The result looks only at
		/// operationCancelRequester.
		/// </summary>
		public bool layout(ICancelRequester operationCancelRequester, LayoutCallback callback)
		{
			if (_containsEnd)
				return true;

			TopazInstrumentation.OPS.LAYOUT.startCallStackTimer(debugFirstID);
			try
			{
				ICanceler localCanceler = new ListeningCanceler(new SimpleCanceler(), operationCancelRequester);
				int originalNumLines = lines.size();
				engine.reflow(
					localCanceler,
					new LayoutListenerImpl(this, callback, localCanceler)
				);
				int newNumLines = lines.size();
				if (originalNumLines != newNumLines)
				{
					Log.log(Log.DEBUG, "TOPAZ RENDER SEGMENT: Laid out locations " + getLine(originalNumLines).getStartID()
							  + "-" + getLine(newNumLines - 1).getEndID());
				}
				return operationCancelRequester.cancelRequested() == false;
			}
			finally
			{
				TopazInstrumentation.OPS.LAYOUT.stopCallStackTimer();
			}
		}

		public void markAsBeginning()
		{
			this._containsBeginning = true;
		}

		public int numLines()
		{
			return lines.size();
		}

		/// <summary>
		/// Extends the rendered range to cover bY..bY+bHeight by drawing only the missing strips
		/// above and below. With 100..600 rendered and a request for 50..650, strip 50..100 is
		/// drawn first, giving 50..600, then 600..650, giving 50..650. A draw returning false ends
		/// with false, leaving the range as it was before that strip.
		/// </summary>
		public bool preRender(int bY, int bHeight, ICancelRequester cancelRequester)
		{
			if (bRenderedTopY <= bY && bRenderedTopY + bRenderedHeight >= bY + bHeight)
			{
				return true;
			}

			TopazInstrumentation.OPS.RENDER.startCallStackTimer(0);
			try
			{
				TopazInstrumentation.OPS.INIT_CANVAS.startCallStackTimer(0);
				try
				{
					initCanvas();
				}
				finally
				{
					TopazInstrumentation.OPS.INIT_CANVAS.stopCallStackTimer();
				}

				Block rootBlock = engine.getRootBlock();
				// With nothing rendered, the range is anchored at bY, so only the downward strip
				// is drawn.
				if (bRenderedHeight == 0)
				{
					bRenderedTopY = bY;
				}
				// Int32.MaxValue width makes each strip span any x position.
				Rectangle renderRegion = new Rectangle(0, bY, Int32.MaxValue, bHeight);
				if (bY < bRenderedTopY)
				{
					renderRegion.height = bRenderedTopY - bY;
					TopazInstrumentation.OPS.BLOCK_DRAW.startCallStackTimer(0);
					try
					{
						if (!rootBlock.draw(renderRegion, canvas, context.markerArrow, cancelRequester))
						{
							return false;
						}
					}
					finally
					{
						TopazInstrumentation.OPS.BLOCK_DRAW.stopCallStackTimer();
					}
					Log.log(Log.DEBUG, "TOPAZ RENDER SEGMENT: Rendered y coordinates " + bY + "-" + (bY + renderRegion.height));
					bRenderedHeight += renderRegion.height;
					bRenderedTopY -= renderRegion.height;
				}

				int renderedBottomY = bRenderedTopY + bRenderedHeight;
				if (renderedBottomY < bY + bHeight)
				{
					renderRegion.y = renderedBottomY;
					renderRegion.height = (bY + bHeight) - renderedBottomY;
					TopazInstrumentation.OPS.BLOCK_DRAW.startCallStackTimer(0);
					try
					{
						if (!rootBlock.draw(renderRegion, canvas, context.markerArrow, cancelRequester))
						{
							return false;
						}
					}
					finally
					{
						TopazInstrumentation.OPS.BLOCK_DRAW.stopCallStackTimer();
					}
					Log.log(Log.DEBUG, "TOPAZ RENDER SEGMENT: Rendered y coordinates " + renderedBottomY + "-" + (renderedBottomY + renderRegion.height));
					bRenderedHeight += renderRegion.height;
				}

				return true;
			}
			finally
			{
				TopazInstrumentation.OPS.RENDER.stopCallStackTimer();
			}
		}

		public void render(int bY, int bHeight, GraphicsExtended g, int sTargetY, ICancelRequester cancelRequester)
		{
			preRender(bY, bHeight, cancelRequester);
			// The copy to g is skipped when cancelled, even if preRender finished.
			if (!cancelRequester.cancelRequested())
				canvas.draw(g, this.context.zoomFactor.bookToScreen(bY), this.context.zoomFactor.bookToScreen(bHeight), sTargetY);
		}

		/// <summary>
		/// Moves the rendered range, the layout blocks and the canvas by the same delta so they
		/// stay aligned.
		/// </summary>
		public void shiftCoordinates(int deltaY)
		{
			bRenderedTopY += deltaY;
			engine.getRootBlock().shiftCoordinates(deltaY);
			if (canvas != null)
			{
				canvas.shiftCoordinates(deltaY);
			}
		}

		/// <summary>
		/// Collects lines during append and returns false once the target line has been added, true
		/// before that; the value reaches the engine through
		/// Configuration.invokeListenerHandleLineAdded.
		/// </summary>
		private sealed class AppendLayoutListenerImpl : LayoutEngine.LayoutListener
		{
			public AppendLayoutListenerImpl(RenderSegment renderSegment, LayoutLine targetLastLine)
			{
				this.renderSegment = renderSegment;
				this.targetLastLine = targetLastLine;
			}

			public void handleLayoutComplete()
			{
			}

			public bool handleLineAdded(LayoutLine line)
			{
				renderSegment.lines.add(line);
				return line != targetLastLine;
			}

			private readonly RenderSegment renderSegment;
			private readonly LayoutLine targetLastLine;
		}

		/// <summary>
		/// Adapts a four-argument delegate to an object; DiscarderCallbackImpl fixes the types so
		/// the inherited discardData satisfies Discarder.
		/// </summary>
		public class DiscarderCallback<L,M,N,O>
		{
			private EventProviderCallback<L, M, N, O> callback;

			public DiscarderCallback(EventProviderCallback<L, M, N, O> callback)
			{
				this.callback = callback;
			}

			public void discardData(L firstLine, M minY, N lastLine, O maxY)
			{
				this.callback(firstLine,minY,lastLine,maxY);
			}
		}
		public class DiscarderCallbackImpl: DiscarderCallback<LayoutLine,int,LayoutLine,int>,Discarder
		{
			public DiscarderCallbackImpl(EventProviderCallback<LayoutLine,int,LayoutLine,int> callback)
				: base(callback) { }
		}

		private sealed class LayoutListenerImpl : LayoutEngine.LayoutListener
		{
			public LayoutListenerImpl(RenderSegment renderSegment,RenderSegment.LayoutCallback callback, ICanceler localCanceler)
			{
				this.callback = callback;
				this.renderSegment = renderSegment;
				this.localCanceler = localCanceler;
			}

			public void handleLayoutComplete()
			{
				renderSegment._containsEnd = true;
			}

			/// <summary>
			/// Always accepts the line; a stop requested by the callback is signalled through the
			/// local canceler instead of the return value.
			/// </summary>
			public bool handleLineAdded(LayoutLine line)
			{
				renderSegment.lines.add(line);
				bool shouldContinue = callback.shouldContinueLayout(line);
				if (!shouldContinue)
				{
					localCanceler.requestCancel();
				}
				return true;
			}

			private readonly RenderSegment.LayoutCallback callback;
			private readonly com.amazon.foundation.Internal.ICanceler localCanceler;
			private readonly RenderSegment renderSegment;
		}

		interface Discarder
		{
			void discardData(LayoutLine firstLine, int minY, LayoutLine lastLine, int maxY);
		}

		public delegate void EventProviderCallback<L,M,N,O>(L firstLine, M minY, N lastLine, O maxY);

		public interface LayoutCallback
		{
			bool shouldContinueLayout(LayoutLine lastLine);
		}
	}
}
