/*
 * Holds one entry of a book's guide: its title, name, type code and an optional index descriptor,
 * all fixed at construction, plus an absolute position that can be changed later through
 * setAbsPosition.
 */
namespace com.selvano.common.library.reader
{
    public class GuideItem
    {
        internal const sbyte NET_ANCHOR = 0;
        internal const sbyte NET_GUIDE = 2;
        /// <summary>
        /// A reference of the book's guide (a reference tag in its head).
        /// </summary>
        public const sbyte MBP_REF = 1;
        public const int POSITION_UNKNOWN = -1;
        public static readonly string NAME_START = "start";
        public static readonly string NAME_TOC = "toc";
        private int pAbsPosition;
        private readonly IndexDescriptor pIndexDescriptor;
        private readonly string pName;
        private readonly string pTitle;
        private readonly sbyte pType;

        /// <summary>
        /// pAbsPosition is not set here, so it stays 0 rather than POSITION_UNKNOWN until
        /// setAbsPosition assigns it.
        /// </summary>
        internal GuideItem(string title, string name, sbyte type, IndexDescriptor indexDescriptor)
        {
            this.pName = name;
            this.pTitle = title;
            this.pType = type;
            this.pIndexDescriptor = indexDescriptor;
        }

        internal int getAbsPosition()
        {
            return this.pAbsPosition;
        }

        internal IndexDescriptor getIndexDescriptor()
        {
            return this.pIndexDescriptor;
        }

        public string getName()
        {
            return this.pName;
        }

        public string getTitle()
        {
            return this.pTitle;
        }

        internal sbyte getType()
        {
            return this.pType;
        }

        /// <summary>
        /// True exactly when the item was built with a non-null index descriptor; the type code
        /// plays no part.
        /// </summary>
        public bool isIndexSearchGuide()
        {
            return this.pIndexDescriptor != null;
        }

        internal void setAbsPosition(int absPosition)
        {
            this.pAbsPosition = absPosition;
        }
    }
}
