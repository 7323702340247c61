/*
 * Tree node of a page layout that holds child containers and drawables, each carrying a page
 * rectangle and an integer ID. Bounds, minimum width and the first and last drawable IDs are
 * derived recursively from children and drawables, and bounds and minimum width are cached on
 * first use. Drawing remaps each child's rectangle from this container's bounds into a target
 * rectangle. Container.Builder creates the tree from index arrays shared across a page.
 * Continuation links are resolved lazily through a stem provider the first time continued or
 * forceParaCont runs.
 */
using System;
using System.Collections.Generic;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.drawing;
using com.amazon.topaz.Internal.binxml;
using com.amazon.foundation;
using com.amazon.topaz.styles;
using System.Text;
namespace com.amazon.topaz.Internal.book
{
    /**
* A natural grouping of child Containers and Drawables on a page.
*/


    public class Container
    {
        /// <summary>
        /// Null until GetBounds computes the union of children and drawables, then cached.
        /// </summary>
        private Rectangle _bounds;
        /// <summary>
        /// Wrapped by Collections.unmodifiableList, so callers of children() cannot add or remove
        /// entries.
        /// </summary>
        private readonly List _children;
        /// <summary>
        /// Forward continuation link, filled by paraCont from the stem provider; continuesFrom on
        /// the target points back here.
        /// </summary>
        private Container _continued;
        private Container _continuesFrom;
        private readonly List _drawables;
        private readonly string _id;
        private readonly bool _isContinuation;
        /// <summary>
        /// Zero means not yet computed. GetMinWidth recomputes while the value is zero or below, so
        /// a container whose content has zero width recomputes on every call.
        /// </summary>
        private int _minWidth;
        private readonly int _pageNum;
        /// <summary>
        /// Cleared after paraCont uses it, so the stem is fetched at most once.
        /// </summary>
        private PageParser.ContainerStemProvider _stemProvider;
        private readonly MatchRule _styleRule;
        private readonly string _type;
        private readonly bool _underlined;
        /// <summary>
        /// Set once when a parent is constructed; setParent throws if a second parent claims this
        /// container.
        /// </summary>
        Container parent;

        protected internal Container(string type, int pageNum, string id, ArrayList children, ArrayList drawables, MatchRule styleRule, bool underlined, bool isContinuation, PageParser.ContainerStemProvider stemProvider)
        {
            this._type = type;
            this._pageNum = pageNum;
            this._id = id;
            this._children = Collections.unmodifiableList(children);
            this._drawables = Collections.unmodifiableList(drawables);
            this._isContinuation = isContinuation;
            this._continued = null;
            this._minWidth = 0;
            this._underlined = underlined;
            this._stemProvider = stemProvider;
            this._styleRule = styleRule;
            // Each child gets this container as its parent, so a child passed to two constructors
            // throws IllegalStateException.
            Iterator it = children.iterator();
            while (it.hasNext())
            {
                ((Container)it.next()).setParent(this);
            }
        }

        public List children()
        {
            return this._children;
        }

        /// <summary>
        /// Resolves the continuation link before reading it, so callers never see the unresolved
        /// null.
        /// </summary>
        public Container continued()
        {
            paraCont();
            return this._continued;
        }

        public Container continuesFrom()
        {
            return this._continuesFrom;
        }

        public void draw(Canvas canvas)
        {
            draw(canvas, this._bounds);
        }

        /// <summary>
        /// drawMeta tags the target with this container's type. Children and then drawables are
        /// each drawn at their own rectangle passed through RectangleUtils.remap from this
        /// container's bounds to the target, so nested content follows the target.
        /// </summary>
        public void draw(Canvas canvas, Rectangle target)
        {
            canvas.drawMeta(this._type, null, target);
            Iterator it = this._children.iterator();
            while (it.hasNext())
            {
                Container c = (Container)it.next();
                Rectangle childBounds = c.GetBounds();
                c.draw(canvas, RectangleUtils.remap(childBounds, this._bounds, target));
            }
            Iterator it2 = this._drawables.iterator();
            while (it2.hasNext())
            {
                Drawable d = (Drawable)it2.next();
                Rectangle drawableBounds = d.getBounds();
                d.draw(canvas, RectangleUtils.remap(drawableBounds, this._bounds, target));
            }
        }

        public List drawables()
        {
            return this._drawables;
        }

        /// <summary>
        /// Depth-first search that returns the first positive ID from any child, and only then the
        /// first drawable's ID. Example: children yield -1 and drawables have IDs 7 and 8, so the
        /// result is 7. It is -1 when there are no children and no drawables.
        /// </summary>
        public int firstID()
        {
            int result = -1;
            Iterator it = this._children.iterator();
            while (it.hasNext())
            {
                result = ((Container)it.next()).firstID();
                if (result > 0)
                {
                    return result;
                }
            }
            if (this._drawables.size() > 0)
            {
                return ((Drawable)this._drawables.@get(0)).getID();
            }
            return result;
        }

        /// <summary>
        /// Resolves continuation links for this container and every descendant, parent before
        /// children.
        /// </summary>
        public void forceParaCont()
        {
            paraCont();
            for (int i = 0; i < this._children.size(); i++)
            {
                ((Container)this._children.@get(i)).forceParaCont();
            }
        }

        /// <summary>
        /// Union of all non-empty child and drawable rectangles, computed once. Example: child
        /// (10,20,30,40) and drawable (0,50,5,5) give left 0, top 20, right max(40,5)=40, bottom
        /// max(60,55)=60, so the bounds are (0,20,40,40).
        /// </summary>
        public Rectangle GetBounds()
        {
            if (this._bounds == null)
            {
                int unionX = int.MaxValue;
                int unionY = int.MaxValue;
                int unionRight = int.MinValue;
                int unionBottom = int.MinValue;

                Iterator it = this._children.iterator();
                while (it.hasNext())
                {
                    Rectangle childBounds = ((Container)it.next()).GetBounds();
                    if (!childBounds.isEmpty())
                    {
                        unionX = Math.Min(unionX, childBounds.x);
                        unionY = Math.Min(unionY, childBounds.y);
                        unionRight = Math.Max(unionRight, childBounds.x + childBounds.width);
                        unionBottom = Math.Max(unionBottom, childBounds.y + childBounds.height);
                    }
                }
                Iterator it2 = this._drawables.iterator();
                while (it2.hasNext())
                {
                    Rectangle drawableBounds = ((Drawable)it2.next()).getBounds();
                    if (!drawableBounds.isEmpty())
                    {
                        unionX = Math.Min(unionX, drawableBounds.x);
                        unionY = Math.Min(unionY, drawableBounds.y);
                        unionRight = Math.Max(unionRight, drawableBounds.x + drawableBounds.width);
                        unionBottom = Math.Max(unionBottom, drawableBounds.y + drawableBounds.height);
                    }
                }
                this._bounds = new Rectangle(unionX, unionY, unionRight - unionX, unionBottom - unionY);
            }
            return new Rectangle(this._bounds);
        }

        /// <summary>
        /// IDs outside firstID..lastID return null. Inside the range, a drawable here returns this
        /// container, and otherwise the first child that holds the ID is returned. An ID in range
        /// that nothing holds raises AssertionError.
        /// </summary>
        public Container getContainer(int id)
        {
            if (id < firstID() || id > lastID())
            {
                return null;
            }
            Iterator it = this._drawables.iterator();
            while (it.hasNext())
            {
                if (((Drawable)it.next()).getID() == id)
                {
                    return this;
                }
            }
            Iterator it2 = this._children.iterator();
            while (it2.hasNext())
            {
                Container c = ((Container)it2.next()).getContainer(id);
                if (c != null)
                {
                    return c;
                }
            }
            throw new AssertionError();
        }

        public Drawable getDrawable(int index)
        {
            if (this._drawables != null)
            {
                return (Drawable)this._drawables.@get(index);
            }
            return null;
        }

        public string getID()
        {
            return this._id;
        }

        /// <summary>
        /// Largest of each child's minimum width and each drawable's width. Example: children 30
        /// and 50 with a drawable 40 give 50.
        /// </summary>
        public int GetMinWidth()
        {
            if (this._minWidth <= 0)
            {
                int minWidthNow = 0;
                Iterator it = this._children.iterator();
                while (it.hasNext())
                {
                    int test = ((Container)it.next()).GetMinWidth();
                    if (minWidthNow < test)
                    {
                        minWidthNow = test;
                    }
                }
                Iterator it2 = this._drawables.iterator();
                while (it2.hasNext())
                {
                    int test2 = ((Drawable)it2.next()).getBounds().width;
                    if (minWidthNow < test2)
                    {
                        minWidthNow = test2;
                    }
                }
                this._minWidth = minWidthNow;
            }
            return this._minWidth;
        }

        /// <summary>
        /// Sum of the children's bounds widths, with drawables ignored. With more than one child,
        /// 5% is added using integer arithmetic. Example: 100 + 60 = 160, and 160 * 105 / 100 =
        /// 168.
        /// </summary>
        public int GetPackWidth()
        {
            int max = 0;
            Iterator it = this._children.iterator();
            while (it.hasNext())
            {
                Container c = (Container)it.next();
                max += c.GetBounds().width;
            }
            if (this._children.size() > 1)
            {
                max = (max * 105) / 100;
            }
            return max;
        }

        /// <summary>
        /// Returns Style.EMPTY whatever _styleRule holds.
        /// </summary>
        public Style getStyle()
        {
            return Style.EMPTY;
        }

        public MatchRule getStyleRule()
        {
            return this._styleRule;
        }

        /// <summary>
        /// Does nothing unless startID..endID overlaps firstID..lastID. This container's drawables
        /// with IDs in range add their alt text separated by spaces, then the children add theirs.
        /// A newline follows only if this container wrote text itself.
        /// </summary>
        public void getText(Dictionary dict, StringBuilder strBuffer, int startID, int endID)
        {
            if (startID <= lastID() && endID >= firstID())
            {
                bool wroteText = false;
                Iterator it = this._drawables.iterator();
                while (it.hasNext())
                {
                    Drawable curDrawable = (Drawable)it.next();
                    int curID = curDrawable.getID();
                    if (curID >= startID && curID <= endID)
                    {
                        if (wroteText)
                        {
                            strBuffer.Append(TopazStrings.SPACE);
                        }
                        strBuffer.Append(curDrawable.getAltText(dict));
                        wroteText = true;
                    }
                }
                Iterator it2 = this._children.iterator();
                while (it2.hasNext())
                {
                    ((Container)it2.next()).getText(dict, strBuffer, startID, endID);
                }
                if (wroteText)
                {
                    strBuffer.Append(TopazStrings.NEWLINE);
                }
            }
        }

        public bool hasDrawables()
        {
            return this._drawables != null && !this._drawables.isEmpty();
        }

        public bool isContinuation()
        {
            return this._isContinuation;
        }

        public bool isUnderlined()
        {
            return this._underlined;
        }

        /// <summary>
        /// Scans children from last to first and keeps the first positive result. Any drawables
        /// then override it with the last drawable's ID. Example: last child yields 12 and the
        /// drawables end at ID 15, so the result is 15.
        /// </summary>
        public int lastID()
        {
            int result = -1;
            int i = this._children.size();
            while (true)
            {
                i = i - 1;
                if (i < 0)
                {
                    break;
                }
                result = ((Container)this._children.@get(i)).lastID();
                if (result > 0)
                {
                    break;
                }
            }
            if (this._drawables.size() > 0)
            {
                result = ((Drawable)this._drawables.@get(this._drawables.size() - 1)).getID();
            }
            return result;
        }

        public int pageNum()
        {
            return this._pageNum;
        }

        /// <summary>
        /// Takes the stem once and links it as the continuation, then drops the provider so later
        /// calls do nothing.
        /// </summary>
        void paraCont()
        {
            if (this._stemProvider != null)
            {
                setContinued(this._stemProvider.getStem());
                this._stemProvider = null;
            }
        }

        /// <summary>
        /// Sets the link in both directions so the target's continuesFrom() returns this container.
        /// </summary>
        void setContinued(Container target)
        {
            this._continued = target;
            if (target != null)
            {
                target.setContinuesFrom(this);
            }
        }

        void setContinuesFrom(Container root)
        {
            this._continuesFrom = root;
        }

        void setParent(Container parent)
        {
            if (this.parent != null)
            {
                throw new IllegalStateException();
            }
            this.parent = parent;
        }
        /// <summary>
        /// Collects child and drawable positions as indices into page-wide arrays. reserveChildren
        /// and reserveDrawables must each be called once before adding indices and before build,
        /// because build reads the length of both arrays.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// getBoundsNoCopy returns this same object, so callers can fill it in place.
            /// </summary>
            Rectangle bounds;

            int[] childIndices;

            int[] drawableIndices;

            string id;

            /// <summary>
            /// Images are placed ahead of indexed drawables in the built container.
            /// </summary>
            readonly List images;

            /// <summary>
            /// Appended after all other drawables, and built anew on each build call.
            /// </summary>
            Drawable.Builder implicitDrawable;

            bool isContinuation;

            int numChildren;

            int numDrawables;

            readonly int pageNum;

            PageParser.ContainerStemProvider stemProvider;

            MatchRule styleRule;

            readonly string type;

            bool underlined;

            public Builder(string type, int pageNum)
            {
                this.type = type;
                this.pageNum = pageNum;
                this.id = TopazStrings.EMPTY;
                this.styleRule = MatchRule.EMPTY;
                this.bounds = new Rectangle();
                this.images = new ArrayList();
            }

            /// <summary>
            /// The index refers to a slot in the allContainers array given to build. Adding more
            /// than the reserved count throws IndexOutOfRangeException.
            /// </summary>
            public Container.Builder addChild(int index)
            {
                this.childIndices[this.numChildren] = index;
                this.numChildren++;
                return this;
            }

            public Container.Builder addDrawable(int index)
            {
                this.drawableIndices[this.numDrawables] = index;
                this.numDrawables++;
                return this;
            }

            public Container.Builder addImage(Image image)
            {
                this.images.add(image);
                return this;
            }

            /// Build a container and all objects in the container.
            /// Use the lookup arrays to turn integer indices into objects. When there is no existing
            /// object, build the object. Note that:
            /// 1. It is possible to have more than one builder reference an object. Ensure that only
            /// one actual object is build.
            /// 2. The object may not be built yet when it is first requested. Create it and update
            /// the lookup.
            public virtual Container build(object[] allDrawables, object[] allContainers)
            {
                // Each slot holds either a Container or a Builder. A builder is built recursively
                // and its slot is replaced, so another builder naming the same index reuses that
                // object. Capacity comes from the reserved length, not numChildren.
                ArrayList childrenList = new ArrayList(this.childIndices.Length);
                for (int i = 0; i < this.numChildren; i++)
                {
                    Container temp;
                    object containerOrContainerBuilder = allContainers[this.childIndices[i]];
                    if (containerOrContainerBuilder is Container)
                    {
                        temp = (Container)containerOrContainerBuilder;
                    }
                    else
                    {
                        temp = ((Container.Builder)containerOrContainerBuilder).build(allDrawables, allContainers);
                        allContainers[this.childIndices[i]] = temp;
                    }
                    childrenList.add(temp);
                }
                var estimatedDrawablesCount = this.drawableIndices.Length + this.images.size();
                int implicitDrawabeCount;
                if (this.implicitDrawable == null)
                {
                    implicitDrawabeCount = 0;
                }
                else
                {
                    implicitDrawabeCount = 1;
                }
                ArrayList drawablesList = new ArrayList(estimatedDrawablesCount + implicitDrawabeCount);
                // Drawable order is images first, then indexed drawables in added order, then the
                // implicit drawable.
                Iterator it = this.images.iterator();
                while (it.hasNext())
                {
                    drawablesList.add(it.next());
                }
                for (int i2 = 0; i2 < this.numDrawables; i2++)
                {
                    // Drawable slots are resolved the same way: a Drawable.Builder is built once
                    // and replaced by its result.
                    object builder = allDrawables[this.drawableIndices[i2]];
                    Drawable drawable = null;
                    if (builder is Drawable.Builder)
                    {
                        drawable = ((Drawable.Builder)builder).build();
                        allDrawables[this.drawableIndices[i2]] = drawable;
                    }
                    else
                    {
                        drawable = (Drawable)builder;
                    }
                    drawablesList.add(drawable);
                }
                if (this.implicitDrawable != null)
                {
                    drawablesList.add(this.implicitDrawable.build());
                }
                // buildInternal is the hook that Page.InnerBuilder overrides to create a Page
                // instead.
                return buildInternal(this.type, this.pageNum, this.id, childrenList, drawablesList, this.styleRule, this.underlined, this.isContinuation, this.stemProvider);
            }

            protected virtual Container buildInternal(string type, int pageNum, string id, ArrayList children, ArrayList drawables, MatchRule styleRule, bool underlined, bool isContinuation, PageParser.ContainerStemProvider stemProvider)
            {
                return new Container(type, pageNum, id, children, drawables, styleRule, underlined, isContinuation, stemProvider);
            }

            public Rectangle getBoundsNoCopy()
            {
                return this.bounds;
            }

            public MatchRule getStyleRule()
            {
                return this.styleRule;
            }

            /// <summary>
            /// Allowed once per builder; a second call throws IllegalStateException.
            /// </summary>
            public Container.Builder reserveChildren(int numChildren)
            {
                if (this.childIndices != null)
                {
                    throw new IllegalStateException();
                }
                this.childIndices = new int[numChildren];
                return this;
            }

            public Container.Builder reserveDrawables(int numDrawables)
            {
                if (this.drawableIndices != null)
                {
                    throw new IllegalStateException();
                }
                this.drawableIndices = new int[numDrawables];
                return this;
            }

            public Container.Builder setID(string id)
            {
                this.id = id;
                return this;
            }

            public Container.Builder setImplicitDrawable(Drawable.Builder drawable)
            {
                this.implicitDrawable = drawable;
                return this;
            }

            public void setIsContinuation(bool isContinuation)
            {
                this.isContinuation = isContinuation;
            }

            public void setStemProvider(PageParser.ContainerStemProvider stemProvider)
            {
                this.stemProvider = stemProvider;
            }

            public Container.Builder setStyleRule(MatchRule styleRule)
            {
                this.styleRule = styleRule;
                return this;
            }

            public Container.Builder setUnderlined(bool underlined)
            {
                this.underlined = underlined;
                return this;
            }
        }
    }
}
