/*
 * Defines the abstract base for a paged book. Subclasses supply pages, glyphs, images and
 * page-number lookups, while the base keeps metadata, the style sheet and two maps built from an
 * original-layout table. getPage(string) turns an original page identifier into the list of
 * internal page numbers stored under it, then merges those pages into one composite page through
 * Page.InnerBuilder. Subclasses implement loadOrigLayout to fill the maps through getOrigLayout
 * and putOrigPageID, and the string lookups call it first. lastID caches the highest content ID,
 * taking it from book-length metadata or else from the last page.
 */
#region Using

using System;
using System.Runtime.CompilerServices;

using com.amazon.topaz.exception;
using com.amazon.topaz.Internal;
using com.amazon.topaz.Internal.binxml;
using Collection = com.amazon.topaz.Internal.binxml.Collection;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.drawing;
using com.amazon.topaz.Internal.performance;
using com.amazon.topaz.styles;

using com.amazon.foundation;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.foundation.Internal.performance;

using com.amazon.system.drawing;
using com.amazon.system.io;

using com.selvano.common.log;

#endregion

namespace com.amazon.topaz
{
    public abstract class Book
    {
        /// <summary>
        /// Cache for lastID. Zero means not yet computed, so a real last ID of zero would be
        /// recomputed on every call.
        /// </summary>
        private int _lastID;
        protected internal Map metadata = new TreeMap(BinaryTree.getStringComparator());
        protected internal StyleSheet styleSheet = StyleSheet.EMPTY;
        protected internal Collection info;
        protected internal Tree other;

        #region Book Data
        /// <summary>
        /// Reads and inserts lock on this map itself, in getOrigLayout and getPage(string). Each
        /// list inside it is also locked while it is read or filled.
        /// </summary>
        private HashMap origLayout = new HashMap(); // ORIG_pid to ArrayList(page_num)
        private HashMap origPageID = new HashMap(); // ORIG_page to pid

        /// <summary>
        /// Maps external page IDs to internal page-chunk numbers. It is filled through
        /// putInternalPageID and read by getInternalPageID.
        /// </summary>
        private readonly HashMap pageIDs = new HashMap();
        #endregion
        #region Public API
        public Dictionary dict;
        #endregion
        internal Book() { }

        /// <summary>
        /// Returns 0 when the page cannot be fetched, otherwise that page's first content ID.
        /// </summary>
        internal int firstID(int page)
        {
            Page p = getPage(page);
            if (p == null)
                return 0;
            else
                return p.firstID();
        }

        public abstract int getDPI();

        public abstract Glyph getGlyph(int id, int scale);

        public abstract IImage getImage(System.Int32 ID);

        /// <summary>
        /// Any exception from the lookup or from the cast to int yields -1, which TPZBook.getPage
        /// treats as no such page.
        /// </summary>
        protected internal int getInternalPageID(System.Int32 key)
        {
            try
            {
                return (int)pageIDs.get(key);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public Map getMetadata()
        {
            return metadata;
        }

        /// <summary>
        /// Absent keys give the shared empty value instead of null, so callers such as lastID can
        /// test Length directly.
        /// </summary>
        public String getMetadata(System.String key)
        {
            System.String md = (System.String)metadata.get(key);

            if (md == null)
                return TopazStrings.EMPTY;
            else
                return md;
        }

        /// <summary>
        /// On first request for a key this creates and stores an empty list, so it never returns
        /// null and leaves that key present in the map afterwards.
        /// </summary>
        protected internal ArrayList getOrigLayout(System.String key)
        {
            lock (origLayout)
            {
                ArrayList al = (ArrayList)origLayout.get(key);
                if (al == null)
                {
                    al = new ArrayList();
                    origLayout.put(key, al);
                }

                return al;
            }
        }

        /// <summary>
        /// Makes sure the original layout is loaded, then returns the identifier stored for this
        /// page number, or null if none was stored.
        /// </summary>
        protected internal System.String getOrigPageID(System.Int32 key)
        {
            loadOrigLayout();
            return (System.String)origPageID.get(key);
        }

        public abstract Page getPage(int pageID);

        /// <summary>
        /// With no layout data the string is parsed as a plain page number. Otherwise every
        /// internal page listed under the identifier is fetched and added as a child of one built
        /// page, which takes its size, allocation and style rule from the first page that loads.
        /// </summary>
        public Page getPage(System.String pageStr)
        {
            loadOrigLayout();

            lock (origLayout)
            {
                if (origLayout.size() == 0)
                {
                    // taken from native topaz
                    // handles the case of PDB files
                    try
                    {
                        // A non-numeric string falls into the FormatException catch and yields
                        // null.
                        int pnum = System.Int32.Parse(pageStr);
                        return getPage(pnum);
                    }
                    catch (FormatException)
                    {
                        return null;
                    }
                }

                // see if this is an unmerged composition (not SelvaNo poc pages)
                Page.InnerBuilder ib = null;

                ArrayList pnums = (ArrayList)origLayout.get(pageStr);
                if (pnums == null)
                {
                    return null;
                }
                lock (pnums)
                {
                    // smallPages holds the fetched pages by position. Each idx is passed to
                    // addChild, so the builder refers to each child by its index in this array.
                    Object[] smallPages = new Object[pnums.size()];
                    int idx = 0;
                    Object[] emptyParams = new Object[0];
                    Iterator it = pnums.iterator();
                    while (it.hasNext())
                    {
                        int pnum = (int)it.next();
                        Page smallPage = getPage(pnum);
                        if (smallPage != null)
                        {
                            if (ib == null)
                            {
                                ib = new Page.InnerBuilder(pnum, smallPage.getWidth(), smallPage.getHeight(), smallPage.getAllocSize());
                                ib.setStyleRule(smallPage.getStyleRule());
                            }
                        }
                        // When the first listed page does not load, there is no builder yet and
                        // NullReferenceException is thrown. A page that fails to load after that
                        // is stored as a null child.
                        if (ib == null)
                        {
                            throw new NullReferenceException();
                        }
                        // add smallpage to ssp page builder
                        smallPages[idx] = smallPage;
                        ib.addChild(idx++);
                    }

                    // if we have anything, then build a SuperSmallPage
                    if (ib != null)
                    {
                        // Example: identifier "12" listed with pages 30 and 31 gives a page sized
                        // like page 30, with children at indexes 0 and 1.
                        return (Page)ib.build(emptyParams, smallPages);
                    }
                }
                return null;
            }
        }

        public abstract String getPageID(System.Int32 page);
        public abstract int  getPageNum(System.String id);
        public abstract Map getStatistics();
        public abstract StyleSheet getStyleSheet();

        /// <summary>
        /// Synchronized on the instance. The sources are tried in order: a nonzero cached value,
        /// parsable book-length metadata, then the last ID of the last page. int.MaxValue is
        /// returned, and not cached, when none of these is available.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public int lastID()
        {
            if (_lastID != 0) return _lastID;

            String bookLength = getMetadata(TopazStrings.METADATA_BOOKLENGTH);
            if (bookLength.Length > 0)
            {
                try
                {
                    // Unparsable metadata is ignored, and the method falls through to the page
                    // lookup.
                    _lastID = int.Parse(bookLength);
                    return _lastID;
                }
                catch (FormatException)
                {
                }
            }
            Page page = getPage(lastPage());
            if (page != null)
            {
                _lastID = page.lastID();
                return _lastID;
            }
            return int.MaxValue;
        }

        protected abstract void loadOrigLayout();
        public abstract int lastPage();
        /* Returns the page number that will contain the id
         * @param idToFind id to search for
         */
        public abstract int pageForID(int id);
        protected internal void putInternalPageID(System.Int32 key, System.Int32 value_ren)
        {
            pageIDs.put(key, value_ren);
        }

        protected internal void putOrigPageID(System.Int32 key, System.String value_ren)
        {
            origPageID.put(key, value_ren);
        }

        public abstract bool setPID(sbyte[] pid);
    }
}
