/*
 * Holds the fixed string names used across Topaz code: chunk, table and column names, node and
 * style attribute names and values, link kinds and metadata keys. Callers compare against or look
 * up by these values instead of repeating literals. Every field is public static but neither const
 * nor readonly, so code anywhere can reassign one and every later reader sees the new text.
 * Several names share the same text under different prefixes, so equal strings do not make the
 * fields interchangeable.
 */
namespace com.amazon.topaz.Internal {
    public class TopazStrings {
        public static string _LB_ = "_lb_";
        public static string _LINK_ = "_link_";
        /// <summary>
        /// Canvas type names differ in case: this one is lowercase while the next three start with
        /// a capital, and string equality in C# is case-sensitive, so the exact spelling must be
        /// kept.
        /// </summary>
        public static string CANVAS_TYPE_BLOCK = "block";
        public static string CANVAS_TYPE_GLYPH = "Glyph";
        public static string CANVAS_TYPE_IMAGE = "Image";
        public static string CANVAS_TYPE_WORD = "Word";
        /// <summary>
        /// Chunk names; CHUNKNAME_IMAGE and CHUNKNAME_PAGE have the same text as NODETYPE_IMAGE and
        /// LINKTYPE_PAGE.
        /// </summary>
        public static string CHUNKNAME_DICT = "dict";
        public static string CHUNKNAME_DKEY = "dkey";
        public static string CHUNKNAME_GLYPHS = "glyphs";
        public static string CHUNKNAME_IMAGE = "img";
        public static string CHUNKNAME_METADATA = "metadata";
        public static string CHUNKNAME_OTHER = "other";
        public static string CHUNKNAME_PAGE = "page";
        public static string EMPTY = "";
        /// <summary>
        /// Standard name of the UTF-8 character encoding, in the form that encoding lookups by name
        /// expect.
        /// </summary>
        public static string ENCODING_UTF8 = "UTF-8";
        /// <summary>
        /// Lowercase text form of false; the matching TRUE constant sits near the end, in
        /// alphabetical order.
        /// </summary>
        public static string FALSE = "false";
        /// <summary>
        /// ICONNAME_MENU and LINKREL_MENU hold identical text but are separate fields, so
        /// reassigning one does not change the other.
        /// </summary>
        public static string ICONNAME_MENU = "menu";
        public static string LINKREL_MENU = "menu";
        public static string LINKREL_POPUP = "popup";
        /// <summary>
        /// Link type names; LINKTYPE_ID also equals NODEATTRIB_ID and TABLECOL_ID.
        /// </summary>
        public static string LINKTYPE_CONTAINER = "container";
        public static string LINKTYPE_DRAWABLE = "drawable";
        public static string LINKTYPE_EXTERNAL = "external";
        public static string LINKTYPE_ID = "id";
        public static string LINKTYPE_PAGE = "page";
        /// <summary>
        /// Match rule keys; only MATCHRULEKEY_TAG has a leading underscore, and MATCHRULEKEY_CLASS
        /// and MATCHRULEKEY_TYPE equal the node attribute names with the same suffix.
        /// </summary>
        public static string MATCHRULEKEY_CLASS = "class";
        public static string MATCHRULEKEY_TAG = "_tag";
        public static string MATCHRULEKEY_TYPE = "type";
        /// <summary>
        /// Metadata keys are camelCase, unlike the lowercase style attribute names below.
        /// </summary>
        public static string METADATA_BOOKLENGTH = "bookLength";
        public static string METADATA_FIRSTTEXTPAGE = "firstTextPage";
        public static string METADATA_FIRSTTOCPAGE = "firstTOCPage";
        public static string METADATA_FONTSIZE = "fontSize";
        /// <summary>
        /// Holds only the text Size with a capital S, not a complete metadata key.
        /// </summary>
        public static string METADATA_POPUPSIZE_SUFFIX = "Size";
        /// <summary>
        /// A line feed character alone, with no carriage return, whatever the platform's
        /// Environment.NewLine is.
        /// </summary>
        public static string NEWLINE = "\n";
        /// <summary>
        /// Node attribute names; bl, h, w, x, y, firstGlyph, id and type repeat the TABLECOL_
        /// values with the same suffix.
        /// </summary>
        public static string NODEATTRIB_ATTR = "attr";
        public static string NODEATTRIB_BL = "bl";
        public static string NODEATTRIB_CLASS = "class";
        public static string NODEATTRIB_FIRSTGLYPH = "firstGlyph";
        public static string NODEATTRIB_FIRSTWORD = "firstWord";
        public static string NODEATTRIB_H = "h";
        public static string NODEATTRIB_ID = "id";
        public static string NODEATTRIB_LASTGLYPH = "lastGlyph";
        public static string NODEATTRIB_LASTWORD = "lastWord";
        public static string NODEATTRIB_PAGEID = "pageid";
        public static string NODEATTRIB_SRC = "src";
        public static string NODEATTRIB_STARTID = "startID";
        public static string NODEATTRIB_TYPE = "type";
        public static string NODEATTRIB_VALUE = "value";
        public static string NODEATTRIB_W = "w";
        public static string NODEATTRIB_X = "x";
        public static string NODEATTRIB_Y = "y";
        /// <summary>
        /// Node type names; NODETYPE_IMAGE is img rather than image, and NODETYPE_LB is lb without
        /// the underscores used in _LB_.
        /// </summary>
        public static string NODETYPE_EMPTY = "empty";
        public static string NODETYPE_IMAGE = "img";
        public static string NODETYPE_LB = "lb";
        public static string NODETYPE_REGION = "region";
        public static string NODETYPE_RULE = "rule";
        public static string NODETYPE_STYLE = "style";
        public static string NODETYPE_STYLESHEET = "stylesheet";
        /// <summary>
        /// A single ordinary space character.
        /// </summary>
        public static string SPACE = " ";
        /// <summary>
        /// Style values are grouped by the attribute they belong to, and the same word appears in
        /// several groups: left in align, float and pos, and none in display, float and invert.
        /// </summary>
        public static string STYLE_ALIGN_CENTER = "center";
        public static string STYLE_ALIGN_JUSTIFY = "justify";
        public static string STYLE_ALIGN_LEFT = "left";
        public static string STYLE_ALIGN_RIGHT = "right";
        public static string STYLE_BACKGROUND_TRANSPARENT = "transparent";
        public static string STYLE_CONTINUE_CASCADE = "cascade";
        public static string STYLE_CONTINUE_IGNORE = "ignore";
        /// <summary>
        /// STYLE_DISPLAY_BLOCK has the same lowercase text as CANVAS_TYPE_BLOCK, and
        /// STYLE_DISPLAY_POPUP matches LINKREL_POPUP.
        /// </summary>
        public static string STYLE_DISPLAY_BLOCK = "block";
        public static string STYLE_DISPLAY_ICONIFY = "iconify";
        /// <summary>
        /// The only style value containing a hyphen.
        /// </summary>
        public static string STYLE_DISPLAY_IFRELATIVE = "if-relative";
        public static string STYLE_DISPLAY_INLINE = "inline";
        public static string STYLE_DISPLAY_NONE = "none";
        public static string STYLE_DISPLAY_POPUP = "popup";
        public static string STYLE_FLOAT_LEFT = "left";
        public static string STYLE_FLOAT_NONE = "none";
        public static string STYLE_FLOAT_RIGHT = "right";
        public static string STYLE_INVERT_NONE = "none";
        public static string STYLE_LAYOUT_REFLOW = "reflow";
        public static string STYLE_LAYOUT_RELATIVE = "relative";
        public static string STYLE_LAYOUT_SPILL = "spill";
        public static string STYLE_PACK_CONDENSE = "condense";
        public static string STYLE_PACK_SHRINK = "shrink";
        public static string STYLE_POS_CENTER = "center";
        public static string STYLE_POS_LEFT = "left";
        public static string STYLE_POS_RIGHT = "right";
        /// <summary>
        /// Style attribute names are lowercase, with hyphens joining multi-word names, in contrast
        /// to the camelCase metadata keys and table column names.
        /// </summary>
        public static string STYLEATTRIB_ALIGN = "align";
        public static string STYLEATTRIB_BACKGROUND = "background";
        public static string STYLEATTRIB_CONTINUE = "continue";
        public static string STYLEATTRIB_DISPLAY = "display";
        public static string STYLEATTRIB_FLOAT = "float";
        public static string STYLEATTRIB_HANG = "hang";
        public static string STYLEATTRIB_ICONIMAGE = "icon-image";
        public static string STYLEATTRIB_INDENT = "indent";
        public static string STYLEATTRIB_INVERT = "invert";
        public static string STYLEATTRIB_LAYOUT = "layout";
        public static string STYLEATTRIB_LINEEXPAND = "line-expand";
        public static string STYLEATTRIB_LINESPACE = "line-space";
        /// <summary>
        /// A general margin name sits beside four side-specific ones and max-margin; each is a
        /// distinct key.
        /// </summary>
        public static string STYLEATTRIB_MARGIN = "margin";
        public static string STYLEATTRIB_MARGINBOTTOM = "margin-bottom";
        public static string STYLEATTRIB_MARGINLEFT = "margin-left";
        public static string STYLEATTRIB_MARGINRIGHT = "margin-right";
        public static string STYLEATTRIB_MARGINTOP = "margin-top";
        public static string STYLEATTRIB_MAXMARGIN = "max-margin";
        public static string STYLEATTRIB_MINSCALE = "min-scale";
        public static string STYLEATTRIB_NEWPAGE = "new-page";
        public static string STYLEATTRIB_PACK = "pack";
        public static string STYLEATTRIB_POS = "pos";
        public static string STYLEATTRIB_PRESERVELINEBREAKS = "preserve-linebreaks";
        public static string STYLEATTRIB_PRESERVEWHITESPACE = "preserve-whitespace";
        public static string STYLEATTRIB_SPACEAFTER = "space-after";
        public static string STYLEATTRIB_TRACKING = "tracking";
        public static string STYLEATTRIB_ZOOMABLE = "zoomable";
        /// <summary>
        /// Table column names, mostly short or camelCase; TABLECOL_LINKID alone has an underscore
        /// inside the name.
        /// </summary>
        public static string TABLECOL_BL = "bl";
        public static string TABLECOL_DPI = "dpi";
        public static string TABLECOL_FIRSTGLYPH = "firstGlyph";
        public static string TABLECOL_GLYPHID = "glyphID";
        public static string TABLECOL_H = "h";
        public static string TABLECOL_HREF = "href";
        public static string TABLECOL_ID = "id";
        public static string TABLECOL_LEN = "len";
        public static string TABLECOL_LINKID = "link_id";
        public static string TABLECOL_N = "n";
        public static string TABLECOL_OCRTEXT = "ocrText";
        public static string TABLECOL_PAGE = "page";
        public static string TABLECOL_PID = "pid";
        public static string TABLECOL_PNUM = "pnum";
        public static string TABLECOL_REF = "ref";
        public static string TABLECOL_REL = "rel";
        public static string TABLECOL_ROOTID = "rootID";
        public static string TABLECOL_ROW = "row";
        public static string TABLECOL_SCALE = "scale";
        public static string TABLECOL_SH = "sh";
        public static string TABLECOL_STEMID = "stemID";
        public static string TABLECOL_STEMPAGE = "stemPage";
        public static string TABLECOL_TITLE = "title";
        public static string TABLECOL_TYPE = "type";
        public static string TABLECOL_VTX = "vtx";
        public static string TABLECOL_W = "w";
        public static string TABLECOL_X = "x";
        public static string TABLECOL_Y = "y";
        /// <summary>
        /// Table names; TABLENAME_STARTID has the same text as NODEATTRIB_STARTID.
        /// </summary>
        public static string TABLENAME_DEHYPHEN = "dehyphen";
        public static string TABLENAME_GLYPH = "glyph";
        public static string TABLENAME_LINKS = "links";
        public static string TABLENAME_ORIGINAL = "original";
        public static string TABLENAME_PAGES = "pages";
        public static string TABLENAME_PARACONT = "paraCont";
        public static string TABLENAME_PARASTEMS = "paraStems";
        public static string TABLENAME_STARTID = "startID";
        public static string TABLENAME_WORD = "word";
        public static string TABLENAME_WORDSTEMS = "wordStems";
        /// <summary>
        /// A lowercase single word, unlike the camelCase firstTOCPage metadata key.
        /// </summary>
        public static string TOCENTRY = "tocentry";
        /// <summary>
        /// Lowercase text form of true, the counterpart of FALSE.
        /// </summary>
        public static string TRUE = "true";
        /// <summary>
        /// The only value wrapped in == markers.
        /// </summary>
        public static string UNSET_CALLBACK_LABEL = "==UNSET CALLBACK LABEL==";
    }
}
