namespace com.selvano.common.parser
{
	/// <summary>
	/// Codes of the HTML attributes the parser keeps, in the numbering TagID shares. How
	/// AttributeStack decodes a value depends on the code: colours (COLOR, BGCOLOR, BORDERCOLOR),
	/// lengths (WIDTH, HEIGHT), plain numbers, keywords (ALIGN, VALIGN, TYPE) or, for the codes
	/// EBookDTD marks as string coded, the text itself.
	/// </summary>
	public static class AttributeID
	{
		public const short TITLE = 5;
		public const short SPAN = 37;
		public const short ALIGN = 51;
		public const short COLOR = 52;
		public const short BGCOLOR = 53;
		public const short WIDTH = 54;
		public const short HEIGHT = 55;
		public const short HREF = 56;
		public const short NAME = 57;
		public const short RECINDEX = 58;
		public const short BORDER = 61;
		public const short CELLPADDING = 62;
		public const short CELLSPACING = 63;
		public const short TYPE = 66;
		public const short ALT = 69;
		public const short ID = 71;
		public const short COLSPAN = 89;
		public const short ROWSPAN = 90;
		public const short VALIGN = 91;
		public const short VALUE = 105;
		public const short SIZE = 109;
		public const short FILEPOS = 110;
		public const short CLASS = 111;
		public const short STYLE = 115;
		public const short ONLOAD = 116;
		public const short SRC = 130;
		public const short HIRECINDEX = 131;
		public const short BORDERCOLOR = 136;

		/// <summary>The names the table code reads these attributes under.</summary>
		public const short TABLEWIDTH = WIDTH;
		public const short CURRENT_TEXT_COLOR = COLOR;
		public const short CURRENT_BORDER_COLOR = BORDERCOLOR;
	}
}
