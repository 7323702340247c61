using System.Collections.Generic;

namespace com.selvano.common.parser
{
	/// <summary>
	/// The tables of the lexers EllieLexer runs: plain text (TXT books), HTML books, search in
	/// either and XML (web-service answers). Each table is a set of automata, one per global lexing
	/// state, whose accepting nodes name an action: the token given to the parser
	/// (EBookLexer.ID_*), whether the token is returned at all (action type 0 or 1; 2 skips it)
	/// and, with flag 32, the global state lexing goes on in.
	/// </summary>
	public class LexingTables
	{
		public const int ACTION_TOKEN = 0;
		public const int ACTION_SKIP = 2;
		public const int ACTION_SWITCH_STATE = 32;

		/// <summary>
		/// The action of an accepting node.
		/// </summary>
		public class SLexerActEntry
		{
			public int actiontype;
			public int etat;
			public int token;

			public SLexerActEntry(int actiontype, int etat, int token)
			{
				this.actiontype = actiontype;
				this.etat = etat;
				this.token = token;
			}

			public int GetActionType()
			{
				return actiontype;
			}

			public int GetEtat()
			{
				return etat;
			}

			public int GetToken()
			{
				return token;
			}
		}

		/// <summary>
		/// A node: its transitions (chars from..to go to a node, -1 for none; the last one added
		/// for a char counts), the node any other char goes to (-1 for none) and the action when
		/// a token may end there (-1 when it may not).
		/// </summary>
		public class SLexerNode
		{
			internal readonly List<char> from = new List<char>();
			internal readonly List<char> to = new List<char>();
			internal readonly List<int> target = new List<int>();
			internal int otherwise = -1;
			internal int action = -1;

			/// <summary>
			/// The node c goes to. Transitions added later take precedence over earlier ones.
			/// </summary>
			internal int next(char c)
			{
				for (int i = from.Count - 1; i >= 0; i--)
				{
					if (c >= from[i] && c <= to[i])
						return target[i];
				}
				return otherwise;
			}

			internal bool isFinal()
			{
				return otherwise < 0 && !target.Exists(t => t >= 0);
			}
		}

		/// <summary>
		/// One lexer: its nodes and actions, the first node of each global state and the global
		/// state lexing starts in.
		/// </summary>
		public class SLexerInit
		{
			internal readonly List<SLexerNode> nodes = new List<SLexerNode>();
			internal readonly List<SLexerActEntry> actions = new List<SLexerActEntry>();
			internal readonly Dictionary<int, int> stateStart = new Dictionary<int, int>();
			internal int startState;

			internal int node()
			{
				nodes.Add(new SLexerNode());
				return nodes.Count - 1;
			}

			internal int node(int action)
			{
				int n = node();
				nodes[n].action = action;
				return n;
			}

			internal int action(int type, int state, int token)
			{
				actions.Add(new SLexerActEntry(type, state, token));
				return actions.Count - 1;
			}

			/// <summary>Each char of chars goes from node n to node target.</summary>
			internal void on(int n, string chars, int target)
			{
				foreach (char c in chars)
					range(n, c, c, target);
			}

			internal void range(int n, char from, char to, int target)
			{
				nodes[n].from.Add(from);
				nodes[n].to.Add(to);
				nodes[n].target.Add(target);
			}

			internal void letters(int n, int target)
			{
				range(n, 'a', 'z', target);
				range(n, 'A', 'Z', target);
			}

			/// <summary>Letters, digits and "_:-." go from n to target.</summary>
			internal void nameChars(int n, int target)
			{
				letters(n, target);
				range(n, '0', '9', target);
				on(n, "_:-.", target);
			}

			internal void other(int n, int target)
			{
				nodes[n].otherwise = target;
			}

			/// <summary>A run of blanks from node n, ending in action.</summary>
			internal void blanks(int n, int action)
			{
				int run = node(action);
				on(n, BLANKS, run);
				on(run, BLANKS, run);
			}

			/// <summary>A text quoted by q from node n (the quotes included), ending in action.</summary>
			internal void quoted(int n, char q, int action)
			{
				int inside = node();
				on(n, q.ToString(), inside);
				on(inside, q.ToString(), node(action));
				other(inside, inside);
			}

			/// <summary>
			/// An entity from node n: '&amp;', then letters, digits and '#', then an optional ';'.
			/// </summary>
			internal void entity(int n, int action)
			{
				int amp = node(action);
				int body = node(action);
				int end = node(action);
				on(n, "&", amp);
				nameChars(amp, body);
				on(amp, "#", body);
				on(amp, ";", end);
				nameChars(body, body);
				on(body, "#", body);
				on(body, ";", end);
			}

			/// <summary>"[^&gt;]*&gt;" from node n, ending in action.</summary>
			internal void toTagEnd(int n, int action)
			{
				int end = node(action);
				int inside = node();
				on(n, ">", end);
				other(n, inside);
				on(inside, ">", end);
				other(inside, inside);
			}

			/// <summary>Content up to "]]&gt;" from node n, ending in action.</summary>
			internal void toCDataEnd(int n, int action)
			{
				int bracket = node();
				int brackets = node();
				on(n, "]", bracket);
				other(n, n);
				on(bracket, "]", brackets);
				other(bracket, n);
				on(brackets, ">", node(action));
				on(brackets, "]", brackets);
				other(brackets, n);
			}

			/// <summary>
			/// What may follow '&lt;' in text, from node lt: "&lt;/", "&lt;?", "&lt;!", a comment
			/// ("&lt;!--" up to "--&gt;") and "&lt;![CDATA[". The prefixes of the last two end in
			/// the action of "&lt;!" when they go no further.
			/// </summary>
			internal void markup(int lt, int endTag, int prepro, int sgml, int comment, int cdata)
			{
				on(lt, "/", node(endTag));
				on(lt, "?", node(prepro));
				int bang = node(sgml);
				on(lt, "!", bang);
				int dash = node(sgml);
				on(bang, "-", dash);
				int body = node();
				on(dash, "-", body);
				int dash1 = node();
				int dash2 = node();
				on(body, "-", dash1);
				other(body, body);
				on(dash1, "-", dash2);
				other(dash1, body);
				on(dash2, ">", node(comment));
				on(dash2, "-", dash2);
				other(dash2, body);
				int n = bang;
				foreach (char c in "[CDATA")
				{
					int next = node(sgml);
					on(n, c.ToString(), next);
					n = next;
				}
				on(n, "[", node(cdata));
			}
		}

		internal const string BLANKS = " \t\r\n\f";

		/// <summary>
		/// Plain text. Tokens: a word with the blank ending it (ID_CLEANSPACES when a space,
		/// ID_SPACES when a tab; a lone blank too), a word at the end of the text or cut by the
		/// length limit (ID_WORD), and a line end (ID_EOL: CR, LF or CR LF).
		/// </summary>
		public static readonly SLexerInit _CTXTLLexerinit = buildText();

		/// <summary>
		/// HTML books. Global states: 0 text, 1 script body, 2 inside a tag, 3 after an attribute
		/// name the parser does not know, 4 up to the end of a tag, 5 attribute value, 6 value
		/// of an unknown attribute, 7 CDATA content.
		/// </summary>
		public static readonly SLexerInit _CMLLLexerinit = buildMarkup();

		/// <summary>
		/// Search in HTML books: each char of text is a token of its own (ID_WORD), so the
		/// position before a token is where its char begins and a match can end at any char.
		/// Global states: 0 text, 1 tag name, 2 rest of a tag.
		/// </summary>
		public static readonly SLexerInit _CSearchMLLLexerinit = buildSearch();

		/// <summary>
		/// Search in plain-text books: each char, blanks and line ends too, is a token of its own
		/// (ID_WORD), as in HTML search.
		/// </summary>
		public static readonly SLexerInit _CSearchTXTLLexerinit = buildTextSearch();

		/// <summary>
		/// XML. Global states: 7 content (the SAX parser's idle state), 2 tag name, 3
		/// attributes, 4 rest of an ignored tag, 6 and 9 values in double and single quotes,
		/// 8 CDATA content.
		/// </summary>
		public static readonly SLexerInit _CXMLLLexerinit = buildXml();

		private static SLexerInit buildText()
		{
			SLexerInit t = new SLexerInit();
			int space = t.action(ACTION_TOKEN, 0, EBookLexer.ID_CLEANSPACES);
			int tab = t.action(ACTION_TOKEN, 0, EBookLexer.ID_SPACES);
			int eol = t.action(ACTION_TOKEN, 0, EBookLexer.ID_EOL);
			int word = t.action(ACTION_TOKEN, 0, EBookLexer.ID_WORD);

			int start = t.node();
			int w = t.node(word);
			int spaceEnd = t.node(space);
			int tabEnd = t.node(tab);
			int lf = t.node(eol);
			int cr = t.node(eol);
			foreach (int n in new int[] { start, w })
			{
				t.on(n, " ", spaceEnd);
				t.on(n, "\t", tabEnd);
				t.on(n, "\r\n", -1);
				t.other(n, w);
			}
			t.on(start, "\n", lf);
			t.on(start, "\r", cr);
			t.on(cr, "\n", lf);
			t.stateStart[0] = start;
			t.startState = 0;
			return t;
		}

		private static SLexerInit buildMarkup()
		{
			SLexerInit t = new SLexerInit();
			int text = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TEXT_NO_ENTITY);
			int entity = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TEXT_ENTITY);
			int blank = t.action(ACTION_TOKEN, 0, EBookLexer.ID_BLANC);
			int tagOpen = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_TAGOPEN);
			int endTagOpen = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_TAGOPEN_END);
			int prepro = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TAGOPEN_PREPRO);
			int sgml = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TAGOPEN_SGML);
			int comment = t.action(ACTION_TOKEN, 0, EBookLexer.ID_CLEANSPACES);
			int cdata = t.action(ACTION_SWITCH_STATE, 7, EBookLexer.ID_TAG_CDATA);
			int cdataEnd = t.action(ACTION_SWITCH_STATE, 0, EBookLexer.ID_CDATA_CONTENT);
			int script = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TAGOPEN_SCRIPTEND);
			int tagClose = t.action(ACTION_SWITCH_STATE, 0, EBookLexer.ID_TAGCLOSE);
			int emptyTagClose = t.action(ACTION_SWITCH_STATE, 0, EBookLexer.ID_TAGCLOSE_EMPTY);
			int name = t.action(ACTION_TOKEN, 0, EBookLexer.ID_NAME);
			int nextName = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_NAME);
			int eq = t.action(ACTION_SWITCH_STATE, 5, EBookLexer.ID_OP_EQ);
			int spaces = t.action(ACTION_TOKEN, 0, EBookLexer.ID_SPACES);
			int stray = t.action(ACTION_TOKEN, 0, EBookLexer.ID_ANYTHING_WOSPACE);
			int quotedValue = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_CHAINE);
			int value = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_ANYTHING_WOSPACE);
			int skipEq = t.action(ACTION_SWITCH_STATE, 6, EBookLexer.ID_CLEANSPACES);
			int skipValue = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_CLEANSPACES);

			// 0: text, words of it, blanks, entities and markup.
			int s0 = t.node();
			int word = t.node(text);
			t.on(s0, "<&" + BLANKS, -1);
			t.other(s0, word);
			t.on(word, "<&" + BLANKS, -1);
			t.other(word, word);
			t.blanks(s0, blank);
			t.entity(s0, entity);
			int lt = t.node(tagOpen);
			t.on(s0, "<", lt);
			t.markup(lt, endTagOpen, prepro, sgml, comment, cdata);

			// 1: script body, up to the "</" of the next closing tag.
			int s1 = t.node();
			int scriptLt = t.node();
			t.on(s1, "<", scriptLt);
			t.other(s1, s1);
			t.on(scriptLt, "/", t.node(script));
			t.on(scriptLt, "<", scriptLt);
			t.other(scriptLt, s1);

			// 2: inside a tag.
			int s2 = t.node();
			t.blanks(s2, spaces);
			int n2 = t.node(name);
			t.letters(s2, n2);
			t.nameChars(n2, n2);
			t.on(s2, "=", t.node(eq));
			t.on(s2, ">", t.node(tagClose));
			int slash = t.node(stray);
			t.on(s2, "/", slash);
			t.on(slash, ">", t.node(emptyTagClose));
			t.quoted(s2, '"', stray);
			t.quoted(s2, '\'', stray);
			t.other(s2, t.node(stray));

			// 3: after an unknown attribute name: its value is skipped.
			int s3 = t.node();
			t.blanks(s3, spaces);
			int n3 = t.node(nextName);
			t.letters(s3, n3);
			t.nameChars(n3, n3);
			t.on(s3, "=", t.node(skipEq));
			t.on(s3, ">", t.node(tagClose));
			int slash3 = t.node(spaces);
			t.on(s3, "/", slash3);
			t.on(slash3, ">", t.node(emptyTagClose));
			t.other(s3, t.node(spaces));

			// 4: anything up to the end of the tag.
			int s4 = t.node();
			t.toTagEnd(s4, tagClose);

			// 5 and 6: an attribute value, quoted or not; 6 skips it.
			int s5 = attributeValue(t, spaces, tagClose, quotedValue, value);
			int s6 = attributeValue(t, spaces, tagClose, skipValue, skipValue);

			// 7: CDATA content with its "]]>".
			int s7 = t.node();
			t.toCDataEnd(s7, cdataEnd);

			int[] starts = { s0, s1, s2, s3, s4, s5, s6, s7 };
			for (int i = 0; i < starts.Length; i++)
				t.stateStart[i] = starts[i];
			t.startState = 0;
			return t;
		}

		private static int attributeValue(SLexerInit t, int spaces, int tagClose, int quotedAction, int unquotedAction)
		{
			int s = t.node();
			t.blanks(s, spaces);
			t.on(s, ">", t.node(tagClose));
			t.quoted(s, '"', quotedAction);
			t.quoted(s, '\'', quotedAction);
			int unquoted = t.node(unquotedAction);
			t.other(s, unquoted);
			t.on(unquoted, ">" + BLANKS, -1);
			t.other(unquoted, unquoted);
			return s;
		}

		private static SLexerInit buildSearch()
		{
			SLexerInit t = new SLexerInit();
			int word = t.action(ACTION_TOKEN, 0, EBookLexer.ID_WORD);
			int entity = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TEXT_ENTITY);
			int tagOpen = t.action(ACTION_SWITCH_STATE, 1, EBookLexer.ID_TAGOPEN);
			int endTagOpen = t.action(ACTION_SWITCH_STATE, 1, EBookLexer.ID_TAGOPEN_END);
			int name = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_NAME);
			int tagClose = t.action(ACTION_SWITCH_STATE, 0, EBookLexer.ID_TAGCLOSE);

			int s0 = t.node();
			int w = t.node(word);
			t.other(s0, w);
			t.entity(s0, entity);
			int lt = t.node(tagOpen);
			t.on(s0, "<", lt);
			t.on(lt, "/", t.node(endTagOpen));

			int s1 = t.node();
			int n1 = t.node(name);
			t.letters(s1, n1);
			t.nameChars(n1, n1);
			int s2 = t.node();
			tagRest(t, s1, tagClose);
			tagRest(t, s2, tagClose);

			t.stateStart[0] = s0;
			t.stateStart[1] = s1;
			t.stateStart[2] = s2;
			t.startState = 0;
			return t;
		}

		private static SLexerInit buildTextSearch()
		{
			SLexerInit t = new SLexerInit();
			int s0 = t.node();
			t.other(s0, t.node(t.action(ACTION_TOKEN, 0, EBookLexer.ID_WORD)));
			t.stateStart[0] = s0;
			t.startState = 0;
			return t;
		}

		/// <summary>The rest of a tag up to its '&gt;', quoted values included.</summary>
		private static void tagRest(SLexerInit t, int n, int action)
		{
			int rest = t.node();
			int end = t.node(action);
			foreach (int r in new int[] { n, rest })
			{
				t.on(r, ">", end);
				foreach (char q in "\"'")
				{
					int inside = t.node();
					t.on(r, q.ToString(), inside);
					t.on(inside, q.ToString(), rest);
					t.other(inside, inside);
				}
			}
			t.other(n, rest);
			t.other(rest, rest);
		}

		private static SLexerInit buildXml()
		{
			SLexerInit t = new SLexerInit();
			int text = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TEXT_NO_ENTITY);
			int entity = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TEXT_ENTITY);
			int tagOpen = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_TAGOPEN);
			int endTagOpen = t.action(ACTION_SWITCH_STATE, 2, EBookLexer.ID_TAGOPEN_END);
			int prepro = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TAGOPEN_PREPRO);
			int sgml = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TAGOPEN_SGML);
			int comment = t.action(ACTION_SKIP, 0, 0);
			int cdata = t.action(ACTION_SWITCH_STATE, 8, EBookLexer.ID_TAG_CDATA);
			int cdataEnd = t.action(ACTION_SWITCH_STATE, 7, EBookLexer.ID_CDATA_CONTENT);
			int tagName = t.action(ACTION_TOKEN, 0, EBookLexer.ID_TEXT_NO_ENTITY);
			int nameEnd = t.action(ACTION_SWITCH_STATE, 3, EBookLexer.ID_END_QUOTE);
			int tagClose = t.action(ACTION_SWITCH_STATE, 7, EBookLexer.ID_TAGCLOSE);
			int emptyTagClose = t.action(ACTION_SWITCH_STATE, 7, EBookLexer.ID_TAGCLOSE_EMPTY);
			int blanks = t.action(ACTION_SKIP, 0, 0);
			int attrName = t.action(ACTION_TOKEN, 0, EBookLexer.ID_NAME);
			int eq = t.action(ACTION_TOKEN, 0, EBookLexer.ID_OP_EQ);
			int doubleQuote = t.action(ACTION_SWITCH_STATE, 6, EBookLexer.ID_START_QUOTE);
			int singleQuote = t.action(ACTION_SWITCH_STATE, 9, EBookLexer.ID_START_QUOTE);
			int valueEnd = t.action(ACTION_SWITCH_STATE, 3, EBookLexer.ID_END_QUOTE);
			int bad = t.action(ACTION_TOKEN, 0, EBookLexer.ID_ANYTHING_WOSPACE);

			// 7: content.
			int s7 = t.node();
			int content = t.node(text);
			t.on(s7, "<&", -1);
			t.other(s7, content);
			t.on(content, "<&", -1);
			t.other(content, content);
			t.entity(s7, entity);
			int lt = t.node(tagOpen);
			t.on(s7, "<", lt);
			t.markup(lt, endTagOpen, prepro, sgml, comment, cdata);

			// 2: tag name, ended by blanks (then attributes), '>' or "/>".
			int s2 = t.node();
			int n2 = t.node(tagName);
			t.nameChars(s2, n2);
			t.nameChars(n2, n2);
			t.blanks(s2, nameEnd);
			tagEnd(t, s2, tagClose, emptyTagClose, bad);

			// 3: attributes.
			int s3 = t.node();
			int n3 = t.node(attrName);
			t.nameChars(s3, n3);
			t.nameChars(n3, n3);
			t.blanks(s3, blanks);
			t.on(s3, "=", t.node(eq));
			t.on(s3, "\"", t.node(doubleQuote));
			t.on(s3, "'", t.node(singleQuote));
			tagEnd(t, s3, tagClose, emptyTagClose, bad);

			// 4: the rest of a tag the parser ignores.
			int s4 = t.node();
			t.toTagEnd(s4, tagClose);

			// 6 and 9: quoted values: text, entities and the closing quote.
			int s6 = quotedValue(t, '"', text, entity, valueEnd);
			int s9 = quotedValue(t, '\'', text, entity, valueEnd);

			// 8: CDATA content with its "]]>".
			int s8 = t.node();
			t.toCDataEnd(s8, cdataEnd);

			t.stateStart[2] = s2;
			t.stateStart[3] = s3;
			t.stateStart[4] = s4;
			t.stateStart[6] = s6;
			t.stateStart[7] = s7;
			t.stateStart[8] = s8;
			t.stateStart[9] = s9;
			t.startState = 7;
			return t;
		}

		private static void tagEnd(SLexerInit t, int n, int tagClose, int emptyTagClose, int bad)
		{
			t.on(n, ">", t.node(tagClose));
			int slash = t.node(bad);
			t.on(n, "/", slash);
			t.on(slash, ">", t.node(emptyTagClose));
			t.other(n, t.node(bad));
		}

		private static int quotedValue(SLexerInit t, char quote, int text, int entity, int valueEnd)
		{
			int s = t.node();
			int run = t.node(text);
			t.on(s, quote + "&", -1);
			t.other(s, run);
			t.on(run, quote + "&", -1);
			t.other(run, run);
			t.entity(s, entity);
			t.on(s, quote.ToString(), t.node(valueEnd));
			return s;
		}
	}
}
