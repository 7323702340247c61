/*
 * Holds the layout of one rendered page and turns it into hit areas for links, zooms and images,
 * and into groups of rectangles for highlights and notes. updatePositions must run first, because
 * it stores the page lines and margins and derives the page's start, first-words end and end
 * positions. computeDecorations then splits the annotations into highlights (type 2) and notes
 * (type 1) and calls updateAreas. updateAreas walks every word, offsets and pads its box, and
 * feeds it to the active-area and annotation builders, which merge consecutive words of one link
 * or annotation into one box per line through UpdateZone. The hit-test methods pick, among the
 * areas containing a point, the one whose bounding-box centre is nearest, and empty resets
 * everything so the page can be reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.selvano.common.log;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.system.drawing;
namespace com.amazon.kcp.reader.models.Internal
{
    public class CTPZPage
    {
        /// <summary>
        /// Bit values, so getLinkArea can OR several into one mask; each active area's type holds a
        /// single one of them.
        /// </summary>
        public const int NOTES = 0x1;
        public const int DIRECT_LINK = 0x2;
        public const int MENU_LINK = 0x4;
        public const int ZOOM = 0x8;
        public const int IMAGE = 0x10;
        public const int UNKNOWN = 0x20;

        /// <summary>
        /// These stay -1 until updatePositions runs, and empty sets them back to -1.
        /// </summary>
        public int startPosID = -1;
        public int pageEndPosID = -1;
        public int firstWordsEndPosID = -1;

        /// <summary>
        /// updatePositions copies this into the three positions before reading the lines, so it
        /// stands as the page range when there are no lines.
        /// </summary>
        public int viewerPos = -1;

        public BufferedImageExtended offscreen = null;

        /// <summary>
        /// Laid-out lines set by updatePositions; updateAreas builds no areas while this is null.
        /// </summary>
        private com.amazon.foundation.util.List pageLines_ = null;

        /// <summary>
        /// Box of a word or of a merged run of words; lastLineY and lastWordX hold the line and
        /// word indexes (not coordinates) of the last word merged in, which UpdateZone compares to
        /// decide whether the next word follows it.
        /// </summary>
        public sealed class STopazItemPosition
        {
            public Rectangle pos;
            public int lastLineY;
            public int lastWordX;
            public bool isFirstLine;

            public STopazItemPosition()
            {
                pos = new Rectangle();
                lastLineY = -1;
                lastWordX = -1;
                isFirstLine = true;
            }

            public STopazItemPosition(STopazItemPosition other)
            {
                pos = new Rectangle(other.pos);
                lastLineY = other.lastLineY;
                lastWordX = other.lastWordX;
                isFirstLine = other.isFirstLine;
            }

            public STopazItemPosition(Rectangle pos, int lastLineY,
                                      int lastWordX, bool isFirstLine)
            {
                this.pos = new Rectangle(pos);
                this.lastLineY = lastLineY;
                this.lastWordX = lastWordX;
                this.isFirstLine = isFirstLine;
            }
        }

        /// <summary>
        /// One interactive callback's area; positions is a list of runs, each a list of per-line
        /// boxes, and addNewArea only appends to the last run.
        /// </summary>
        public sealed class STopazActiveArea
        {
            public com.amazon.foundation.util.Internal.ArrayList positions =
                new com.amazon.foundation.util.Internal.ArrayList(); // inv : array of list of STopazItemPosition
            public com.amazon.topaz.Callback callback;
            public int type;
            public int typeIndex = -1;

            public STopazActiveArea(STopazItemPosition position, com.amazon.topaz.Callback callback, int type,
                                    int typeIndex)
            {
                this.callback = callback;
                this.type = type;
                this.typeIndex = typeIndex;
                positions = new com.amazon.foundation.util.Internal.ArrayList();
                // Opens the first run, which addNewArea then fills.
                positions.add(new com.amazon.foundation.util.Internal.ArrayList());
                addNewArea(position);
            }

            public void addNewArea(STopazItemPosition position)
            {
                position.isFirstLine = true;     // if we add a new area, the first word added is necessarily on the first line
                ((com.amazon.foundation.util.Internal.ArrayList)positions[positions.size() - 1]).add(
                    new CTPZPage.STopazItemPosition(position));
            }

            public bool contains(int x, int y, int margin)
            {
                for (int areaIndex = 0; areaIndex < positions.size(); areaIndex++)
                {
                    for (int lineIndex = 0; lineIndex < ((com.amazon.foundation.util.Internal.ArrayList)positions[areaIndex]).size(); lineIndex++)
                    {
                        com.amazon.system.drawing.Rectangle areaPosition =
                            ((CTPZPage.STopazItemPosition)((com.amazon.foundation.util.Internal.ArrayList)positions[areaIndex])[lineIndex]).pos;
                        // The expansion is undone on both return paths, so the stored box is left
                        // at its size.
                        areaPosition.expand(margin, margin);
                        if (areaPosition.contains(x, y))
                        {
                            areaPosition.expand(-margin, -margin);
                            return true;
                        }
                        areaPosition.expand(-margin, -margin);
                    }
                }
                return false;
            }

            public com.amazon.system.drawing.Rectangle getBoundingRect()
            {
                // Union of every box in every run; getActiveArea measures distance to its centre.
                com.amazon.system.drawing.Rectangle zoneRect =
                    new com.amazon.system.drawing.Rectangle();

                for (int areaIndex = 0; areaIndex < positions.size(); areaIndex++)
                {
                    for (int lineIndex = 0; lineIndex < ((com.amazon.foundation.util.Internal.ArrayList)positions[areaIndex]).size(); lineIndex++)
                    {
                        zoneRect.add(
                            ((CTPZPage.STopazItemPosition)((com.amazon.foundation.util.Internal.ArrayList)positions[areaIndex])[lineIndex]).pos);
                    }
                }
                return zoneRect;
            }
        }

        public sealed class STopazAnnotationArea
        {
            public com.amazon.foundation.util.Internal.ArrayList areas =
                new com.amazon.foundation.util.Internal.ArrayList(); // [STopazItemPosition]
            /// <summary>
            /// index is the annotation's position in the array given to computeDecorations;
            /// typeIndex is its position within the highlight or note list built there.
            /// </summary>
            public int index;
            public int typeIndex = -1;

            public STopazAnnotationArea(STopazItemPosition position, int index, int typeIndex)
            {
                this.index = index;
                this.typeIndex = typeIndex;
                this.areas.add(new STopazItemPosition(position));
            }

            public bool Contains(int x, int y, int margin)
            {
                for (int i = 0; i < areas.size(); ++i)
                {
                    Rectangle r = new Rectangle(((STopazItemPosition)areas.get(i)).pos);
                    // Expands a copy, so the stored box keeps its size across hit tests.
                    r.expand(margin, margin);
                    if (r.contains(x, y)) return true;
                }
                return false;
            }

            public Rectangle GetBoundingRect()
            {
                Rectangle r = new Rectangle();
                for (int i = 0; i < areas.size(); ++i)
                {
                    r.add(((STopazItemPosition)areas.get(i)).pos);
                }
                return r;
            }

            /// <summary>
            /// The bar spans from x 0 over the given width at the annotation's height; with width
            /// 40 and a bounding box at y 120 and height 30 it is (0, 120, 40, 30).
            /// </summary>
            public Rectangle GetMarginArea(int width)
            {
                Rectangle r =  GetBoundingRect();
                return new Rectangle(0, r.y, width, r.height);
            }
        }

        public sealed class STopazAnnotationData
        {
            /// <summary>
            /// Inclusive item-ID span of one annotation, plus its index in the annotation array.
            /// </summary>
            public readonly int start;
            public readonly int end;
            public readonly int index;

            public STopazAnnotationData(int start, int end, int index)
            {
                this.start = start;
                this.end = end;
                this.index = index;
            }
        }

        public sealed class STopazAnnotationVisualData
        {
            public readonly com.amazon.foundation.util.List rectangles;
            public readonly int typeIndex;

            public STopazAnnotationVisualData(com.amazon.foundation.util.List rectangles,
                                              int typeIndex)
            {
                // Builds a new list from the given rectangles and keeps it behind an unmodifiable
                // wrapper.
                this.rectangles = com.amazon.foundation.util.Collections.unmodifiableList(new com.amazon.foundation.util.Internal.ArrayList((com.amazon.foundation.util.Collection)rectangles));
                this.typeIndex = typeIndex;
            }
        }

        /// <summary>
        /// Link and zoom areas; image callbacks are kept apart in imageCallbacks.
        /// </summary>
        private com.amazon.foundation.util.Internal.ArrayList activeAreas = new com.amazon.foundation.util.Internal.ArrayList(); // [STopazActiveArea]
        private com.amazon.foundation.util.Internal.ArrayList highlightAreas = new com.amazon.foundation.util.Internal.ArrayList(); // [STopazAnnotationArea]
        private com.amazon.foundation.util.Internal.ArrayList imageCallbacks = new com.amazon.foundation.util.Internal.ArrayList(); // [Callback]
        /// <summary>
        /// Set by updateAreas from a line whose first callback has the label tested there, and
        /// added to every image rectangle.
        /// </summary>
        private Point imageOffset = new Point();
        private com.amazon.foundation.util.Internal.ArrayList noteAreas = new com.amazon.foundation.util.Internal.ArrayList(); // [STopazAnnotationArea]
        private bool _isValid = true;
        /// <summary>
        /// Page margins from updatePositions, added to every word and image box; marginX is also
        /// the width of the note margin bars.
        /// </summary>
        private int marginX = 0, marginY = 0;

        public CTPZPage()
        {
            this.empty();
        }

        public bool computeDecorations(CTPZAnnotation[] annotationsList)
        {
            com.amazon.foundation.util.Internal.ArrayList highlightLocations =
                new com.amazon.foundation.util.Internal.ArrayList(); // [STopazAnnotationData]
            com.amazon.foundation.util.Internal.ArrayList noteLocations =
                new com.amazon.foundation.util.Internal.ArrayList(); // [STopazAnnotationData]

            // A null array gives no decorations; entries of other types, such as bookmarks and the
            // last-position record, are skipped.
            for (int ai = 0; annotationsList != null && ai < (annotationsList.Length); ai++)
            {
                CTPZAnnotation currentAnnotation = (CTPZAnnotation)annotationsList[ai];

                if (currentAnnotation != null)
                {
                    if (currentAnnotation.getType() == 2)
                    {
                        // Keeps ai so the areas can point back to this annotation in the given
                        // array.
                        CTPZPage.STopazAnnotationData annotationData =
                            new CTPZPage.STopazAnnotationData(
                                currentAnnotation.getBegin(),
                                currentAnnotation.getEnd(),
                                ai);
                        highlightLocations.add(annotationData);
                    }
                    else if (currentAnnotation.getType() == 1)
                    {
                        CTPZPage.STopazAnnotationData noteData =
                            new CTPZPage.STopazAnnotationData(
                                currentAnnotation.getBegin(),
                                currentAnnotation.getEnd(),
                                ai);
                        noteLocations.add(noteData);
                    }
                }
            }
            // Rebuilds all three area lists from pageLines_, so updatePositions must have run
            // first.
            this.updateAreas(highlightLocations, noteLocations);
            // True when the page has any link, highlight or note area to draw.
            return (this.activeAreas.size() > 0 ||
                    this.highlightAreas.size() > 0 ||
                    this.noteAreas.size() > 0);
        }

        public void empty()
        {
            this.viewerPos = -1;
            this.startPosID = -1;
            this.firstWordsEndPosID = -1;
            this.pageEndPosID = -1;
            this.imageOffset.move(0, 0);

            this.activeAreas.clear();
            this.highlightAreas.clear();
            this.noteAreas.clear();
            this.imageCallbacks.clear();

            this.marginX = 0;
            this.marginY = 0;

            // Dropping the lines makes updateAreas build nothing until updatePositions runs again.
            this.pageLines_ = null;

            this.offscreen = null;

            this._isValid = true;
        }

        /// <summary>
        /// Returns the index of the hit area whose centre is nearest to (x, y), or -1. The index
        /// refers to the filtered list from getAllActiveAreas, or to activeAreas when ZOOM is in
        /// the mask, since only that list holds zoom areas. Squared distance avoids a square root;
        /// for example a centre 3 right and 4 down gives 25.
        /// </summary>
        private int getActiveArea(int x, int y, int types, int margin)
        {
            int bestArea = -1;
            int bestDistance = Int32.MaxValue;
            com.amazon.foundation.util.List activeAreas = (types & CTPZPage.ZOOM) != 0 ? this.activeAreas : this.getAllActiveAreas();
            for (int i = 0; i < activeAreas.size(); ++i)
            {
                STopazActiveArea area = (STopazActiveArea)activeAreas.get(i);
                // Mask test: for getLinkArea's mask DIRECT_LINK|MENU_LINK|NOTES (0x7), a ZOOM area
                // (0x8) gives 0 and is skipped.
                if ((area.type & types) == 0) continue;     // not the right area type
                if (area.contains(x, y, margin))
                {
                    com.amazon.system.drawing.Rectangle bbox = area.getBoundingRect();
                    int dx = bbox.x + (bbox.width / 2) - x;
                    int dy = bbox.y + (bbox.height / 2) - y;
                    int d = (dx * dx) + (dy * dy);
                    // Strict less-than keeps the earlier area when two centres are equally far.
                    if (d < bestDistance)
                    {
                        bestDistance = d;
                        bestArea = i;
                    }
                }
            }
            return bestArea;
        }

        public int getActiveAreaCount()
        {
            return this.activeAreas.size();
        }

        public com.amazon.foundation.util.Internal.ArrayList getAllActiveAreaPositions(
            bool getFullscreenAreas)
        {
            com.amazon.foundation.util.Internal.ArrayList areaPositions =
                new com.amazon.foundation.util.Internal.ArrayList(); // [Rectangle]
            // Flattens every box of every run of every area into one list of rectangles.
            for (int area = 0; area < this.activeAreas.size(); area++)
            {
                com.amazon.foundation.util.Internal.ArrayList positions =
                    ((STopazActiveArea)this.activeAreas[area]).positions;
                for (int lines = 0; lines < positions.size(); lines++)
                {
                    com.amazon.foundation.util.Internal.ArrayList linePositions =
                        (com.amazon.foundation.util.Internal.ArrayList)positions[lines];
                    for (int words = 0; words < linePositions.size(); words++)
                    {
                        // ZOOM boxes are left out unless getFullscreenAreas is true.
                        if ((getFullscreenAreas) || (((STopazActiveArea)this.activeAreas[area]).type != CTPZPage.ZOOM))
                        {
                            areaPositions.add(((STopazItemPosition)linePositions[words]).pos);
                        }
                    }
                }
            }
            return areaPositions;
        }

        /// <summary>
        /// Only note and link areas are returned; zoom areas are left out.
        /// </summary>
        public com.amazon.foundation.util.Internal.ArrayList getAllActiveAreas()
        {
            com.amazon.foundation.util.Internal.ArrayList activeList = new com.amazon.foundation.util.Internal.ArrayList(); // [STopazActiveArea]
            for (int i = 0; i < this.activeAreas.size(); ++i)
            {
                STopazActiveArea area = (STopazActiveArea)this.activeAreas[i];
                if (area.type == NOTES ||
                    area.type == DIRECT_LINK ||
                    area.type == MENU_LINK)
                {
                    activeList.add(area);
                }
            }
            return activeList;
        }

        public com.amazon.foundation.util.Internal.ArrayList getAllHighlightAreaPositions()
        {
            return this.getAreasPositions(this.highlightAreas);
        }

        public com.amazon.foundation.util.Internal.ArrayList getAllImageAreaPositions()
        {
            com.amazon.foundation.util.Internal.ArrayList imageAreaPositions =
                new com.amazon.foundation.util.Internal.ArrayList(); // [Rectangle]

            for (int i = 0; i < this.imageCallbacks.size(); i++)
            {
                com.amazon.system.drawing.Rectangle imageArea = null;
                com.amazon.topaz.Internal.layout.ImageCallback cb =
                    (com.amazon.topaz.Internal.layout.ImageCallback)this.imageCallbacks[i];
                // The callback's rectangle is moved by the margins and then by imageOffset: a
                // rectangle at (10, 20) with margins (5, 8) and offset (0, 30) lands at (15, 58).
                imageArea =
                    new com.amazon.system.drawing.Rectangle(
                        cb.getRect().x + marginX,
                        cb.getRect().y + marginY,
                        cb.getRect().width,
                        cb.getRect().height);
                imageArea.x += imageOffset.x;
                imageArea.y += imageOffset.y;
                imageAreaPositions.add(imageArea);
            }
            return imageAreaPositions;
        }

        public com.amazon.foundation.util.Internal.ArrayList getAllNotesAreaPositions()
        {
            return this.getAreasPositions(this.noteAreas);
        }

        public com.amazon.foundation.util.Internal.ArrayList getAllNotesAreas()
        {
            com.amazon.foundation.util.Internal.ArrayList noteAreaList =
                new com.amazon.foundation.util.Internal.ArrayList(); // [STopazAnnotationArea]
            // A new list holding the same area objects, so changing the returned list does not
            // change noteAreas.
            for (int i = 0; i < this.noteAreas.size(); i++)
            {
                STopazAnnotationArea noteArea =
                    (STopazAnnotationArea)this.noteAreas[i];
                noteAreaList.add(noteArea);
            }
            return noteAreaList;
        }

        public com.amazon.foundation.util.Internal.ArrayList getAreasPositions(com.amazon.foundation.util.Internal.ArrayList areas)
        {
            com.amazon.foundation.util.Internal.ArrayList areaPositions =
                new com.amazon.foundation.util.Internal.ArrayList(); // [STopazAnnotationVisualData]
            // One entry per annotation area, carrying its boxes and typeIndex for drawing.
            for (int area = 0; area < areas.size(); ++area)
            {
                STopazAnnotationArea areaData = (STopazAnnotationArea)areas[area];
                com.amazon.foundation.util.Internal.ArrayList rects =
                    new com.amazon.foundation.util.Internal.ArrayList();
                for (int i = 0; i < areaData.areas.size(); ++i)
                {
                    rects.add(((STopazItemPosition)(areaData.areas[i])).pos);
                }
                areaPositions.add(new STopazAnnotationVisualData(rects, areaData.typeIndex));
            }
            return areaPositions;
        }

        public com.amazon.topaz.Callback getFirstActiveAreaCallback()
        {
            // Null when the page has no active area.
            com.amazon.topaz.Callback tcb = null;
            if (this.activeAreas.size() > 0)
            {
                tcb = ((STopazActiveArea)this.activeAreas[0]).callback;
            }
            return tcb;
        }

        public int getFullscreenArea(int x, int y, int margin)
        {
            // The index refers to activeAreas itself, since ZOOM in the mask makes getActiveArea
            // search that list.
            return this.getActiveArea(x, y, CTPZPage.ZOOM, margin);
        }

        public int getLinkArea(int x, int y, int margin)
        {
            // The index refers to the filtered list from getAllActiveAreas, not to activeAreas.
            return this.getActiveArea(x, y, CTPZPage.DIRECT_LINK | CTPZPage.MENU_LINK | CTPZPage.NOTES, margin);
        }

        public int getNoteArea(int x, int y, int margin)
        {
            // Uses the same nearest-centre rule as getActiveArea, over the note areas; the result
            // is an index into noteAreas, or -1.
            int noteAreaIndex = -1,
                bestDistance = Int32.MaxValue;
                com.amazon.system.drawing.Rectangle bbox;
            for (int i = 0; i < this.noteAreas.size(); i++)
            {
                if (((STopazAnnotationArea)this.noteAreas[i]).Contains(x, y, margin))
                {
                    bbox = ((STopazAnnotationArea)this.noteAreas[i]).GetBoundingRect();

                    int dx = bbox.x + (bbox.width / 2) - x;
                    int dy = bbox.y + (bbox.height / 2) - y;
                    int d = (dx * dx) + (dy * dy);
                    if (d < bestDistance)
                    {
                        bestDistance = d;
                        noteAreaIndex = i;
                    }
                }
            }
            return noteAreaIndex;
        }

        public int getNoteAreaCount()
        {
            return this.noteAreas.size();
        }

        public CTPZPage.STopazAnnotationArea GetNoteMarginArea(int x, int y, Rectangle noteMarginArea,
                                                               int margin)
        {
            // Search for the closest tip area to (x; y).
            CTPZPage.STopazAnnotationArea area = null;
            // -1 marks that no bar has matched yet, since any real squared distance is 0 or more.
            int bestDistance = -1;
            for (int i = 0; i < this.noteAreas.size(); i++)
            {
                // The bar spans x from 0 to marginX at the note's height, and is widened by margin
                // on each side before the test.
                Rectangle barArea = ((STopazAnnotationArea)this.noteAreas[i]).GetMarginArea(marginX);
                barArea.expand(margin, margin);
                if (barArea.contains(x, y))
                {
                    int dx = barArea.x + barArea.width / 2 - x;
                    int dy = barArea.y + barArea.height / 2 - y;
                    int d = dx * dx + dy * dy;
                    if ((d < bestDistance) || (bestDistance == -1))
                    {
                        bestDistance = d;
                        area = (STopazAnnotationArea)this.noteAreas[i];
                        // Writes the chosen bar's bounds, expansion included, into noteMarginArea
                        // as a second result.
                        noteMarginArea.x = barArea.x;
                        noteMarginArea.y = barArea.y;
                        noteMarginArea.width = barArea.width;
                        noteMarginArea.height = barArea.height;
                    }
                }
            }
            return area;
        }

        public com.amazon.foundation.util.Internal.ArrayList getNotesOrdinatePositions()
        {
            com.amazon.foundation.util.Internal.ArrayList notesOrdinatePositions =
                new com.amazon.foundation.util.Internal.ArrayList();
            // [Rectangle]
            for (int i = 0; i < noteAreas.size(); i++)
            {
                // One margin bar per note area, in noteAreas order.
                notesOrdinatePositions.add(((STopazAnnotationArea)noteAreas[i]).GetMarginArea(marginX));
            }
            return notesOrdinatePositions;
        }

        private bool InsertWordZoneInActiveArea(com.amazon.foundation.util.List callbacks /* <Callback> */,
                                                STopazItemPosition itemPosition)
        {
            bool hit = false;
            // hit becomes true for any non-null callback, even one that makes no area; updateAreas
            // ORs it into lineHit.
            for (int cb = 0; cb < callbacks.size(); cb++)
            {
                com.amazon.topaz.Callback tcb = (com.amazon.topaz.Callback)callbacks.get(cb);
                if (tcb == null) continue;

                hit = true;

                String type = tcb.getInfo().getType();
                int areaType = UNKNOWN;
                // The callback's info type string picks the area type; any other value logs an
                // error and leaves the type UNKNOWN.
                if (type == "popup") areaType = NOTES;
                else if (type == "direct") areaType = DIRECT_LINK;
                else if (type == "menu") areaType = MENU_LINK;
                else if (type == "zoom") areaType = ZOOM;
                else if (type == "image") areaType = IMAGE;
                else Log.log(Log.ERROR, "unknown topaz callback type");

                if (areaType == NOTES || areaType == UNKNOWN)
                {
                    // this word isn't marked with interactivity
                    continue;
                }

                // localHit starts true, so a callback with no area yet gets a new one; for each
                // area with the same callback, UpdateZone is tried on every run, and a false
                // result means the word was merged or skipped there, so no new area is made.
                bool localHit = true;
                for (int a = 0; a < this.activeAreas.size(); a++)
                {
                    STopazActiveArea area = (STopazActiveArea)this.activeAreas.get(a);
                    if (tcb == area.callback)
                    {
                        for (int p = 0; p < area.positions.size(); p++)
                        {
                            com.amazon.foundation.util.Internal.ArrayList positions =
                                (com.amazon.foundation.util.Internal.ArrayList)area.positions.get(p);
                            Log.logAssert(positions.size() > 0, "topaz link position collection is empty");

                            localHit = this.UpdateZone(positions, itemPosition);
                            if (!localHit) break;
                        }
                        if (!localHit) break;
                    }
                }

                if (localHit)
                {
                    // Image callbacks only supply rectangles later; for other types, cb, the
                    // callback's index in the word's list, becomes the area's typeIndex.
                    if (areaType == IMAGE)
                    {
                        imageCallbacks.add(tcb);
                    }
                    else activeAreas.add(new STopazActiveArea(itemPosition, tcb, areaType, cb));
                }
            }
            return hit;
        }

        private int insertWordZoneInAnnotation(int current_highlight_index, int last_highlight_added_index,
           com.amazon.foundation.util.Internal.ArrayList highlightLocations /* <STopazAnnotationData> */,
           com.amazon.foundation.util.Internal.ArrayList /* <STopazAnnotationArea> */ annotationAreas,
           int wordItemID, STopazItemPosition itemPosition)
        {
            // Placeholder so current_highlight is assigned when the list is empty; it is read only
            // when the loop found a match.
            CTPZPage.STopazAnnotationData current_highlight = new STopazAnnotationData(0, 0, 0);

            // Advances to the first annotation whose inclusive item-ID span holds the word; the
            // index is a value parameter, so each call starts from the index the caller passes.
            while (current_highlight_index < highlightLocations.size())
            {
                current_highlight = (CTPZPage.STopazAnnotationData)highlightLocations.get(current_highlight_index);
                if ((current_highlight.start <= wordItemID) && (current_highlight.end >= wordItemID)) break;
                current_highlight_index++;
            }
            if (current_highlight_index < highlightLocations.size())
            {
                if (((current_highlight.start < wordItemID) && (current_highlight.end >= wordItemID)) ||
                    (current_highlight.start == wordItemID))
                {
                    bool localHit = true;
                    // A merge into the last area's boxes is tried only when the word belongs to
                    // the same annotation as that area.
                    if (last_highlight_added_index == current_highlight_index)
                    {
                        localHit = this.UpdateZone(
                            ((STopazAnnotationArea)annotationAreas
                                .get(annotationAreas.size() - 1)).areas
                                    /* <STopazItemPosition> */,
                            itemPosition);
                    }
                    // True means a different annotation, or a word that could not join the last
                    // run, so a new area starts; for example, an annotation whose words skip a
                    // line gets a second area with the same index.
                    if (localHit)
                    {
                        last_highlight_added_index = current_highlight_index;
                        itemPosition.isFirstLine = true;
                        // Start a new area
                        annotationAreas.add(
                            new STopazAnnotationArea(
                                itemPosition, current_highlight.index,
                                current_highlight_index));
                    }
                }
            }
            return last_highlight_added_index;
        }

        public void invalidate()
        {
            this._isValid = false;
        }

        public bool isValid()
        {
            return this._isValid;
        }

        public override String ToString()
        {
            return "Positions " + this.startPosID + "-" + this.pageEndPosID;
        }

        public void updateAreas(com.amazon.foundation.util.Internal.ArrayList highlightLocations /* <STopazAnnotationData> */,
                                com.amazon.foundation.util.Internal.ArrayList noteLocations /* <STopazAnnotationData> */)
        {
            if (this.highlightAreas.size() > 0) this.highlightAreas.clear();
            if (this.noteAreas.size() > 0) this.noteAreas.clear();
            if (this.activeAreas.size() > 0) this.activeAreas.clear();

            // Highlights and notes keep separate state; a last-added index of -1 means no area
            // yet, so the first matching word always starts a new area.
            int current_highlight_index = 0;
            int last_highlight_added_index = -1;
            int current_note_index = 0;
            int last_note_added_index = -1;

            if (this.pageLines_ != null)
            {
                for (int l = 0; l < this.pageLines_.size(); l++)
                {
                    com.amazon.topaz.Line line = (com.amazon.topaz.Line)this.pageLines_.get(l);
                    bool lineHit = false;

                    com.amazon.foundation.util.List lineCallbacks = line.GetCallbacks();
                    // The first callback's label is compared by value; a matching line gives its
                    // top-left corner as imageOffset for getAllImageAreaPositions.
                    if (!lineCallbacks.isEmpty() && ((com.amazon.topaz.Callback)lineCallbacks.get(0)).getLabel() == "Go Back")
                    {
                        com.amazon.system.drawing.Rectangle r = line.GetPos();
                        imageOffset.x = r.x; imageOffset.y = r.y;
                    }

                    for (int w = 0; w < line.GetElements().size(); w++)
                    {
                        com.amazon.topaz.LineElement item = (com.amazon.topaz.LineElement)(line.GetElements().get(w));

                        Rectangle itempos = new Rectangle(
                            item.getPos().x,
                            item.getPos().y,
                            item.getPos().width,
                            item.getPos().height);

                        // Word boxes are shifted by the margins and grown by 2 in width and
                        // height: a word at (10, 20, 30, 12) with margins (5, 8) becomes (15, 28,
                        // 32, 14).
                        itempos.x = itempos.x + this.marginX;
                        itempos.y = itempos.y + this.marginY;
                        itempos.width = itempos.width + 2;
                        itempos.height = itempos.height + 2;

                        // The line index l and word index w are stored as lastLineY and lastWordX,
                        // the indexes UpdateZone compares.
                        STopazItemPosition itemPosition = new STopazItemPosition(
                            itempos, l, w, false);

                        // The same itemPosition goes to the active-area builder and then to both
                        // annotation builders, and each may change its isFirstLine, y or height,
                        // so later builders see earlier changes.
                        lineHit |= this.InsertWordZoneInActiveArea(item.getCallbacks(), itemPosition);

                        last_highlight_added_index = insertWordZoneInAnnotation(
                            current_highlight_index,
                            last_highlight_added_index,
                            highlightLocations,
                            this.highlightAreas,
                            item.getItemID(), itemPosition);

                        last_note_added_index = insertWordZoneInAnnotation(
                            current_note_index,
                            last_note_added_index,
                            noteLocations,
                            this.noteAreas,
                            item.getItemID(), itemPosition);
                    }
                    bool isOpenMultilineLink = line.IsOpenMultilineLink();
                }
            }
        }

        public void updatePositions(com.amazon.foundation.util.List lines,
                                    int marginX, int marginY)
        {
            // firstWordsEndPosID becomes the item ID of the 20th word counted from the first line,
            // or of the last word when the page has fewer.
            const int FIRST_WORDS_COUNT = 20;

            this.marginX = marginX;
            this.marginY = marginY;
            this.pageLines_ = lines;
            this.startPosID = this.viewerPos;
            this.firstWordsEndPosID = this.viewerPos;
            this.pageEndPosID = this.viewerPos;
            if (this.pageLines_.size() > 0)
            {
                com.amazon.topaz.Line firstLine = (com.amazon.topaz.Line)this.pageLines_.get(0);
                this.startPosID = firstLine.GetStartID();
                // Starting value only; the loop below overwrites it once the first line has a
                // word.
                this.firstWordsEndPosID = firstLine.GetEndID();
                this.pageEndPosID = ((com.amazon.topaz.Line)this.pageLines_.get(this.pageLines_.size() - 1)).GetEndID();

                int numWords = 0;
                for (int l = 0; (l < this.pageLines_.size()) && (numWords < FIRST_WORDS_COUNT); l++)
                {
                    com.amazon.foundation.util.List elements = ((com.amazon.topaz.Line)this.pageLines_.get(l)).GetElements();
                    for (int w = 0; (w < elements.size()) && (numWords < FIRST_WORDS_COUNT); w++)
                    {
                        numWords++;
                        this.firstWordsEndPosID = ((com.amazon.topaz.LineElement)elements.get(w)).getItemID();
                    }
                }

                // Logged checks that the page has a valid start and that its range does not end
                // before the first words.
                Log.logAssert(this.startPosID >= 0, "invalid topaz page start position");
                Log.logAssert(this.firstWordsEndPosID >= 0, "invalid topaz page first words end position");
                Log.logAssert(this.pageEndPosID >= this.firstWordsEndPosID, "invalid topaz page position range");
            }
        }

        /// <summary>
        /// Tries to attach a word to the last box of a run. It returns false when the word was
        /// merged, added as the next line's box, or ignored as a repeat. It returns true only for
        /// an empty run, or for a word neither next on the same line nor on the following line;
        /// callers then start a new area.
        /// </summary>
        private bool UpdateZone(com.amazon.foundation.util.Internal.ArrayList positions /* <STopazItemPosition> */,
                                STopazItemPosition itemPosition)
        {
            if (positions.size() > 0)
            {
                CTPZPage.STopazItemPosition lastPosition =
                    (CTPZPage.STopazItemPosition)positions.get(positions.size() - 1);
                bool onSameLine = lastPosition.lastLineY == itemPosition.lastLineY;

                if (onSameLine && (lastPosition.lastWordX == itemPosition.lastWordX))
                {
                    return false; // not correct but we want the search to better manage sequences of spaces
                }
                else if (onSameLine && (itemPosition.lastWordX == lastPosition.lastWordX + 1))
                {
                    // On a run's later lines, a word reported higher than the box is moved down to
                    // the box's top before the box is grown to include it.
                    lastPosition.lastWordX++;
                    if ((!lastPosition.isFirstLine) && (itemPosition.pos.y < lastPosition.pos.y))
                    {
                        itemPosition.pos.y = lastPosition.pos.y;
                    }
                    lastPosition.pos.add(itemPosition.pos);
                    return false;
                }
                else if (itemPosition.lastLineY == lastPosition.lastLineY + 1)
                {
                    if (itemPosition.lastWordX == 0)
                    {
                        // rectifying misalignment (for some reason topaz sometimes returns the position in the second line shifted in first line - see "The time for the decisive blow has arrived.")
                        int discrepancy = itemPosition.pos.y - lastPosition.pos.y - lastPosition.pos.height;
                        itemPosition.pos.height += discrepancy;
                        itemPosition.pos.y = lastPosition.pos.y + lastPosition.pos.height;
                    }
                    else
                    {
                        Log.log(Log.ERROR, "Did we just miss a word on a Topaz line ?");
                    }
                    // A word on the next line becomes a new box in the same run, marked as not on
                    // the first line.
                    itemPosition.isFirstLine = false;
                    positions.add(itemPosition);
                    return false;
                }
                else
                {
                    Log.log(Log.ERROR, "Did we just miss a Topaz line ?");
                }
            }
            return true;
        }

        public void validate()
        {
            this._isValid = true;
        }
    }
}
