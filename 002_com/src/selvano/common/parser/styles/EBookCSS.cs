namespace com.selvano.common.parser.styles
{
	/// <summary>
	/// The basic style sheet of HTML: which style row each tag applies (tagToCSS, -1 for none),
	/// the rows StyleDescriptor.derive reads (kg_HTMLBasicCSS), and the break each tag makes in
	/// the flow (isFlowBreakTag).
	/// </summary>
	public static class EBookCSS
	{
		/// <summary>Columns of a kg_HTMLBasicCSS row, as StyleDescriptor.derive reads them.</summary>
		private const int FONT_ACTION = 0;
		private const int SIZE_MODE = 2;
		private const int BOLD_ACTION = 3;
		private const int ITALIC_ACTION = 4;
		private const int UNDERLINE_ACTION = 5;
		private const int STRIKE_ACTION = 6;
		private const int ALIGN_ACTION = 22;
		private const int SIZE_STEPS = 25;
		private const int BOLD_VALUE = 26;
		private const int ITALIC_VALUE = 27;
		private const int UNDERLINE_VALUE = 28;
		private const int STRIKE_VALUE = 29;
		private const int VERTICAL_ACTION = 30;
		private const int FACE_ACTION = 31;
		private const int INDENT_LEVELS = 34;
		private const int DEFAULT_ALIGN = 39;
		private const int BULLET_TYPE = 40;
		private const int BULLET_STYLE = 41;
		private const int COLUMNS = 42;

		/// <summary>Action values of those columns.</summary>
		private const short HEIGHT = 5;
		private const short ACTIVATE = 3;
		private const short MONOSPACE = 2;
		private const short SUPERSCRIPT = 6;
		private const short SUBSCRIPT = 7;
		private const short ALIGN = 1;
		private const short BIGGER = 1;
		private const short SMALLER = 2;
		private const short HTML_SIZE = 3;

		/// <summary>
		/// Flow breaks returned by isFlowBreakTag: NONE, a new line, a new paragraph, a forced
		/// line jump, a break of the words only (table cells, which the table layout places), and
		/// a page break.
		/// </summary>
		public const short NO_FLOW_BREAK = 0;
		public const short NEW_LINE_BREAK = 1;
		public const short PARAGRAPH_BREAK = 2;
		public const short LINE_JUMP_BREAK = 3;
		public const short WORD_BREAK = 6;
		public const short PAGE_JUMP_BREAK = 7;

		public static readonly short[][] kg_HTMLBasicCSS;
		public static readonly short[] tagToCSS;

		static EBookCSS()
		{
			tagToCSS = new short[EBookDTD.kgHTMLTagInfo.Length];
			for (int i = 0; i < tagToCSS.Length; i++)
				tagToCSS[i] = -1;
			System.Collections.Generic.List<short[]> rows = new System.Collections.Generic.List<short[]>();

			short[] bold = fontRow(rows, TagID.B, TagID.STRONG);
			bold[BOLD_ACTION] = ACTIVATE;
			bold[BOLD_VALUE] = 1;
			short[] italic = fontRow(rows, TagID.I, TagID.EM, TagID.VAR, TagID.DFN, TagID.CITE);
			italic[ITALIC_ACTION] = ACTIVATE;
			italic[ITALIC_VALUE] = 1;
			short[] underline = fontRow(rows, TagID.U, TagID.INS);
			underline[UNDERLINE_ACTION] = ACTIVATE;
			underline[UNDERLINE_VALUE] = 1;
			short[] strike = fontRow(rows, TagID.S, TagID.STRIKE, TagID.DEL);
			strike[STRIKE_ACTION] = ACTIVATE;
			strike[STRIKE_VALUE] = 1;
			short[] sub = fontRow(rows, TagID.SUB);
			sub[VERTICAL_ACTION] = SUBSCRIPT;
			sizeSteps(sub, SMALLER, 1);
			short[] sup = fontRow(rows, TagID.SUP);
			sup[VERTICAL_ACTION] = SUPERSCRIPT;
			sizeSteps(sup, SMALLER, 1);
			sizeSteps(fontRow(rows, TagID.BIG), BIGGER, 1);
			sizeSteps(fontRow(rows, TagID.SMALL), SMALLER, 1);
			fontRow(rows, TagID.TT, TagID.CODE, TagID.KBD, TagID.SAMP)[FACE_ACTION] = MONOSPACE;
			for (int h = TagID.H1; h <= TagID.H6; h++)
			{
				short[] heading = fontRow(rows, h);
				// h1 is HTML size 6 and h6 size 1.
				sizeSteps(heading, HTML_SIZE, TagID.H4 - h);
				heading[BOLD_ACTION] = ACTIVATE;
				heading[BOLD_VALUE] = 1;
				heading[ALIGN_ACTION] = ALIGN;
			}
			// font and span only take the colour and size of their attributes.
			row(rows, TagID.FONT, TagID.SPAN);
			row(rows, TagID.P, TagID.DIV)[ALIGN_ACTION] = ALIGN;
			short[] center = row(rows, TagID.CENTER);
			center[ALIGN_ACTION] = ALIGN;
			center[DEFAULT_ALIGN] = StyleDescriptor.CENTER;
			listRow(rows, StyleDescriptor.BT_None, StyleDescriptor.BS_Circle, TagID.BLOCKQUOTE, TagID.DD);
			listRow(rows, StyleDescriptor.BT_Unordered, StyleDescriptor.BS_Disc, TagID.UL);
			listRow(rows, StyleDescriptor.BT_Ordered, StyleDescriptor.BS_Decimal, TagID.OL);
			kg_HTMLBasicCSS = rows.ToArray();
		}

		private static short[] row(System.Collections.Generic.List<short[]> rows, params int[] tags)
		{
			short[] r = new short[COLUMNS];
			foreach (int tag in tags)
				tagToCSS[tag] = (short)rows.Count;
			rows.Add(r);
			return r;
		}

		private static short[] fontRow(System.Collections.Generic.List<short[]> rows, params int[] tags)
		{
			short[] r = row(rows, tags);
			r[FONT_ACTION] = HEIGHT;
			return r;
		}

		private static void sizeSteps(short[] r, short mode, int steps)
		{
			r[SIZE_MODE] = mode;
			r[SIZE_STEPS] = (short)steps;
		}

		private static void listRow(System.Collections.Generic.List<short[]> rows, short bulletType, short bulletStyle, params int[] tags)
		{
			short[] r = row(rows, tags);
			r[ALIGN_ACTION] = ALIGN;
			r[INDENT_LEVELS] = 1;
			r[BULLET_TYPE] = bulletType;
			r[BULLET_STYLE] = bulletStyle;
		}

		/// <summary>
		/// The flow break a tag makes when it opens or closes. The same tags break in strict and
		/// in older HTML books.
		/// </summary>
		public static short isFlowBreakTag(int tag, bool isClosing, bool strictHTML)
		{
			switch (tag)
			{
				case TagID.P:
				case TagID.H1:
				case TagID.H2:
				case TagID.H3:
				case TagID.H4:
				case TagID.H5:
				case TagID.H6:
					return PARAGRAPH_BREAK;
				case TagID.DIV:
				case TagID.BLOCKQUOTE:
				case TagID.CENTER:
				case TagID.HR:
				case TagID.UL:
				case TagID.OL:
				case TagID.LI:
				case TagID.DL:
				case TagID.DT:
				case TagID.DD:
				case TagID.TABLE:
					return NEW_LINE_BREAK;
				case TagID.BR:
					return LINE_JUMP_BREAK;
				case TagID.TR:
				case TagID.TD:
				case TagID.TH:
				case TagID.THEAD:
				case TagID.TBODY:
				case TagID.TFOOT:
					return WORD_BREAK;
				case TagID.PAGEBREAK:
					return isClosing ? NO_FLOW_BREAK : PAGE_JUMP_BREAK;
				default:
					return NO_FLOW_BREAK;
			}
		}
	}
}
