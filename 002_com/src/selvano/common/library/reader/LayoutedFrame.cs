/*
 * Holds one laid-out screen of flow elements, together with per-line layout data, active areas,
 * annotations and the state the next page starts from: the elements left over, the end position
 * and the tag/attribute stack. Layout code fills pageObjects and linesInformation, and then calls
 * saveEnd or saveEndInformation. drawPage either paints once into an off-screen BufferedImage and
 * blits it on later calls, or paints straight onto the shown graphics. yTranslate scrolls the
 * frame: it moves every element up, drops lines above yMin and re-indexes active areas and line
 * data. Screen-line ending positions are computed on demand and cached until clearElements or a
 * scrolling removal sets the cache to null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using com.amazon.system.drawing;

namespace com.selvano.common.library.reader
{
	public class LayoutedFrame
	{
		/// <summary>
		/// True when the caller asked for an off-screen buffer. drawedPage can still be null if the
		/// image factory returned none.
		/// </summary>
		private bool _Buffered;

		private int beginYOffset;

		internal readonly List<ActiveArea> decorationActiveAreas;

		internal DecorationGenerator decorationGenerator;

		/// <summary>
		/// Off-screen copy of the page. When it is non-null, drawPage paints here and then blits
		/// the result.
		/// </summary>
		private BufferedImage drawedPage;

		/// <summary>
		/// Book position where this page ends, as stored by saveEndInformation. -1 when unset.
		/// </summary>
		private int endPosition;

		private com.selvano.common.parser.TagAndAttributeStack endTagAndAttributeStack;

		public int height;

		internal readonly List<LineInformation> linesInformation;

		/// <summary>
		/// Elements that did not fit and open the following page. The constructor, reInit and
		/// saveEnd replace this list, and getNextPageBeginElements returns it.
		/// </summary>
		private List<FlowElement> pageBeginElements;

		private com.selvano.common.parser.TagAndAttributeStack pageBeginTagAndAttributeStack;

		internal readonly List<FlowElement> pageObjects;

		internal readonly List<ActiveArea> pageObjectsCachedActiveAreas;

		internal readonly PageTableData pageTableData;

		/// <summary>
		/// Annotations drawn on this page. They are set through setDecorationList and can be null.
		/// </summary>
		internal List<DisplayableAnnotation> pdecorations;

		private bool pIsEndOfFrame;

		/// <summary>
		/// True once drawedPage holds a finished rendering, so drawPage only blits. clearElements
		/// and setDecorationList reset it so the next draw repaints.
		/// </summary>
		private bool predrawed;

		/// <summary>
		/// Lazy cache built by computeScreenLineEndingFilePositions, with one book position per
		/// screen line or displayed table row. Null means it must be recomputed.
		/// </summary>
		private int[] screenlinesEndingFilePosition;

		public int width;

		/// <summary>
		/// Convenience constructor that always asks for an off-screen buffer (buffered = true).
		/// </summary>
		internal LayoutedFrame(ImageFactory imageFactory, int width, int height, DecorationGenerator decorationGenerator, PageTableData tableData, FlowElement[] pageBeginElements, int pageBeginPosition, com.selvano.common.parser.TagAndAttributeStack pageBeginTagAndAttributeStack) : this(imageFactory, width, height, true, decorationGenerator, tableData, pageBeginElements, pageBeginPosition, pageBeginTagAndAttributeStack)
		{
		}

		internal LayoutedFrame(ImageFactory imageFactory, int width, int height, bool buffered, DecorationGenerator decorationGenerator, PageTableData tableData, FlowElement[] pageBeginElements, int pageBeginPosition, com.selvano.common.parser.TagAndAttributeStack pageBeginTagAndAttributeStack)
		{
			pageObjects = new List<FlowElement>();
			pageObjectsCachedActiveAreas = new List<ActiveArea>();
			decorationActiveAreas = new List<ActiveArea>();
			linesInformation = new List<LineInformation>();
			pIsEndOfFrame = false;
			this.decorationGenerator = decorationGenerator;

			// The incoming array is copied into a fresh list, so the frame does not keep the
			// caller's array.
			this.pageBeginElements = new List<FlowElement>();
			if (pageBeginElements != null)
			{
				// Logs an error unless the first begin element is a BreakElement of type 6. The
				// copy still goes ahead either way.
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, (!(pageBeginElements[0] is BreakElement) || ((BreakElement) pageBeginElements[0]).type != 6), "Wrong call of page reinit");
				for (int i=0 ; i<pageBeginElements.Length ; i++)
				{
					this.pageBeginElements.Add(pageBeginElements[i]);
				}
			}
			// saveEnd stores the copied list as pageBeginElements and records the position and tag
			// stack as the end information.
			saveEnd(this.pageBeginElements, pageBeginPosition, pageBeginTagAndAttributeStack);
			pageTableData = new PageTableData();
			// Copies the two table fields into this frame's own PageTableData instead of keeping
			// the caller's object.
			setTableCache(tableData);
			// Runs after saveEnd, so a new frame has endPosition -1 while keeping the begin
			// elements and tag stack that saveEnd stored.
			endPosition = -1;
			predrawed = false;
			this.width = width;
			this.height = height;
			_Buffered = buffered;
			if (buffered)
			{
				// The factory may return null. drawPage then falls back to drawing directly, and
				// isPreBufferingEnabled reports false.
				drawedPage = imageFactory.getBufferedImage(width, height);
			}
		}

		/// <summary>
		/// An area whose end is already set (not -1) is continuing from an earlier page, so only
		/// its flow position moves to pageObjectIndex. A fresh area gets its begin there instead.
		/// In both cases the area is appended to activeAreas.
		/// </summary>
		internal static void beginningOfActiveArea(List<ActiveArea> activeAreas, ActiveArea activeArea, int pageObjectIndex)
		{
			if (activeArea.getEnd() != -1)
			{
				activeArea.setNewFlowPosition(pageObjectIndex);
			}
			else
			{
				activeArea.setBegin(pageObjectIndex);
			}
			activeAreas.Add(activeArea);
		}

		/// <summary>
		/// Resets the frame to empty before a new layout. It keeps width, height, the off-screen
		/// image and the table data. resetDecorationList also clears decorationActiveAreas and the
		/// decoration lists of tables, so any page objects still present are updated first.
		/// </summary>
		internal void clearElements()
		{
			pageObjects.Clear();
			pageObjectsCachedActiveAreas.Clear();
			decorationActiveAreas.Clear();
			screenlinesEndingFilePosition = null;
			linesInformation.Clear();
			pIsEndOfFrame = false;
			pageBeginElements = new List<FlowElement>();
			resetDecorationList();
			endPosition = -1;
			endTagAndAttributeStack = null;
			pageBeginTagAndAttributeStack = null;
			predrawed = false;
		}

		/// <summary>
		/// For each line in linesInformation, it walks that line's element range (from the previous
		/// line's next-first index up to this one's). Each table adds one entry per displayed row:
		/// the row's closing-tag position, or the table's absolute end for the last row of a table
		/// that cannot move down. Each visible line then adds the last book position of its last
		/// selectable element. This means a table line can add several entries, and an invisible
		/// line adds none.
		/// </summary>
		private void computeScreenLineEndingFilePositions()
		{
			if (screenlinesEndingFilePosition == null)
			{
				int i = 0;
				int j = 0;
				int size = pageObjects.Count;
				List<int> positions = new List<int>();
				int k = 0;
				for (; k < linesInformation.Count; k++)
				{
					LineInformation lineInfo = linesInformation[k];
					// Lines share a running index: line k covers elements from the previous line's
					// next-first index up to its own.
					j = lineInfo.getNextLineFirstElementIndex();
					// elementIndex >= 0 guards against a negative next-line index, and elementIndex < size
					// guards against line info that points past the page objects.
					for (int elementIndex = i; elementIndex >= 0 && (elementIndex < j && elementIndex < size); elementIndex++)
					{
						FlowElement element = pageObjects[elementIndex];
						if (element.isTableElement())
						{
							TableElement table = (TableElement) element;
							for (int row = table.getFirstDisplayedLine(); row <= table.getLastDisplayedLine(); row++)
							{
								if (row == table.getLastDisplayedLine() && !table.canMoveDown())
								{
									positions.Add(table.getTableAbsoluteEndPosition());
								}
								else
								{
									positions.Add(table.getLineClosingTagPosition(row));
								}
							}
						}
					}
					if (lineInfo.isVisible())
					{
						int lastIndex = lineInfo.getLastSelectableElement(pageObjects);
						int lastPosition = pageObjects[lastIndex].getLastSubElementBookPosition();
						positions.Add(lastPosition);
					}
					// This line's end becomes the next line's start.
					i = j;
				}
				screenlinesEndingFilePosition = new int[positions.Count];
				for (int index = 0; index < positions.Count; index++)
				{
					screenlinesEndingFilePosition[index] = positions[index];
				}
			}
		}

		/// <summary>
		/// Each annotation's file range is mapped to page-object indexes. A Decoration is built
		/// from those indexes, and it is drawn only when both ends fall on this page (indexes are
		/// -1 otherwise).
		/// </summary>
		internal void drawAnnotations(Graphics graphics, int x, int y, List<DisplayableAnnotation> annotations, bool invert, int drawingFilter)
		{
			if (annotations != null)
			{
				for (int i = 0; i < annotations.Count; i++)
				{
					DisplayableAnnotation decoData = annotations[i];
					Range filePos = new Range(decoData.getBeginPos(), decoData.getEndPos());
					Range indexes = getPageObjectIndexesFromFilePositions(pageObjects, filePos);
					com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "drawAnnotations begin:" + indexes.begin + " end:" + indexes.end + " x:" + x + " y:" + y);
					Decoration deco = decorationGenerator.getDecoration(indexes.begin, indexes.end, pageObjects, decoData.getType());
					if (indexes.begin >= 0 && indexes.end >= 0)
					{
						deco.setDisplayableNumber(decoData.getDisplayableNumber());
						deco.draw(graphics, x, y, invert, drawingFilter);
					}
				}
			}
		}

		/// <summary>
		/// The short form draws at the origin (0,0).
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void drawPage(Graphics shownGraphics, int width, int height, int bgColor)
		{
			drawPage(shownGraphics, 0, 0, width, height, bgColor);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public void drawPage(Graphics shownGraphics, int x, int y, int width, int height, int bgColor)
		{
			Graphics graphics = null;
			int count = pageObjects.Count;
			// Decides whether to render off-screen. It depends only on whether a buffer exists,
			// not on _Buffered.
			bool predrawing = drawedPage != null;
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, count <= 0, "Draw called, but the current page contains no elements");
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, predrawed && shownGraphics == null, "invalid call of drawPage (internal Core bug");
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, drawedPage == null && _Buffered, "no predrawing of the page : not enough memory for imageFactory.getBufferedImage or not implemented (return null)");
			// The buffer already holds this page, so it is only blitted at (x, y) and nothing is
			// repainted.
			if (predrawed && shownGraphics != null)
			{
				// Blits the cached page image.
				shownGraphics.drawBufferedImage(drawedPage, x, y);
				return;
			}
			if (predrawing)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "Preblitting enabled");
				graphics = drawedPage.getGraphics();
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, graphics == null, "BufferedImage.getGraphics() return null ! --> catched but preblitting doesn't work");
			}
			else
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, _Buffered, "Preblitting NOT enabled");
				graphics = shownGraphics;
			}
			// Reached when drawedPage.getGraphics() returned null, or when no buffer exists and
			// shownGraphics is null. Nothing is drawn in that case.
			if (graphics == null)
			{
				com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "wrong call of drawPage : Prelayouting enabled but BufferedImages not implemented");
				return;
			}
			int decoPosX;
			int decoPosY;
			// The off-screen image has the page at its own origin, so drawing there uses (0,0) and
			// the blit applies (x, y). Direct drawing applies the offset to every element instead.
			if (predrawing)
			{
				decoPosX = 0;
				decoPosY = 0;
			}
			else
			{
				decoPosX = x;
				decoPosY = y;
			}
			// Only the buffer needs clearing to the background colour. Direct drawing leaves the
			// shown surface as the caller prepared it.
			if (predrawing)
			{
				graphics.setColor(bgColor);
				graphics.fillRect(0, 0, width, height);
			}
			// Annotations are drawn with filter 1 before the text and filter 2 after it, so
			// whatever each filter selects ends up beneath or on top of the text.
			drawAnnotations(graphics, decoPosX, decoPosY, pdecorations, false, 1);
			drawText(pageObjects, graphics, decoPosX, decoPosY, 0, count);
			drawAnnotations(graphics, decoPosX, decoPosY, pdecorations, false, 2);
			if (predrawing)
			{
				// The buffer's graphics are released before predrawed marks it reusable. A null
				// shownGraphics only fills the buffer for a later blit.
				drawedPage.disposeGraphics();
				predrawed = true;
				if (shownGraphics != null)
				{
					shownGraphics.drawBufferedImage(drawedPage, x, y);
				}
			}
		}

		/// <summary>
		/// Draws pageObjects[begin..end-1] at offset (left, top). Before each text or word element
		/// it first draws continuation of underline or strike-through across the gap from the
		/// previous matching element.
		/// </summary>
		internal static void drawText(List<FlowElement> pageObjects, Graphics graphics, int left, int top, int begin, int end)
		{
			FlowElement.drawNewPage();
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, begin > end, "error handled in LayoutedFrame.drawText");
			// A reversed range (begin > end) is logged and treated as empty instead of building a
			// negative-size array.
			int remaining = (end >= begin ? end - begin : 0);
			int[] indexes = new int[remaining];
			for (int k = 0; k < remaining; k++)
			{
				indexes[k] = k + begin;
			}
			int i = 0;
			// Picks an index, then swap-removes it from the pending array, so each element is
			// drawn exactly once. With four elements the trace gives the order 0, 1, 2, 3.
			while (remaining > 0)
			{
				int r;
				if (i < remaining)
				{
					r = i;
					i++;
				}
				else
				{
					r = remaining - 1;
				}
				int k = indexes[r];
				indexes[r] = indexes[remaining - 1];
				remaining--;
				FlowElement e = pageObjects[k];
				if (e.isWordElement() || e.isTextElement())
				{
					// Looks backwards, skipping break elements, for the nearest text or word
					// element, stopping at index 1. It is used only if it is also underlined, so
					// the underline can run across the space between the two.
					if (e.getTextProperties().getFont().isUnderlined())
					{
						FlowElement previousWord = null;
						for (int j = k - 1; j > 0; j--)
						{
							FlowElement candidate = pageObjects[j];
							if (candidate.isWordElement() || candidate.isTextElement())
							{
								if (!candidate.getTextProperties().getFont().isUnderlined())
								{
									break;
								}
								else
								{
									previousWord = candidate;
									break;
								}
							}
							else if (!candidate.isBreakElement())
							{
								break;
							}
						}
						if (previousWord != null)
						{
							int gapStart = previousWord.getX() + previousWord.getWidth();
							int width = e.getX() - gapStart;
							if (width > 0)
							{
								com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, width < 0, "error");
								com.selvano.common.parser.styles.StyleDescriptor styleToCreateAsideWord;
								int blankY = 0;
								if (previousWord.isWordElement())
								{
									styleToCreateAsideWord = ((WordElement) previousWord).getLastElementStyleDescriptor();
									blankY = ((WordElement) previousWord).getLastElementY();
								}
								else
								{
									styleToCreateAsideWord = previousWord.getStyleDescriptor();
									blankY = previousWord.getY();
								}
								// Fills the gap with whole blanks plus one. For example, a gap of
								// 10 with a blank width of 4 gives 10/4 + 1 = 3 blanks, so the
								// underline covers the full gap.
								int nbBase = width/styleToCreateAsideWord.getFont().getWhitespaceWidth() + 1; //there has to be at least one blank
								if (nbBase<0)
								{
									com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "negative number of blanks on the line: must be impossible");
									nbBase = 0;
								}
								TextElement element = new TextElement(nbBase, styleToCreateAsideWord);
                                // The filler blanks take the previous word's book position and are
                                // drawn at the end of that word, on its last sub-element's
                                // baseline (blankY).
                                element.setLastSubElementBookPosition(previousWord.getLastSubElementBookPosition());
                                WordElement tempWord = WordElement.create(element);
								tempWord.setX(gapStart);
								tempWord.setY(blankY);
								tempWord.draw(graphics, left, top);
							}
						}
					}
					// Strike-through uses the same backward search, skipping break elements, as
					// the underline above.
					if (e.getTextProperties().isStriked())
					{
						FlowElement somethingFormerWithAStrike = null;
						int j;
						FlowElement someFormerElement;
						for (j=k-1 ; j>0 ; j--)
						{
							someFormerElement = pageObjects[j];
							if (someFormerElement.isWordElement() || someFormerElement.isTextElement())
							{
								if (!someFormerElement.getTextProperties().isStriked())
								{
									break;
								}
								else
								{
									somethingFormerWithAStrike = someFormerElement;
									break;
								}
							}
							else if (!someFormerElement.isBreakElement())
							{
								break;
							}
						}
						// The strike sits at the vertical middle, rounded down. For example, y 20
						// and height 11 give 20 + (12 >> 1) = 26.
						int middleHeight = e.getY() + ((e.getHeight() + 1) >> 1);
						graphics.drawLine(left + e.getX(), top + middleHeight, left + e.getX() + e.getWidth(), top + middleHeight);
						// The gap is bridged only when the earlier struck element has the same
						// bottom edge, which keeps the bridging line on one text row.
						if (somethingFormerWithAStrike != null && (somethingFormerWithAStrike.getY() + somethingFormerWithAStrike.getHeight() == e.getY() + e.getHeight()))
						{
							int fx = somethingFormerWithAStrike.getX() + somethingFormerWithAStrike.getWidth();
							int width = e.getX() - fx;
							graphics.drawLine(left + fx, top + middleHeight, left + e.getX(), top + middleHeight);
							com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, width < 0, "error");
						}
					}
				}
				e.draw(graphics, left, top);
			}
		}

		/// <summary>
		/// Returns true when there is nothing to close or when the open area of this type has real
		/// content. In that case bit value 2 of its cutting info is cleared and its end is set to
		/// pageObjectIndex. An area holding only active-area and break elements is removed, and the
		/// method returns false.
		/// </summary>
		internal static bool endOfActiveArea(List<ActiveArea> activeAreas, int activeAreaType, List<FlowElement> pageObjects, int pageObjectIndex)
		{
			if (activeAreas.Count == 0)
			{
				return true;
			}
			ActiveArea activeArea = getLastActiveArea(activeAreas, activeAreaType);
			if (activeArea == null)
			{
				return true;
			}
			else if (!lastActiveAreaEmpty(activeAreas, activeAreaType, pageObjects, pageObjectIndex))
			{
				activeArea.setActivAreaCuttingInfo(activeArea.getActiveAreaCutInfo() & ~2);
				activeArea.setEnd(pageObjectIndex);
				return true;
			}
			else
			{
				activeAreas.Remove(activeArea);
				return false;
			}
		}

		/// <summary>
		/// Returns the stored vertical offset; setBeginYOffset is its only writer.
		/// </summary>
		public int getBeginYOffset()
		{
			return beginYOffset;
		}

		/*
		* getCorrespondingRectangles returns the rectangles occupied by the elements "pageObjects[i], for i=pageObjectsBegin..pageObjectsEnd".
		* !! It translate eeach rectangles with (left,top) !!
		* It's mainly used for displaying something touched by the user for imitation of selection.
		*/
		internal static List<Rectangle> getCorrespondingRectangles(List<FlowElement> pageObjects, int pageObjectsBegin, int pageObjectsEnd, int left, int top)
		{
			// Invalid or reversed bounds skip to the logged error and give an empty list.
			List<Rectangle> rectList = new List<Rectangle>();
			if (pageObjectsBegin >= 0 && pageObjectsBegin < pageObjects.Count && pageObjectsEnd >= 0 && pageObjectsEnd < pageObjects.Count && pageObjectsEnd >= pageObjectsBegin)
			{
				// Leading and trailing break elements are trimmed, so rectangles start and end on
				// real content.
				while (pageObjectsBegin < pageObjects.Count && (pageObjects[pageObjectsBegin]).isBreakElement())
				{
					pageObjectsBegin++;
				}
				if (pageObjectsBegin < pageObjects.Count)
				{
					while (pageObjectsEnd > pageObjectsBegin && (pageObjects[pageObjectsEnd]).isBreakElement())
					{
						pageObjectsEnd--;
					}
					bool startOfLinedetected = false;
					int rectYBegin = 0;
					int rectYEnd = 0;
					int rectXBegin = 0;
					int rectWidth = 0;
					int rectHeight = 0;
					int i = pageObjectsBegin;
					// Runs one step past pageObjectsEnd: the null element at that step flushes the
					// last open rectangle.
					while (i <= pageObjectsEnd + 1)
					{
						FlowElement elementSelectedOrNull;
						if (i <= pageObjectsEnd)
						{
							elementSelectedOrNull = pageObjects[i];
						}
						else
						{
							elementSelectedOrNull = null;
						}
						if (!startOfLinedetected)
						{
							// Trying to find first of line
							if (elementSelectedOrNull == null)
							{
								return rectList;
							}
							else if (elementSelectedOrNull.isTableElement())
							{
								// A table before any rectangle resets rectWidth to 0, so the next
								// rectangle starts at its own element's top rather than the
								// previous bottom.
								rectWidth = 0;
								i++;
							}
							else
							{
								rectXBegin = elementSelectedOrNull.getX();
								// Following an earlier rectangle, the new one starts at the
								// previous bottom so stacked rectangles touch. For example, a
								// previous bottom of 30 and an element at y 34 with height 14 give
								// top 30 and height 18.
								if( rectWidth == 0 )
								{
									rectYBegin = elementSelectedOrNull.getY();				
								}
								else
									rectYBegin = rectYEnd;
								rectWidth = elementSelectedOrNull.getWidth();
								rectYEnd = elementSelectedOrNull.getY() + elementSelectedOrNull.getHeight();
								rectHeight = rectYEnd - rectYBegin;
								startOfLinedetected = true;
								i++;
							}
							// End of trying to find first of line
						}
						else
						{ // inLine
							bool endOfRectDetected = false;
							if (elementSelectedOrNull == null)
							{
								endOfRectDetected = true;
							}
							else if (elementSelectedOrNull.isTableElement())		// a table element offers a eit of room around characters that we don't want to show in a imitated selection
							{
								endOfRectDetected = true;
							}
							else
							{
								if (!elementSelectedOrNull.isSelectable())
								{
									i++;
									continue;
								}
								else if (elementSelectedOrNull.getY() > rectYEnd)
								{
									endOfRectDetected = true;
								}
							}

							if (endOfRectDetected)
							{
								rectList.Add(new Rectangle(left + rectXBegin, top + rectYBegin, rectWidth, rectHeight));
								startOfLinedetected = false;
							}
							else
							{
								int bottom = elementSelectedOrNull.getY() + elementSelectedOrNull.getHeight();
								if (bottom >= rectYEnd)
								{
									rectYEnd = bottom;
								}
								if (elementSelectedOrNull.getY() < rectYBegin)
								{
									rectYBegin = elementSelectedOrNull.getY();
								}

								int height = (rectYEnd - rectYBegin);
								if (height > rectHeight)
								{
									rectHeight = height;
								}

								// Width always reaches the right edge of the latest element,
								// measured from the first element's x.
								rectWidth = elementSelectedOrNull.getX() + elementSelectedOrNull.getWidth() - rectXBegin;
								i++;
							} // endif
						} // endif
					}
					return rectList;
				}
				else
				{
					return rectList;
				}
			}
			
			// something is wrong !!
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, "must not be");
			return rectList;
		}

		internal int getEndPosition()
		{
			return endPosition;
		}

		internal com.selvano.common.parser.TagAndAttributeStack getEndTagAndAttributeStack()
		{
			return endTagAndAttributeStack;
		}

		/// <summary>
		/// Returns the first position of the first selectable element. If a table comes first, the
		/// table layout computes the position from the page's first position. Returns -1 when
		/// neither is found.
		/// </summary>
		internal int getFirstVisibleElementPosition()
		{
			int size = pageObjects.Count;
			for (int i = 0; i < size; i++)
			{
				FlowElement pageElement = pageObjects[i];
				if (pageElement.isSelectable())
				{
					return pageElement.getFirstSubElementBookPosition();
				}
				else if (pageElement.isTableElement())
				{
					return ((TableElement) pageElement).getTableLayout().getFirstVisibleElementPosition(pageObjects[0].getFirstSubElementBookPosition());
				}
			}
			return -1;
		}

		/**
		* Find a non-closed active area of the desired type
		*/

		public static ActiveArea getLastActiveArea(List<ActiveArea> activeAreas, int activeAreaType)
		{
			// The newest area is checked first because it is usually the open one.
			if (activeAreas.Count == 0)
			{
				return null;
			}
			ActiveArea lastArea = activeAreas[activeAreas.Count - 1];
			if (lastArea.getGenericType() == activeAreaType && lastArea.getEnd() == -1)
			{
				return lastArea;
			}
			return getLastNonEndedActiveArea(activeAreas, activeAreaType);
		}

		/// <summary>
		/// Scans from the second-last area down to index 0; the last one was already checked by
		/// getLastActiveArea. Returns null when no open area of the type exists.
		/// </summary>
		private static ActiveArea getLastNonEndedActiveArea(List<ActiveArea> activeAreas, int activeAreaType)
		{
			int j = activeAreas.Count - 1;
			bool found = false;
			while (j > 0 && !found)
			{
				j--;
				bool matches = (activeAreas[j]).getEnd() == -1 && (activeAreas[j]).getGenericType() == activeAreaType;
				found = matches;
			}
			com.selvano.common.log.Log.logAssert((j >= 0), "No Non Ended area --> internal bug");
			if (!found)
			{
				return null;
			}
			return activeAreas[j];
		}

		/// <summary>
		/// Indexes at or past the number of cached lines give -1, and any negative index gives the
		/// page begin position. The cache is built first if needed.
		/// </summary>
		public int getLineEndingPositions(int lineIndex)
		{
			int result = -1;
			computeScreenLineEndingFilePositions();
			if (screenlinesEndingFilePosition == null || lineIndex >= screenlinesEndingFilePosition.Length)
			{
				return result;
			}
			if (lineIndex < 0)
			{
				return getPageBeginPosition();
			}
			return screenlinesEndingFilePosition[lineIndex];
		}

		internal List<FlowElement> getNextPageBeginElements()
		{
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, pageBeginElements == null, "must not be");
			return pageBeginElements;
		}

		/*
		* Returns the current number of lines in the screen
		* It costs CPU and CPU is rare. SO do not userr it randomly
		*/

		public int getNumberOfLineInScreen()
		{
			int result = -1;
			computeScreenLineEndingFilePositions();
			if (screenlinesEndingFilePosition != null)
			{
				result = screenlinesEndingFilePosition.Length;
			}
			return result;
		}

		/// <summary>
		/// Returns the first book position of the first page object, or -1 (after logging) when the
		/// page is empty.
		/// </summary>
		internal int getPageBeginPosition()
		{
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, pageObjects.Count <= 0, "Wrong call to getPageBeginPosition : no objects in the current page");
			if (pageObjects.Count <= 0)
			{
				return -1;
			}
			return pageObjects[0].getFirstSubElementBookPosition();
		}

		/// <summary>
		/// When no begin stack is stored, it is derived from the end stack at the page begin
		/// position. yTranslate clears the stored stack so this recomputes after scrolling.
		/// </summary>
		internal com.selvano.common.parser.TagAndAttributeStack getPageBeginTagAndAttributeStack()
		{
			if (pageBeginTagAndAttributeStack == null && endTagAndAttributeStack != null)
			{
				pageBeginTagAndAttributeStack = endTagAndAttributeStack.getTagAndAttributeStackAt(getPageBeginPosition());
			}
			com.selvano.common.log.Log.logAssert(pageBeginTagAndAttributeStack != null, "Getting an invalid tag and attribute stack at the begining of the page.");
			return pageBeginTagAndAttributeStack;
		}

		/// <summary>
		/// Maps a file range to the first and last page-object indexes that fall within it. Returns
		/// (-1,-1) when nothing matches or when the range lies wholly inside one table.
		/// </summary>
		internal static Range getPageObjectIndexesFromFilePositions(List<FlowElement> pageObjects, Range filePos)
		{
			Range indexes = new Range(-1, -1);
			com.selvano.common.log.Log.logAssert(pageObjects != null, "error pageObjects is null");
			if (pageObjects != null)
			{
				// A zero-length range is widened one position back, because the search below needs
				// a first position strictly greater than begin. For example, 105..105 becomes
				// 104..105 and matches an element starting at 105.
				if (filePos.begin == filePos.end)
				{
					filePos.begin--;
				}
				int size = pageObjects.Count;
				com.selvano.common.log.Log.logAssert((filePos.begin <= filePos.end), "error deco begin > end");
				int j = 0;
				int previousElementBoundary = 0;
				if (size > 0)
				{
					previousElementBoundary = pageObjects[0].getFirstSubElementBookPosition();
				}
				while (j < size)
				{
					FlowElement pe = pageObjects[j];
					if (pe.isTableElement())
					{
						TableElement te = (TableElement) pe;
						if (te.getAbsoluteTableBeginPosition() <= filePos.begin && te.getLastSubElementBookPosition() >= filePos.end)
						{
							return indexes;
						}
					}
					int lastPreviousBoundary = previousElementBoundary;
					previousElementBoundary = pe.getFirstSubElementBookPosition();
					// If the previous element already starts beyond the range end, the range falls
					// before any later element and the begin stays -1.
					if (lastPreviousBoundary > filePos.end)
					{
						break;
					}
					else if (previousElementBoundary > filePos.begin)
					{
						indexes.begin = j;
						break;
					}
					j++;
				}
				// The end advances while elements finish at or before the range end. For example,
				// elements ending at 107 and 112 against range end 108 leave end on the first of
				// them.
				if (indexes.begin >= 0)
				{
					indexes.end = indexes.begin;
					for(; j<size ; j++ )
					{
						int currentEnd = pageObjects[j].getLastSubElementBookPosition();
						if (currentEnd <= filePos.end)
						{
							indexes.end = j;
						}
						if (currentEnd > filePos.end)
						{
							break;
						}
					}
				}
			}
			return indexes;
		}

		internal bool isEndOfFlow()
		{
			return pIsEndOfFrame;
		}

		public bool isPreBufferingEnabled()
		{
			return drawedPage != null;
		}

		/// <summary>
		/// True if any table on this page still has rows below that it can move down to.
		/// </summary>
		internal bool isTablePresentOnNextPage()
		{
			for (int i = 0; i < pageObjects.Count; i++)
			{
				if ((pageObjects[i]).isTableElement() && ((TableElement) (pageObjects[i])).canMoveDown())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The range runs from the open area's begin through pageObjectIndex inclusive. Only
		/// active-area markers and break elements count as empty. It expects getLastActiveArea to
		/// find an open area of the type.
		/// </summary>
		internal static bool lastActiveAreaEmpty(List<ActiveArea> activeAreas, int activeAreaType, List<FlowElement> pageObjects, int pageObjectIndex)
		{
			bool empty = true;
			for (int j = getLastActiveArea(activeAreas, activeAreaType).getBegin(); j <= pageObjectIndex; j++)
			{
				FlowElement element = pageObjects[j];
				if (!(element.isActiveAreaElement() || element.isBreakElement()))
				{
					empty = false;
				}
			}
			return empty;
		}

		/// <summary>
		/// Asks every image element on the page to load its image. Other elements are untouched.
		/// </summary>
		public void loadPageImages()
		{
			for (int i = 0; i < pageObjects.Count; i++)
			{
				FlowElement element = pageObjects[i];
				if (element.isImageElement())
				{
					((ImageElement) element).loadImage();
				}
			}
		}

		/// <summary>
		/// Empties the frame and installs new begin elements, like the constructor, but it expects
		/// a non-empty array because it reads element 0 and Length directly.
		/// </summary>
		internal void reInit(FlowElement[] pageBeginElements, int pageBeginPosition, com.selvano.common.parser.TagAndAttributeStack pageBeginTagAndAttributeStack)
		{
			clearElements();
			List<FlowElement> visiblePageBeginElements = new List<FlowElement>(pageBeginElements.Length);
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, !(pageBeginElements[0] is BreakElement) || ((BreakElement) pageBeginElements[0]).type != 6, "Wrong call of page reinit");
			for (int i=0 ; i<pageBeginElements.Length ; i++)
			{
				visiblePageBeginElements.Add(pageBeginElements[i]);
			}
			saveEnd(visiblePageBeginElements, pageBeginPosition, pageBeginTagAndAttributeStack);
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		internal void resetDecorationList()
		{
			setDecorationList(null);
		}

		/// <summary>
		/// Clears the layout. Only a real size change also resets the current table layout. A new
		/// off-screen image is made only if one existed before.
		/// </summary>
		internal void resize(ImageFactory imageFactory, int width, int height)
		{
			clearElements();
			if (this.width != width || this.height != height)
			{
				if (pageTableData != null && pageTableData.currentTableData != null)
				{
					pageTableData.currentTableData.resetCurrentLayout();
				}
			}
			this.width = width;
			this.height = height;
			if (drawedPage != null)
			{
				drawedPage = imageFactory.getBufferedImage(width, height);
			}
		}

		/// <summary>
		/// The given list is stored as pageBeginElements without copying, together with the end
		/// position and tag stack.
		/// </summary>
		internal void saveEnd(List<FlowElement> nonInsertedElements, int pageEndPosition, com.selvano.common.parser.TagAndAttributeStack pageEndTagAndAttributeStack)
		{
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, nonInsertedElements == null, "nonInsertedElements is null");
			pageBeginElements = nonInsertedElements;
			saveEndInformation(pageEndPosition, pageEndTagAndAttributeStack);
		}

		internal void saveEndInformation(int pageEndPosition, com.selvano.common.parser.TagAndAttributeStack pageEndTagAndAttributeStack)
		{
			com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, pageEndTagAndAttributeStack == null, "TagAndAttributeStack is null");
			endPosition = pageEndPosition;
			endTagAndAttributeStack = pageEndTagAndAttributeStack;
		}

		public void setBeginYOffset(int beginYOffset)
		{
			this.beginYOffset = beginYOffset;
		}

		/**
		* reInit the decoList.
		* computedLayout would not return to the same point !!
		* You Must reComputeLayout
		*/
		[MethodImpl(MethodImplOptions.Synchronized)]
		internal void setDecorationList(List<DisplayableAnnotation> decoList)
		{
			// The list is handed on to every table element so the tables draw the same
			// annotations.
			pdecorations = decoList;
			for (int i = 0; i < pageObjects.Count; i++)
			{
				FlowElement element = pageObjects[i];
				if (element.isTableElement())
				{
					((TableElement) element).setDecorationList(decoList);
				}
			}
			if (decorationActiveAreas != null)
			{
				decorationActiveAreas.Clear();
			}
			else
			{
				com.selvano.common.log.Log.logAssert(true, "activeAreas not initialized");
			}
			// Each selectable annotation that has an AnnotationItem and maps to elements on this
			// page becomes an ActiveArea of type 12 over those indexes.
			if (pdecorations != null && decorationActiveAreas != null)
			{
				for (int i = 0; i < pdecorations.Count; i++)
				{
					if (pdecorations[i].isSelectable())
					{
						AnnotationItem ai = pdecorations[i].getAnnotation();
						if (ai != null)
						{
							ActiveArea aa = new ActiveArea(12);
							aa.setAnnotationCallback(ai);
							aa.setDisplayableAnnotationNumber(pdecorations[i].getDisplayableNumber());
							Range filePos = new Range(ai.getBeginPosition(), ai.getEndPosition());
							Range indexes = getPageObjectIndexesFromFilePositions(pageObjects, filePos);
							if (indexes.begin >= 0 && indexes.end >= 0)
							{
								aa.setBegin(indexes.begin);
								aa.setEnd(indexes.end);
								aa.setActivAreaCuttingInfo(0);
								int index;
								// Inserts before the first area whose begin is strictly greater,
								// keeping decorationActiveAreas sorted by begin. Equal begins keep
								// their insertion order.
								for(index=0 ; index<decorationActiveAreas.Count ; index++	)
								{
									if(decorationActiveAreas[index].getBegin() > aa.getBegin())
									{
										decorationActiveAreas.Insert(index,aa);
										break;
									}
								}
								if(index>=decorationActiveAreas.Count)
								{
									decorationActiveAreas.Add(aa);
								}
							}
						}
					}
				}
			}
			// The buffered image no longer matches the annotations, so the next drawPage repaints
			// it.
			predrawed = false;
		}

		internal void setEndOfFlow()
		{
			pIsEndOfFrame = true;
		}

		/// <summary>
		/// A null cache leaves the current table data unchanged.
		/// </summary>
		internal void setTableCache(PageTableData tableCache)
		{
			if (tableCache != null)
			{
				pageTableData.currentTableData = tableCache.currentTableData;
				pageTableData.tableInProgress = tableCache.tableInProgress;
			}
		}

		/**
		* Translate the y axis : CPU king but the only way to have a SMOOTH effect.
		* Side Effect : possible loss of elements on the top of the screen
		* @return the file position corresponding to the last visible element on the screen
		*/
		public int yTranslate(int yTranslation, int yMin)
		{
			// Active-area markers whose area runs past the cut. They are put back in front of the
			// first selectable element so those areas still open on this page.
			List<ActiveAreaElement> activeAreaToRemoveFromTheWhole = new List<ActiveAreaElement>();
			int removedCount = 0;
			int lineFirstElementIndex = 0;
			int firstElementToRemove = -1;
			// Moves each line and its elements up by yTranslation. Tables recompute their visible
			// rows and can change their line's height, and a table that can move up also moves the
			// first page object's book position to its first displayed row.
			for (int i = 0; i < linesInformation.Count; i++)
			{
				LineInformation li = linesInformation[i];
				li.setY(li.getY() - yTranslation);
				for (int j = lineFirstElementIndex; j >= 0 && (j < li.getNextLineFirstElementIndex() && j < pageObjects.Count); j++)
				{
					FlowElement element = pageObjects[j];
					element.setY(element.getY() - yTranslation);
					if (element.isTableElement())
					{
						TableElement te = (TableElement) element;
						if (te.recomputeVisibleArea())
						{						
							li.setHeight(te.getHeight());
							if (te.canMoveUp())
							{
								li.setY(te.getY());
								FlowElement firstElement = pageObjects[0];
								firstElement.setLastSubElementBookPosition(te.getLineBeginPosition(te.getFirstDisplayedLine()));
								firstElement.setStyleDescriptor(te.getStyleDescriptor());
							}
						}
					}
				}
				// A line whose bottom including margin is at or above yMin is dropped.
				// firstElementToRemove ends holding the last selectable element of the lowest
				// dropped line.
				if (li.getY() + li.getHeight() + li.getBottomMargin() <= yMin)
				{
					firstElementToRemove = li.getLastSelectableElement(pageObjects);
					linesInformation.RemoveAt(i);
					i--;
				}
				lineFirstElementIndex = li.getNextLineFirstElementIndex();
			}
			// Removing elements shifts every index, so the line cache is invalidated and the
			// active areas and line indexes are rewritten below.
			if (firstElementToRemove > 0)
			{
				screenlinesEndingFilePosition = null;
				FlowElement breakElementToKeep = pageObjects[firstElementToRemove];
				for (int k=0 ; k<=firstElementToRemove ; k++)
				{
					FlowElement element = pageObjects[0];
					pageObjects.RemoveAt(0);
					removedCount++;
					if (element.isActiveAreaElement())
					{
						// Areas that end inside the removed range leave the cached list entirely.
						// Markers of areas that continue past it are kept for reinsertion.
						if (((ActiveAreaElement) element).activeArea.getEnd() <= firstElementToRemove)
						{
							pageObjectsCachedActiveAreas.Remove(((ActiveAreaElement) element).activeArea);
						}
						else if (((ActiveAreaElement) element).activeArea.getEnd() > firstElementToRemove)
						{
							activeAreaToRemoveFromTheWhole.Add((ActiveAreaElement) element);
						}
					}
				}
				int breakElementToKeepBookPosition = breakElementToKeep.getLastSubElementBookPosition();
				com.selvano.common.parser.styles.StyleDescriptor styleToKeep = breakElementToKeep.getStyleDescriptor();
				// A type-6 break element carrying the last removed element's style and book
				// position becomes the new first element. removedCount drops by one for it.
				pageObjects.Insert(0, new BreakElement(6, styleToKeep, breakElementToKeepBookPosition));
				removedCount--;//after adding of the breakElement
				//visible markers must be visible on the new pageBeginElement :
				int firstVisibleElementIndex = (- 1);
				FlowElement firstVisibleElement = null;
				for (int j=0 ; j<pageObjects.Count ; j++)
				{
					FlowElement element = pageObjects[j];
					if (firstVisibleElementIndex == - 1 && element.isSelectable())
					{
						firstVisibleElementIndex = j;
						firstVisibleElement = element;
						break;
					}
				}
				for (int l=0 ; l<pageObjectsCachedActiveAreas.Count ; l++)
				{
					ActiveArea aa = pageObjectsCachedActiveAreas[l];
					// Cached areas shift by the net number of elements removed. For example,
					// removing 5, adding the break and re-adding 1 marker gives 4 - 1 = 3 here and
					// in the line indexes.
					aa.setBegin((aa.getBegin() - removedCount) + activeAreaToRemoveFromTheWhole.Count);
					aa.setEnd((aa.getEnd() - removedCount) + activeAreaToRemoveFromTheWhole.Count);
				}
				for (int m=0 ; m<activeAreaToRemoveFromTheWhole.Count ; m++)
				{
					ActiveAreaElement scissorMarker = activeAreaToRemoveFromTheWhole[m];
					scissorMarker.setStyleDescriptor(firstVisibleElement.getStyleDescriptor());
					scissorMarker.setLastSubElementBookPosition(firstVisibleElement.getLastSubElementBookPosition());
					// Each kept marker is reinserted at the first selectable element and takes
					// that element's style and position, so its area begins there.
					scissorMarker.activeArea.setBegin(firstVisibleElementIndex);
					pageObjects.Insert(firstVisibleElementIndex, scissorMarker);
					removedCount--;
				}

				for (int n=0 ; n<linesInformation.Count ; n++)
				{
					LineInformation li = linesInformation[n];
					li.setNextLineFirstElementIndex(li.getNextLineFirstElementIndex() - removedCount);
				}
			}
			// The result is the end of the last remaining line: the table's end for a table line,
			// otherwise the last position of that line's final element. With no lines left, the
			// page begin position is returned.
			int lastPosition = (- 1);
			if (linesInformation.Count > 0)
			{
				LineInformation li = linesInformation[linesInformation.Count - 1];
				if (li.containsTable())
				{
					lastPosition = li.getTableElement().getTableAbsoluteEndPosition();
				}
				else
				{
					lastPosition = pageObjects[li.getNextLineFirstElementIndex() - 1].getLastSubElementBookPosition();
				}
			}
			else
			{
				lastPosition = getPageBeginPosition();
			}
			// Cleared so getPageBeginTagAndAttributeStack recomputes the stack for the new first
			// position.
			pageBeginTagAndAttributeStack = null;
			return lastPosition;
		}

		/// <summary>
		/// Per-page copy of the table layout in progress and a flag for whether a table is still
		/// being laid out. resetTableData clears both.
		/// </summary>
		internal class PageTableData
		{
			internal TableLayout currentTableData;

			internal bool tableInProgress;

			public PageTableData()
			{
				resetTableData();
			}

			public void resetTableData()
			{
				currentTableData = null;
				tableInProgress = false;
			}
		}
	}
}
