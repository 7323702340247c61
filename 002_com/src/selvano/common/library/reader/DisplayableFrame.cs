using System;
using System.Collections.Generic;
using System.Text;
using com.amazon.system.drawing;
using com.selvano.common.parser.styles;

namespace com.selvano.common.library.reader
{
	/// <summary>
	/// A laid-out page as it is shown: it draws the page with, on top, the selected words, the
	/// search hit and the selected active area, and it answers where words, lines and active areas
	/// are on the screen. The page of a table cell is drawn at an offset on the screen.
	/// </summary>
	public class DisplayableFrame
	{
		internal readonly SelectableActiveAreas activeAreaSelection;
		internal LayoutedFrame layoutedPage;
		internal int marginX;
		internal int marginY;
		internal readonly TableViewPort tableViewPort;
		internal readonly WordSelection wordSelection;

		private int offsetX;
		private int offsetY;

		public DisplayableFrame()
		{
			wordSelection = new WordSelection(this);
			activeAreaSelection = new SelectableActiveAreas(this);
			tableViewPort = new TableViewPort(this);
		}

		internal void drawPage(Graphics graphics, int width, int height, int bgColor, bool drawSelection)
		{
			drawPage(graphics, 0, 0, width, height, bgColor, drawSelection);
		}

		internal void drawPage(Graphics graphics, int x, int y, int width, int height, int bgColor, bool drawSelection)
		{
			if (layoutedPage == null)
			{
				return;
			}
			layoutedPage.drawPage(graphics, x, y, width, height, bgColor);
			if (graphics == null)
			{
				return;
			}
			wordSelection.draw(graphics, x, y);
			if (drawSelection)
			{
				activeAreaSelection.draw(graphics);
			}
		}

		internal void releaseAll()
		{
			layoutedPage = null;
			wordSelection.reset();
			activeAreaSelection.reset();
		}

		/// <summary>
		/// Where the page is on the screen.
		/// </summary>
		internal void setOffset(int x, int y)
		{
			if (x != offsetX || y != offsetY)
			{
				offsetX = x;
				offsetY = y;
				wordSelection.setObjectPlacementAsDirty();
				activeAreaSelection.emptyCache();
			}
		}

		internal void setPage(LayoutedFrame page)
		{
			layoutedPage = page;
			wordSelection.reset();
			activeAreaSelection.reset();
		}

		private List<FlowElement> getPageObjects()
		{
			return layoutedPage == null ? new List<FlowElement>() : layoutedPage.pageObjects;
		}

		/// <summary>
		/// The screen rectangles the shown elements from begin to end (indexes, both included)
		/// cover, one per line.
		/// </summary>
		internal static List<Rectangle> getRectangles(List<FlowElement> pageObjects, int begin, int end, int left, int top)
		{
			List<Rectangle> rectangles = new List<Rectangle>();
			Rectangle current = null;
			for (int i = Math.Max(0, begin); i <= end && i < pageObjects.Count; i++)
			{
				FlowElement element = pageObjects[i];
				if (element.isBreakElement() || element.isActiveAreaElement() || (element.getWidth() <= 0 && element.getHeight() <= 0))
				{
					continue;
				}
				Rectangle r = new Rectangle(left + element.getX(), top + element.getY(), element.getWidth(), element.getHeight());
				if (current != null && r.y < current.y + current.height && current.y < r.y + r.height)
				{
					current.add(r);
				}
				else
				{
					current = r;
					rectangles.Add(current);
				}
			}
			return rectangles;
		}

		/// <summary>
		/// The text the words and texts from begin to end (indexes, both included) show,
		/// separated by blanks.
		/// </summary>
		internal static string getText(List<FlowElement> pageObjects, int begin, int end)
		{
			StringBuilder text = new StringBuilder();
			for (int i = Math.Max(0, begin); i <= end && i < pageObjects.Count; i++)
			{
				FlowElement element = pageObjects[i];
				if ((element.isWordElement() || element.isTextElement()) && !element.isHyphenElement() && element.ToString().Length > 0)
				{
					if (text.Length > 0 && !(i > 0 && pageObjects[i - 1].isHyphenElement()))
					{
						text.Append(' ');
					}
					text.Append(element.ToString());
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// One selectable active area on the screen, with the page objects it covers.
		/// </summary>
		public class SelectableActiveArea
		{
			internal readonly ActiveArea activeArea;
			internal readonly int begin;
			internal readonly int end;
			internal readonly List<FlowElement> pageObjects;
			internal readonly List<Rectangle> rectangles;

			internal SelectableActiveArea(ActiveArea activeArea, List<FlowElement> pageObjects, int left, int top)
			{
				this.activeArea = activeArea;
				this.pageObjects = pageObjects;
				begin = activeArea.getBegin();
				end = activeArea.getEnd() < 0 ? pageObjects.Count - 1 : activeArea.getEnd();
				rectangles = getRectangles(pageObjects, begin, end, left, top);
			}

			internal bool contains(int x, int y, int margin)
			{
				foreach (Rectangle r in rectangles)
				{
					if (x >= r.x - margin && x <= r.x + r.width + margin && y >= r.y - margin && y <= r.y + r.height + margin)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The active areas of the page (links, images, titles, notes, also inside tables) in the
		/// order they are shown, and the one selected.
		/// </summary>
		public class SelectableActiveAreas
		{
			private readonly DisplayableFrame frame;
			private List<SelectableActiveArea> areas;
			private int selected = -1;
			private bool selectionEnabled;

			internal SelectableActiveAreas(DisplayableFrame frame)
			{
				this.frame = frame;
			}

			internal void draw(Graphics graphics)
			{
				SelectableActiveArea area = getSelected();
				if (!selectionEnabled || area == null)
				{
					return;
				}
				int previousColor = graphics.getColor();
				graphics.setColor(StyleDescriptor.linkColor);
				foreach (Rectangle r in area.rectangles)
				{
					graphics.drawLine(r.x, r.y + r.height - 1, r.x + r.width, r.y + r.height - 1);
				}
				graphics.setColor(previousColor);
			}

			internal void emptyCache()
			{
				areas = null;
			}

			internal int getActiveObjectCount()
			{
				return getActiveAreaList().Count;
			}

			/// <summary>
			/// The index of the area at the point, with margin pixels around each area, or -1.
			/// </summary>
			internal int getActiveObjectIndexAt(int x, int y, int margin)
			{
				List<SelectableActiveArea> list = getActiveAreaList();
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i].contains(x, y, margin))
					{
						return i;
					}
				}
				return -1;
			}

			internal List<SelectableActiveArea> getActiveAreaList()
			{
				if (areas == null)
				{
					areas = new List<SelectableActiveArea>();
					LayoutedFrame page = frame.layoutedPage;
					if (page != null)
					{
						addAreas(page.pageObjectsCachedActiveAreas, page.pageObjects);
						addAreas(page.decorationActiveAreas, page.pageObjects);
						foreach (FlowElement element in page.pageObjects)
						{
							if (element.isTableElement())
							{
								areas.AddRange(((TableElement)element).getActiveAreaList());
							}
						}
						areas.Sort(compareOnScreen);
					}
				}
				return areas;
			}

			/// <summary>
			/// The words of the selected area.
			/// </summary>
			internal string getCorrespondingWords()
			{
				SelectableActiveArea area = getSelected();
				return area == null ? null : getText(area.pageObjects, area.begin, area.end);
			}

			/// <summary>
			/// The image record of the selected area: the one it links to, or else the first image
			/// it covers; -1 when there is none.
			/// </summary>
			internal int getImageRecordIndex()
			{
				SelectableActiveArea area = getSelected();
				if (area == null)
				{
					return -1;
				}
				if (area.activeArea.getImageRecordIndex() >= 0)
				{
					return area.activeArea.getImageRecordIndex();
				}
				for (int i = Math.Max(0, area.begin); i <= area.end && i < area.pageObjects.Count; i++)
				{
					if (area.pageObjects[i].isImageElement())
					{
						return ((ImageElement)area.pageObjects[i]).getImageRecordIndex();
					}
				}
				return -1;
			}

			/// <summary>
			/// The lines the selected area covers, or null when none is selected.
			/// </summary>
			internal LineMetrics[] getSelectableObjetPositions()
			{
				SelectableActiveArea area = getSelected();
				if (area == null)
				{
					return null;
				}
				LineMetrics[] lines = new LineMetrics[area.rectangles.Count];
				for (int i = 0; i < lines.Length; i++)
				{
					lines[i] = new LineMetrics(area.rectangles[i].y, area.rectangles[i].height);
				}
				return lines;
			}

			internal ActiveArea getSelectedActiveArea()
			{
				SelectableActiveArea area = getSelected();
				return area == null ? null : area.activeArea;
			}

			internal bool isSelectionEnabled()
			{
				return selectionEnabled;
			}

			internal void reset()
			{
				areas = null;
				selected = -1;
				selectionEnabled = false;
			}

			internal void selectActiveObjectIndex(int index)
			{
				selected = index;
			}

			internal void setSelectionEnabled(bool enabled)
			{
				selectionEnabled = enabled;
			}

			private void addAreas(List<ActiveArea> activeAreas, List<FlowElement> pageObjects)
			{
				foreach (ActiveArea activeArea in activeAreas)
				{
					if (activeArea.getBegin() < 0)
					{
						continue;
					}
					SelectableActiveArea area = new SelectableActiveArea(activeArea, pageObjects, frame.offsetX, frame.offsetY);
					if (area.rectangles.Count > 0)
					{
						areas.Add(area);
					}
				}
			}

			private static int compareOnScreen(SelectableActiveArea a, SelectableActiveArea b)
			{
				Rectangle ra = a.rectangles[0];
				Rectangle rb = b.rectangles[0];
				return ra.y != rb.y ? ra.y.CompareTo(rb.y) : ra.x.CompareTo(rb.x);
			}

			private SelectableActiveArea getSelected()
			{
				List<SelectableActiveArea> list = getActiveAreaList();
				return selected >= 0 && selected < list.Count ? list[selected] : null;
			}
		}

		/// <summary>
		/// Moves the tables of the page sideways, each by at most the part of it that does not fit.
		/// </summary>
		public class TableViewPort
		{
			private readonly DisplayableFrame frame;

			internal TableViewPort(DisplayableFrame frame)
			{
				this.frame = frame;
			}

			internal void reset()
			{
				foreach (FlowElement element in frame.getPageObjects())
				{
					if (element.isTableElement())
					{
						((TableElement)element).resetViewPort();
					}
				}
				invalidate();
			}

			internal void setViewPortForTable(int x)
			{
				foreach (FlowElement element in frame.getPageObjects())
				{
					if (element.isTableElement())
					{
						TableElement table = (TableElement)element;
						table.updateXDrawOffset(-Math.Min(x, Math.Max(0, table.getTableWidth() - table.getWidth())));
					}
				}
				invalidate();
			}

			private void invalidate()
			{
				frame.wordSelection.setObjectPlacementAsDirty();
				frame.activeAreaSelection.emptyCache();
			}
		}

		/// <summary>
		/// The words and images of the page (also inside tables) as they are shown, by lines, and
		/// the ones selected; also the search hit shown on the page.
		/// </summary>
		public class WordSelection
		{
			private const int FIRST_WORDS_COUNT = 8;

			private readonly DisplayableFrame frame;
			private Range decoration;
			private List<LineInfo> lines;
			private List<SelectableObject> objects;
			private int selectionBegin = -1;
			private int selectionColor = 0xC0C0C0;
			private bool selectionEnabled;
			private int selectionEnd = -1;

			internal WordSelection(DisplayableFrame frame)
			{
				this.frame = frame;
			}

			/// <summary>
			/// Shows the book range as a search hit.
			/// </summary>
			internal void addDecoration(Range range)
			{
				decoration = range;
				foreach (FlowElement element in frame.getPageObjects())
				{
					if (element.isTableElement())
					{
						((TableElement)element).setTemporaryDecoration(range);
					}
				}
			}

			/// <summary>
			/// Lists the objects and lines of the page as shown at the given screen offset; their
			/// numbers start at objectIndex and lineAdd, those of a table cell after the ones
			/// before it.
			/// </summary>
			internal void computeSelectableObjects(int objectIndex, int lineAdd, int offsetX, int offsetY)
			{
				objects = new List<SelectableObject>();
				lines = new List<LineInfo>();
				List<FlowElement> pageObjects = frame.getPageObjects();
				LineInfo line = null;
				for (int i = 0; i < pageObjects.Count; i++)
				{
					FlowElement element = pageObjects[i];
					if (element.isTableElement())
					{
						TableElement table = (TableElement)element;
						table.computeSelectableObjects(objectIndex + objects.Count, lineAdd + lines.Count);
						lines.AddRange(table.getLineOffsetList());
						objects.AddRange(table.getSelectableObjects());
						line = null;
						continue;
					}
					if (!isSelectableObject(element))
					{
						continue;
					}
					SelectableObject o = new SelectableObject(element, pageObjects, i, offsetX, offsetY);
					if (line == null || o.y >= line.y + line.height)
					{
						line = new LineInfo(o.y, o.height, objectIndex + objects.Count);
						lines.Add(line);
					}
					else if (o.y + o.height > line.y + line.height)
					{
						line.height = o.y + o.height - line.y;
					}
					line.lastObject = objectIndex + objects.Count;
					o.line = lineAdd + lines.Count - 1;
					objects.Add(o);
				}
			}

			/// <summary>
			/// Starts the selection on the first word of the page; false when the page has none.
			/// </summary>
			internal bool enterWordSelectionMode()
			{
				selectionEnabled = true;
				int first = nextWord(-1, 1);
				setSelection(first, first);
				return first >= 0;
			}

			/// <summary>
			/// Moves the begin (LEFT) or the end (RIGHT) of the selection one word further.
			/// </summary>
			internal bool expandWordSelection(int direction)
			{
				if (selectionBegin < 0)
				{
					return false;
				}
				if (direction == BookViewManager.WordSelection.RIGHT)
				{
					int next = nextWord(selectionEnd, 1);
					if (next < 0)
					{
						return false;
					}
					selectionEnd = next;
					return true;
				}
				if (direction == BookViewManager.WordSelection.LEFT)
				{
					int previous = nextWord(selectionBegin, -1);
					if (previous < 0)
					{
						return false;
					}
					selectionBegin = previous;
					return true;
				}
				return false;
			}

			/// <summary>
			/// The screen line of the page that holds the book position (the first such line for a
			/// begin, the last for an end), or -1.
			/// </summary>
			internal int getLineFromPosition(int position, bool isBegin)
			{
				List<SelectableObject> list = getSelectableObjects();
				int line = -1;
				foreach (SelectableObject o in list)
				{
					if (isBegin && o.getEndPosition() >= position)
					{
						return o.line;
					}
					if (!isBegin && o.getBeginPosition() <= position)
					{
						line = o.line;
					}
				}
				return line;
			}

			internal List<LineInfo> getLineOffsetList()
			{
				ensureComputed();
				return lines;
			}

			/// <summary>
			/// The lines the selection covers.
			/// </summary>
			internal LineMetrics[] getLinePositions()
			{
				List<LineMetrics> metrics = new List<LineMetrics>();
				if (selectionBegin >= 0)
				{
					foreach (LineInfo line in getLineOffsetList())
					{
						if (line.lastObject >= selectionBegin && line.firstObject <= selectionEnd)
						{
							metrics.Add(new LineMetrics(line.y, line.height));
						}
					}
				}
				return metrics.ToArray();
			}

			/// <summary>
			/// The first words of the page, to name a bookmark.
			/// </summary>
			internal string getPageFirstWords()
			{
				StringBuilder text = new StringBuilder();
				int count = 0;
				foreach (SelectableObject o in getSelectableObjects())
				{
					if (o.text == null || o.text.Length == 0)
					{
						continue;
					}
					if (text.Length > 0)
					{
						text.Append(' ');
					}
					text.Append(o.text);
					if (++count >= FIRST_WORDS_COUNT)
					{
						break;
					}
				}
				return text.ToString();
			}

			internal List<SelectableObject> getSelectableObjects()
			{
				ensureComputed();
				return objects;
			}

			internal string getSelectedWords()
			{
				StringBuilder text = new StringBuilder();
				if (selectionBegin >= 0)
				{
					List<SelectableObject> list = getSelectableObjects();
					for (int i = selectionBegin; i <= selectionEnd && i < list.Count; i++)
					{
						if (list[i].text == null || list[i].text.Length == 0)
						{
							continue;
						}
						if (text.Length > 0)
						{
							text.Append(' ');
						}
						text.Append(list[i].text);
					}
				}
				return text.ToString();
			}

			/// <summary>
			/// The book position just before the first selected word, or -1.
			/// </summary>
			internal int getSelectionBeginPosition()
			{
				List<SelectableObject> list = getSelectableObjects();
				return selectionBegin >= 0 && selectionBegin < list.Count ? list[selectionBegin].getBeginPosition() : -1;
			}

			/// <summary>
			/// The book position at the end of the last selected word, or -1.
			/// </summary>
			internal int getSelectionEndPosition()
			{
				List<SelectableObject> list = getSelectableObjects();
				return selectionEnd >= 0 && selectionEnd < list.Count ? list[selectionEnd].getEndPosition() : -1;
			}

			internal bool isSelectionEnabled()
			{
				return selectionEnabled;
			}

			internal void reset()
			{
				objects = null;
				lines = null;
				decoration = null;
				selectionBegin = -1;
				selectionEnd = -1;
				selectionEnabled = false;
			}

			/// <summary>
			/// Selects every word of the screen line number; false when there is no such line.
			/// </summary>
			internal bool selectLine(int number)
			{
				List<LineInfo> list = getLineOffsetList();
				if (number < 0 || number >= list.Count)
				{
					return false;
				}
				selectionEnabled = true;
				setSelection(list[number].firstObject, list[number].lastObject);
				return true;
			}

			/// <summary>
			/// Selects from the word at or before the first point to the word at or before the
			/// second one, in reading order.
			/// </summary>
			internal bool selectTextBetween(int x1, int y1, int x2, int y2)
			{
				int begin = objectBefore(x1, y1);
				int end = objectBefore(x2, y2);
				if (begin < 0 || end < begin)
				{
					return false;
				}
				selectionEnabled = true;
				setSelection(begin, end);
				return true;
			}

			/// <summary>
			/// Selects the word after (RIGHT) or before (LEFT) the selection.
			/// </summary>
			internal bool selectWord(int direction)
			{
				int next;
				if (direction == BookViewManager.WordSelection.RIGHT)
				{
					next = nextWord(selectionEnd, 1);
				}
				else if (direction == BookViewManager.WordSelection.LEFT)
				{
					next = nextWord(selectionBegin < 0 ? getSelectableObjects().Count : selectionBegin, -1);
				}
				else
				{
					return false;
				}
				if (next < 0)
				{
					return false;
				}
				selectionEnabled = true;
				setSelection(next, next);
				return true;
			}

			internal void setObjectPlacementAsDirty()
			{
				objects = null;
				lines = null;
			}

			internal void setSelectionColor(int color)
			{
				selectionColor = color;
			}

			internal void setSelectionEnabled(bool enabled)
			{
				selectionEnabled = enabled;
				if (!enabled)
				{
					setSelection(-1, -1);
				}
			}

			/// <summary>
			/// Draws the search hit and the selected words over the page drawn at left, top.
			/// </summary>
			internal void draw(Graphics graphics, int left, int top)
			{
				LayoutedFrame page = frame.layoutedPage;
				if (decoration != null && page.decorationGenerator != null)
				{
					Range indexes = LayoutedFrame.getPageObjectIndexesFromFilePositions(page.pageObjects, new Range(decoration.begin, decoration.end));
					if (indexes.begin >= 0 && indexes.end >= indexes.begin)
					{
						page.decorationGenerator.getDecoration(indexes.begin, indexes.end, page.pageObjects, DecorationGenerator.DT_SEARCH_HIGHLIGHT)
							.draw(graphics, left, top, false, Decoration.DRAW_WITH_TEXT);
					}
				}
				if (!selectionEnabled || selectionBegin < 0)
				{
					return;
				}
				List<SelectableObject> list = getSelectableObjects();
				int previousColor = graphics.getColor();
				for (int i = selectionBegin; i <= selectionEnd && i < list.Count; i++)
				{
					SelectableObject o = list[i];
					graphics.setColor(selectionColor);
					graphics.fillRect(o.x, o.y, o.width, o.height);
					LayoutedFrame.drawText(o.pageObjects, graphics, o.x - o.element.getX(), o.y - o.element.getY(), o.index, o.index + 1);
				}
				graphics.setColor(previousColor);
			}

			private void ensureComputed()
			{
				if (objects == null)
				{
					computeSelectableObjects(0, 0, frame.offsetX, frame.offsetY);
				}
			}

			private static bool isSelectableObject(FlowElement element)
			{
				if (!element.isSelectable() || element.isHyphenElement())
				{
					return false;
				}
				return element.isImageElement() || element.ToString().Length > 0;
			}

			/// <summary>
			/// The next (step 1) or previous (step -1) word from the object from, or -1.
			/// </summary>
			private int nextWord(int from, int step)
			{
				List<SelectableObject> list = getSelectableObjects();
				for (int i = from + step; i >= 0 && i < list.Count; i += step)
				{
					if (list[i].text != null && list[i].text.Length > 0)
					{
						return i;
					}
				}
				return -1;
			}

			/// <summary>
			/// The last object that begins at or before the point in reading order, or -1.
			/// </summary>
			private int objectBefore(int x, int y)
			{
				List<SelectableObject> list = getSelectableObjects();
				int found = -1;
				for (int i = 0; i < list.Count; i++)
				{
					SelectableObject o = list[i];
					if (o.y + o.height <= y || (o.y <= y && o.x <= x))
					{
						found = i;
					}
				}
				return found;
			}

			private void setSelection(int begin, int end)
			{
				selectionBegin = begin;
				selectionEnd = end;
			}

			/// <summary>
			/// A line of the page on the screen, with the first and last objects on it.
			/// </summary>
			public class LineInfo
			{
				internal int firstObject;
				internal int height;
				internal int lastObject;
				internal int y;

				internal LineInfo(int y, int height, int firstObject)
				{
					this.y = y;
					this.height = height;
					this.firstObject = firstObject;
					lastObject = firstObject;
				}
			}

			/// <summary>
			/// A word or an image on the screen: the element, the page objects it belongs to and
			/// its index there, its screen rectangle, its screen line and its text.
			/// </summary>
			public class SelectableObject
			{
				internal readonly FlowElement element;
				internal readonly int height;
				internal readonly int index;
				internal int line;
				internal readonly List<FlowElement> pageObjects;
				internal readonly string text;
				internal readonly int width;
				internal readonly int x;
				internal readonly int y;

				internal SelectableObject(FlowElement element, List<FlowElement> pageObjects, int index, int offsetX, int offsetY)
				{
					this.element = element;
					this.pageObjects = pageObjects;
					this.index = index;
					x = offsetX + element.getX();
					y = offsetY + element.getY();
					width = element.getWidth();
					height = element.getHeight();
					text = element.isImageElement() ? null : element.ToString();
				}

				/// <summary>
				/// Elements keep the book position at their end, so the word begins after the
				/// position one before its first character.
				/// </summary>
				internal int getBeginPosition()
				{
					return element.getFirstSubElementBookPosition() - 1;
				}

				internal int getEndPosition()
				{
					return element.getLastSubElementBookPosition();
				}
			}
		}
	}
}
