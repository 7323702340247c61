/*
 * Turns a plain text book into the same entity stream the markup parsers produce, so it can be
 * laid out the same way. init sets the start position, then each get_next_entity call steps a
 * state machine by one entity. From position 0 it first yields the opening tags 1 and 2. After
 * that it lexes the text with the book lexer into text, blank and break entities. Once the lexer
 * reports the end, it yields the closing tags and stays at ST_END. get_cur_entity, get_tag and
 * get_text read the shared fields state, lex_id, lex_error and text_to_return that the last step
 * left behind. char_count tracks the column for tab expansion, and the parser state is saved and
 * restored from state and char_count.
 */
namespace com.selvano.common.parser
{
    using Exception = System.Exception;
    using IOException = System.IO.IOException;

    using com.selvano.common.library.reader.book;
    using com.selvano.common.library.reader.bookreader;
    using com.selvano.common.log;
    using com.selvano.common.parser.styles;

    public sealed class TXTEBookParser : EBookParser
    {
        /// <summary>
        /// Eight spaces, a full tab stop; handle_tabs appends the first tabWidth of them for each
        /// tab.
        /// </summary>
        private static readonly char[] TABSPACES = new char[] { ' ', ' ', ' ', ' ', ' ', ' ', ' ', ' ' };
        public const int PD_TAB_SIZE = 8;
        public const int ST_BEGIN = 0;
        public const int ST_END = 9;
        public const int ST_PARSING = 5;
        public const int ST_SEND_BLANK = 8;
        public const int ST_SEND_BLANK_STRING = 7;
        public const int ST_SEND_CLOSETAG_BODY = 3;
        public const int ST_SEND_CLOSETAG_HTML = 4;
        public const int ST_SEND_TAG_BODY = 2;
        public const int ST_SEND_TAG_BR = 6;
        public const int ST_SEND_TAG_HTML = 1;

        /// <summary>
        /// buf holds a copy of the token while text_to_return is rebuilt, and part holds each slice
        /// between tabs.
        /// </summary>
        private readonly StrDescriptor buf = new StrDescriptor();
        /// <summary>
        /// Column of the next character on the current line; a break resets it to 0, and tab widths
        /// are computed from it.
        /// </summary>
        private int char_count;
        private StyleDescriptor defaultStyle;
        /// <summary>
        /// One-element array the lexer writes the last interpreted lexeme id into; get_cur_entity
        /// reads it while in ST_PARSING.
        /// </summary>
        private int[] lex_id = new int[1];
        /// <summary>
        /// Result of the last get_one_lex call. 0 means a lexeme was read, 1 makes the parser skip
        /// a character and retry, and 2 or 3 lead to the closing tags.
        /// </summary>
        private int lex_error = 0;
        private readonly StrDescriptor part = new StrDescriptor();
        private int state;
        private readonly StrDescriptor text_to_return = new StrDescriptor();

        /// <summary>
        /// The lexer is set up with the text lexing tables here; init still sets the start position
        /// and default style.
        /// </summary>
        public TXTEBookParser(EBook currentEBook)
        {
            this.lexer = new EBookLexer(currentEBook);
            this.lexer.init_lexer(LexingTables._CTXTLLexerinit);
        }

        /// <summary>
        /// Plain text has no tables, so this only logs an error.
        /// </summary>
        public override void addTableToFlattenID(int ID)
        {
            Log.log(LogLevel.Error, "TxtEbookParser#addTableToFlattenID(...) was called while this method should never be called for TXT eBook");
        }

        /// <summary>
        /// Reports the kind of the entity the last step produced without advancing. Every tag state
        /// gives 2. In ST_PARSING the result follows lex_id when lex_error is 0, and is 0 when
        /// lex_error is 1 to 3. An unknown lexeme or state logs an error and gives 0.
        /// </summary>
        public override int get_cur_entity()
        {
            switch (this.state)
            {
                case 0:
                    return 0;

                case 1:
                case 2:
                case 3:
                case 4:
                case 6:
                    return 2;

                case 5:
                    switch (this.lex_error)
                    {
                        case 0:
                            switch (this.lex_id[0])
                            {
                                case 13:
                                case 14:
                                    return 3;

                                case 15:
                                    return 2;

                                case 17:
                                    return 1;
                            }
                            break;

                        case 1:
                        case 2:
                        case 3:
                            return 0;
                    }
                    Log.log(LogLevel.Error, "error TXTEBookParser");
                    break;

                case 7:
                    return 1;

                case 8:
                    return 3;

                case 9:
                    return 0;

                default:
                    Log.log(LogLevel.Error, "error TXTEBookParser");
                    break;
            }
            return 0;

        }

        /// <summary>
        /// The loop repeats only when nothing usable was lexed: interpret_lex rejected the lexeme,
        /// or lex_error was 1 and the position was moved one character on.
        /// </summary>
        public override int get_next_entity()
        {
            bool retry;
            int[] c = new int[1];
            do
            {
                retry = false;
                switch (this.state)
                {
                    // Starting at position 0, the two opening tags come one per call before any
                    // text.
                    case 0:
                        this.state = 1;
                        return this.get_cur_entity();

                    case 1:
                        this.state = 2;
                        return this.get_cur_entity();

                    case 2:
                    case 5:
                    case 6:
                    case 8:
                        // Set before lexing so that get_cur_entity reads the lexeme result, also
                        // across retries.
                        this.state = 5;
                        this.lex_error = this.lexer.get_one_lex(c, 30);
                        switch (this.lex_error)
                        {
                            case 0:
                                if (!this.lexer.interpret_lex(c[0], this.lex_id))
                                {
                                    retry = true;
                                    break;
                                }

                                switch (this.lex_id[0])
                                {
                                    // A run longer than one character is split. All but its last
                                    // character is returned as text now (state 7), and the next
                                    // call returns that last character as a blank entity. A
                                    // one-character run is returned directly. Either way
                                    // char_count grows by the run's full length.
                                    case 13:
                                        {
                                            if (this.lexer.sizeof_lex_parts() > 1)
                                            {
                                                this.state = 7;
                                                this.make_word();
                                                this.text_to_return.mid_of(this.text_to_return, 0, this.text_to_return.length() - 1);
                                                this.char_count += this.text_to_return.length();
                                            }
                                            else
                                            {
                                                this.char_count++;
                                            }
                                            break;
                                        }

                                    // The token is expanded from the current column by
                                    // handle_tabs, then its last character is held back as above.
                                    // If nothing is left, only a blank entity is returned (state
                                    // 8). Example: a lone tab at column 3 becomes 5 spaces; 4 are
                                    // returned as text, moving the column to 7, and the blank
                                    // brings it to 8.
                                    case 14:
                                        {
                                            this.state = 7;
                                            this.make_word();
                                            this.handle_tabs(this.char_count);
                                            this.text_to_return.mid_of(this.text_to_return, 0, this.text_to_return.length() - 1);
                                            if (this.text_to_return.length() != 0)
                                            {
                                                this.char_count += this.text_to_return.length();
                                            }
                                            else
                                            {
                                                this.state = 8;
                                                this.char_count++;
                                            }
                                            break;
                                        }

                                    // Moves to the break state, which get_tag reports as a
                                    // stack-neutral tag, and restarts the column at 0.
                                    case 15:
                                        this.state = 6;
                                        this.char_count = 0;
                                        break;

                                    // The lexeme's parts are joined into text_to_return and
                                    // returned as text; the column advances by its length.
                                    case 17:
                                        {
                                            this.make_word();
                                            this.char_count += this.text_to_return.length();
                                            break;
                                        }

                                    default:
                                        {
                                            Log.log(LogLevel.Error, "error TXTEBookParser");
                                            break;
                                        }
                                }
                                break;

                            // Skips one character of input and lexes again.
                            case 1:
                                this.lexer.set_position(this.lexer.get_position() + 1);
                                retry = true;
                                break;

                            // The end of input starts the closing sequence: this call reports the
                            // closing form of tag 2, the next call tag 1, then ST_END.
                            case 2:
                            case 3:
                                this.state = 3;
                                break;

                            default:
                                Log.log(LogLevel.Error, "error TXTEBookParser");
                                break;
                        }
                        if (!retry)
                        {
                            return this.get_cur_entity();
                        }
                        break;

                    case 3:
                        this.state = 4;
                        // retry is always false when this line is reached, since it is only set in
                        // the lexing branch. The check never continues the loop.
                        if (retry)
                        {
                            continue;
                        }
                        return this.get_cur_entity();

                    // From ST_END every further call returns 0.
                    case 4:
                        this.state = 9;
                        if (retry)
                        {
                            continue;
                        }
                        return this.get_cur_entity();

                    // Returns the blank held back from a multi-character run and counts it in the
                    // column.
                    case 7:
                        this.state = 8;
                        this.char_count++;
                        return this.get_cur_entity();

                    case 9:
                        if (retry)
                        {
                            continue;
                        }
                        return this.get_cur_entity();

                    default:
                        {
                            Log.log(LogLevel.Error, "error TXTEBookParser");
                            break;
                        }
                }
            }
            while (retry);
            return 0;
        }

        /// <summary>
        /// Fills the one-element arrays for the pending tag: opening tags 1 and 2, their closing
        /// forms in reverse order, and a stack-neutral tag in the break state. ST_PARSING has no
        /// pending tag and logs an error; other states return 0 and leave the arrays unchanged.
        /// </summary>
        public override short get_tag(bool[] isClosing, bool[] stackNeutral)
        {
            switch (this.state)
            {
                case 1:
                    isClosing[0] = false;
                    stackNeutral[0] = false;
                    return 1;

                case 2:
                    isClosing[0] = false;
                    stackNeutral[0] = false;
                    return 2;

                case 3:
                    isClosing[0] = true;
                    stackNeutral[0] = false;
                    return 2;

                case 4:
                    isClosing[0] = true;
                    stackNeutral[0] = false;
                    return 1;

                case 5:
                    Log.log(LogLevel.Error, "PB in get_tag in TXTEBOOKPARSER");
                    break;

                case 6:
                    isClosing[0] = false;
                    stackNeutral[0] = true;
                    return 50 - 18;
            }
            return 0;
        }

        /// <summary>
        /// Returns the shared buffer itself, which the next step overwrites; texts longer than 50
        /// characters log a warning.
        /// </summary>
        public override StrDescriptor get_text()
        {
            Log.log(LogLevel.Warning, (this.text_to_return.length() > 50), "must not be --> slow!");
            return this.text_to_return;
        }

        /// <summary>
        /// Plain text has no attributes; each call returns a new empty stack.
        /// </summary>
        public override AttributeStack getAttributeStack()
        {
            return new AttributeStack();
        }

        public override StyleDescriptor getCurrentStyle()
        {
            return this.defaultStyle;
        }

        public override int getPosition()
        {
            return this.lexer.get_position();
        }

        /// <summary>
        /// Rewrites text_to_return for a token that starts at column c. The first pass counts the
        /// tabs to size the buffer. The second copies the text between tabs, and for each tab
        /// appends 8 - (c &amp; 7) spaces, where c is the start column plus the characters copied
        /// so far. Example: c = 5 and text "ab\tc": "ab" brings c to 7, the tab becomes 1 space,
        /// and the result is "ab c".
        /// </summary>
        private void handle_tabs(int c)
        {
            int tabIndex = 0;
            int i = 0;
            int tabCount = 0;
            bool done = false;
            int length = this.text_to_return.length();
            while ((i < length) && !done)
            {
                done = (tabIndex = this.text_to_return.indexOf('\t', i, -1)) == -1;
                if (!done)
                {
                    tabCount++;
                    i = tabIndex + 1;
                }
            }
            this.buf.copy(this.text_to_return);
            // A tab becomes at most eight spaces, seven more characters than the tab itself.
            int pos = this.text_to_return.length() + (tabCount * 7);
            this.text_to_return.reuse();
            this.text_to_return.allocate(pos);
            // If no tab is found, lastTabIndex stays at length - 1, and the tail copied at the end is
            // empty.
            int lastTabIndex = this.buf.length() - 1;
            i = 0;
            tabIndex = 0;
            done = false;
            while ((i < this.buf.length()) && !done)
            {
                tabIndex = this.buf.indexOf('\t', i, pos);
                if (tabIndex != -1)
                {
                    lastTabIndex = tabIndex;
                    this.part.mid_of(this.buf, i, tabIndex - i);
                    this.text_to_return.concat_fast(this.part);
                    c += tabIndex - i;
                    int tabWidth = 8 - (c & 7);
                    this.text_to_return.concat_fast(TABSPACES, tabWidth);
                    i = tabIndex + 1;
                }
                else
                {
                    done = true;
                }
            }
            // Appends whatever follows the last tab, or nothing when the token has no tab.
            this.part.mid_of(this.buf, lastTabIndex + 1, this.buf.length() - (lastTabIndex + 1));
            this.text_to_return.concat_fast(this.part);
        }

        public override bool hasMoreEntityAtCurrentPosition()
        {
            return false;
        }

        /// <summary>
        /// Position 0 starts at ST_BEGIN so the opening tags are sent; any other position resumes
        /// in ST_PARSING. lex_error 1 makes get_cur_entity report 0 until a lexeme is read.
        /// char_count is left unchanged. With recover at a nonzero position, one entity is read and
        /// its result dropped.
        /// </summary>
        public override bool init(int pos, bool recover, StyleDescriptor defaultStyle)
        {
            this.defaultStyle = defaultStyle;
            if (pos == 0)
            {
                this.state = 0;
                this.lex_error = 1;
            }
            else
            {
                this.state = 5;
                this.lex_error = 1;
            }
            this.lexer.set_position(pos);
            if (recover && (pos != 0))
            {
                this.get_next_entity();
            }
            return true;
        }

        /// <summary>
        /// Tag and style stacks have no use for plain text; only the position and style are passed
        /// on.
        /// </summary>
        public override void init(int pos, int neutralizeStackPosition, StyleDescriptor defaultStyle, TagStack newTagStack, com.selvano.common.parser.styles.StyleStack newStyleStack)
        {
            this.init(pos, false, defaultStyle);
        }

        /// <summary>
        /// Expects exactly 8 bytes: state, then char_count, as two ints. Any other length is logged
        /// and rejected with an IOException. This data holds no position.
        /// </summary>
        public override void loadParserState(sbyte[] data)
        {
            Log.log(LogLevel.Error, data.Length != 8, "WRONG FORMAT");
            if (data.Length != 8)
            {
                throw new IOException("wrong parser state data");
            }

            ByteDataInputStream input = new ByteDataInputStream(data, true);

            this.state = input.readInt();
            this.char_count = input.readInt();
        }

        /// <summary>
        /// A one-part lexeme is copied directly; several parts are joined into a buffer sized by
        /// sizeof_lex_parts.
        /// </summary>
        private void make_word()
        {
            if (this.lexer.get_lex_parts_count() == 1)
            {
                this.text_to_return.copy(this.lexer.get_lex_part(0));
            }
            else
            {
                int pos = this.lexer.sizeof_lex_parts();
                this.text_to_return.reuse();
                this.text_to_return.allocate(pos);
                this.lexer.concat_lex_parts(this.text_to_return);
            }
        }

        /// <summary>
        /// Writes four ints, 16 bytes: the payload length 12, then the lexer's position, state and
        /// char_count. The stack and position arguments are not used. A result of any other size is
        /// logged.
        /// </summary>
        public override sbyte[] saveParserState(TagAndAttributeStack currentTagAndAttributeStack, int position)
        {
            int val = 12;
            System.IO.MemoryStream stream = null;
            com.amazon.winphone.util.DataOutputStream dataStream = null;
            try
            {
                stream = new System.IO.MemoryStream(val + 4);
                dataStream = new com.amazon.winphone.util.DataOutputStream(stream);
                dataStream.writeInt(val);
                dataStream.writeInt(this.getPosition());
                dataStream.writeInt(this.state);
                dataStream.writeInt(this.char_count);
                // The cast through object lets the runtime treat the byte array as sbyte[], since
                // both element types have the same size.
                var state = (sbyte[])(object)stream.ToArray();
                Log.log(LogLevel.Error, state.Length != (val + 4), "wrong size");
                return state;
            }
            finally
            {
                // Only one stream is closed: the wrapper when it was created, otherwise the memory
                // stream.
                if (dataStream != null)
                {
                    dataStream.Close();
                }
                else if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Plain text has no tables, so this only logs an error.
        /// </summary>
        public override void setReturnUnautorizedTableTag(bool enabled)
        {
            Log.log(LogLevel.Error, "TxtEbookParser#setReturnUnautorizedTableTag(...) was called while this method should never be called for TXT eBook");
        }

        /// <summary>
        /// Plain text has no tables, so enabling them only logs an error.
        /// </summary>
        public override void setTableEnabled(bool enabled)
        {
            Log.log(LogLevel.Error, "TxtEbookParser#setTableEnabled(...) was called while this method should never be called for TXT eBook");
        }
    }
}
