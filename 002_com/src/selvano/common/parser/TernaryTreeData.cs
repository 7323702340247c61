namespace com.selvano.common.parser
{
	/// <summary>
	/// The names the lexer and parsers look up: HTML tag and attribute names with their codes
	/// (kgHTMLTagProps), the HTML entities and the keywords of attribute values. Each list is
	/// turned into a ternary tree (see TernaryTree) when the class loads.
	/// </summary>
	public static class TernaryTreeData
	{
		/// <summary>
		/// Slots where the walks of the lexer start: the root of the tag tree and of the entity
		/// tree (EBookLexer.identify_html_lex and identify_entity).
		/// </summary>
		public const int TAG_TREE_ROOT = 315;
		public const int ENTITY_TREE_ROOT = 368;

		/// <summary>
		/// Tag and attribute names, matched without regard to case, and their codes.
		/// </summary>
		private static readonly object[] kgTagAndAttributeNames = new object[] {
			"html", TagID.HTML, "body", TagID.BODY, "meta", TagID.META, "link", TagID.LINK,
			"title", TagID.TITLE, "head", TagID.HEAD, "h1", TagID.H1, "h2", TagID.H2, "h3", TagID.H3,
			"h4", TagID.H4, "h5", TagID.H5, "h6", TagID.H6, "b", TagID.B, "i", TagID.I, "u", TagID.U,
			"s", TagID.S, "strike", TagID.STRIKE, "em", TagID.EM, "strong", TagID.STRONG, "sub", TagID.SUB,
			"sup", TagID.SUP, "big", TagID.BIG, "small", TagID.SMALL, "tt", TagID.TT, "code", TagID.CODE,
			"kbd", TagID.KBD, "samp", TagID.SAMP, "var", TagID.VAR, "font", TagID.FONT, "dfn", TagID.DFN,
			"p", TagID.P, "br", TagID.BR, "hr", TagID.HR, "blockquote", TagID.BLOCKQUOTE,
			"center", TagID.CENTER, "div", TagID.DIV, "span", TagID.SPAN, "ul", TagID.UL, "ol", TagID.OL,
			"li", TagID.LI, "dl", TagID.DL, "dt", TagID.DT, "dd", TagID.DD, "table", TagID.TABLE,
			"tr", TagID.TR, "td", TagID.TD, "th", TagID.TH, "a", TagID.A, "script", TagID.SCRIPT,
			"img", TagID.IMG, "mbp:pagebreak", TagID.PAGEBREAK, "thead", TagID.THEAD, "tbody", TagID.TBODY,
			"tfoot", TagID.TFOOT, "guide", TagID.GUIDE, "style", TagID.STYLE, "noscript", TagID.NOSCRIPT,
			"reference", TagID.REFERENCE, "ins", TagID.INS, "del", TagID.DEL, "abbr", TagID.ABBR,
			"cite", TagID.CITE,
			"align", (int)AttributeID.ALIGN, "color", (int)AttributeID.COLOR, "bgcolor", (int)AttributeID.BGCOLOR,
			"width", (int)AttributeID.WIDTH, "height", (int)AttributeID.HEIGHT, "href", (int)AttributeID.HREF,
			"name", (int)AttributeID.NAME, "recindex", (int)AttributeID.RECINDEX, "border", (int)AttributeID.BORDER,
			"cellpadding", (int)AttributeID.CELLPADDING, "cellspacing", (int)AttributeID.CELLSPACING,
			"type", (int)AttributeID.TYPE, "alt", (int)AttributeID.ALT, "id", (int)AttributeID.ID,
			"colspan", (int)AttributeID.COLSPAN, "rowspan", (int)AttributeID.ROWSPAN, "valign", (int)AttributeID.VALIGN,
			"value", (int)AttributeID.VALUE, "size", (int)AttributeID.SIZE, "filepos", (int)AttributeID.FILEPOS,
			"class", (int)AttributeID.CLASS, "onload", (int)AttributeID.ONLOAD, "src", (int)AttributeID.SRC,
			"hirecindex", (int)AttributeID.HIRECINDEX, "bordercolor", (int)AttributeID.BORDERCOLOR
		};

		/// <summary>
		/// Keywords of attribute values, matched without regard to case, and the values
		/// AttributeStack and StyleDescriptor read them as: the 16 basic colours (1 to 16, in the
		/// order of AttributeStack's colour table), horizontal alignments (17 to 20), vertical
		/// alignments (23 to 29) and list bullets (45 to 47).
		/// </summary>
		internal static readonly object[] kgHTMLKeywords = new object[] {
			"black", 1, "silver", 2, "gray", 3, "white", 4, "maroon", 5, "red", 6, "purple", 7, "fuchsia", 8,
			"green", 9, "lime", 10, "olive", 11, "yellow", 12, "navy", 13, "blue", 14, "teal", 15, "aqua", 16,
			"left", 17, "center", 18, "right", 19, "justify", 20,
			"top", 23, "middle", 24, "bottom", 25, "baseline", 26, "absmiddle", 27, "absbottom", 28, "texttop", 29,
			"disc", 45, "circle", 46, "square", 47
		};

		/// <summary>
		/// The HTML 4 entities and apos, by Unicode value; an entity's code is its rank in this
		/// list, from 1 (so zwnj is 165).
		/// </summary>
		internal const string kgHTMLEntityList =
			"quot 34 amp 38 apos 39 lt 60 gt 62 "
			+ "nbsp 160 iexcl 161 cent 162 pound 163 curren 164 yen 165 brvbar 166 sect 167 uml 168 copy 169 "
			+ "ordf 170 laquo 171 not 172 shy 173 reg 174 macr 175 deg 176 plusmn 177 sup2 178 sup3 179 "
			+ "acute 180 micro 181 para 182 middot 183 cedil 184 sup1 185 ordm 186 raquo 187 frac14 188 "
			+ "frac12 189 frac34 190 iquest 191 Agrave 192 Aacute 193 Acirc 194 Atilde 195 Auml 196 Aring 197 "
			+ "AElig 198 Ccedil 199 Egrave 200 Eacute 201 Ecirc 202 Euml 203 Igrave 204 Iacute 205 Icirc 206 "
			+ "Iuml 207 ETH 208 Ntilde 209 Ograve 210 Oacute 211 Ocirc 212 Otilde 213 Ouml 214 times 215 "
			+ "Oslash 216 Ugrave 217 Uacute 218 Ucirc 219 Uuml 220 Yacute 221 THORN 222 szlig 223 agrave 224 "
			+ "aacute 225 acirc 226 atilde 227 auml 228 aring 229 aelig 230 ccedil 231 egrave 232 eacute 233 "
			+ "ecirc 234 euml 235 igrave 236 iacute 237 icirc 238 iuml 239 eth 240 ntilde 241 ograve 242 "
			+ "oacute 243 ocirc 244 otilde 245 ouml 246 divide 247 oslash 248 ugrave 249 uacute 250 ucirc 251 "
			+ "uuml 252 yacute 253 thorn 254 yuml 255 "
			+ "OElig 338 oelig 339 Scaron 352 scaron 353 Yuml 376 fnof 402 circ 710 tilde 732 "
			+ "Alpha 913 Beta 914 Gamma 915 Delta 916 Epsilon 917 Zeta 918 Eta 919 Theta 920 Iota 921 "
			+ "Kappa 922 Lambda 923 Mu 924 Nu 925 Xi 926 Omicron 927 Pi 928 Rho 929 Sigma 931 Tau 932 "
			+ "Upsilon 933 Phi 934 Chi 935 Psi 936 Omega 937 "
			+ "alpha 945 beta 946 gamma 947 delta 948 epsilon 949 zeta 950 eta 951 theta 952 iota 953 "
			+ "kappa 954 lambda 955 mu 956 nu 957 xi 958 omicron 959 pi 960 rho 961 sigmaf 962 sigma 963 "
			+ "tau 964 upsilon 965 phi 966 chi 967 psi 968 omega 969 thetasym 977 upsih 978 piv 982 "
			+ "ensp 8194 emsp 8195 thinsp 8201 zwnj 8204 zwj 8205 lrm 8206 rlm 8207 ndash 8211 mdash 8212 "
			+ "lsquo 8216 rsquo 8217 sbquo 8218 ldquo 8220 rdquo 8221 bdquo 8222 dagger 8224 Dagger 8225 "
			+ "bull 8226 hellip 8230 permil 8240 prime 8242 Prime 8243 lsaquo 8249 rsaquo 8250 oline 8254 "
			+ "frasl 8260 euro 8364 image 8465 weierp 8472 real 8476 trade 8482 alefsym 8501 larr 8592 "
			+ "uarr 8593 rarr 8594 darr 8595 harr 8596 crarr 8629 lArr 8656 uArr 8657 rArr 8658 dArr 8659 "
			+ "hArr 8660 forall 8704 part 8706 exist 8707 empty 8709 nabla 8711 isin 8712 notin 8713 ni 8715 "
			+ "prod 8719 sum 8721 minus 8722 lowast 8727 radic 8730 prop 8733 infin 8734 ang 8736 and 8743 "
			+ "or 8744 cap 8745 cup 8746 int 8747 there4 8756 sim 8764 cong 8773 asymp 8776 ne 8800 "
			+ "equiv 8801 le 8804 ge 8805 sub 8834 sup 8835 nsub 8836 sube 8838 supe 8839 oplus 8853 "
			+ "otimes 8855 perp 8869 sdot 8901 lceil 8968 rceil 8969 lfloor 8970 rfloor 8971 lang 9001 "
			+ "rang 9002 loz 9674 spades 9824 clubs 9827 hearts 9829 diams 9830";

		public static readonly short[][] kgHTMLTagProps = TernaryTree.build(kgTagAndAttributeNames, TAG_TREE_ROOT, true);
	}
}
