/*
 * Declares process-wide performance counters as static fields, each created once in a static
 * initializer with a label string. Code elsewhere reaches them through the class name. The three
 * byte totals use Counter, and the eight load, render and overflow counts use CacheCounter.
 */
using com.amazon.foundation.Internal.performance;
namespace com.amazon.topaz.Internal.performance
{
    public class TopazPerfCounters
    {
        /// <summary>
        /// All members are static, so an instance made here holds nothing of its own.
        /// </summary>
        public TopazPerfCounters()
        {
        }

        /// <summary>
        /// A plain Counter, like the other two byte totals, rather than a CacheCounter.
        /// </summary>
        public static readonly com.amazon.foundation.Internal.performance.Counter CHUNK_BYTES_LOADED = new com.amazon.foundation.Internal.performance.Counter("CHUNK BYTES LOADED");
        public static readonly com.amazon.foundation.Internal.performance.CacheCounter CHUNKS_LOADED = new com.amazon.foundation.Internal.performance.CacheCounter("CHUNKS LOADED");
        public static readonly com.amazon.foundation.Internal.performance.Counter GLYPH_BYTES_LOADED = new com.amazon.foundation.Internal.performance.Counter("GLYPH BYTES LOADED");
        public static readonly com.amazon.foundation.Internal.performance.CacheCounter GLYPH_CHUNKS_LOADED = new com.amazon.foundation.Internal.performance.CacheCounter("GLYPH CHUNKS LOADED");
        /// <summary>
        /// The label leaves out the GLYPH prefix of the field name, so output for this counter
        /// reads RENDER POOL OVERFLOWS.
        /// </summary>
        public static readonly com.amazon.foundation.Internal.performance.CacheCounter GLYPH_RENDER_POOL_OVERFLOWS = new com.amazon.foundation.Internal.performance.CacheCounter("RENDER POOL OVERFLOWS");
        public static readonly com.amazon.foundation.Internal.performance.CacheCounter GLYPHS_LOADED = new com.amazon.foundation.Internal.performance.CacheCounter("GLYPHS LOADED");
        public static readonly com.amazon.foundation.Internal.performance.CacheCounter GLYPHS_RENDERED = new com.amazon.foundation.Internal.performance.CacheCounter("GLYPHS RENDERED");
        public static readonly com.amazon.foundation.Internal.performance.CacheCounter IMAGES_LOADED = new com.amazon.foundation.Internal.performance.CacheCounter("IMAGES LOADED");
        public static readonly com.amazon.foundation.Internal.performance.CacheCounter PAGES_LOADED = new com.amazon.foundation.Internal.performance.CacheCounter("PAGES LOADED");
        public static readonly com.amazon.foundation.Internal.performance.Counter TABLE_BYTES_LOADED = new com.amazon.foundation.Internal.performance.Counter("TABLE BYTES LOADED");
        public static readonly com.amazon.foundation.Internal.performance.CacheCounter TEXT_PAGES_LOADED = new com.amazon.foundation.Internal.performance.CacheCounter("TEXT PAGES LOADED");
    }
}
