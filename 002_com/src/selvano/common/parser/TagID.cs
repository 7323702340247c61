namespace com.selvano.common.parser
{
	/// <summary>
	/// Codes of the HTML tags the parser knows. A tag's code is its index in
	/// EBookDTD.kgHTMLTagInfo, which gives its group and flags; tags and attributes share that
	/// numbering (a name such as "title" or "span" is both), and TernaryTreeData maps the names
	/// to these codes.
	/// </summary>
	public static class TagID
	{
		public const int HTML = 1;
		public const int BODY = 2;
		public const int META = 3;
		public const int LINK = 4;
		public const int TITLE = 5;
		public const int HEAD = 6;
		public const int H1 = 7;
		public const int H2 = 8;
		public const int H3 = 9;
		public const int H4 = 10;
		public const int H5 = 11;
		public const int H6 = 12;
		public const int B = 13;
		public const int I = 14;
		public const int U = 15;
		public const int S = 16;
		public const int STRIKE = 17;
		public const int EM = 18;
		public const int STRONG = 19;
		public const int SUB = 20;
		public const int SUP = 21;
		public const int BIG = 22;
		public const int SMALL = 23;
		public const int TT = 24;
		public const int CODE = 25;
		public const int KBD = 26;
		public const int SAMP = 27;
		public const int VAR = 28;
		public const int FONT = 29;
		public const int DFN = 30;
		public const int P = 31;
		public const int BR = 32;
		public const int HR = 33;
		public const int BLOCKQUOTE = 34;
		public const int CENTER = 35;
		public const int DIV = 36;
		public const int SPAN = 37;
		public const int UL = 38;
		public const int OL = 39;
		public const int LI = 40;
		public const int DL = 41;
		public const int DT = 42;
		public const int DD = 43;
		public const int TABLE = 44;
		public const int TR = 45;
		public const int TD = 46;
		public const int TH = 47;
		public const int A = 48;
		public const int SCRIPT = 49;
		public const int IMG = 50;
		public const int PAGEBREAK = 64;
		public const int THEAD = 73;
		public const int TBODY = 74;
		public const int TFOOT = 75;
		public const int GUIDE = 80;
		public const int STYLE = 115;
		public const int NOSCRIPT = 118;
		public const int REFERENCE = 122;
		public const int INS = 132;
		public const int DEL = 134;
		public const int ABBR = 140;
		public const int CITE = 141;
	}
}
