/*
 * Holds the numeric codes for index-entry tags and data-content types, laid out so that the low
 * byte of each tag code runs as one index from 0x01 to 0x6c. That index passes in turn through the
 * ENTRY, SCOPE_ENTRY, TER_ENTRY, QUAD_ENTRY, LINK, XLINK, PROPERTY and EXTSUB groups. Field
 * initializers fix the group codes, and the constructor then copies them into many role names, so
 * several roles share one code and are told apart only by context. A shared instance is built on
 * demand by theOne and dropped by free, and every instance carries identical values because the
 * constructor takes no input.
 */
namespace com.selvano.common.library.reader.indexes
{
    public class IndexEntryControlData
    {
        /// <summary>
        /// The DCT codes cover 0 to 5, with DCT_String left at the default 0 because it has no
        /// initializer.
        /// </summary>
        internal readonly int DCT_AbsPosition = 3;
		internal readonly int DCT_AbsScope = 4;
		internal readonly int DCT_Image = 5;
		internal readonly int DCT_Position = 1;
		internal readonly int DCT_String;
		internal readonly int DCT_UnsignedInteger = 2;
		internal readonly int IDX_TYPE_TAGTAB = 0x54414758;
		internal readonly int INDEX_ENTRY_CTRL_HEADER_SIZE = 0x0c;
		internal readonly int INDEX_TAG_DEF_SIZE = 4;
		/// <summary>
		/// XTAG fields without an initializer start at 0, and all but XTAG_NODATA get their real
		/// value in the constructor as an alias of a group code; XTAG_NODATA stays 0.
		/// </summary>
		internal readonly int XTAG_ANCHOR;
		internal readonly int XTAG_BASEFORM_LINK;
		internal readonly int XTAG_CHILDTITLE;
		internal readonly int XTAG_CHILDURL;
		internal readonly int XTAG_EMBED_ENCRYPTION;
		internal readonly int XTAG_EMBED_FLOW;
		internal readonly int XTAG_EMBED_OBJECTYPE;
		internal readonly int XTAG_EMBED_SCOPE;
		internal readonly int XTAG_ENTRY;
		/// <summary>
		/// ENTRY0 to ENTRY4 are 0x101 to 0x105 (260 is 0x104), so their low bytes are indexes 0x01
		/// to 0x05, the start of the shared low-byte run.
		/// </summary>
		internal readonly int XTAG_ENTRY0 = 0x101;
		internal readonly int XTAG_ENTRY1 = 0x102;
		internal readonly int XTAG_ENTRY2 = 0x103;
		internal readonly int XTAG_ENTRY3 = 260;
		internal readonly int XTAG_ENTRY4 = 0x105;
		internal readonly int XTAG_ENTRY_LEN;
		/// <summary>
		/// EXTSUB_FIRST and EXTSUB_LAST bound the low bytes 0x65 to 0x6c of EXTSUB0 (0x265) to
		/// EXTSUB7 (620, which is 0x26c); the FIRST and LAST pairs of the LINK, XLINK and PROPERTY
		/// groups work the same way.
		/// </summary>
		internal readonly int XTAG_EXTSUB_FIRST = 0x65;
		internal readonly int XTAG_EXTSUB_LAST = 0x6c;
		internal readonly int XTAG_EXTSUB0 = 0x265;
		internal readonly int XTAG_EXTSUB1 = 0x266;
		internal readonly int XTAG_EXTSUB2 = 0x267;
		internal readonly int XTAG_EXTSUB3 = 0x268;
		internal readonly int XTAG_EXTSUB4 = 0x269;
		internal readonly int XTAG_EXTSUB5 = 0x26a;
		internal readonly int XTAG_EXTSUB6 = 0x26b;
		internal readonly int XTAG_EXTSUB7 = 620;
		internal readonly int XTAG_FORM_SCOPE;
		internal readonly int XTAG_FORMAT;
		internal readonly int XTAG_FULLENT_SHORT;
		internal readonly int XTAG_FUNCTION_SCOPE;
		internal readonly int XTAG_GRAM_INFL;
		internal readonly int XTAG_INDENT;
		internal readonly int XTAG_INDEXREC;
		internal readonly int XTAG_INFL2_RULENAME;
		internal readonly int XTAG_INFLECTION;
		internal readonly int XTAG_KEY_LINKING;
		internal readonly int XTAG_KEYREC;
		internal readonly int XTAG_LAST;
		internal readonly int XTAG_LINK_CLASH;
		/// <summary>
		/// 0x15 to 0x24 is the low-byte range of the sixteen codes LINK0 (0x115) to LINKf (0x124);
		/// 278, 280 and 290 in that run are 0x116, 0x118 and 0x122.
		/// </summary>
		internal readonly int XTAG_LINK_FIRST = 0x15;
		internal readonly int XTAG_LINK_FORM;
		internal readonly int XTAG_LINK_GRAM;
		internal readonly int XTAG_LINK_INFL2;
		internal readonly int XTAG_LINK_INFL2_GRP;
		internal readonly int XTAG_LINK_LAST = 0x24;
		internal readonly int XTAG_LINK_WIDGET;
		internal readonly int XTAG_LINK0 = 0x115;
		internal readonly int XTAG_LINK1 = 278;
		internal readonly int XTAG_LINK2 = 0x117;
		internal readonly int XTAG_LINK3 = 280;
		internal readonly int XTAG_LINK4 = 0x119;
		internal readonly int XTAG_LINK5 = 0x11a;
		internal readonly int XTAG_LINK6 = 0x11b;
		internal readonly int XTAG_LINK7 = 0x11c;
		internal readonly int XTAG_LINK8 = 0x11d;
		internal readonly int XTAG_LINK9 = 0x11e;
		internal readonly int XTAG_LINKa = 0x11f;
		internal readonly int XTAG_LINKb = 0x120;
		internal readonly int XTAG_LINKc = 0x121;
		internal readonly int XTAG_LINKd = 290;
		internal readonly int XTAG_LINKe = 0x123;
		internal readonly int XTAG_LINKf = 0x124;
		internal readonly int XTAG_NBTAGS;
		internal readonly int XTAG_NODATA;
		/// <summary>
		/// Every other tag code in this class is zero or positive, so -1 cannot collide with a real
		/// tag.
		/// </summary>
		internal readonly int XTAG_NONE = -1;
		internal readonly int XTAG_NUPLET_ZERO;
		internal readonly int XTAG_POSCHAR_ZERO;
		/// <summary>
		/// 0x45 to 100 (0x64) is the low-byte range of the thirty-two codes PROPERTY00 (0x145) to
		/// PROPERTY1f (0x164); 350 is 0x15e.
		/// </summary>
		internal readonly int XTAG_PROPERTY_FIRST = 0x45;
		internal readonly int XTAG_PROPERTY_LAST = 100;
		internal readonly int XTAG_PROPERTY00 = 0x145;
		internal readonly int XTAG_PROPERTY01 = 0x146;
		internal readonly int XTAG_PROPERTY02 = 0x147;
		internal readonly int XTAG_PROPERTY03 = 0x148;
		internal readonly int XTAG_PROPERTY04 = 0x149;
		internal readonly int XTAG_PROPERTY05 = 0x14a;
		internal readonly int XTAG_PROPERTY06 = 0x14b;
		internal readonly int XTAG_PROPERTY07 = 0x14c;
		internal readonly int XTAG_PROPERTY08 = 0x14d;
		internal readonly int XTAG_PROPERTY09 = 0x14e;
		internal readonly int XTAG_PROPERTY0a = 0x14f;
		internal readonly int XTAG_PROPERTY0b = 0x150;
		internal readonly int XTAG_PROPERTY0c = 0x151;
		internal readonly int XTAG_PROPERTY0d = 0x152;
		internal readonly int XTAG_PROPERTY0e = 0x153;
		internal readonly int XTAG_PROPERTY0f = 0x154;
		internal readonly int XTAG_PROPERTY10 = 0x155;
		internal readonly int XTAG_PROPERTY11 = 0x156;
		internal readonly int XTAG_PROPERTY12 = 0x157;
		internal readonly int XTAG_PROPERTY13 = 0x158;
		internal readonly int XTAG_PROPERTY14 = 0x159;
		internal readonly int XTAG_PROPERTY15 = 0x15a;
		internal readonly int XTAG_PROPERTY16 = 0x15b;
		internal readonly int XTAG_PROPERTY17 = 0x15c;
		internal readonly int XTAG_PROPERTY18 = 0x15d;
		internal readonly int XTAG_PROPERTY19 = 350;
		internal readonly int XTAG_PROPERTY1a = 0x15f;
		internal readonly int XTAG_PROPERTY1b = 0x160;
		internal readonly int XTAG_PROPERTY1c = 0x161;
		internal readonly int XTAG_PROPERTY1d = 0x162;
		internal readonly int XTAG_PROPERTY1e = 0x163;
		internal readonly int XTAG_PROPERTY1f = 0x164;
		/// <summary>
		/// QUAD_ENTRY0 to QUAD_ENTRY4 have low bytes 0x10 to 0x14, continuing directly after
		/// TER_ENTRY4's 0x0f.
		/// </summary>
		internal readonly int XTAG_QUAD_ENTRY0 = 0x410;
		internal readonly int XTAG_QUAD_ENTRY1 = 0x411;
		internal readonly int XTAG_QUAD_ENTRY2 = 0x412;
		internal readonly int XTAG_QUAD_ENTRY3 = 0x413;
		internal readonly int XTAG_QUAD_ENTRY4 = 0x414;
		internal readonly int XTAG_REV_KEY_LINKING;
		/// <summary>
		/// SCOPE_ENTRY0 to SCOPE_ENTRY4 are 0x206 to 0x20a (520 is 0x208), whose low bytes 0x06 to
		/// 0x0a follow ENTRY4's 0x05.
		/// </summary>
		internal readonly int XTAG_SCOPE_ENTRY0 = 0x206;
		internal readonly int XTAG_SCOPE_ENTRY1 = 0x207;
		internal readonly int XTAG_SCOPE_ENTRY2 = 520;
		internal readonly int XTAG_SCOPE_ENTRY3 = 0x209;
		internal readonly int XTAG_SCOPE_ENTRY4 = 0x20a;
		internal readonly int XTAG_SCRIPT_SCOPE;
		internal readonly int XTAG_SCRIPTING_FLOW;
		internal readonly int XTAG_SCRIPTING_LG;
		internal readonly int XTAG_SHORT_ENTRY;
		internal readonly int XTAG_SINGLELINK;
		internal readonly int XTAG_STYLE;
		internal readonly int XTAG_SUB_PROPERTY;
		/// <summary>
		/// TER_ENTRY0 to TER_ENTRY4 are 0x30b to 0x30f (780 is 0x30c), giving low bytes 0x0b to
		/// 0x0f.
		/// </summary>
		internal readonly int XTAG_TER_ENTRY0 = 0x30b;
		internal readonly int XTAG_TER_ENTRY1 = 780;
		internal readonly int XTAG_TER_ENTRY2 = 0x30d;
		internal readonly int XTAG_TER_ENTRY3 = 0x30e;
		internal readonly int XTAG_TER_ENTRY4 = 0x30f;
		internal readonly int XTAG_TOC_CLASS;
		internal readonly int XTAG_TOC_FIRSTCHILD;
		internal readonly int XTAG_TOC_LASTCHILD;
		internal readonly int XTAG_TOC_LENGTH;
		internal readonly int XTAG_TOC_LEVEL;
		internal readonly int XTAG_TOC_PARENT;
		internal readonly int XTAG_TOC_POSITION;
		internal readonly int XTAG_TOC_TITLE;
		internal readonly int XTAG_WIDFORM_NUMVAL;
		internal readonly int XTAG_WIDFORM_STRVAL;
		internal readonly int XTAG_WIDFORM_TYPE;
		internal readonly int XTAG_WIDGET_POS;
		/// <summary>
		/// 0x25 to 0x44 is the low-byte range of the thirty-two codes XLINK0 (0x125) to XLINK1f
		/// (0x144); HALF1_LAST equals XLINKf and HALF2_FIRST equals XLINK10, splitting them into
		/// two runs of sixteen.
		/// </summary>
		internal readonly int XTAG_XLINK_FIRST = 0x25;
		internal readonly int XTAG_XLINK_HALF1_LAST = 0x134;
		internal readonly int XTAG_XLINK_HALF2_FIRST = 0x135;
		internal readonly int XTAG_XLINK_LAST = 0x44;
		internal readonly int XTAG_XLINK0 = 0x125;
		internal readonly int XTAG_XLINK1 = 0x126;
		/// <summary>
		/// The declarations are sorted by name, so XLINK10 to XLINK1f appear before XLINK2, but the
		/// values still run in order from 0x125 to 0x144; 310, 320 and 300 are 0x136, 0x140 and
		/// 0x12c.
		/// </summary>
		internal readonly int XTAG_XLINK10 = 0x135;
		internal readonly int XTAG_XLINK11 = 310;
		internal readonly int XTAG_XLINK12 = 0x137;
		internal readonly int XTAG_XLINK13 = 0x138;
		internal readonly int XTAG_XLINK14 = 0x139;
		internal readonly int XTAG_XLINK15 = 0x13a;
		internal readonly int XTAG_XLINK16 = 0x13b;
		internal readonly int XTAG_XLINK17 = 0x13c;
		internal readonly int XTAG_XLINK18 = 0x13d;
		internal readonly int XTAG_XLINK19 = 0x13e;
		internal readonly int XTAG_XLINK1a = 0x13f;
		internal readonly int XTAG_XLINK1b = 320;
		internal readonly int XTAG_XLINK1c = 0x141;
		internal readonly int XTAG_XLINK1d = 0x142;
		internal readonly int XTAG_XLINK1e = 0x143;
		internal readonly int XTAG_XLINK1f = 0x144;
		internal readonly int XTAG_XLINK2 = 0x127;
		internal readonly int XTAG_XLINK3 = 0x128;
		internal readonly int XTAG_XLINK4 = 0x129;
		internal readonly int XTAG_XLINK5 = 0x12a;
		internal readonly int XTAG_XLINK6 = 0x12b;
		internal readonly int XTAG_XLINK7 = 300;
		internal readonly int XTAG_XLINK8 = 0x12d;
		internal readonly int XTAG_XLINK9 = 0x12e;
		internal readonly int XTAG_XLINKa = 0x12f;
		internal readonly int XTAG_XLINKb = 0x130;
		internal readonly int XTAG_XLINKc = 0x131;
		internal readonly int XTAG_XLINKd = 0x132;
		internal readonly int XTAG_XLINKe = 0x133;
		internal readonly int XTAG_XLINKf = 0x134;
		internal readonly int XTAG_XLNK_CHILDDOC;
		internal readonly int XTAG_XLNK_CLASS;
		internal readonly int XTAG_XLNK_GRAM;
		internal readonly int XTAG_XLNK_INFL2_GRP;
		internal readonly int XTAG_XLNK_NUPLET;
		internal readonly int XTAG_XLNK_PHON;
		internal readonly int XTAG_XLNK_POSCHAR;
		internal readonly int XTAG_XLNK_STRING;
		/// <summary>
		/// Null until the first theOne call and again after free.
		/// </summary>
		private static IndexEntryControlData unique;

        /// <summary>
        /// Field initializers run before this body, so the group codes already hold their values
        /// here; an alias that reads another alias must be assigned after that alias.
        /// </summary>
        public IndexEntryControlData()
        {
            // XTAG_LAST becomes 0x6c, the highest low-byte index, and XTAG_NBTAGS becomes 0x6d
            // (109), so a table with XTAG_NBTAGS slots has one for each index 0 to 0x6c.
            this.XTAG_LAST = this.XTAG_EXTSUB_LAST;
            this.XTAG_NBTAGS = this.XTAG_LAST + 1;
            // Aliases reuse group codes: ENTRY0 (0x101) becomes INDEXREC, ENTRY, ANCHOR,
            // WIDFORM_TYPE and NUPLET_ZERO, so a tag equal to 0x101 matches all five names and
            // only the calling context tells which role is meant.
            this.XTAG_XLNK_STRING = this.XTAG_XLINK0;
            this.XTAG_INDEXREC = this.XTAG_ENTRY0;
            this.XTAG_KEYREC = this.XTAG_ENTRY1;
            this.XTAG_KEY_LINKING = this.XTAG_SCOPE_ENTRY0;
            this.XTAG_REV_KEY_LINKING = this.XTAG_SCOPE_ENTRY1;
            this.XTAG_SUB_PROPERTY = this.XTAG_TER_ENTRY0;
            this.XTAG_XLNK_CLASS = this.XTAG_XLINK3;
            this.XTAG_LINK_CLASH = this.XTAG_LINK2;
            this.XTAG_LINK_GRAM = this.XTAG_LINK3;
            this.XTAG_XLNK_GRAM = this.XTAG_XLINK3;
            this.XTAG_INFLECTION = this.XTAG_SCOPE_ENTRY1;
            this.XTAG_GRAM_INFL = this.XTAG_TER_ENTRY0;
            this.XTAG_SINGLELINK = this.XTAG_LINK1;
            this.XTAG_BASEFORM_LINK = this.XTAG_LINK4;
            this.XTAG_SHORT_ENTRY = this.XTAG_SCOPE_ENTRY0;
            this.XTAG_ENTRY = this.XTAG_ENTRY0;
            this.XTAG_FULLENT_SHORT = this.XTAG_SCOPE_ENTRY2;
            this.XTAG_INDENT = this.XTAG_ENTRY2;
            this.XTAG_STYLE = this.XTAG_ENTRY3;
            this.XTAG_ENTRY_LEN = this.XTAG_ENTRY1;
            this.XTAG_XLNK_CHILDDOC = this.XTAG_XLINK4;
            this.XTAG_FORMAT = this.XTAG_ENTRY4;
            this.XTAG_XLNK_INFL2_GRP = this.XTAG_XLINK5;
            this.XTAG_LINK_INFL2_GRP = this.XTAG_LINK6;
            this.XTAG_LINK_INFL2 = this.XTAG_LINK5;
            this.XTAG_INFL2_RULENAME = this.XTAG_ENTRY4;
            this.XTAG_CHILDURL = this.XTAG_SCOPE_ENTRY0;
            this.XTAG_CHILDTITLE = this.XTAG_SCOPE_ENTRY1;
            this.XTAG_ANCHOR = this.XTAG_ENTRY0;
            this.XTAG_LINK_FORM = this.XTAG_LINK0;
            this.XTAG_LINK_WIDGET = this.XTAG_LINK1;
            this.XTAG_FORM_SCOPE = this.XTAG_SCOPE_ENTRY0;
            this.XTAG_WIDFORM_STRVAL = this.XTAG_TER_ENTRY0;
            this.XTAG_WIDFORM_NUMVAL = this.XTAG_SCOPE_ENTRY1;
            this.XTAG_WIDFORM_TYPE = this.XTAG_ENTRY0;
            this.XTAG_WIDGET_POS = this.XTAG_ENTRY1;
            this.XTAG_FUNCTION_SCOPE = this.XTAG_SCOPE_ENTRY2;
            this.XTAG_SCRIPT_SCOPE = this.XTAG_SCOPE_ENTRY3;
            this.XTAG_SCRIPTING_LG = this.XTAG_ENTRY2;
            this.XTAG_SCRIPTING_FLOW = this.XTAG_ENTRY3;
            this.XTAG_EMBED_OBJECTYPE = this.XTAG_PROPERTY00;
            this.XTAG_EMBED_ENCRYPTION = this.XTAG_PROPERTY01;
            this.XTAG_EMBED_SCOPE = this.XTAG_EXTSUB0;
            this.XTAG_EMBED_FLOW = this.XTAG_ENTRY4;
            this.XTAG_XLNK_NUPLET = this.XTAG_XLINK0;
            this.XTAG_NUPLET_ZERO = this.XTAG_ENTRY0;
            this.XTAG_XLNK_PHON = this.XTAG_XLINK1;
            this.XTAG_XLNK_POSCHAR = this.XTAG_XLINK2;
            this.XTAG_POSCHAR_ZERO = this.XTAG_ENTRY1;
            this.XTAG_TOC_TITLE = this.XTAG_ENTRY2;
            this.XTAG_TOC_LEVEL = this.XTAG_ENTRY3;
            this.XTAG_TOC_PARENT = this.XTAG_LINK0;
            this.XTAG_TOC_FIRSTCHILD = this.XTAG_LINK1;
            this.XTAG_TOC_LASTCHILD = this.XTAG_LINK2;
            // These two read XTAG_ENTRY (0x101) and XTAG_ENTRY_LEN (0x102) rather than group
            // codes, so they must stay after the assignments of those fields; moved above them
            // they would copy 0.
            this.XTAG_TOC_POSITION = this.XTAG_ENTRY;
            this.XTAG_TOC_LENGTH = this.XTAG_ENTRY_LEN;
            this.XTAG_TOC_CLASS = this.XTAG_ENTRY4;
        }
        /// <summary>
        /// Drops the shared reference so the next theOne call builds a new instance; callers that
        /// kept the old reference keep using it.
        /// </summary>
        public static void free()
		{
			unique = null;
		}

		/// <summary>
		/// Builds the shared instance on the first call or the first call after free, and returns
		/// that same instance on later calls; instances made with the public constructor are
		/// separate from it.
		/// </summary>
		public static IndexEntryControlData theOne()
		{
			if (unique == null)
			{
				unique = new IndexEntryControlData();
			}
			return unique;
		}
    }
}
