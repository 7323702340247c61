/*
 * Holds static tables and bit tests that decide which tag groups may contain or close others. Each
 * tag number indexes kgHTMLTagInfo, whose low five bits give the tag's group and whose higher bits
 * are flags. A group number n matches the mask bit 1 << n, which is how each HTCF_ mask relates to
 * its HTC_ number. The closing and containing tables are indexed by one group and hold masks of
 * groups, which are tested by shifting 1 by the other group.
 */
using com.amazon.winphone.util;
namespace com.selvano.common.parser
{
    public static class EBookDTD
    {
        /// <summary>
        /// Group numbers run from 0 to 17; HTC_Last and HTC_NCObject share 17.
        /// </summary>
        public const short HTC_Block = 1;
        public const short HTC_Cell = 4;
        public const short HTC_Definition = 10;
        public const short HTC_DefinitionList = 9;
        public const short HTC_Div = 16;
        public const short HTC_Form = 13;
        public const short HTC_FormObject = 14;
        public const short HTC_Inline = 0;
        public const short HTC_Last = 17;
        public const short HTC_List = 11;
        public const short HTC_ListLine = 12;
        public const short HTC_Misc = 3;
        public const short HTC_NCObject = 17;
        public const short HTC_Object = 2;
        public const short HTC_Option = 15;
        public const short HTC_Root = 8;
        public const short HTC_Row = 5;
        public const short HTC_Table = 7;
        public const short HTC_TableSection = 6;
        /// <summary>
        /// Each single-group mask equals 1 &lt;&lt; its HTC_ number, e.g. HTCF_Cell 16 is 1
        /// &lt;&lt; 4, and HTCF_All is every bit set.
        /// </summary>
        public const int HTCF_All = -1;
        public const int HTCF_Block = 2;
        public const int HTCF_Cell = 16;
        public const int HTCF_Definition = 1024;
        public const int HTCF_DefinitionList = 512;
        public const int HTCF_Div = 65536;
        public const int HTCF_Flow = 207367;
        public const int HTCF_Form = 8192;
        public const int HTCF_FormObject = 16384;
        public const int HTCF_Inline = 1;
        public const int HTCF_List = 2048;
        public const int HTCF_ListLine = 4096;
        public const int HTCF_Misc = 8;
        public const int HTCF_NCObject = 131072;
        public const int HTCF_Object = 4;
        public const int HTCF_Option = 32768;
        public const int HTCF_Root = 256;
        public const int HTCF_Row = 32;
        public const int HTCF_SubFlow = 54272;
        public const int HTCF_Table = 128;
        public const int HTCF_TableSection = 64;
        /// <summary>
        /// These masks apply to kgHTMLTagInfo entries: 31 selects the group bits 0 to 4, and the
        /// others are single flag bits 32, 64, 128 and 256.
        /// </summary>
        public const short HTMLAUTOCLOSE_MASK = 64;
        public const short HTMLEMPTY_MASK = 128;
        public const short HTMLGROUP_MASK = 31;
        public const short HTMLISTAG_MASK = 32;
        public const short HTMLKEEPSTR_MASK = 256;

        /// <summary>
        /// Has 18 rows, one per group 0 to 17; htmlGroupCloses reads column 0 when close is false
        /// and column 1 when it is true.
        /// </summary>
        internal static readonly int[][] kgHTMLDTDClosing = new[] {
        		new[] {0, 1},
        		new[] {0, 56839},
        		new[] {0, 4},
        		new[] {261879, 261879},
        		new[] {261655, 261655},
        		new[] {261687, 261687},
        		new[] {261751, 261751},
        		new[] {0, 261751},
        		new[] {0, 0},
        		new[] {0, 261639},
        		new[] {261639, 261639},
        		new[] {0, 261639},
        		new[] {0, 4103},
        		new[] {0, 261879},
        		new[] {0, HTCF_Option},
        		new[] {0, HTCF_Option},
        		new[] {56839, 56839},
        		new[] {0, HTCF_NCObject}
        	};

        /// <summary>
        /// Has 18 entries, one per container group; each int is widened to long before the AND with
        /// 1L &lt;&lt; group, so negative entries keep their high bits set.
        /// </summary>
        internal static readonly int[] kgHTMLDTDContaining = new[] {
        		-38257, -38257, 131076, -38257, 261767,  HTCF_Cell,
        		HTCF_Row,  96, -38257,
        		HTCF_Definition, -38257, -34161, -38257, -38257,
        		HTCF_Option , HTCF_Option , -38257, 0
        };

        /// <summary>
        /// Indexed by tag number, and also by attribute number through isAttributeStringCoded; an
        /// entry v gives group v &amp; 31 and flags from the bits above 31.
        /// </summary>
        internal static readonly short[] kgHTMLTagInfo = new short[] {
		        0, 40, 35, 162, 162, 291, 35, 33, 33, 33, 33, 33, 33,
		        32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32, 32,
		        97, 160, 162, 33, 97, 48, 32, 43, 43, 108, 41, 106, 106, 39, 101, 100, 100, 32, 49, 162,
		        0, 0, 0, 0, 0, 256, 0, 0, 0, 0, 0, 0, 0, 162, 34, 256, 34, 162, 256, 0, 256, 256,
		        102, 102, 102, 34, 162, 32, 32, 35, 45, 174, 174, 46, 47, 111, 46, 430,
		        0, 0, 0, 256, 256, 0, 0, 256, 256, 256, 256, 256, 0, 0, 256, 0, 256, 0, 0, 0, 0, 0, 256, 256, 0, 0,
		        305, 256, 256, 49, 49, 0, 162, 99,
		        0, 0, 0, 0, 0, 0, 0, 0, 0,
		        32, 256, 32, 0, 0, 99, 256, 0, 288, 288, 0, 162, 256, 256, 0, 256, 0
        };

        /// <summary>
        /// Picks the row for closingGroup, takes column 1 if close and column 0 otherwise, and
        /// tests bit tryToCloseGroup; a group outside the table's 18 rows throws.
        /// </summary>
        public static bool htmlGroupCloses (bool close, sbyte closingGroup, sbyte tryToCloseGroup) {
            if (!close)
                return (((kgHTMLDTDClosing[closingGroup][0] & (1L << (int) tryToCloseGroup)) != 0));
            else
                return (((kgHTMLDTDClosing[closingGroup][1] & (1L << (int) tryToCloseGroup)) != 0));
        }

        /// <summary>
        /// True when bit opening_group is set in the container group's entry.
        /// </summary>
        public static bool htmlOpeningAutorized (sbyte container_group, sbyte opening_group) {
            return (((kgHTMLDTDContaining[container_group] & (1L << (int) opening_group)) != 0));
        }

        public static sbyte htmlTagGroup (short tag) {
            return (sbyte) (kgHTMLTagInfo[tag] & HTMLGROUP_MASK);
        }

        /// <summary>
        /// Reads the same table as the tag lookups and tests the 256 flag, the value of
        /// HTMLKEEPSTR_MASK.
        /// </summary>
        public static bool isAttributeStringCoded (short attr) {
            return ((kgHTMLTagInfo[attr] & 256) != 0);
        }

        /// <summary>
        /// Only a range check against the tag table's length; no flag is read.
        /// </summary>
        public static bool isAttributeSupported (short attr) {
            return (attr >= 0 && attr < (short) (kgHTMLTagInfo.Length));
        }

        public static bool isHTMLAutoclosingTag (short tag) {
            return ((kgHTMLTagInfo[tag] & HTMLAUTOCLOSE_MASK) != 0);
        }

        /// <summary>
        /// Tests bit tagGroup of the fixed mask 1106.
        /// </summary>
        public static bool isHTMLGroupAsItself (sbyte tagGroup) {
            return (((1 << tagGroup) & 1106) != 0);
        }

        public static bool isHTMLTag (short tag) {
            // Flag 32 is the value of HTMLISTAG_MASK, and 128 below is the value of
            // HTMLEMPTY_MASK.
            return ((kgHTMLTagInfo[tag] & 32) != 0);
        }

        public static bool isHTMLTagEmpty (short tag) {
            return ((kgHTMLTagInfo[tag] & 128) != 0);
        }

        /// <summary>
        /// True only for tags in the Cell, Row or TableSection groups; isTagTableComponent also
        /// accepts the Table group.
        /// </summary>
        public static bool isTagInsideTableComponent (short tag) {
            return (((1 << htmlTagGroup (tag)) & (HTCF_Cell | HTCF_TableSection | HTCF_Row)) != 0);
        }

        public static bool isTagTableComponent (short tag) {
            return (((1 << htmlTagGroup (tag)) & (HTCF_Cell | HTCF_Table | HTCF_TableSection | HTCF_Row)) != 0);
        }
    }
}
