/*
 * Reads a chunked book file and serves its pages, glyphs, images, metadata and text. The
 * constructor reads the metadata chunks right away and creates caches that share one wrapping
 * strategy. The dictionary, page table, tree and info collection are read lazily by loadPageInfo,
 * and loadDetails adds the style sheet; flags make each of these run only once. Pages, images and
 * glyph chunks are parsed from raw chunk data and cached, and the raw chunk is flushed after
 * parsing. Glyphs are grouped 256 to a chunk, and a chunk's tables load only when a glyph first
 * needs them, at which point every pending chunk loads together.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;

using com.amazon.topaz.exception;
using com.amazon.topaz.Internal;
using com.amazon.topaz.Internal.binxml;
using Collection = com.amazon.topaz.Internal.binxml.Collection;
using com.amazon.topaz.Internal.book;
using com.amazon.topaz.Internal.caching;
using com.amazon.topaz.Internal.drawing;
using static com.amazon.topaz.Internal.drawing.FreeType;
using com.amazon.topaz.Internal.performance;
using com.amazon.topaz.styles;

using com.amazon.foundation;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.foundation.Internal.performance;

using com.amazon.system.drawing;
using com.amazon.system.io;

using com.selvano.common.log;

using Com.Amazon.System.Io;
#endregion

namespace com.amazon.topaz
{
    public class TPZBook : Book
    {
        #region Constants
        public static System.String CACHENAME_GLYPHCHUNKS = "Glyph Chunks";
        public static System.String CACHENAME_GLYPHEDGECACHE = "Glyph Edge Cache";
        public static System.String CACHENAME_GLYPHS = "Glyphs";
        public const int CACHE_SIZE = 0x0;
        public static System.String CACHENAME_IMAGES = "Images";
        public static System.String CACHENAME_PAGES = "Pages";
        public static System.String CACHENAME_TEXTPAGES = "TextPages";
        /// <summary>
        /// Memory size below which glyph vertex data is copied and glyphs are force-loaded together
        /// with their chunk. 0x1200000 is 18,874,368, that is 18 × 2^20.
        /// </summary>
        private const long GLYPH_COPY_THRESHOLD = 0x1200000;
        #endregion
        #region Fields
        /// <summary>
        /// The constructor sets this to the page-chunk count. loadPageInfo then replaces it with
        /// the highest page ID in the pages table.
        /// </summary>
        private int _lastPage = 0;
        private ArrayList callbacks;
        private readonly IChunker chunks;
        private readonly bool copyGlyphData;
        /// <summary>
        /// One slot per glyph chunk. getGlyphChunk records each new chunk here, and loadGlyphChunks
        /// loads and clears every recorded slot in one pass.
        /// </summary>
        private readonly TPZGlyphChunk[] delayLoadChunkList;
        private bool detailsLoaded;
        /// <summary>
        /// Rasterizer backed by glyphEdgeCache and passed to every VectorImage that loadGlyph
        /// creates.
        /// </summary>
        private readonly TRaster freeTypeRaster;
        private readonly Cache glyphCache;
        private readonly Cache glyphChunkCache;
        private readonly Cache glyphEdgeCache;
        private readonly Cache imgCache;
        private bool linksLoaded;
        private bool origLayoutLoaded;
        private bool pageInfoLoaded;
        private readonly Cache pages;

        #endregion

        #region Constructors
        /// <summary>
        /// copyGlyphData is true only when memorySize is under GLYPH_COPY_THRESHOLD. Pairs from all
        /// metadata chunks are collected into the one inherited map.
        /// </summary>
        public TPZBook(IFileInputStream ifs, InflaterFactory inflaterFactory, long memorySize)
        {
            copyGlyphData = memorySize < GLYPH_COPY_THRESHOLD;
            detailsLoaded = false;
            chunks = new IChunker(ifs, inflaterFactory);

            CacheFactory factory = (CacheFactory)new CacheFactoryImpl();
            pages = factory.newCache(TopazPerfCounters.PAGES_LOADED);
            imgCache = factory.newCache(TopazPerfCounters.IMAGES_LOADED);
            glyphEdgeCache = factory.newCache(TopazPerfCounters.GLYPHS_RENDERED);
            glyphChunkCache = factory.newCache(TopazPerfCounters.GLYPH_CHUNKS_LOADED);
            glyphCache = factory.newCache(TopazPerfCounters.GLYPHS_LOADED);
            freeTypeRaster = new TRaster(glyphEdgeCache);
            _lastPage = 0;

            // store out metadata into a Map from the METADATA chunk
            for (int i = 0; i < chunks.numChunks(TopazStrings.CHUNKNAME_METADATA); i++)
            {
                Deserializer m = new ByteArrayDeserializer(chunks.getChunkData(TopazStrings.CHUNKNAME_METADATA, i));
                // Each metadata chunk starts with a pair count, followed by that many key and
                // value strings.
                int num = m.readInt();
                for (int j = 0; j < num; j++)
                {
                    String key = m.readString();
                    String value_Renamed = m.readString();
                    metadata.put(key, value_Renamed);
                }
                // Only the map is kept, so the raw chunk is flushed as soon as it has been parsed.
                chunks.flush(TopazStrings.CHUNKNAME_METADATA, i);
            }
            // From here on, metadata is a read-only view, and later writes through this field are
            // not possible.
            metadata = Collections.unmodifiableMap(metadata);

            // Provisional value. The first call to loadPageInfo resets it from the pages table.
            _lastPage = chunks.numChunks(TopazStrings.CHUNKNAME_PAGE);
            delayLoadChunkList = new TPZGlyphChunk[chunks.numChunks(TopazStrings.CHUNKNAME_GLYPHS)];
            linksLoaded = false;
            callbacks = new ArrayList();
        }
        #endregion
        /// <summary>
        /// On the first call, fills origPageID and origLayout from the original table. Each row
        /// maps a page number to an identifier, and the number is appended to that identifier's
        /// list, so several pages can share one identifier. It reads info, which only loadPageInfo
        /// sets, so loadPageInfo must have run before.
        /// </summary>
        protected override void loadOrigLayout() {
            if (!origLayoutLoaded) {
                Dictionary dict = this.dict;
                Table table = info.get(dict.TABLENAME_ORIGINAL);
                Iterator it = table.iterator();
                while (it.hasNext()) {
                    int row = (int)it.next();
                    int pnum = table.getInt(row, dict.TABLECOL_PNUM);
                    System.String pid = table.getString(row, dict.TABLECOL_PID);
                    
                    putOrigPageID(pnum, pid);
                    ArrayList al = getOrigLayout(pid);
                    lock(al)
                    {
                        // Example: rows (3, "ii") and (4, "ii") give origLayout["ii"] = [3, 4] and
                        // origPageID 3 and 4 both mapped to "ii".
                        al.add(pnum);
                    }
                }
        
                origLayoutLoaded = true;
            }
        }

        #region Accessors

        /// <summary>
        /// Clears the page, image, glyph-chunk and edge caches and flushes all raw chunks.
        /// glyphCache is not cleared here.
        /// </summary>
        public void clearCaches()
        {
            pages.clear();			//page contents
            imgCache.clear();		//raster images
            glyphChunkCache.clear();   		//glyph chunks (sets of 256 glyphs each)
            glyphEdgeCache.clear();		//edge tables used to rasterize vector glyphs
            chunks.flushAll();		//raw data chunks
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds the callback list from the links table once, resolving each row to a Link, then
        /// returns a read-only view of it. loadDetails runs first so that info and dict exist.
        /// </summary>
        private List getCallbacks()
        {
            loadDetails();
            if (!linksLoaded)
            {
                Table linkTable = info.get(dict.TABLENAME_LINKS);
                Iterator it = linkTable.iterator();
                while (it.hasNext())
                {
                    int row = (int)it.next();
                    Link l = Link.resolve(this, 0, 0, linkTable, row, false);
                    Callback link = l.getCallback();
                    callbacks.add(link);
                }
                linksLoaded = true;
            }
            return Collections.unmodifiableList(callbacks);
        }

        #endregion
        /// <summary>
        /// Returns the data of image chunk 0, or an empty array when the book has no image chunks.
        /// </summary>
        public sbyte[] getCoverArt()
        {
			if(chunks.numChunks(TopazStrings.CHUNKNAME_IMAGE) > 0)
				return chunks.getChunkData(TopazStrings.CHUNKNAME_IMAGE, 0);
			else
				return new sbyte[0];
        }
        /// <summary>
        /// Fixed resolution. getGlyphSize scales glyph sizes to this same 1440.
        /// </summary>
        public override int getDPI()
        {
            return 1440;
        }
        private int getFileSize()
        {
            return chunks.getFileSize();
        }
        /**
 * Return a Glyph, and if not already loaded, load it
 * 
 * @param id glyph ID to retrieve
 */
        public override Glyph getGlyph(int id, int scale)
        {
            // Looks in glyphCache first. On a miss, it gets the chunk, which returns or creates a
            // GlyphImpl whose image loads later, and caches that handle. Returns null when the ID
            // maps to no chunk.
            GlyphImpl cached = (GlyphImpl)glyphCache.get(id);
            if (cached == null)
            {
                TPZGlyphChunk chunk = getGlyphChunk(id);
                if (chunk == null)
                {
                    return null;
                }
                cached = chunk.getGlyph(id);
                glyphCache.add(cached);
            }
            return cached;
        }
        /// <summary>Get the glyph chunk that should contain this glyph, either from the cache or from disk</summary>
        /// <param name="glyphId">the glyph ID we are looking for</param>
        /// <returns>the chunk containing the given glyph</returns>
        private TPZGlyphChunk getGlyphChunk(int glyphId)
        {
            // Each chunk holds 256 glyphs, so shifting right by 8 picks the chunk. For example,
            // glyph 600 >> 8 = 2, at index 88 in chunk 2. Negative IDs give a negative key and
            // fail the range test.
            int key = glyphId >> 8;
            TPZGlyphChunk chunk = (TPZGlyphChunk)glyphChunkCache.get(key);
            if (chunk == null && key >= 0 && key < chunks.numChunks(TopazStrings.CHUNKNAME_GLYPHS))
            {
                // A new chunk holds no table data yet. It is recorded in delayLoadChunkList so
                // that the next loadGlyphChunks call loads it along with any other pending chunks.
                chunk = new TPZGlyphChunk(this, key);
                glyphChunkCache.add(chunk);
                delayLoadChunkList[key] = chunk;
            }
            if (chunk != null)
            {
                return chunk;
            }
            return null;
        }
        public override IImage getImage(int id)
        {
            // Image IDs are image-chunk indexes, and an ID out of range gives null.
            if (id < 0 || id >= chunks.numChunks(TopazStrings.CHUNKNAME_IMAGE))
				return null;
		    int key = id;
		    IImage image = (IImage)imgCache.get(key);
		    if (image == null) {
                ImageIO io = Viewer.getImageFactory().createImageIO();
                sbyte[] data = chunks.getChunkData(TopazStrings.CHUNKNAME_IMAGE, id);
                RasterImage ri = new RasterImage(io.Read(data));
				CacheableImage ci = new CacheableImage(key, ri);
				image = (IImage)ci;
				// The decoded image is the cached form, so the raw chunk is flushed.
				chunks.flush(TopazStrings.CHUNKNAME_IMAGE, id);
				imgCache.add(ci);
		    }
		    return image;
		}
        /// <summary>Retrieve the requested page based on its pageID</summary>
        public override Page getPage(int pageID)
        {
            // loadDetails runs first so the dictionary, page table and style sheet exist. pageID
            // is external, and getInternalPageID maps it to a page-chunk index, where -1 means no
            // page. Parsed pages are cached, and the finally block stops the timer even on the
            // early return.
            loadDetails();
            Page p = (Page)pages.get(pageID);
            if (p == null)
            {
                TopazInstrumentation.OPS.GET_PAGE.startCallStackTimer(pageID);
                try
                {
                    int pageNum = getInternalPageID(pageID);
                    if (pageNum == -1)
                    {
                        return null;
                    }
                    Deserializer d = new ByteArrayDeserializer(this.chunks
                        .getChunkData(TopazStrings.CHUNKNAME_PAGE, pageNum));
                    PageParser parser = new PageParser(this, pageID, d);
                    this.chunks.flush(TopazStrings.CHUNKNAME_PAGE, pageNum);
                    p = parser.getPage();
                    pages.add(p);
                }
                finally
                {
                    TopazInstrumentation.OPS.GET_PAGE.stopCallStackTimer();
                }
            }
            return p;
        }
        public override string getPageID(int pagenum)
        {
            // Numbers past the last page are clamped to lastPage(). When the original layout has
            // no identifier, the number itself is returned as a string; for example, 7 gives "7".
            if (pagenum > lastPage())
            {
                pagenum = lastPage();
            }
            String pid = getOrigPageID(pagenum);
            return pid != null ? pid : Convert.ToString(pagenum);
        }
        public override int getPageNum(System.String id)
        {
            // make sure the original layout is loaded before we try to access it
            loadOrigLayout();
            // Returns the first page number listed under the identifier, and 0 when the list is
            // empty. getOrigLayout adds an empty list for an unknown identifier.
            ArrayList al = getOrigLayout(id);
            if (al != null)
            {
                lock (al)
                {
                    if (al.size() > 0)
                    {
                        return (int)al.get(0);
                    }
                }
            }
            else
            {
                try
                {
                    return Convert.ToInt32(id);
                }
                catch (FormatException)
                {
                    return 0;
                }
            }
            return 0;
        }
        public override Map getStatistics()
        {
            // The two sizes are the sizes reported by the glyph-chunk and image caches. The access
            // and miss counts are for the glyph-chunk cache only.
            TreeMap stats = new TreeMap(BinaryTree.getStringComparator());
            stats.put("glyph_chunk_size", glyphChunkAllocation());
            stats.put("image_data_size", imageDataAllocation());
            stats.put("glyphCacheAccess", glyphChunkCache.getAccesses());
            stats.put("glyphCacheMiss", glyphChunkCache.getMisses());
            return stats;
        }
        public override StyleSheet getStyleSheet()
        {
            loadDetails();
            return styleSheet;
        }
        /// <summary>
        /// Walks every page from the one holding startID to the one holding endID. Each page
        /// appends its own text within the ID range to one shared builder.
        /// </summary>
        public System.String getText(int startID, int endID)
        {
            StringBuilder textBuilder = new StringBuilder();

            try
            {
                int startPage = pageForID(startID);
                int endPage = pageForID(endID);
                for (int i = startPage; i <= endPage; i++)
                {
                    Page page = getPage(i);
                    if (page != null)
                    {
                        page.getText(dict, textBuilder, startID, endID);
                    }
                }
            }
            catch (TopazException te)
            {
                Log.log(Log.ERROR, "Topaz Error while getting text", te);
            }
            catch (System.IO.IOException ioe)
            {
                Log.log(Log.ERROR, "IO Error while getting text", ioe);
            }
            return textBuilder.ToString();
        }
        private int glyphChunkAllocation()
        {
            return glyphChunkCache.getSize();
        }
        private Map glyphUsage()
        {
            return new TreeMap(BinaryTree.getNumericComparator());
        }
        private int imageDataAllocation()
        {
            return imgCache.getSize();
        }
        public bool isPIDEncrypted()
        {
            return chunks.isPIDEncrypted();
        }
        /// <summary>
        /// Synchronized on the instance. It loads page info if needed, then returns the highest
        /// page ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override int lastPage()
        {
            loadPageInfo();
            return _lastPage;
        }
        /// <summary>
        /// Runs once. It loads page info, then adds the rules of each stylesheet node directly
        /// under the tree root to a builder seeded with the current style sheet. Nodes that throw
        /// InvalidNodeTypeException are skipped. The finally block stores the built sheet even if
        /// the walk throws, and all raw chunks are flushed at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void loadDetails()
        {
            if (!detailsLoaded)
            {
                loadPageInfo();
                StyleSheet.Builder ssb = new StyleSheet.Builder(styleSheet);
                try
                {
                    Dictionary dict = this.dict;
                    Iterator it = other.root().getChildren().iterator();
                    while (it.hasNext())
                    {
                        Node n = (Node)it.next();
                        if (dict.NODETYPE_STYLESHEET.intValue() == n.getType())
                        {
                            try
                            {
                                ssb.addRules(n);
                            }
                            catch (InvalidNodeTypeException)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    styleSheet = ssb.build();
                }
                chunks.flushAll();
                detailsLoaded = true;
            }
        }
        /// <summary>
        /// Loads each chunk recorded since the last pass and clears its slot, so a later pass
        /// touches only chunks created after it.
        /// </summary>
        private void loadGlyphChunks()
        {
            for (int idx = 0; idx < delayLoadChunkList.Length; idx++)
            {
                if (delayLoadChunkList[idx] != null)
                {
                    delayLoadChunkList[idx].load();
                    delayLoadChunkList[idx] = null;
                }
            }
        }
        /**
 * Load the page cross reference <->
 */
        private void loadPageInfo()
        {
            // Reads the dictionary from the first dict chunk, then the tree and the info
            // collection from one deserializer over the first other chunk, so their read order
            // matters. A TopazException there is swallowed. Each row of the pages table maps its
            // ID to its reference via putInternalPageID, and _lastPage becomes the largest ID; for
            // example, IDs 1 to 250 give 250.
            if (!pageInfoLoaded)
            {
                TopazInstrumentation.OPS.LOAD_DICT.startCallStackTimer(0);
                try
                {
                    dict = new Dictionary(chunks.getChunkData(TopazStrings.CHUNKNAME_DICT, 0));
                    chunks.flush(TopazStrings.CHUNKNAME_DICT, 0);
                }
                finally
                {
                    TopazInstrumentation.OPS.LOAD_DICT.stopCallStackTimer();
                }
                try
                {
                    Deserializer d = new ByteArrayDeserializer(chunks.getChunkData(TopazStrings.CHUNKNAME_OTHER, 0));
                    other = new Tree(dict, d);
                    info = new Collection(dict, d);
                    chunks.flush(TopazStrings.CHUNKNAME_OTHER, 0);
                }
                catch (TopazException) {}
                _lastPage = 0;

                Table page = info.get(dict.TABLENAME_PAGES);
                Iterator it = page.iterator();
                while (it.hasNext())
                {
                    int row = (int)it.next();
                    int currCol = page.getInt(row, dict.TABLECOL_ID);

                    if (_lastPage < currCol)
                    {
                        _lastPage = currCol;
                    }
                    putInternalPageID(page.getInt(row, dict.TABLECOL_ID), page.getInt(row, dict.TABLECOL_REF));
                }
                pageInfoLoaded = true;
            }
        }
        /**
 * Returns the page number that will contain the id
 */
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override int pageForID(int idToFind)
        {
            // IDs before page 1's first ID return 1. When the startid table has rows, the page of
            // the last row in table order whose start ID is at or below idToFind is returned, or
            // -1 if none qualifies. For example, rows (1,1), (500,2) and (900,3) with ID 700 give
            // page 2.
            loadDetails();
            Dictionary dict = this.dict;
            Table startId = info.get(dict.TABLENAME_STARTID);
            int last = -1, pnum = 1;

            if (idToFind < firstID(1))
                return pnum;

            if (startId.size() > 0)
            {

                for (int i = 0, count = startId.size(); i < count; i++)
					if (startId.getInt(i, dict.TABLECOL_ID) <= idToFind)
						last = startId.getInt(i, dict.TABLECOL_PAGE);
                return last;
            }

            // Create the startid table, as it doesn't exist in some SelvaNo books.
            startId.initAsEmpty(new Dictionary.StringID[] { dict.TABLECOL_ID, dict.TABLECOL_PAGE }, lastPage() + 1);

            for (pnum = 1; pnum <= lastPage(); pnum++)
            {
                // Every page up to lastPage is loaded here to read its first ID, which can fill
                // the page cache.
                int startid = getPage(pnum).firstID();
                if (startid <= idToFind)
                    last = pnum;

                startId.setValue(pnum, dict.TABLECOL_ID, startid);
                startId.setValue(pnum, dict.TABLECOL_PAGE, pnum);
            }

            return last;
        }

        /// <summary>set the encryption pid value and test if it can decrypt the book</summary>
        /// <param name="pid">the encryption key</param>
        /// <returns>true if the supplied pid is now enabled</returns>
        public override bool setPID(sbyte[] pid)
        {

            return chunks.setPID(pid);
        }

        #region Nested Types
        /// <summary>
        /// Every cache this factory makes shares one WeakReferenceWrappingStrategy instance,
        /// together with its own performance counter.
        /// </summary>
        private class CacheFactoryImpl : CacheFactory
        {
            public Cache newCache(CacheCounter counter)
            {
                return new Cache(wrappingStrategy, counter);
            }
            private Cache.IWrappingStrategy wrappingStrategy = new WeakReferenceWrappingStrategy();
        }
        private class GlyphHit
        {
            public int miss;
            public int request;
            public GlyphHit() { }
        }

        /// <summary>
        /// Lazy glyph handle. The image and size are fetched from the owning chunk on first request
        /// and kept, and the size observer is told the allocation once the image loads.
        /// </summary>
        private class GlyphImpl : Glyph, Cacheable
        {
            private readonly int glyphID;
            private com.amazon.topaz.Internal.drawing.VectorImage image;
            private com.amazon.system.drawing.Rectangle size;
            private CacheableSizeObserver sizeObserver;
            private TPZBook tpzBook;
            public GlyphImpl(TPZBook tpzBook, int id)
            {
                this.tpzBook = tpzBook;
                glyphID = id;
            }
            /// <summary>
            /// TPZGlyphChunk.load calls this when copyGlyphData is set, so the image and size are
            /// read while the chunk tables are present.
            /// </summary>
            public void forceLoad()
            {
                getImage();
                getSize();
            }
            public int getAllocSize()
            {
                if (image != null)
                {
                    return image.getAllocSize();
                }
                return 0;
            }
            public int getCacheKey()
            {
                return glyphID;
            }
            public IImage getImage()
            {
                if (image == null)
                {
                    try
                    {
                        // An InvalidContourException is logged, and image stays null, so the next
                        // call tries again.
                        image = tpzBook.getGlyphChunk(glyphID).loadGlyph(glyphID);
                        if (sizeObserver != null)
                        {
                            sizeObserver.sizeChanged(this, image.getAllocSize());
                        }
                    }
                    catch (InvalidContourException e)
                    {
                        Log.log(Log.ERROR, "Invalid contour while getting image", e);
                    }
                }
                return image;
            }
            public Rectangle getSize()
            {
                if (size == null)
                {
                    size = tpzBook.getGlyphChunk(glyphID).getGlyphSize(glyphID);
                }
				// Returns a new Rectangle built from the cached one on each call.
				return new Rectangle(size);
            }
            public int setSizeObserver(CacheableSizeObserver observer)
            {
                sizeObserver = observer;
                return getAllocSize();
            }
        }

        /// <summary>
        /// One glyph data chunk. It holds the GlyphImpl handles for its 256 IDs, created on demand,
        /// and the parsed tables, which only load fills.
        /// </summary>
        private class TPZGlyphChunk : Cacheable
        {
            private readonly int chunkID;
            private readonly ArrayList glyphs;
            private Table glyphsTable;
            private CacheableSizeObserver sizeObserver;
            private com.amazon.topaz.Internal.binxml.Collection tables;
            private TPZBook tpzBook;
            public TPZGlyphChunk(TPZBook tpzBook, int chunkID)
            {
                this.tpzBook = tpzBook;
                this.chunkID = chunkID;
                glyphs = new ArrayList();
            }
            public int getAllocSize()
            {
                if (tables != null)
                {
                    return tables.getAllocSize();
                }
                return 0;
            }
            public int getCacheKey()
            {
                return chunkID;
            }
            public GlyphImpl getGlyph(int glyphID)
            {
                // Index within the chunk; for example, glyph 600 in chunk 2 is 600 - 512 = 88.
                // storeGlyph stores new handles, so the same handle is returned next time.
                int baseGlyphID = chunkID << 8;
                int idx = glyphID - baseGlyphID;
                GlyphImpl i = null;
                if (idx < glyphs.size())
                {
                    i = (GlyphImpl)glyphs.get(idx);
                }
                if (i == null)
                {
                    i = new GlyphImpl(tpzBook, glyphID);
                    storeGlyph(idx, i);
                }
                return i;
            }
            public Rectangle getGlyphSize(int id)
            {
                // Tables load through the book-wide pass, which includes this chunk because it was
                // recorded when it was created.
                if (glyphsTable == null)
                {
                    tpzBook.loadGlyphChunks();
                }
                Dictionary dict = tpzBook.dict;
                int col = id - (chunkID << 8);
                int dpi = glyphsTable.getInt(col, dict.TABLECOL_DPI);
                // Converts from the glyph's own dpi to 1440. For example, width 300 at dpi 600
                // gives 300 × 1440 / 600 = 720.
                return new Rectangle(0, 0, (glyphsTable.getInt(col, dict.TABLECOL_W) * 1440) / dpi, (glyphsTable.getInt(col, dict.TABLECOL_H) * 1440) / dpi);
            }
            /// <summary>
            /// Parses the chunk once: it reads the tables, flushes the raw data, reports the new
            /// size and takes the glyph table. With copyGlyphData set, every handle created so far
            /// is force-loaded. IO and library errors are logged, not thrown.
            /// </summary>
            public void load()
            {
                if (tables == null)
                {
                    try
                    {
                        TopazInstrumentation.OPS.LOAD_GLYPH_CHUNK.startCallStackTimer(chunkID);
                        try
                        {
                            Deserializer d = new ByteArrayDeserializer(tpzBook.chunks.getChunkData(TopazStrings.CHUNKNAME_GLYPHS, chunkID));
                            d.skipSentinel(103);
                            d.readString();
                            tables = new com.amazon.topaz.Internal.binxml.Collection(tpzBook.dict, d);
                            tpzBook.chunks.flush(TopazStrings.CHUNKNAME_GLYPHS, chunkID);
                            if (sizeObserver != null)
                            {
                                sizeObserver.sizeChanged(this, getAllocSize());
                            }
                            glyphsTable = tables.get(tpzBook.dict.TABLENAME_GLYPH);
                            glyphs.ensureCapacity(glyphsTable.size());
                            if (tpzBook.copyGlyphData)
                            {
                                for (int i = 0; i < glyphs.size(); i++)
                                {
                                    GlyphImpl g = (GlyphImpl)glyphs.get(i);
                                    if (g != null)
                                    {
                                        g.forceLoad();
                                    }
                                }
                            }
                        }
                        catch (System.IO.IOException ex)
                        {
                            Log.log(Log.ERROR, "IO Error while loading chunks", ex);
                        }
                        catch (TopazException ex)
                        {
                            Log.log(Log.ERROR, "Topaz Error while loading chunks", ex);
                        }
                    }
                    finally
                    {
                        TopazInstrumentation.OPS.LOAD_GLYPH_CHUNK.stopCallStackTimer();
                    }
                }
            }
            /// <summary>
            /// Each glyph row gives its first vertex index and its first contour-length index. The
            /// next glyph's length start minus one ends the range, and the last glyph ends at the
            /// final row of the lengths table. An out-of-range glyph gives null, and an empty range
            /// gives an empty image with the glyph's width and height.
            /// </summary>
            public VectorImage loadGlyph(int glyphID)
            {
                if (tables == null)
                {
                    tpzBook.loadGlyphChunks();
                }
                int glyphNumber = glyphID - (chunkID << 8);
                if (glyphNumber < 0 || glyphNumber >= glyphsTable.size())
                {
                    return null;
                }
                Dictionary dict = tpzBook.dict;
                int vertexIdx = glyphsTable.getInt(glyphNumber, dict.TABLECOL_VTX);
                int nLenIdx = glyphsTable.getInt(glyphNumber, dict.TABLECOL_LEN);
                int nLenIdxNext;
                if (glyphNumber < glyphsTable.size() - 1)
                {
                    nLenIdxNext = glyphsTable.getInt(glyphNumber + 1, dict.TABLECOL_LEN) - 1;
                }
                else
                {
                    nLenIdxNext = tables.get(dict.TABLECOL_LEN).size() - 1;
                }
                // Example: LEN 10 for this glyph and 13 for the next gives nLenIdxNext 12 and
                // nLenSize 3.
                int nLenSize = nLenIdxNext - nLenIdx + 1;
                if (nLenSize > 0)
                {
                    Table vertexTable = tables.get(dict.TABLECOL_VTX);
                    int xCol = vertexTable.getColNum(dict.TABLECOL_X);
                    int yCol = vertexTable.getColNum(dict.TABLECOL_Y);
                    Table lenTable = tables.get(dict.TABLECOL_LEN);
                    int nCol = lenTable.getColNum(dict.TABLECOL_N);
                    int[] x = vertexTable.getColumn(xCol);
                    int[] y = vertexTable.getColumn(yCol);
                    // The n value at the glyph's last length row, plus one, is passed as the
                    // vertex count.
                    int nVertexSize = lenTable.getInt(nLenIdxNext, nCol) + 1;
                    int[] n = lenTable.getColumn(nCol);

                    return new VectorImage(glyphID, tpzBook.freeTypeRaster, x, y, vertexIdx, nVertexSize, n, nLenIdx, nLenSize, tpzBook.copyGlyphData, glyphsTable.getInt(glyphNumber, dict.TABLECOL_W), glyphsTable.getInt(glyphNumber, dict.TABLECOL_H));
                }
                return new VectorImage(glyphID, tpzBook.freeTypeRaster, new int[] { }, new int[] { }, 0, 0, new int[] { }, 0, 0, tpzBook.copyGlyphData, glyphsTable.getInt(glyphNumber, dict.TABLECOL_W), glyphsTable.getInt(glyphNumber, dict.TABLECOL_H));
            }
            public int setSizeObserver(CacheableSizeObserver observer)
            {
                sizeObserver = observer;
                return getAllocSize();
            }
            /// <summary>
            /// Pads the list with nulls up to index so that set can place the glyph. For example,
            /// size 2 and index 5 first add four nulls.
            /// </summary>
            private void storeGlyph(int index, Glyph glyph)
            {
                glyphs.ensureCapacity(index + 1);
                for (int i = glyphs.size(); i < (index + 1); ++i)
                {
                    glyphs.add(null);
                }
                glyphs.set(index, glyph);
            }
        }
        #endregion
    }
}
