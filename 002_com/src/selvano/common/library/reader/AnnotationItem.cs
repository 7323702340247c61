/*
 * Holds a read-only snapshot of one annotation's range, page, type and effect flags, copied from
 * an Annotation when the item is built. It also keeps a changeable title, split over subject and
 * text, and a state byte array. The BT_ constants are bit flags: isTypeSupported checks a type
 * against them, and getColor decodes a highlight's color out of the effect bits.
 */
using com.selvano.common.library.reader.annotations;

namespace com.selvano.common.library.reader
{
    public class AnnotationItem
    {
        private readonly int pBeginPosition;

        private readonly int pEffect;

        private readonly int pEndPosition;

        private readonly int pId;

        private readonly int pPageNumber;

        private readonly int pPagePosition;

        private readonly int pType;

        /// <summary>
        /// BE_ values test bits of pEffect: getColor treats an effect whose low four bits are all
        /// set (BE_COLORRGB, 15) as carrying a color in its upper three bytes.
        /// </summary>
        internal const int BE_COLORING_STYLES = 15;

        internal const int BE_COLORRGB = 15;

        internal const int BE_MARGINBAR = 32;

        /// <summary>
        /// Each BT_ value is one bit, so masks are ORs of them: BT_ALL 127 covers 1 through 64,
        /// BT_ALL_TEXT 63 leaves out BT_AUDIO, and BT_ALL_SPAN 54 is LINK, MODIFICATION, HIGHLIGHT
        /// and NOTE.
        /// </summary>
        private const int BT_ADDEDPAGE = 8;

        internal const int BT_ALL = 127;

        private const int BT_ALL_SPAN = 54;

        private const int BT_ALL_TEXT = 63;

        public const int BT_AUDIO = 64;

        public const int BT_BOOKMARK = 1;

        internal const int BT_HIDDEN = 16384;

        public const int BT_HIGHLIGHT = 4;

        private const int BT_LINK = 32;

        private const int BT_MODIFICATION = 16;

        public const int BT_NOTE = 2;

        private const int BT_NOTYPE = 0;

        public const int BT_RESERVED1 = 256;

        private const int BT_WORD = 32768;

        /// <summary>
        /// Kinds an annotation is stored under (BKM_), listed under (TYPE_) and decorated under
        /// (_ANNOTATION): a page bookmark, a note, a highlight, a reserved external link, and the
        /// last page read, which is exported but never stored as an annotation.
        /// </summary>
        public const int BKM_PAGE = BT_BOOKMARK;

        public const int BKM_NOTE = BT_NOTE;

        public const int BKM_HIGHLIGHT = BT_HIGHLIGHT;

        public const int TYPE_BOOKMARK = BT_BOOKMARK;

        public const int TYPE_NOTE = BT_NOTE;

        public const int TYPE_HIGHLIGHT = BT_HIGHLIGHT;

        public const int TYPE_BOOK_HISTORY_LASTREAD = AnnotationExport.BT_LAST_READ_PAGE;

        public const int NOTE_ANNOTATION = BT_NOTE;

        public const int PAGEMARKER_ANNOTATION = BT_HIGHLIGHT;

        public const int EXTERNAL_LINK_ANNOTATION = BT_RESERVED1;

        public const int ALLREAD_ANNOTATION = AnnotationExport.BT_LAST_READ_PAGE;

        /// <summary>
        /// 263 is BT_RESERVED1 | BT_HIGHLIGHT | BT_NOTE | BT_BOOKMARK (256 + 4 + 2 + 1).
        /// </summary>
        private const int SUPPORTED_MASK = 263;

        private readonly sbyte[] _State;

        private string _Subject;

        private string _Text;

        internal AnnotationItem(int id, Annotation currentAnnotation, string subject, string text, sbyte[] state)
        {
            this.pId = id;
            this.pBeginPosition = currentAnnotation.getBegin();
            this.pEndPosition = currentAnnotation.getEnd();
            this.pPagePosition = currentAnnotation.getBeginPagePos();
            this.pPageNumber = currentAnnotation.getPage();
            this.pType = currentAnnotation.getType();
            this.pEffect = currentAnnotation.getEffect();
            this._Subject = subject;
            this._Text = text;
            // The state array is kept as the same reference, not copied.
            this._State = state;
        }

        public int getBeginPosition()
        {
            return this.pBeginPosition;
        }

        internal int getColor()
        {
            // Anything but a highlight (4), or a highlight without all four color bits set, gets
            // the fixed value 0xFFFFFF.
            if (this.pType != 4) {
                return 16777215;
            }
            if ((this.pEffect & 15) != 15) {
                return 16777215;
            }
            // Moves the top three effect bytes down and reverses their order, so effect 0x1122330F
            // gives 0x332211.
            return (this.pEffect & -16777216) >> 24 | (this.pEffect & 16711680) >> 8 | (this.pEffect & 65280) << 8;
        }

        internal int getEffect()
        {
            return this.pEffect;
        }

        public int getEndPosition()
        {
            return this.pEndPosition;
        }

        internal int getID()
        {
            return this.pId;
        }

        public int getPageNumber()
        {
            return this.pPageNumber;
        }

        public int getPosition()
        {
            return this.pPagePosition;
        }

        internal sbyte[] getState()
        {
            return this._State;
        }

        internal string getSubject()
        {
            return this._Subject;
        }

        internal string getText()
        {
            return this._Text;
        }

        public string getTitle()
        {
            // A non-null text takes precedence over the subject, and setTitle writes back to
            // whichever of the two this method reads.
            if (this._Text == null) {
                return this._Subject;
            }
            return this._Text;
        }

        public int getType()
        {
            return this.pType;
        }

        internal static bool isTypeSupported(int type)
        {
            // True only if type sets no bit outside the mask: 6 passes, 8 (BT_ADDEDPAGE) fails,
            // and 0 passes.
            return (type & SUPPORTED_MASK) == type;
        }

        internal void setTitle(string newTitle)
        {
            // Passing null while text is set clears the text, so getTitle then falls back to the
            // subject.
            if (this._Text != null) {
                this._Text = newTitle;
                return;
            }
            this._Subject = newTitle;
        }
    }
}
