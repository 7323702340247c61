using System;
using System.Text;
using System.Collections.Generic;
using com.selvano.common.log;
using com.selvano.common.parser;

namespace com.amazon.foundation.Internal.parser.xml
{

/// <summary>
/// Implements the SAX2 parser interface. This class is <b>not</b>
/// thread-safe.
/// </summary>
public class SAXParser : ICharOutputStream
{
    /// <summary>
    /// This indicates no error in the parsing process
    /// </summary>
    public const int NoError = 0;
    /// <summary>
    /// Indicates that a memory allocation has failed
    /// </summary>
    public const int OutOfMemoryError = 1;
    /// <summary>
    /// Indicates that an invalid UTF-8 buffer has been parsed
    /// </summary>
    public const int InvalidUTF8Error = 2;
    /// <summary>
    /// Indicates that an unexpected character has been encountered
    /// </summary>
    public const int InvalidCharacterInTag = 3;
    /// <summary>
    /// Indicates that an attribute value has not been enclosed in
    /// quotations, i.e. attributes should be of the form:
    /// <code>&lt;tag attrib1="abc" attrib2='xyz'&gt; ...</code>
    /// </summary>
    public const int UnquotedAttributeValue = 4;
    /// <summary>
    /// Indicates that an <code>=</code> has been encountered where it
    /// was not expected inside a tag.
    /// </summary>
    public const int UnexpectedEqualSign = 5;
    /// <summary>
    /// Indicates that a quotation character has been encountered outside
    /// a tag.
    /// </summary>
    public const int UnexpectedQuote = 6;
    /// <summary>
    /// Indicates that the XML source supplied to this parser is not
    /// well-formed.
    /// </summary>
    public const int UnfinishedTagError = 8;
    /// <summary>
    /// Indicates that an unknown entity or malformed character entity like
    /// &amp;#ABC; has appeared in the text stream.
    /// </summary>
    public const int InvalidEntityError = 7;
    /// <summary>
    /// Indicates an error in the output stream, i.e. the consumer failed
    /// to consume data even though this parser was in a position to
    /// produce some data.
    /// </summary>
    public const int OutputStreamError = 9;

    /// <summary>
    /// State codes overlap on purpose: the entity decoder in parse_entity reuses 0-4 as indexes
    /// into STANDARD_ENTITIES, while the tag-level state reuses 0-2 and 5-7, so compare a value
    /// only against constants of the same group.
    /// </summary>
    private const int StateAMP = 0;
    private const int StateLT = 1;
    private const int StateGT = 2;
    private const int StateAttrName = 3;
    private const int StateAttrEq = 4;
    private const int StateAttrValue = 5;
    private const int StateAmp = 6;
    /// <summary>
    /// StateInCData shares value 6 with StateAmp, and StateNotParsing shares 7 with StatePound; the
    /// two sets are never compared against each other.
    /// </summary>
    private const int StateInCData = 6;
    private const int StateNotParsing = 7;
    private const int StatePound = 7;
    private const int StatePoundD = 8;
    private const int StatePoundX = 9;
    private const int StateNothing = 0;
    private const int StateIgnoredTag = 1;
    private const int StateTagName = 2;
    private const int StateStart = 5;
    private const int StateQUOT = 4;
    private const int StateAPOS = 3;
    private const int StateA = 10;
    private const int StateAM = 11;
    private const int StateL = 12;
    private const int StateG = 13;
    private const int StateAP = 14;
    private const int StateAPO = 15;
    private const int StateQ = 16;
    private const int StateQU = 17;
    private const int StateQUO = 18;
    private const int StateDone = 19;

    /// <summary>
    /// Text, tag names and attribute names and values collected so far; entries past
    /// useful_lex_parts_count are provisional and get dropped by remove_useless_lex_parts.
    /// </summary>
    internal List<String> lex_parts = new List<String>();
    /// <summary>
    /// Number of leading lex parts already merged into finished tag name or attribute entries, so
    /// the list reads name, attr1, value1, and so on.
    /// </summary>
    private int concatenated_lex_parts_count = 0;
    private EllieLexer el;
    private ISAXContentHandler handler;
    private int parse_error;
    private int state;
    private bool tag_is_closing = false;
    private int useful_lex_parts_count = 0;

    /// <summary>
    /// Initializes this SAX parser
    /// </summary>
    /// <param name="handler">The character output stream handler</param>
    public SAXParser(ISAXContentHandler handler)
    {
        this.handler = handler;
        el = new EllieLexer();
        // The lexer needs its transition tables loaded before any parse call; the parser stays in
        // StateNotParsing until start_parsing runs.
        el.init_lexer(LexingTables._CXMLLLexerinit);
        state = StateNotParsing;
    }

    /// <summary>
    /// Aborts the parsing, i.e. stops everything
    /// </summary>
    public virtual void abort()
    {
        // Setting the error first makes close report failure and call endDocument(true) instead of
        // endDocument(false).
        parse_error = SAXParser.OutputStreamError;
        close();
    }

    private bool add_lex_part(Char[] des, int begin, int end)
    {
        bool useful = true;
        int trailing_chars_to_remove = 0;
        return add_lex_part(des, begin, end, useful, trailing_chars_to_remove);
    }

    private bool add_lex_part(Char[] des, int begin, int end, bool useful)
    {
        int trailing_chars_to_remove = 0;
        return add_lex_part(des, begin, end, useful, trailing_chars_to_remove);
    }

    /// <summary>
    /// This method adds a lex part between given begin and end
    /// indexes.
    /// </summary>
    /// <param name="des">The character buffer</param>
    /// <param name="begin">The begin index</param>
    /// <param name="end">The end index</param>
    /// <param name="trailing_chars_to_remove">The number of chars to remove at the end of the buffer</param>
    /// <param name="useful">True if characters may be sent to the handler</param>
    /// <returns>True if processing must continue, false otherwise.</returns>
    private bool add_lex_part(Char[] des, int begin, int end, bool useful, int trailing_chars_to_remove)
    {
        // Every caller passes end >= begin; an empty range adds nothing.
        Log.logAssert(end >= begin);

        if (trailing_chars_to_remove == 0)
        {
            if (end > begin)
            {
                lex_parts.Add(new String(des, begin, end - begin));
            }
        }
        else
        {
            // Used for a CDATA end: the "]]>" may be split across earlier parts, so whole trailing
            // parts are removed or shortened until the 3 characters are gone.
            if (end - begin <= trailing_chars_to_remove)
            {
                //We can remove the whole buffer, so adjust trailing charc count and remove from lex_parts.
                trailing_chars_to_remove -= end - begin;

                while (trailing_chars_to_remove > 0)
                {
                    Log.logAssert(lex_parts.Count > 0);
                    String last_lex_string = lex_parts[lex_parts.Count - 1];

                    int length = last_lex_string.Length;
                    if (length > trailing_chars_to_remove)
                    {
                        lex_parts[lex_parts.Count - 1] = last_lex_string.Substring(0, length-trailing_chars_to_remove);
                        break;
                    }
                    else
                    {
                        trailing_chars_to_remove -= length;
                        lex_parts.RemoveAt(lex_parts.Count - 1);
                    }
                }
            }
            else
            {
                lex_parts.Add(new String(des, begin, end - begin - trailing_chars_to_remove));
            }

        }

        // Non-useful parts, such as the pending "&" of an entity or a half-read token at a buffer
        // end, stay past the useful mark so they can be rolled back.
        if (useful)
        {
            //Mark the lex parts as useful, so they do not get cleaned up
            useful_lex_parts_count = lex_parts.Count;
        }

        Log.logAssert(useful_lex_parts_count <= lex_parts.Count);

        return true;
    }

    /// <summary>
    /// Closes this output stream and flushes the remaining data
    /// </summary>
    /// <returns>true iff all the data was successfully flushed out.</returns>
    public virtual bool close()
    {
        bool no_error = (parse_error == SAXParser.NoError);

        // Ending inside a tag, or with the lexer not back in its idle global state, counts as an
        // unfinished document even when no other error occurred.
        if (state != StateNothing || el.get_global_lex_state() != StateNotParsing)
        {
            no_error = false;
            parse_error = SAXParser.UnfinishedTagError;
        }

        //Send remaining characters
        useful_lex_parts_count = lex_parts.Count;
        send_characters();
        tag_is_closing = false;
        state = SAXParser.StateNotParsing;

        useful_lex_parts_count = 0;
        concatenated_lex_parts_count = 0;

        // The handler always gets exactly one endDocument call; true tells it parsing failed.
        if (parse_error == SAXParser.NoError)
        {
            if (!handler.endDocument(false))
            {
               parse_error = SAXParser.OutputStreamError;
            }

            return no_error;
        }

        handler.endDocument(true);

        return no_error;
    }

    /// <summary>
    /// This method concatenates several lex parts into one lex part, if
    /// possible. 
    /// </summary>
    /// <returns>True if decoding is to continue, false otherwise</returns>
    private bool concat_lex_parts()
    {
        // First call for a name: an empty placeholder is added so the name always sits at index
        // concatenated_lex_parts_count.
        if (lex_parts.Count == concatenated_lex_parts_count)
        {
            //It may be too early for concatenation
            lex_parts.Add("");
            //We have an extra useful lex part now
            ++concatenated_lex_parts_count;
            //Mark the number of useful lex parts
            useful_lex_parts_count = concatenated_lex_parts_count;

            return true;
        }

        // Only one part is present, so it already is the whole entry and just needs counting.
        if (lex_parts.Count == concatenated_lex_parts_count + 1)
        {
            //It is too early for concatenation again
            ++concatenated_lex_parts_count;

            return true;
        }

        // Merge every useful part after the start index into one string, so an attribute value
        // split over several lex parts or entities becomes one entry.
        StringBuilder appender = new StringBuilder(lex_parts[concatenated_lex_parts_count]);

        int i;
        for (i = concatenated_lex_parts_count + 1; i < useful_lex_parts_count; i++)
        {
            appender.Append(lex_parts[i]);
        }

        lex_parts[concatenated_lex_parts_count] = appender.ToString();
        // This loop steps i forward while removing, so it skips every other entry; the cleanup
        // loop below removes whatever is left past the merged entry.
        for (; i < lex_parts.Count; i++)
        {
            lex_parts.RemoveAt(i);
        }
        //We have an extra useful lex part now
        ++concatenated_lex_parts_count;
        //Mark the number of useful lex parts
        useful_lex_parts_count = concatenated_lex_parts_count;

        if (concatenated_lex_parts_count >= lex_parts.Count)
        {
            return true;
        }

        int size = lex_parts.Count - concatenated_lex_parts_count;
        //Not useful anymore
        for (; size > 0; size--)
        {
            lex_parts.RemoveAt(concatenated_lex_parts_count);
        }

        return true;
    }

    /// <summary>
    /// Empties the lex parts container to accomodate more lex parts
    /// </summary>
    private void empty_lex_parts()
    {
        /* Not optimal but tells the gc all lex parts objects can be deleted  */
        lex_parts.Clear();

        // Both counters must go back to zero with the list, or later indexes would point past its
        // end.
        useful_lex_parts_count = 0;
        concatenated_lex_parts_count = 0;
    }

    /// <summary>
    /// Obtains the error, if any, that has occurred during the parsing process.
    /// Note that this value would be valid only after the consumer has been closed.
    /// </summary>
    /// <returns>A numeric value indicating which error occurred.</returns>
    public int get_parse_error()
    {
        return parse_error;
    }

    /// <summary>
    /// Marks the currently encountered tag as helpless
    /// e.g. &lt;abc> is an ignored tag because we cannot parse it.
    /// </summary>
    private void ignore()
    {
        // The global lexer state is set so the rest of the tag is skipped until ">", and pending
        // partial parts are dropped.
        state = StateIgnoredTag;
        el.set_global_lex_state(StateAttrEq);

        remove_useless_lex_parts();
    }

    /// <summary>
    /// Initializes this character output stream for consuming input.
    /// </summary>
    /// <returns>True iff the consumer is initialized and ready for consuming
    /// input</returns>
    public virtual bool initialize()
    {
        return start_parsing();
    }

    /// <summary>
	/// Parses a given block of characters.
	/// </summary>
	/// <param name="buffer">The character buffer containing the
	/// block of characters to be parsed.
	/// </param>
	/// <param name="length">The length of the character block.
	/// </param>
	/// <returns>true iff the characters were parsed successfully.
	/// </returns>
    public bool parse(Char[] buffer, int length)
    {
        EllieLexer.State lex_state = new EllieLexer.State();
        lex_state.accepted = 0;
        // No limit on characters per token; it is reset after each token because the lexer may
        // lower it.
        lex_state.max_chars = 0x7fffffff;
        int previous_accepted;
        bool no_error = true;

        /* Lex in a loop */
        previous_accepted = lex_state.accepted;
        // Tokens are read until the lexer cannot go further in this buffer or an error was found;
        // an unfinished token is kept for the next call.
        while (no_error && el.follow_transitions_ex(buffer, length - lex_state.accepted, lex_state))
        {
            lex_state.max_chars = 0x7fffffff;

            /* Potential action */
            LexingTables.SLexerActEntry action = el.get_action_entry(el.get_state_value());

            /* Change of global state */
            if ((action.GetActionType() & 0x0020) == 0x0020)
            {
                el.set_global_lex_state(action.GetEtat());
            }

            /* Perform main action */
            int token;
            switch (action.GetActionType() & ~0x0020)
            {
                case 0x0000: //No action
                case 0x0001: //token only
                {
                    token = action.GetToken();
                    break;
                }
                // Any other action drops provisional parts and skips the token switch.
                default:
                {
                    remove_useless_lex_parts();

                    /* set up for next pass */
                    previous_accepted = lex_state.accepted;
                    el.init_one_lex();
                    continue;
                }
            }

            /* Simply switch on token */
            switch (token)
            {
                // Tokens 1 and 9 end a tag; 9 is a self-closing tag and also sends endElement
                // right after startElement.
                case 9:
                case 1:
                {
                    if (state == StateNothing)
                    {
                        // A ">" with no open tag means the input is not well-formed; parsing stops
                        // with no error code set.
                        Log.log(Log.DEBUG, "ERROR: Poorly formed XML: " + new String(buffer));
                        return false;
                    }

                    // A tag name read over two buffers is in two parts; they are joined first.
                    if (state == StateTagName)
                        no_error &= concat_lex_parts();

                    /* check if the tag has to be processed */
                    if (state != StateIgnoredTag)
                    {
                        if (tag_is_closing)
                        {
                            Log.logAssert(lex_parts.Count > 0);
                            //Send end element event
                            if ((lex_parts.Count > 0) && (!handler.endElement(lex_parts[0])))
                            {
                                parse_error = SAXParser.OutputStreamError;
                                ignore();
                            }
                        }
                        else
                        {
                            remove_useless_lex_parts();

                            // An element's parts must be the name plus name/value pairs, so the
                            // count is odd.
                            Log.logAssert((lex_parts.Count & 1) == 1);
                            if (lex_parts.Count > 0)
                            {
                                SAXAttributes attributes = new SAXAttributes(lex_parts);

                                //Send start element event
                                if (!handler.startElement(lex_parts[0], attributes))
                                {
                                    parse_error = SAXParser.OutputStreamError;
                                    ignore();
                                }
                                else if (token == 9 && (!handler.endElement(lex_parts[0])))
                                {
                                    parse_error = SAXParser.OutputStreamError;
                                    ignore();
                                }
                            }
                        }
                    }

                    // The tag's parts are always dropped here, whether the tag was sent, ignored
                    // or refused.
                    empty_lex_parts();
                    state = StateNothing;
                    break;
                }
                // Tokens 2 and 3 open constructs whose content is skipped up to their ">".
                case 2:
                case 3:
                {
                    Log.logAssert(state == StateNothing);

                    ignore();
                    break;
                }
                case 4:
                {
                    /* closing tag */
                    Log.logAssert(state == StateNothing);

                    // Text before a tag is sent before the tag event, keeping the handler's events
                    // in document order.
                    no_error &= send_characters();
                    state = StateTagName;
                    tag_is_closing = true;

                    break;
                }
                case 5:
                {
                    /* opening tag */
                    Log.logAssert(state == StateNothing);

                    no_error &= send_characters();
                    state = StateTagName;
                    tag_is_closing = false;

                    break;
                }
                case 6:
                {
                    /* text */
                    Log.logAssert(state == StateNothing || state == StateStart);
                    no_error &= add_lex_part(buffer, previous_accepted, lex_state.accepted);
                    break;
                }
                case 18:
                {
                    break;
                }
                case 83:
                {
                    /* CDATA: begin */
                    Log.logAssert(state == StateNothing);
                    state = StateInCData;
                    remove_useless_lex_parts();
                    break;
                }
                case 84:
                {
                    /* CDATA: end */
                    Log.logAssert(state == StateInCData);
                    state = StateNothing;
                    //We had <![CDATA[ before the text, so ]]> must be 3 chars fewer than before. If it's not, bad things will happen.
                    no_error &= add_lex_part(buffer, previous_accepted, lex_state.accepted, true, 3);
                    break;
                }
                case 86:
                {
                    Log.logAssert(state == StateAttrValue);
                    state = StateAttrName;
                    // Token 86 closes a quoted value; merging it makes name plus pairs, an odd
                    // count.
                    no_error &= concat_lex_parts();
                    Log.logAssert((lex_parts.Count & 1) == 1);
                    break;
                }
                case 10:
                {
                    no_error = false;
                    parse_error = SAXParser.InvalidCharacterInTag;
                    ignore();
                    break;
                }
                case 11:
                {
                    if (state == StateAttrName)
                    {
                        state = StateAttrEq;
                        // An attribute name is kept as useful and merged into one entry before "="
                        // is expected.
                        no_error &= add_lex_part(buffer, previous_accepted, lex_state.accepted);
                        no_error &= concat_lex_parts();
                    }
                    else
                    {
                        no_error = false;
                        parse_error = SAXParser.UnquotedAttributeValue;
                        ignore();
                    }

                    break;
                }
                case 85:
                {
                    //if in attribute value, treat as regular chars
                    if (state != StateAttrValue)
                    {
                        no_error = false;
                        parse_error = SAXParser.UnexpectedQuote;
                        ignore();
                    }

                    break;
                }
                case 16:
                {
                    Log.logAssert(state == StateNothing || state == StateStart);
                    // The "&" text is added as not useful so parse_entity can read it and then
                    // replace it with the decoded character.
                    no_error &= add_lex_part(buffer, previous_accepted, lex_state.accepted, false);

                    no_error &= parse_entity();

                    break;
                }
                case 8:
                {
                    if (state == StateAttrEq)
                    {
                        state = StateAttrValue;
                        break;
                    }

                    no_error = false;
                    parse_error = SAXParser.UnexpectedEqualSign;
                    ignore();
                    break;
                }
                default:
                {
                    Log.logAssert(false);
                    break;
                }
            }

            /* set up for next pass */
            previous_accepted = lex_state.accepted;
            el.init_one_lex();
        }

        // Text left at the buffer end is kept as provisional so a token split across calls can
        // still be finished; inside attributes the lexer keeps that text itself.
        if (el.get_global_lex_state() != StateAttrEq && el.get_global_lex_state() != StateAttrValue)
        {
            no_error &= add_lex_part(buffer, previous_accepted, lex_state.accepted, false);
        }

        return no_error;
    }

    /// <summary>
    /// Parses the entity in the character buffer
    /// </summary>
    /// <returns>True iff the processing is successful</returns>
    private bool parse_entity()
    {
        Char ch; //Current character
        // Decoding starts at the first provisional part, which holds the "&", and may run across
        // later parts if the entity was split.
        int lex_parts_index = useful_lex_parts_count;
        int index = 0;
        String buffer = lex_parts[lex_parts_index];
        int state = StateStart;
        int entity = 0;
        int entity_value = 0;

        while (true)
        {
            ch = buffer[index];
            switch (state)
            {
                case StateAMP:
                case StateQUOT:
                case StateAPOS:
                case StateGT:
                case StateLT:
                {
                    // Index 0-4 of STANDARD_ENTITIES matches the state value, so these names must
                    // stay in step with that array's order.
                    if (ch == ';')
                    {
                        //STANDARD_ENTITIES[StateAMP] = '&'
                        //STANDARD_ENTITIES[StateQUOT] = '"'
                        //STANDARD_ENTITIES[StateAPOS] = '''
                        //STANDARD_ENTITIES[StateGT] = '>'
                        //STANDARD_ENTITIES[StateLT] = '<'

                        entity = SAXParser.STANDARD_ENTITIES[state];
                    }

                    state = StateDone;
                    break;
                }
                case StateStart:
                {
                    // The first character must be "&"; anything else ends with no entity and
                    // reports InvalidEntityError.
                    state = ch == '&' ? StateAmp : StateDone;
                    break;
                }
                // Named entity letters are case-insensitive, so "&LT;" decodes like "&lt;".
                case StateAmp:
                {
                    switch (ch)
                    {
                        case 'A':
                        case 'a':
                            {
                                state = StateA;
                                break;
                            }
                        case 'G':
                        case 'g':
                            {
                                state = StateG;
                                break;
                            }
                        case 'L':
                        case 'l':
                            {
                                state = StateL;
                                break;
                            }
                        case 'Q':
                        case 'q':
                            {
                                state = StateQ;
                                break;
                            }
                        case '#':
                            {
                                state = StatePound;
                                break;
                            }
                        default:
                            {
                                state = StateDone;
                                break;
                            }
                    }

                    break;
                }
                case StatePoundX:
                {
                    //hex digit following escape sequence: &#x
                    if (ch != ';')
                    {
                        if ((ch >= '0') && (ch <= '9'))
                        {
                            // Example: "&#x41;" gives 4*16+1 = 65, the character 'A'.
                            entity_value = entity_value * 16 + (ch - '0');
                        }
                        else if ((ch >= 'A') && (ch <= 'F'))
                        {
                            entity_value = entity_value * 16 + (ch - 'A' + 10);
                        }
                        else if ((ch >= 'a') && (ch <= 'f'))
                        {
                            entity_value = entity_value * 16 + (ch - 'a' + 10);
                        }
                        else
                        {
                            state = StateDone;
                        }

                        // Values from 0x10000 up do not fit in one Char, so decoding stops and the
                        // entity is rejected.
                        if (entity_value < 0x10000)
                        {
                            break;
                        }

                        state = StateDone;
                        break;
                    }

                    entity = entity_value;
                    state = StateDone;
                    break;
                }
                case StateA:
                {
                    switch (ch)
                    {
                        case 'M':
                        case 'm':
                        {
                            state = StateAM;
                            break;
                        }
                        case 'P':
                        case 'p':
                        {
                            state = StateAP;
                            break;
                        }
                        default:
                        {
                            state = StateDone;
                            break;
                        }
                    }

                    break;
                }
                case StateG:
                {
                    switch (ch)
                    {
                        case 'T':
                        {
                            state = StateGT;
                            break;
                        }
                        case 't':
                        {
                            state = StateGT;
                            break;
                        }
                        default:
                        {
                            state = StateDone;
                            break;
                        }
                    }

                    break;
                }
                case StateL:
                {
                    switch (ch)
                    {
                        case 'T':
                        {
                            state = StateLT;
                            break;
                        }
                        case 't':
                        {
                            state = StateLT;
                            break;
                        }
                        default:
                        {
                            state = StateDone;
                            break;
                        }
                    }

                    break;
                }
                case StatePoundD:
                {
                    //decimal digits are handled after this switch
                    break;
                }
                case StateAP:
                {
                    switch (ch)
                    {
                        case 'O':
                        {
                            state = StateAPO;
                            break;
                        }
                        case 'o':
                        {
                            state = StateAPO;
                            break;
                        }
                        default:
                        {
                            state = StateDone;
                            break;
                        }
                    }

                    break;
                }
                case StateQ:
                {
                    switch (ch)
                    {
                        case 'U':
                        {
                            state = StateQU;
                            break;
                        }
                        case 'u':
                        {
                            state = StateQU;
                            break;
                        }
                        default:
                        {
                            state = StateDone;
                            break;
                        }
                    }

                    break;
                }
                case StateAPO:
                {
                    switch (ch)
                    {
                        case 'S':
                        {
                            state = StateAPOS;
                            break;
                        }
                        case 's':
                        {
                            state = StateAPOS;
                            break;
                        }
                        default:
                        {
                            state = StateDone;
                            break;
                        }
                    }

                    break;
                }
                case StateQU:
                {
                    switch (ch)
                    {
                        case 'O':
                        {
                            state = StateQUO;
                            break;
                        }
                        case 'o':
                        {
                            state = StateQUO;
                            break;
                        }
                        default:
                        {
                            state = StateDone;
                            break;
                        }
                    }

                    break;
                }
                case StateQUO:
                {
                    switch (ch)
                    {
                        case 'T':
                        {
                            state = StateQUOT;
                            break;
                        }
                        case 't':
                        {
                            state = StateQUOT;
                            break;
                        }
                        default:
                        {
                            state = StateDone;
                            break;
                        } 
                    }

                    break;
                }
                case StateAM:
                {
                    switch (ch)
                    {
                        case 'P':
                        case 'p':
                            {
                                state = StateAMP;
                                break;
                            }
                        default:
                            {
                                state = StateDone;
                                break;
                            }
                    }

                    break;
                }
                case StatePound:
                {
                    if ((ch == 'X') || (ch == 'x'))
                    {
                        state = StatePoundX;
                    }
                    else
                    {
                        // Any non-x character after "#" falls through to the decimal check below
                        // in the same pass, so "&#65;" reads its first digit here.
                        state = StatePoundD;
                    }

                    break;
                }
            }

            if (state == StatePoundD)
            {
                //digit following escape sequence: &#
                if (ch == ';')
                {
                    entity = entity_value;
                    state = StateDone;
                }
                else
                {
                    if ((ch >= '0') && (ch <= '9'))
                    {
                        // Example: "&#65;" gives 6*10+5 = 65.
                        entity_value = entity_value * 10 + (ch - '0');
                    }
                    else
                    {
                        state = StateDone;
                    }

                    if (entity_value >= 0x10000)
                    {
                        state = StateDone;
                    }
                }
            }

            if (state == StateDone)
            {
                break;
            }

            ++index;
            // Move on to the next lex part when one runs out; running out of parts leaves the
            // entity undecoded.
            if (index >= buffer.Length)
            {
                ++lex_parts_index;

                if (lex_parts_index >= lex_parts.Count)
                {
                    break;
                }

                buffer = lex_parts[lex_parts_index];
                index = 0;
            }
        }

        bool no_error = true;
        // A zero result, including "&#0;" or a name without ";", counts as an invalid entity.
        if (entity != 0)
        {
            Log.logAssert(lex_parts_index == lex_parts.Count - 1);
            Log.logAssert(index == (buffer.Length - 1));
            //Remove the last lex part iff it contains "&"
            remove_useless_lex_parts();

            buffer = ((Char) entity).ToString();
            lex_parts.Add(buffer);
        }
        else
        {
            parse_error = SAXParser.InvalidEntityError;
            no_error = false;
        }

        // Everything collected, the decoded character included, now counts as useful text.
        useful_lex_parts_count = lex_parts.Count;
        return no_error;
    }

    /// <summary>
    /// possible entities that can be passed back. If this
    /// changes the code in parse_entity should be changed
    /// as well.
    /// <p>
    /// AMP -> &amp;
    /// QUOT -> "
    /// APOS -> '
    /// GT -> >
    /// LT -> &lt;
    /// </summary>
    private static readonly Char[] STANDARD_ENTITIES = new Char[] {'&', '<', '>', '\'', '\"'};

    /// <summary>
    /// Removes the lex parts that cannot be sent to the handler
    /// </summary>
    private void remove_useless_lex_parts()
    {
        /* Not optimal but tells the gc all lex parts objects can be deleted */

        if (useful_lex_parts_count < lex_parts.Count)
        {
            lex_parts.RemoveRange(useful_lex_parts_count, lex_parts.Count - useful_lex_parts_count);
        }
    }

    /// <summary>
    /// Sends all the collected characters to the character output stream 
    /// handler.
    /// </summary>
    /// <returns>True iff the consumption of these characters is successful</returns>
    private bool send_characters()
    {
        // Characters are only sent between tags, where no attribute merging is in progress.
        Log.logAssert(this.concatenated_lex_parts_count == 0);

        if (useful_lex_parts_count > 0)
        {
            StringBuilder appender = new StringBuilder(lex_parts[0]);

            //We have some lex parts to send
            if (useful_lex_parts_count > 1)
            {
                for (int i = 1; i < useful_lex_parts_count; i++)
                {
                    appender.Append(lex_parts[i]);
                }
            }

            lex_parts[0] =  appender.ToString();

            // A refused delivery still clears the parts so the same text is not sent twice.
            if (!handler.characters(lex_parts[0]))
            {
                empty_lex_parts();
                parse_error = SAXParser.OutputStreamError;
                return false;
            }
        }

        empty_lex_parts();

        return true;
    }

    /// <summary>
    /// Starts the parsing process
    /// </summary>
    /// <returns>True iff the process is initiated successfully</returns>
    public bool start_parsing()
    {
        /* Initialize some of the state variables */
        tag_is_closing = false;
        state = SAXParser.StateNothing;

        useful_lex_parts_count = 0;
        concatenated_lex_parts_count = 0;

        empty_lex_parts();
        parse_error = SAXParser.NoError;

        // The lexer goes back to its start state so a parser can be used again for a new document.
        el.set_global_lex_state(el.start_state());
        el.init_one_lex();

        if (!handler.startDocument())
        {
            parse_error = SAXParser.OutputStreamError;
        }

        return parse_error == SAXParser.NoError;
    }

    /// <summary>
    /// Performs parsing on the current block of data
    /// </summary>
    /// <param name="buf">Current block of data in bytes</param>
    /// <returns>Number of bytes consumed</returns>
    public virtual int write(Char[] buf)
    {
        bool no_error;

        // The whole buffer counts as consumed or none of it; leftover text is kept inside the
        // parser, not returned.
        no_error = parse(buf, buf.Length);

        if (no_error)
        {
            return buf.Length;
        }

        return 0;
    }
}

}
