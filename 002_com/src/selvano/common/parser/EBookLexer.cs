using System;
using System.Collections.Generic;
using com.selvano.common.log;
using com.selvano.common.library.reader.bookreader;

namespace com.selvano.common.parser
{

	public class EBookLexer : LexingTables
	{
		/// <summary> status codes returned by the lexing
		/// </summary>
		public const sbyte GL_Ok = 0;
		public const sbyte GL_Error = 1;
		public const sbyte GL_None = 2;
		public const sbyte GL_NoMemory = 3;

		/// <summary> code values associated with grammar actions
		/// </summary>
		public const int ID_TAGCLOSE = 1;
		public const int ID_TAGOPEN_PREPRO = 2;
		public const int ID_TAGOPEN_SGML = 3;
		public const int ID_TAGOPEN_END = 4;
		public const int ID_TAGOPEN = 5;
		public const int ID_TEXT_NO_ENTITY = 6;
		public const int ID_CHAINE = 7;
		public const int ID_OP_EQ = 8;
		public const int ID_TAGCLOSE_EMPTY = 9;
		public const int ID_ANYTHING_WOSPACE = 10;
		public const int ID_NAME = 11;
		public const int ID_TAGOPEN_SCRIPTEND = 12;
		public const int ID_CLEANSPACES = 13;
		public const int ID_SPACES = 14;
		public const int ID_EOL = 15;
		public const int ID_TEXT_ENTITY = 16;
		public const int ID_WORD = 17;
		public const int ID_BLANC = 18;
		public const int ID_ACC_FERM = 19;
		public const int ID_ACC_OUV = 20;
		public const int ID_POINTVIRGULE = 21;
		public const int ID_DEUXPOINTS = 22;
		public const int ID_VIRGULE = 23;
		public const int ID_POINT = 24;
		public const int ID_CRO_FERM = 25;
		public const int ID_CRO_OUV = 26;
		public const int ID_PAR_FERM = 27;
		public const int ID_PAR_OUV = 28;
		public const int ID_OP_EXPRCOND = 29;
		public const int ID_OP_AFFECT = 30;
		public const int ID_OP_MOINSAFFECT = 31;
		public const int ID_OP_PLUSAFFECT = 32;
		public const int ID_OP_MODAFFECT = 33;
		public const int ID_OP_DIVAFFECT = 34;
		public const int ID_OP_MULTIAFFECT = 35;
		public const int ID_OP_ET_BITAFFECT = 36;
		public const int ID_OP_OU_BITAFFECT = 37;
		public const int ID_OP_SHRIGHTZAFFECT = 38;
		public const int ID_OP_SHRIGHTAFFECT = 39;
		public const int ID_OP_SHLEFTAFFECT = 40;
		public const int ID_OP_XORAFFECT = 41;
		public const int ID_OP_MOD = 42;
		public const int ID_OP_MULTI = 43;
		public const int ID_OP_DIV = 44;
		public const int ID_OP_MOINS = 45;
		public const int ID_OP_DECR = 46;
		public const int ID_OP_INCR = 47;
		public const int ID_OP_PLUS = 48;
		public const int ID_OP_NOTEQU = 49;
		public const int ID_OP_XOR_BIT = 50;
		public const int ID_OP_NOT_BIT = 51;
		public const int ID_OP_NOT = 52;
		public const int ID_OP_EQUNTYPE = 53;
		public const int ID_OP_EQU = 54;
		public const int ID_OP_SUPEQU = 55;
		public const int ID_OP_INFEQU = 56;
		public const int ID_OP_SHRIGHTZ = 57;
		public const int ID_OP_SHRIGHT = 58;
		public const int ID_OP_SUP = 59;
		public const int ID_OP_SHLEFT = 60;
		public const int ID_OP_INF = 61;
		public const int ID_OP_ET = 62;
		public const int ID_OP_ET_BIT = 63;
		public const int ID_OP_OU = 64;
		public const int ID_OP_OU_BIT = 65;
		public const int ID_OP_NOTEQUNTYPE = 66;
		public const int ID_OP_POSTDECR = 67;
		public const int ID_OP_POSTINCR = 68;
		public const int ID_OP_TYPEOF = 69;
		public const int ID_OP_DELETE = 70;
		public const int ID_OP_NEW = 71;
		public const int ID_OP_LITTERALSTR = 72;
		public const int ID_OP_NEG = 73;
		public const int ID_IDENTIFIER = 74;
		public const int ID_REALNUMBER = 75;
		public const int ID_DECIMALNUMBER = 76;
		public const int ID_STRING = 77;
		public const int ID_OCTALNUMBER = 78;
		public const int ID_HEXANUMBER = 79;
		public const int ID_ASPCHUNK = 80;
		public const int ID_TEXT = 81;
		public const int ID_TEXTASPBEGIN = 82;
		public const int ID_TAG_CDATA = 83;
		public const int ID_CDATA_CONTENT = 84;
		public const int ID_START_QUOTE = 85;
		public const int ID_END_QUOTE = 86;

		/// <summary> constraint related to file parsing
		/// </summary>
		public const int MAX_LEXING_TEXT_LEN = 30;

		/// <summary> minimal size of a text in which entities are searched
		/// </summary>
		public const int kMinTextWithEntities = 3;

		internal EBook.SBuffer currentBuffer;
		private int nb_abs_pos;
		private EBook currentEBook;
		private static readonly bool DOW = false;

		private readonly EllieLexer el = new EllieLexer();

		private EllieLexer.State lexerState = new EllieLexer.State();

		/// <summary> the list of lex that compose the lexing unit
		/// </summary>
		internal readonly System.Collections.Generic.List<StrDescriptor> lex_parts = new System.Collections.Generic.List<StrDescriptor>();

		public EBookLexer(EBook currentEBook)
		{
			this.currentEBook = currentEBook;
		}

		/********** utilities *********/
		/// <summary> Concatenate all the lex in lex_part into the value given as argument
		/// </summary>
		public void concat_lex_parts(StrDescriptor value)
		{
			int size = lex_parts.Count;

			for (int i = 0; i < size; i++)
			{
				value.concat_fast(lex_parts[i]);
			}
		}

		/// <summary> Concatenate some descriptors in portions of the lex_part   
		/// </summary>
		public void concat_lex_parts(StrDescriptor value, int start_desc, int start_pos, int end_desc, int end_pos)
		{
			int i;
			StrDescriptor sd;

			for (i = start_desc; i < end_desc; i++)
			{
				sd = lex_parts[i];
				value.concat_fast(sd, start_pos, sd.length() - start_pos);
				start_pos = 0;
			}

			sd = lex_parts[end_desc];
			value.concat_fast(sd, start_pos, end_pos - start_pos);
		}

		internal void empty_lex_parts()
		{
			lex_parts.Clear();
		}

		/// <summary> search a entity between two position of the lex_part
		/// </summary>
		internal bool find_lex_entity(int[] positions, bool[] has_semicomma, bool[] numeric)
		{
			Log.log(Log.ERROR, positions[0] > lex_parts.Count || lex_parts.Count == 0 || lex_parts[positions[0]].length() < positions[1], "ERROR : find_lex_entity ");

			// If the search starts exactly at the end of a part, it moves to the first character
			// of the next part, so an empty tail is never scanned.
			if (lex_parts[positions[0]].length() == positions[1])
			{
				positions[0]++;
				positions[1] = 0;
			}

			// The search runs up to the last character of the last part; parts after positions[0]
			// are read from their start, because positions[1] is reset to 0 after each part.
			int last_part = lex_parts.Count - 1;
			int last_pos = lex_parts[last_part].length();

			if (positions[0] > last_part)
				return false;

			int first_part = 0, first_pos = 0;
			bool found = false;
			int search_state = 1;

			// positions[0],[1] give the part and offset where scanning starts. On success [4],[5]
			// hold the position just after '&', [2],[3] the position just after a ';' or at any other terminator,
			// and [0],[1] are overwritten with the position of the '&' itself.
			for (int i = positions[0]; i <= last_part; i++)
			{
				StrDescriptor d = lex_parts[i];
				int n = positions[1];
				int stop;
				
				if (i == last_part)
					stop = last_pos - positions[1];
				else
					stop = d.length() - positions[1];

				for (int j = 0; j < stop; j++)
				{
					char c = d.charAt(n++);

					if (found)
						break;

					// State 1 looks for '&'; state 2 reads the entity body. Letters, digits and
					// '#' extend the body. ';' or any other character ends it, and only ';'
					// counts as consumed in [3].
					switch (search_state)
					{
						case 1:
                            if (c != '&')
                                continue;

                            first_pos = positions[1] + j;
                            first_part = i;
                            positions[4] = i;
                            // [5] points past the '&', so identify_entity starts on the first
                            // character of the name or on '#'.
                            positions[5] = positions[1] + j + 1;
                            numeric[0] = false;
                            search_state = 2;
                            continue;

						case 2:
                            break;
                        default:
                            continue;
					}

					if (c == ';')
					{
						has_semicomma[0] = true;
						positions[2] = i;
						positions[3] = positions[1] + j + 1;
						found = true;
					}
					else if (c == '#')
                        numeric[0] = true;
					else if (c >= 'A' && c <= 'Z')
                        continue;
					else if (c >= 'a' && c <= 'z')
                        continue;
					else if (c >= '0' && c <= '9')
                        continue;
                    else
                    {
                        // Any other terminator, such as a blank or '<', still closes the entity,
                        // but without a semicolon. For "&amp " the entity ends before the blank.
                        has_semicomma[0] = false;
                        positions[2] = i;
                        positions[3] = positions[1] + j;
                        found = true;
                    }
				}
				if (found)
					break;
				else
					positions[1] = 0;
			}

			// If the text ends in the middle of an entity body, the body runs to the end of the
			// lex parts, provided at least one character follows the '&'. A trailing bare "&" is
			// not reported.
			if ((!found) && search_state == 2)
			{
				if (positions[4] < last_part || (positions[4] == last_part && positions[5] < last_pos))
				{
					has_semicomma[0] = false;
					found = true;
					positions[2] = last_part;
					positions[3] = last_pos;
				}
			}

			// Callers use [0],[1] as the point up to which plain text is copied before the entity.
			positions[0] = first_part;
			positions[1] = first_pos;

			return found;
		}

        public int get_global_lex_state()
        {
            return el.get_global_lex_state();
        }

        /// <returns>the index-th lex part
        /// </returns>
        public StrDescriptor get_lex_part(int idx)
        {
            return lex_parts[idx];
        }

        /// <returns>the number of lex in the lex_part list
        /// </returns>
        public int get_lex_parts_count()
        {
            return lex_parts.Count;
        }

        /// <returns>the lexing status : GL_Ok, GL_Error or GL_None
        ///</returns>
        public sbyte get_one_lex(int[] recognized)
        {
            return get_one_lex(recognized, System.Int32.MaxValue);
        }

        /// <param name="approx_len"> approximative len of the future lex
        ///</param>
        internal sbyte get_one_lex(int[] recognized, int approx_len)
        {
            int first, last;
            bool must_clean_buffer = false;

            init_one_lex();
            if (currentBuffer == null)
            {
                if (!try_buffer_load())
                    return GL_None;
            }

            first = lexerState.accepted;
            lexerState.max_chars = approx_len;

            // A false return means the automaton reached the end of the buffer before accepting a
            // token. The characters read so far are kept as a lex part, and lexing goes on in the
            // next buffer, so one token may span several parts.
            while (!(el.follow_transitions_ex(currentBuffer._text, currentBuffer.length - lexerState.accepted, lexerState)))
            {
                lex_parts.Add(new StrDescriptor(currentBuffer._text, first, lexerState.accepted - first));
                if (!try_buffer_load())
                {
                    // When no further buffer exists, the partial token is already in lex_parts,
                    // and the final add below is skipped so it is not stored twice.
                    must_clean_buffer = true;
                    break;
                }
                first = lexerState.accepted;
            }

            last = lexerState.accepted;
            if (first != last && !must_clean_buffer)
            {
                lex_parts.Add(new StrDescriptor(currentBuffer._text, first, last - first));

                if (DOW)
                {
                    for (int ic = 0; ic < lex_parts.Count; ic++)
                    {
                        StrDescriptor sd = lex_parts[ic];
                        OW(sd.ToString(), get_position());
                    }
                }
            }

            
            // When the buffer is fully consumed it is dropped, so the next call loads the
            // following buffer from nb_abs_pos.
            if (currentBuffer != null && lexerState.accepted == currentBuffer.length)
                currentBuffer = null;

            // A negative automaton state value means no token was recognised; recognized[0] is
            // left untouched in that case.
            if (el.get_state_value() < 0)
                return GL_Error;

            recognized[0] = el.get_state_value();
            return GL_Ok;
        }

        /// <returns>the current absolute reading position
        ///</returns>
        public int get_position()
        {
            if (currentBuffer == null)
                return nb_abs_pos;

            // Inside a buffer, the position is derived from the buffer offset; without a buffer,
            // nb_abs_pos is already the absolute position.
            return currentBuffer.getFilePosition(lexerState.accepted);
        }

        /// <summary> Returns the type of textual data using the first characters of the given string.
        /// This is used to know whether the text is ideographic (as in Chinese text) or not.
        /// </summary>
        /// <returns>code of the type : 1 for text, 5 for ideographic text
        ///</returns>
        private int get_text_type(StrDescriptor value)
        {
            if (value.length() > 0)
            {
                char c = value.content[value.start];

                // zero width non joiner
                if (c == '\u200C')
                    return 5;

                if (UnicodeUtils.isIdeographic(c))
                    return 5;
            }

            return 1;
        }

        /// <summary> construct an unicode entity from encoded bytes
        /// </summary>
        /// <returns> zero if no entity was found,
        /// greater elsewhere (containing the found entity);
        ///</returns>
        public int identify_entity(int start_desc, int start_pos, int end_desc, int end_pos, bool has_semicomma, bool numeric, char[] dynamic)
        {
            // end_pos points just past the ';'. It is moved back so the semicolon is not part of
            // the name. When ';' was the first character of a part, the end moves to the end of
            // the previous part.
            if (has_semicomma)
            {
                if (end_pos <= 1)
                {
                    end_desc--;
                    end_pos = lex_parts[end_desc].length() + end_pos - 1;
                }
                else
                    end_pos--;
            }

            // Numeric entities are parsed by hand: "&#65;" gives 65, and "&#x41;" gives 0x41 = 65.
            // Any unexpected character makes the whole entity unrecognised (return 0).
            if (numeric)
            {
                const int ST_NUM_1 = 1;
                const int ST_NUM_2 = 2;
                const int ST_NUM_DEC = 3;
                const int ST_NUM_HEX = 4;

                int hex, state = ST_NUM_1, curr_desc, curr_pos, len, j, special_blank;
                StrDescriptor currentPart;
                int pst;
                char sign = (char)0;

                hex = 0;

                for (curr_desc = start_desc; curr_desc <= end_desc; curr_desc++)
                {
                    currentPart = lex_parts[curr_desc];
                    pst = start_pos;

                    if (curr_desc == end_desc)
                        len = end_pos - start_pos;
                    else
                        len = currentPart.length() - start_pos;


                    for (j = 0; j < len; j++)
                    {
                        sign = currentPart.charAt(pst++);

                        switch (state)
                        {
                            case ST_NUM_1:
                                if (sign != '#')
                                    return 0;
                                state = ST_NUM_2;
                                continue;

                            case ST_NUM_2:
                                if ((sign == 'x') || (sign == 'X'))
                                {
                                    state = ST_NUM_HEX;
                                    continue;
                                }
                                // With no 'x' after '#', the first character is already a decimal
                                // digit and is handled by the decimal state.
                                goto case ST_NUM_DEC;

                            case ST_NUM_HEX:
                                if (sign >= '0' && sign <= '9')
                                {
                                    hex = hex * 16 + (sign - '0');
                                    continue;
                                }
                                if (sign >= 'a' && sign <= 'f')
                                {
                                    hex = hex * 16 + (10 + sign - 'a');
                                    continue;
                                }
                                if (sign >= 'A' && sign <= 'F')
                                {
                                    hex = hex * 16 + (10 + sign - 'A');
                                    continue;
                                }
                                return 0;

                            case ST_NUM_DEC:
                                if (sign >= '0' && sign <= '9')
                                {
                                    hex = hex * 10 + (sign - '0');
                                    continue;
                                }
                                return 0;

                            default: continue;
                        }
                    }
                    start_pos = 0;
                }
                special_blank = 0;
                // Codes below 160 pass through UnicodeWestern.w2u, and control whitespace 9..13
                // becomes a plain space.
                if (hex < 160)
                    hex = UnicodeWestern.w2u(hex);
                if (hex == ' ' || (hex >= 0x9 && hex <= 0xd))
                    hex = ' ';

                // Only values below 65535 are looked up as special entities; larger values go
                // straight to a single char, which truncates them.
                if (hex < 65535)
                    special_blank = TernaryTree.find_unicode_entity(hex);

                if (special_blank == 0)
                {
                    dynamic[0] = (char)hex;
                    return TernaryTree.HE_Identity;
                }
                else
                    return special_blank;
            }

            // Named entities are matched in the HTML entity tree, starting from index 368; the
            // call may update this index.
            int[] index_value = new int[] { 368 };

            return identify_sub_lex(TernaryTree.kgHTMLEntities, start_desc, start_pos, end_desc, end_pos, index_value);
        }

        /// <returns>the token code
        ///</returns>
        public short identify_html_lex()
        {
            int[] index_value = new int[] { 315 };

            return identify_lex(TernaryTreeData.kgHTMLTagProps, index_value);
        }

        /// <summary> seq into the ternary tree all sub lex of lex_part.
        /// we use all sub-lex except the last one (the part of the terminal 
        /// that is authorized to continue on the right.
        /// </summary>
        public short identify_lex(short[][] tree, int[] index)
        {
            short[] result = new short[1];

            int size = lex_parts.Count;

            for (int i = 0; i < size; i++)
            {
                StrDescriptor value = lex_parts[i];
                if (TernaryTree.follow_up_ternary_tree(value, tree, index, result))
                    return result[0];
            }

            return result[0];
        }

        /// <summary> seq into the ternary tree all sub lex of lex_part.
        /// we use all sub-lex except the last one (the part of the terminal 
        /// that is authorized to continue on the right.
        /// </summary>
        public int identify_sub_lex(short[][] tree, int start_desc, int start_pos, int end_desc, int end_pos, int[] index)
        {
            StrDescriptor value = null;
            short[] result = new short[1];

            // Every part except the last is matched from start_pos to its end, and only the first
            // part is offset by start_pos. The last part is cut at end_pos.
            for (int i = start_desc; i < end_desc; i++)
            {
                value = new StrDescriptor((lex_parts[i]));
                value.start = value.start + start_pos;
                value.setLength(value.length() - start_pos);

                if (TernaryTree.follow_ternary_tree(value, tree, index, result))
                    return result[0];

                start_pos = 0;
            }

            value = new StrDescriptor((lex_parts[end_desc]));
            value.start = value.start + start_pos;
            value.setLength(end_pos - start_pos);
            TernaryTree.follow_ternary_tree(value, tree, index, result);

            return result[0];
        }

        internal void init_lexer(LexingTables.SLexerInit lex_table)
        {
            el.init_lexer(lex_table);
        }

        private void init_one_lex()
        {
            el.init_one_lex();
            empty_lex_parts();
        }

        /// <summary> Each lex of the grammar is associated by an action code (int). The dinamic analysis 
        /// determines a status of the automaton that is a int indicate the token, but the UP HTML analyser
        /// need more information : open tag, closing tag, 
        /// the do the translation we need this function.
        /// </summary>
        ///
        public bool interpret_lex(int lex, int[] id)
        {
            return interpret_lex(lex, id, (bool[])null);
        }

        /// <param name="strret"> if not null, this is set when the parsed term should become the returned string
        ///</param>
        public bool interpret_lex(int lex, int[] id, bool[] strret)
        {
            LexingTables.SLexerActEntry l = el.get_action_entry(lex);

            // Bit 32 in actiontype requests a switch of the global lexer state. The low bits
            // select the kind of action: 0 or 1 yields a token, and 1 also marks the term as the
            // returned string.
            if ((l.actiontype & 32) != 0)
                el.set_global_lex_state(l.etat);

            if (strret != null)
                strret[0] = ((l.actiontype & ~32) == 1);

            switch (l.actiontype & ~32)
            {
                case 0:
                case 1:
                    id[0] = l.token;
                    return true;
                default:
                    return false;
            }
        }

        private static void OW(string s, int position)
        {
            try
            {
                if (s.Length <= 0)
                    return;

                char ic0 = s[0];

                if (ic0 == 13 || ic0 == 10)
                    return;
            }
            catch (Exception)
            {
            }
        }

        /// <summary> don't parse, just read the char, doesn't modify the position
        /// </summary>
        internal char read_current_char()
        {
            if (currentBuffer == null)
                if (!try_buffer_load())
                    return (char)0;

            if (lexerState.accepted >= currentBuffer.length)
                return (char)0;

            return currentBuffer._text[lexerState.accepted];
        }

        /// <summary> Find the nearest pattern (excepted attribute's value)
        /// Deal with the problem of the " > " into the texts and 
        /// the quote '>' appears often in html documents : the tag terminates at the first '>' encountered
        /// </summary>
        internal bool recover_html()
        {
            if (currentBuffer == null)
            {
                if (!try_buffer_load())
                    return false;
            }

            // Recovery applies only when the lexer is not already on a '<'. If the previous
            // character was '>', the tag is considered already closed.
            if (currentBuffer._text[lexerState.accepted] != '<')
            {
                if (lexerState.accepted > 0 && currentBuffer._text[lexerState.accepted - 1] == '>')
                    return true;

                bool end_of_parsing = false;
                bool found_blank = false;
                int first_blank_position = -1;

                while (!end_of_parsing)
                {
                    // search the first boundary to determine the action
                    char c = (char)0;
                    bool found_lt_gt = false;

                    // Scans forward, possibly across buffers, to the first '<' or '>', and
                    // remembers the absolute position of the first blank seen on the way.
                    for (; lexerState.accepted < currentBuffer.length; lexerState.accepted++)
                    {
                        c = currentBuffer._text[lexerState.accepted];
                        if (c == '<' || c == '>')
                        {
                            found_lt_gt = true;
                            break;
                        }
                        else
                        {
                            if (!found_blank && (c == ' ' || c == '\r' || c == '\n' || c == '\t'))
                            {
                                first_blank_position = currentBuffer.getFilePosition(lexerState.accepted);
                                found_blank = true;
                            }
                        }
                    }


                    if (found_lt_gt)
                    {
                        switch (c)
                        {
                            case '<':
                                // found '<' : " text : text <open_tag"
                                if (found_blank)
                                {
                                    // If the blank lies in an earlier buffer, the buffer is
                                    // dropped and reading restarts from that absolute position.
                                    // Otherwise the lexer rewinds inside this buffer, so the text
                                    // after the blank is lexed again.
                                    if (first_blank_position < currentBuffer.beg_pos)
                                    {
                                        nb_abs_pos = first_blank_position;
                                        currentBuffer = null;
                                    }
                                    else
                                        lexerState.accepted = currentBuffer.getTextPositionInRecord(first_blank_position - currentBuffer.beg_pos);
                                }
                                // the tag must be simply closed '/text<tag blblaa/>  '
                                break;

                            case '>':
                                //found '>' we must include it to the tag else the next tag is not well parser
                                lexerState.accepted++;
                                break;
                        } // switch

                        end_of_parsing = true;
                    } // end of found_lt_gt
                    else if (!try_buffer_load())
                        break;
                }

                if (currentBuffer != null && lexerState.accepted == currentBuffer.length)
                    currentBuffer = null;
            }
            return true;
        }

        public void set_global_lex_state(int state)
        {
            el.set_global_lex_state(state);
        }

        /// <summary> Start parsing in an EBookFile that is not loaded
        /// </summary>
        public void set_position(int pos)
        {
            currentBuffer = null;
            nb_abs_pos = pos;
        }

        /// <returns>the number of bytes in all the lex_part
        ///</returns>
        public int sizeof_lex_parts()
        {
            int total = 0;
            for (int i = 0; i < lex_parts.Count; i++)
            {
                total += lex_parts[i].length();
            }
            return total;
        }

        public int start_state()
        {
            return el.start_state();
        }

        ///<summary> Get the next buffer from the underlying reader. If no buffer available (end of reading) returns false else return true
        ///</summary>
        ///<returns> false if no other buffer is available (parsing at the end of the inputstream)
        ///</returns>
        public bool try_buffer_load()
        {
            currentBuffer = currentEBook.getSBuffer(nb_abs_pos);

            // all buffers parsed !!
            if (currentBuffer == null)
                return false;

            // A token is still pending across buffers. Its parts point into the previous buffer,
            // so they are merged into one standalone copy before moving on.
            if (lex_parts.Count > 0)
            {
                Log.log(Log.DEBUG, "lex_parts.size()>0------------------------------------------------------------------------------");
                StrDescriptor new_part = new StrDescriptor(sizeof_lex_parts());
                concat_lex_parts(new_part);
                lex_parts.Clear();
                lex_parts.Add(new_part);
            }
            lexerState.accepted = currentBuffer.currentPos;
            // nb_abs_pos is moved ahead to the next buffer, so the following load continues in
            // sequence.
            nb_abs_pos = currentEBook.getNextBufferPos(currentBuffer);

            return true;
        }

        /// <summary> try to interpret as an entity and place the value into the bytes (which are modified)
        /// </summary>
        /// <returns> the value of the entity if it was a entity
        ///</returns>
        public int unify_lex_interpret_entity(StrDescriptor value, bool concatenate)
        {
            int ret_value;
            int[] positions = new int[6];
            bool[] has_semicomma = new bool[1];
            bool[] numeric = new bool[1];
            char[] dynamic_char = new char[] { (char)' ' };

            if (!find_lex_entity(positions, has_semicomma, numeric)
                    || (ret_value = identify_entity(positions[4], positions[5], positions[2], positions[3], has_semicomma[0], numeric[0], dynamic_char)) == 0)
            {
                if (!unify_lex_to(value, false, false, concatenate))
                    return 0;
                return (get_text_type(value));
            }
            else
            {
                if (ret_value == TernaryTree.HE_Identity)
                {
                    if (!concatenate)
                        value.reuse();

                    value.concat(dynamic_char[0]);
                }
                else
                {
                    // Entity code 165 is reported directly as type 5, without appending a
                    // character.
                    if (ret_value == 165)
                        return 5;

                    if (concatenate)
                        value.concat((char)TernaryTree.get_entity_char(ret_value));
                    else
                    {
                        char[] arr = { (char)TernaryTree.get_entity_char(ret_value) };
                        value.attach(arr);
                    }
                }
                return (get_text_type(value));
            }
        }

        /// <summary> try to interpret as an entity and place the value into the bytes (which are modified)
        /// </summary>
        /// <returns> the value of the entity if it was a entity
        ///</returns>
        public int unify_lex_interpret_text(StrDescriptor value, bool concatenate)
        {
            unify_lex_to(value, false, false, concatenate);
            return (get_text_type(value));
        }

        /// <summary> Concatenate the lex in one descriptor
        /// </summary>
        internal bool unify_lex_to(StrDescriptor value, bool check_entities, bool check_quotes)
        {
            return unify_lex_to(value, check_entities, check_quotes, false);
        }

        internal bool unify_lex_to(StrDescriptor value, bool check_entities, bool check_quotes, bool concatenate)
        {
            int last_usefull_elem = get_lex_parts_count() - 1;
            int first_usefull_elem = 0; // not supposed to be greater than 1
            StrDescriptor last_lex_part, first_lex_part;
            char last_char;

            // remove quotes
            last_lex_part = lex_parts[last_usefull_elem];
            if (check_quotes)
            {
                first_lex_part = lex_parts[first_usefull_elem];

                // A closing quote is removed. A part holding only the quote is dropped entirely,
                // and last_lex_part may become null when nothing remains.
                last_char = last_lex_part.charAt(last_lex_part.length() - 1);
                switch (last_char)
                {
                    case '"':
                    case '\'':
                        if (last_lex_part.length() == 1)
                        {
                            lex_parts.RemoveAt(last_usefull_elem);
                            last_usefull_elem--;
                            if (last_usefull_elem < 0)
                                last_lex_part = null;
                            else
                                last_lex_part = lex_parts[last_usefull_elem];
                        }
                        else
                            last_lex_part.setLength(last_lex_part.length() - 1);
                        break;
                    default:;break;
                }

                // An opening quote is removed. A part holding only the quote is emptied and
                // skipped, so entity scanning starts at the next part.
                if ((first_lex_part.length() > 0) && ((last_char = first_lex_part.charAt(0)) == '\'' || last_char == '"'))
                {
                    if (first_lex_part.length() == 1)
                    {
                        first_usefull_elem++;
                        first_lex_part.setLength(0);
                        if (first_usefull_elem < lex_parts.Count)
                            first_lex_part = lex_parts[first_usefull_elem];
                        else
                            first_lex_part = null;
                    }
                    else
                    {
                        first_lex_part.start = first_lex_part.start + 1;
                        first_lex_part.setLength(first_lex_part.length() - 1);
                    }
                }


            } // end check_quotes

            int sizeof_value = sizeof_lex_parts();

            if (sizeof_value == 0)
            {
                if (!concatenate)
                    value.reuse();
                return true;
            }

            // Entities are searched only when the text holds at least kMinTextWithEntities
            // characters, the length of the shortest candidate such as "&a;".
            if (check_entities && sizeof_value >= kMinTextWithEntities)
            {
                // bool[0] : has_semicomma, bool[1] : characters are hex or dec ?
                int[] find_parameters = new int[6];
                find_parameters[0] = first_usefull_elem;

                int[] position = find_parameters;
                int copy_start_desc = first_usefull_elem;
                int copy_start_pos = 0;
                bool[] has_semicomma = new bool[1];
                bool[] numeric = new bool[1];
                bool first_success = false;
                char[] dynamic_char = new char[] { (char)' ' };
                int ret_value;

                while (find_lex_entity(position, has_semicomma, numeric))
                {
                    if (!first_success)
                    {
                        if (!concatenate)
                            value.reuse();
                        value.allocate(sizeof_value);
                        first_success = true;
                    }

                    // Plain text between the previous entity end and this '&' is copied first, and
                    // then the decoded character is appended.
                    concat_lex_parts(value, copy_start_desc, copy_start_pos, position[0], position[1]);

                    if ((ret_value = identify_entity(position[4], position[5], position[2], position[3], has_semicomma[0], numeric[0], dynamic_char)) != 0)
                    {
                        if (ret_value == TernaryTree.HE_Identity)
                            value.concat_fast(dynamic_char[0]);
                        else
                            value.concat_fast(TernaryTree.get_entity_char(ret_value));

                        position[0] = copy_start_desc = position[2];
                        position[1] = copy_start_pos = position[3];
                    }
                    else
                    {
                        // For an unrecognised entity, its text stays in the copy range and
                        // scanning resumes after it.
                        copy_start_desc = position[0];
                        copy_start_pos = position[1];
                        position[0] = position[2];
                        position[1] = position[3];
                    }
                }

                // When no entity was decoded, control falls through to the plain copy below.
                if (first_success)
                {
                    if (last_lex_part != null)
                        concat_lex_parts(value, copy_start_desc, copy_start_pos, last_usefull_elem, last_lex_part.length());
                    return true;
                }
            }

            if (last_usefull_elem > first_usefull_elem)
            {
                if (!concatenate)
                    value.reuse();

                value.allocate_more(sizeof_value);
                concat_lex_parts(value);
            }
            else
            {
                // only  one
                Log.log(Log.ERROR, last_usefull_elem != first_usefull_elem, "ERROR :ASSERT(last_usefull_elem == first_usefull_elem)" + (last_usefull_elem == first_usefull_elem));
                if (concatenate)
                    value.concat(get_lex_part(first_usefull_elem));
                else
                    value.copy(get_lex_part(first_usefull_elem));
            }
            return true;
        }
    }
}
