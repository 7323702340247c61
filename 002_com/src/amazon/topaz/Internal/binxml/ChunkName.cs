/*
 * Holds a chunk's type string, index and position, and orders chunks by position alone, so a sort
 * puts them in ascending position.
 */
using com.amazon.foundation.util;
using com.amazon.system.drawing;
using com.amazon.topaz.Internal.drawing;
namespace com.amazon.topaz.Internal.binxml
{
    public class ChunkName : Comparable
    {
        public readonly int index;
        public readonly int position;
        public readonly string type;

        public ChunkName (string type, int index, int pos)
        {
            this.type = type;
            this.index = index;
            position = pos;
        }

        /// <summary>
        /// Casts o straight to ChunkName, so an argument of another type throws; two chunks at the
        /// same position compare as 0 whatever their type or index.
        /// </summary>
        public virtual int compareTo (object o)
        {
            ChunkName that = (ChunkName) o;
            if (position < that.position)
            {
                return -1;
            }
            if (position > that.position)
            {
                return 1;
            }
            return 0;
        }
    }
}
