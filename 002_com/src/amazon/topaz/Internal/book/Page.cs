/*
 * Root container for one page. It adds the page width and height, plus page-wide arrays of every
 * container and drawable so that rows can be looked up by index. Cache bookkeeping is delegated to
 * a SimpleCacheable keyed by page number. Page.InnerBuilder keeps the shared lookup arrays during
 * build and lets Container.Builder resolve every reachable child. Its buildInternal then copies
 * those arrays into typed Container and Drawable arrays for the new Page.
 */
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.caching;
using com.amazon.topaz.styles;
namespace com.amazon.topaz.Internal.book
{
    /**
* Represents a single page of a book, including all child {@link Container}s and {@link Drawable}s.
*/


    public class Page : Container, Cacheable
    {
        /// <summary>
        /// Passed to Container as the type, so Container.draw tags a page with "page".
        /// </summary>
        private static string TYPE = "page";

        private int _h;

        private int _w;

        /// <summary>
        /// Same indices as the builder's lookup array; a slot that held a Page.InnerBuilder stays
        /// null.
        /// </summary>
        private Container[] allContainers;

        private Drawable[] allDrawables;

        private SimpleCacheable cacheableImpl;

        public Page(int pageNum, string id, ArrayList children, ArrayList drawables, MatchRule styleRule, bool underlined, int w, int h, Drawable[] allDrawables, Container[] allContainers, int cacheSize, bool isContinuation, PageParser.ContainerStemProvider stemProvider) : base(Page.TYPE, pageNum, id, children, drawables, styleRule, underlined, isContinuation, stemProvider)
        {
            this._w = w;
            this._h = h;
            this.allDrawables = allDrawables;
            this.allContainers = allContainers;
            // The page number is the cache key, and the size comes from the builder's cacheSize.
            this.cacheableImpl = new SimpleCacheable(pageNum);
            this.cacheableImpl.setSize(cacheSize);
        }

        public int getAllocSize()
        {
            return this.cacheableImpl.getAllocSize();
        }

        public int getCacheKey()
        {
            return this.cacheableImpl.getCacheKey();
        }

        /// <summary>
        /// row indexes the page-wide container array; an index outside it throws, and a page's own
        /// slot returns null.
        /// </summary>
        public Container getContainerForRow(int row)
        {
            return this.allContainers[row];
        }

        public Drawable getDrawableForRow(int row)
        {
            return this.allDrawables[row];
        }

        public int getHeight()
        {
            return this._h;
        }

        public int getWidth()
        {
            return this._w;
        }

        public int setSizeObserver(CacheableSizeObserver observer)
        {
            return this.cacheableImpl.setSizeObserver(observer);
        }
        public class InnerBuilder : Container.Builder
        {
            object[] allContainers;
            object[] allDrawables;
            int cacheSize;
            int h;
            int w;

            public InnerBuilder(int pageNum, int w, int h, int cacheSize) : base(Page.TYPE, pageNum)
            {
                this.w = w;
                this.h = h;
                this.cacheSize = cacheSize;
            }
            /// <summary>
            /// The arrays are stored before base.build because base.build ends by calling
            /// buildInternal, which reads them. By then every reachable builder slot has been
            /// replaced by a built object.
            /// </summary>
            public override Container build(object[] allDrawables, object[] allContainers)
            {
                this.allDrawables = allDrawables;
                this.allContainers = allContainers;
                return base.build(allDrawables, allContainers);
            }
            protected override Container buildInternal(string type, int pageNum, string id, ArrayList children, ArrayList drawables, MatchRule styleRule, bool underlined, bool isContinuation, PageParser.ContainerStemProvider stemProvider)
            {
                // Slots still holding a Page.InnerBuilder, such as the page's own entry, stay
                // null; every other slot must already hold a Container for the cast to work.
                Container[] containers = new Container[this.allContainers.Length];
                for (int i = 0; i < containers.Length; i++)
                {
                    if (!(this.allContainers[i] is Page.InnerBuilder))
                    {
                        containers[i] = (Container)this.allContainers[i];
                    }
                }
                // Every slot is cast to Drawable, so each drawable builder must have been built by
                // some container before this point.
                Drawable[] drawables2 = new Drawable[this.allDrawables.Length];
                for (int i2 = 0; i2 < drawables2.Length; i2++)
                {
                    drawables2[i2] = (Drawable)this.allDrawables[i2];
                }
                return new Page(pageNum, id, children, drawables, styleRule, underlined, this.w, this.h, drawables2, containers, this.cacheSize, isContinuation, stemProvider);
            }
        }
    }
}
