/*
 * Turns the text of a loaded ebook into a stream of entities (text, tags, comments, CDATA and
 * script content) for a reader that calls get_next_entity repeatedly and then asks get_tag,
 * get_text, getAttributeStack or getCurrentStyle about the entity just returned. parse_one_entity
 * drives an EBookLexer through a small state machine to read one raw entity. interpretTagStack
 * then checks each tag against the EBookDTD nesting rules, using a stack of open tags and a
 * parallel stack of derived styles. Tags it closes implicitly are queued and returned as synthetic
 * closing tags on later calls. init or its overload must run before parsing, and the
 * table-flattening list changes how table tags are handled.
 */
using System;
using System.IO;
using System.Collections.Generic;
using com.amazon.winphone.util;

using com.selvano.common.library.reader;
using com.selvano.common.library.reader.bookreader;
using com.selvano.common.log;
using com.selvano.common.parser.styles;

namespace com.selvano.common.parser
{
    /// <summary>Specialized HTML parser </summary>
    public class HTMLEBookParser : EBookParser
    {
        /// <summary>
        /// Values of the local state in parse_one_entity: 0 waits for nothing, 1 for a tag name, 2
        /// for an attribute name, 3 for '=' after an attribute, 4 for an attribute value, 6 for
        /// CDATA content. WaitScript (5) is also the in_script value after an opening script-like
        /// tag.
        /// </summary>
        public const int WaitAttrEq = 3;
        public const int WaitAttrName = 2;

        public const int WaitAttrValue = 4;
        public const int WaitCDataValue = 6;
        public const int WaitNothing = 0;

        public const int WaitScript = 5;
        public const int WaitTagName = 1;
        /// <summary>
        /// When false, CDATA entities (6) are skipped by get_next_entity and never reach the
        /// caller.
        /// </summary>
        private bool _RetrieveCdatacontent;
        private StyleDescriptor defaultStyle;
        /// <summary>
        /// Index of the next queued closing tag to hand out; the queue and this index are reset
        /// together once the last one is returned.
        /// </summary>
        private int generated_closing_tags_index;
        /// <summary>
        /// Script mode carried between calls of parse_one_entity: 5 after an opening tag 49, 1
        /// after its content was returned, 0 otherwise.
        /// </summary>
        private int in_script;
        private static bool _ignore_NO_NCX_SUPPORT_SpanAttribute = true;
        private bool onlyInlineTables;

        /// <summary>
        /// When set, a table component tag refused by the DTD makes get_next_entity return 8
        /// instead of silently dropping it.
        /// </summary>
        private bool raiseUnautorizedTableTag;
        /// <summary>
        /// The tag_* fields describe the tag currently being parsed; the tr_* fields keep what was
        /// last returned, so get_tag still answers after tag_name is reset to 0.
        /// </summary>
        private bool tag_is_closing;
        private short tag_name;
        private bool tag_stack_neutral;
        /// <summary>
        /// Entity last returned to the caller; get_tag checks it equals 2, the tag entity.
        /// </summary>
        private int tr_entity;
        private bool tr_is_closing;
        private bool tr_stack_neutral;
        private short tr_tag_name;
        internal bool was_in_script;
        private const bool nestedTablesEnabled = false;
        private AttributeStack attributeStack;
        /// <summary>
        /// Single-element arrays let handle_combining_chars update the text-concatenation flag and
        /// run length in place.
        /// </summary>
        internal int[] concatenate_count;
        internal bool[] concatenate_text_to_return;
        /// <summary>
        /// Closing tags generated by interpretTagStack for open tags that a new tag implicitly
        /// ends, handed out one per call by get_next_entity.
        /// </summary>
        private TagStack generated_closing_tags;
        private StyleStack styleStack;
        private readonly StrDescriptor text_to_return;
        private TagStack tagStack;
        /// <summary>
        /// Tag and style stacks are updated only at positions greater than this value; -1 means
        /// always. The second init overload sets it so a restored stack is not changed again while
        /// re-reading text before that position.
        /// </summary>
        private int neutralizeStackPosition;
        public bool tableEnabled;
        /// <summary>
        /// Positions of opening table tags (tag 44) whose tables are to be flattened: their table
        /// tags are dropped while their content still comes through.
        /// </summary>
        private List<int> tableToFlattenIDs;


        //     
        //  * Construcs a parser for the given ebook's text
        //     
        //  * @param the currently loaded ebook to operate on
        //      
        public HTMLEBookParser(EBook currentEBook)
        {
            // All collections are built before the lexer so that init can clear them. Nothing is
            // usable until init sets a position and a default style.
            this.attributeStack = new AttributeStack();
            this.concatenate_count = new int[1];
            this.concatenate_text_to_return = new bool[1];
            this.generated_closing_tags = new TagStack();
            this.styleStack = new StyleStack();
            this.text_to_return = new StrDescriptor();
            this.tagStack = new TagStack();


            this.tableToFlattenIDs = new List<int>();
            this.tableEnabled = true;
            // An old-version book accepts inline tables only.
            onlyInlineTables = currentEBook.fileHeader.version < 2;

            this.tableToFlattenIDs.Clear();
            this.tableEnabled = true;
            // The lexer reads the book's text and is primed with the CMLL lexing tables; every
            // position this parser reports comes from it.
            this.lexer = new EBookLexer(currentEBook);
            this.lexer.init_lexer(LexingTables._CMLLLexerinit);
            // -1 keeps every position above the limit, so stacks are updated from the start.
            this.neutralizeStackPosition = -1;
        }

        //     
        //  * Adds a tableID in array containing all tables id which must be flattensed  
        //     
        //  * @param the ID of the table which should be flattened.
        //      
        public override void addTableToFlattenID(int ID)
        {
            // IDs are kept unique; a duplicate is only logged, so adding the same table twice has
            // no further effect.
            if (!tableToFlattenIDs.Contains(ID))
            {
                tableToFlattenIDs.Add(ID);
            }
            else
            {
                Log.log(Log.WARNING, "A table to flatten ID was added while it is already present in the table to flatten array - Should never occur!");
            }
        }

        /// <summary>
        /// Lexes the value of the attribute on top of attributeStack. On success that attribute is
        /// marked complete; on failure it is popped, so the stack only keeps attributes that got a
        /// value. The flags are passed straight to unify_lex_to. An error is logged if the stack is
        /// empty or its top is already complete.
        /// </summary>
        public bool completeAttributeValue(bool entities, bool check_quotes)
        {
            Log.log(Log.ERROR, (this.attributeStack.Count < 1) || (this.attributeStack.topComplete == true), "PB with completeAttributeValue in HTMLEBookParser");
            bool result = this.lexer.unify_lex_to(this.attributeStack.peekAttributeValue(), entities, check_quotes);
            if (result == true)
            {
                this.attributeStack.topComplete = true;
                return result;
            }
            else if (this.attributeStack.Count > 0)
            {
                this.attributeStack.pop();
            }
            return result;
        }


        //     
        //  * Empties the text_entities StrDescriptor  
        //     
        //  * @see EBookText.StrDescriptor   
        //      
        private void empty_text_entities()
        {
            // The text buffer is reused, not replaced, since get_text hands out this same object.
            this.text_to_return.reuse();
        }

        private void emptyTagAttributes()
        {
            this.attributeStack.Clear();
        }

        public override int get_cur_entity()
        {
            return this.tr_entity;
        }

        /// <summary>
        /// Returns the next entity code and records it in tr_entity. Queued synthetic closing tags
        /// always come first. A tag whose queued closings were just drained is then emitted from
        /// the still-set tag_name without lexing. Otherwise a fresh entity is parsed, filtered by
        /// the table and span rules and checked by interpretTagStack. A return of 4 means nothing
        /// to report this time; the caller should ask again.
        /// </summary>
        public override int get_next_entity()
        {
            // Drain one generated closing tag per call. With two queued, the first call returns
            // closing tag [0], the second returns [1] and clears the queue.
            if (this.generated_closing_tags_index != this.generated_closing_tags.Count)
            {
                this.tr_is_closing = true;
                int closingIndex = this.generated_closing_tags_index;
                this.generated_closing_tags_index = closingIndex + 1;
                this.tr_tag_name = this.generated_closing_tags.tagElementAt(closingIndex);
                this.tr_stack_neutral = false;
                if (this.generated_closing_tags_index == this.generated_closing_tags.Count)
                {
                    this.generated_closing_tags.Clear();
                    this.generated_closing_tags_index = 0;
                }

                // The synthetic closing pops both stacks just like a real closing tag would,
                // unless the position is still inside the neutralized range.
                if (getPosition() > neutralizeStackPosition)
                {
                    if (this.tagStack.Count > 0)
                    {
                        this.tagStack.pop();
                    }
                    if (this.styleStack.Count > 0)
                    {
                        this.styleStack.pop();
                    }
                }

                this.tr_entity = 2;
                return 2;
            }
            int entity;
            // A nonzero tag_name here means the last call deferred a tag behind generated
            // closings, and that tag is now emitted without lexing.
            if (this.tag_name == 0)
            {
                // The position before the tag is passed to interpretTagStack.
                int pos = this.lexer.get_position();
                entity = parse_one_entity();
                
                if (entity != 4)
                {
                    Log.log(Log.ERROR, this.lexer == null, "must not be");
                }
                // Table-disabled mode, used while a flattened table is read: every tag inside a
                // table component is dropped, and only a closing tag 44 switches back to normal
                // mode.
                if (this.tableEnabled == false)
                {
                    if ((entity == 2) && (EBookDTD.isTagInsideTableComponent(tag_name) == true))
                    {
                        if ((tag_name == 44) && (tag_is_closing == true))
                        {
                            Log.logFeature("TABLE_FEATURE", "[parser#get_next_entity] Parser was in table disabled mode and a closing table tag was encountered (pos:" + getPosition() + ")- entering in table enabled mode...");
                            this.tableEnabled = true;
                        }
                        rejectTag();
                        return 4;
                    }
                }
                else
                {
                    /* Table enabled mode */
                    if ((entity == 2) && (tag_name == 44))
                    {
                        // An opening or closing table tag at or before the neutralize limit lowers
                        // the limit to just below itself, so stack updates resume from this table
                        // on.
                        int currentPos = getPosition();
                        if (currentPos <= neutralizeStackPosition)
                        {
                            neutralizeStackPosition = currentPos - 1;
                        }

                        if (tag_is_closing == false)
                        {
                            // An opening table whose position is in the flatten list is dropped
                            // itself and switches to table-disabled mode, so its inner table tags
                            // are dropped too.
                            for (int i = 0; i < tableToFlattenIDs.Count; i++)
                            {
                                if (currentPos == tableToFlattenIDs[i])
                                {
                                    Log.logFeature("TABLE_FEATURE", "[parser#get_next_entity] A table which should be flattened was encountered (ID:" + currentPos + ")- entering table disabled mode...");
                                    this.tableEnabled = false;
                                    rejectTag();
                                    return 4;
                                }
                            }
                        }
                    }
                }
                
                // A span whose attribute 111 is "no-ncx-support" is skipped together with
                // everything up to its matching closing span. sDepth counts nested spans so that
                // an inner closing span does not end the skip early. The end of the text ends
                // the skip too, and is then returned.
                if (_ignore_NO_NCX_SUPPORT_SpanAttribute && (entity == 2) && (tag_name == 37))
                {
                    String s = attributeStack.attributeStringValue(111);
                    int sDepth = 1;
                    if (s != null && s.Equals("no-ncx-support"))
                    {
                        // The loop stops on the matching closing span, which then passes through
                        // the checks below as the current entity.
                        while (sDepth > 0 && entity != 0)
                        {
                            entity = parse_one_entity();
                            if ((tag_is_closing == false) && (entity == 2) && (tag_name == 37))
                            {
                                sDepth++;
                            }
                            if ((tag_is_closing == true) && (entity == 2) && (tag_name == 37))
                            {
                                sDepth--;
                            }
                        }
                    }
                }

                // Recursing skips the CDATA entity and returns whatever follows it instead.
                if ((_RetrieveCdatacontent == false) && (entity == 6))
                {
                    return get_next_entity();
                }
                // Non-tag entities go straight to the caller and update tr_entity.
                if ((entity == 0) || (entity == 1) || (entity == 3) || (entity == 5) || (entity == 7) || (entity == 6))
                {
                    this.tr_entity = entity;
                    return entity;
                }
                // A rejected or deferred entity returns 4 without touching tr_entity, so get_tag
                // still refers to the last real tag.
                if (entity == 4)
                {
                    return 4;
                }
                Log.log(Log.ERROR, entity != 2, "ERROR get_next_entity : HTMLEBOOKPARSER: ASSERT (entity == Tag):" + (entity == 2));
                // False means the tag was rejected or deferred behind generated closing tags. A
                // rejected table tag may have set tr_entity to 8, which is passed on.
                if (!interpretTagStack(pos))
                {
                    if (this.tr_entity == 8)
                    {
                        return 8;
                    }
                    return 4;
                }
            }
            else
            {
                entity = 2;
            }
            
            Log.log(Log.ERROR, this.tag_name == 0, "ERROR get_next_entity : HTMLEBOOKPARSER: ASSERT (tag_name != RET_None)" + (this.tag_name != 0));
            // Stack upkeep for an accepted tag: a closing tag pops one tag and one style, and an
            // opening tag that is not stack neutral pushes itself.
            if (this.tag_is_closing && (getPosition() > this.neutralizeStackPosition))
            {
                if (this.tagStack.Count > 0)
                {
                    this.tagStack.pop();
                }
                if (this.styleStack.Count > 0)
                {
                    this.styleStack.pop();
                }
            }
            else if (!this.tag_stack_neutral && (getPosition() > this.neutralizeStackPosition))
            {
                this.tagStack.push(this.tag_name);
                // Styles are tracked only when a default style was given. Each new style copies
                // the current top, or the default if the stack is empty, and derives from the tag
                // and its attributes.
                if (this.defaultStyle != null)
                {
                    StyleDescriptor s;
                    if (this.styleStack.Count > 0)
                    {
                        s = new StyleDescriptor(this.styleStack.peek());
                    }
                    else
                    {
                        s = new StyleDescriptor(this.defaultStyle);
                    }
                    s.derive(this.tag_name, this.attributeStack);
                    this.styleStack.push(s);
                }
            }
            // The returned tag is copied into the tr_* fields and tag_name is cleared, which marks
            // that nothing is pending at this position.
            this.tr_entity = entity;
            this.tr_tag_name = this.tag_name;
            this.tr_is_closing = this.tag_is_closing;
            this.tr_stack_neutral = this.tag_stack_neutral;
            this.tag_name = 0;
            return 2;
        }

        /// <summary>
        /// Results come back through the one-element arrays isClosing and stackNeutral; the return
        /// value is the tag number. A tag is never both closing and stack neutral, and that pair is
        /// logged as an error.
        /// </summary>
        public override short get_tag(bool[] isClosing, bool[] stackNeutral)
        {
            Log.log(Log.ERROR, this.tr_entity != 2, "ERROR in HTMLEBookParser in get_tag :ASSERT (tr_entity == Tag)" + (this.tr_entity == 2));
            isClosing[0] = this.tr_is_closing;
            stackNeutral[0] = this.tr_stack_neutral;
            Log.log(Log.ERROR, ((this.tr_stack_neutral) && (this.tr_is_closing)), "ERROR in HTMLEBookParser in get_tag :ASSERT (!(tr_stack_neutral && tr_is_closing))" + ((!((this.tr_stack_neutral) && (this.tr_is_closing)))) );
            return this.tr_tag_name;
        }

        public override StrDescriptor get_text()
        {
            return this.text_to_return;
        }

        public override AttributeStack getAttributeStack()
        {
            return this.attributeStack;
        }

        /// <summary>
        /// Falls back to the default style when no tag style has been pushed, which can be null if
        /// init got no default.
        /// </summary>
        public override StyleDescriptor getCurrentStyle()
        {
            if (this.styleStack.Count > 0)
            {
                return this.styleStack.peek();
            }
            return this.defaultStyle;
        }

        //     
        //  * @see EBookParser#getPosition()
        //     
        public override int getPosition()
        {
            int pos = this.lexer.get_position();
            return pos;
        }

	    /// <summary>
	    /// DTD group of the innermost open tag.
	    /// </summary>
	    public sbyte getStackTagGroup()
	    {
		    return getStackTagGroup(0);
	    }

	    public sbyte getStackTagGroup(int posFromTop)
	    {
		    return EBookDTD.htmlTagGroup(openedTagFromTop(posFromTop));
	    }

        /// <summary>
        /// Decides whether text just read must be held back so that the following text is joined to
        /// it. If the next character is '&amp;' or in a combining-mark range (U+0300–U+036F,
        /// U+20D0–U+20FF, U+FE20–U+FE2F), it sets the concatenate flag, counts the run and returns
        /// 4. At most five joins happen in a row, and entity 5 is never held. Otherwise the flag
        /// and count reset and ent is returned.
        /// </summary>
        private int handle_combining_chars(int ent, bool[] concat, int[] count)
        {
            /* HACK to handle combining chars. If next char is a combining char, repeat the entity.*/
            char c = this.lexer.read_current_char();
            if ((c == 38) || ((((c >= 768) && (c < 880)) || ((c >= 8400) && (c < 8448))) || ((c >= 65056) && (c < 65072))))
            {
                if ((count[0] < 5) && (ent != 5))
                {
                    concat[0] = true;
                    count[0]++;
                    return 4;
                }
            }
            concat[0] = false;
            count[0] = 0;
            return ent;
        }

        /// <summary>
        /// True while a tag deferred behind generated closing tags is still waiting to be returned.
        /// </summary>
        public override bool hasMoreEntityAtCurrentPosition()
        {
            return (this.tag_name != 0);
        }

        /// <summary>
        /// Static, so the span-skipping setting is shared by every parser instance.
        /// </summary>
        public static void ignoreNoNCXSupport(bool ignoreIt)
        {
            _ignore_NO_NCX_SUPPORT_SpanAttribute = ignoreIt;
        }

        /// <summary>
        /// Resets all parse state and places the lexer at pos. Starting anywhere but 0 pushes tags
        /// 1 and 2 with two default styles, so the middle of the text parses as if inside those two
        /// tags. With recover set, the lexer's recover_html result is returned; otherwise the
        /// result is true.
        /// </summary>
        public override bool init(int pos, bool recover, StyleDescriptor defaultStyle)
        {
            tagStack.Clear();
            generated_closing_tags.Clear();
            this.generated_closing_tags_index = 0;
            styleStack.Clear();
            this.defaultStyle = defaultStyle;
            this.tag_name = 0;
            this.tr_entity = 4;
            empty_text_entities();
            emptyTagAttributes();
            lexer.empty_lex_parts();
            lexer.set_position(pos);
            this.in_script = 0;

            was_in_script = false;
            initializeTableSupportParameters(pos);
            this.neutralizeStackPosition = -1;
            
            if (pos != 0)
            {
                this.tagStack.push(1);
                this.tagStack.push(2);
                this.styleStack.push(new StyleDescriptor(defaultStyle));
                this.styleStack.push(new StyleDescriptor(defaultStyle));

                if (recover == true)
                {
                    return this.lexer.recover_html();
                }
            }
            return true;
        }

        /// <summary>
        /// Resumes at pos with the caller's tag and style stacks replacing the current ones, which
        /// must have the same size. Stack changes are suppressed until the position passes
        /// neutralizeStackPosition, so text between a saved point and the limit does not push or
        /// pop again.
        /// </summary>
        public override void init(int pos, int neutralizeStackPosition, StyleDescriptor defaultStyle, TagStack newTagStack, StyleStack newStyleStack)
        {
            this.initializeTableSupportParameters(pos);
            this.generated_closing_tags.Clear();
            this.generated_closing_tags_index = 0;
            this.defaultStyle = defaultStyle;
            this.tag_name = 0;
            this.empty_text_entities();
            this.emptyTagAttributes();
            this.lexer.empty_lex_parts();
            this.neutralizeStackPosition = neutralizeStackPosition;
            this.lexer.set_position(pos);
            this.in_script = 0;
            Log.log(Log.ERROR, this.tagStack.Count != this.styleStack.Count, "ERROR " + this.tagStack.Count + " " + this.styleStack.Count);
            Log.log(Log.ERROR, newTagStack.Count != newStyleStack.Count, "ERROR");
            this.tagStack = newTagStack;
            this.styleStack = newStyleStack;
        }

        /// <summary>
        /// Tables start enabled unless parsing begins exactly at the position of a table to
        /// flatten.
        /// </summary>
        private void initializeTableSupportParameters(int parserInitializationPosition)
        {
            this.raiseUnautorizedTableTag = false;
            this.tableEnabled = true;
            for (int i = 0; i < tableToFlattenIDs.Count; i++)
            {
                if (parserInitializationPosition == tableToFlattenIDs[i])
                {
                    this.tableEnabled = false;
                }
            }
        }

        //     
        //  * Update the tagStack depending on the interpretation of the last encounterd tag.
        //  * Only used in the EBook parser mode
        //  * 
        //  * @returns true if the tag allows new text 
        //      
        private bool interpretTagStack(int pos_before_tag)
        {
            Log.log(Log.ERROR, !EBookDTD.isHTMLTag(this.tag_name), "ERROR in interpret_tag_stack");
            // A closing form of an empty tag, or any tag carrying attribute 120, is dropped
            // outright.
            if (this.tag_is_closing && EBookDTD.isHTMLTagEmpty(this.tag_name))
            {
                rejectTag();
                return false;
            }
            for (int i = 0; i < this.attributeStack.Count; i++)
            {
                if (this.attributeStack.attributeNameAt(i) == 120)
                {
                    rejectTag();
                    return false;
                }
            }
            int ts = this.tagStack.Count;
            sbyte tagGr = EBookDTD.htmlTagGroup(this.tag_name);
            // Empty tags never touch the stacks. They are accepted if the top group authorizes
            // them, or if no tag is open and their group is 2.
            if (EBookDTD.isHTMLTagEmpty(this.tag_name))
            {
                this.tag_stack_neutral = true;
                if (((ts != 0) && EBookDTD.htmlOpeningAutorized(getStackTagGroup(), tagGr)) || ((ts == 0) && (tagGr == 2)))
                {
                    return true;
                }
                rejectTag();
                return false;
            }
            bool autoc;
            // A closing tag or an autoclosing opening tag can end other open tags.
            if (this.tag_is_closing || EBookDTD.isHTMLAutoclosingTag(this.tag_name))
            {
                autoc = true;
            }
            else
            {
                autoc = false;
            }
            // With no open tags, only opening tags of groups 3 and 8 can start a stack.
            if (ts == 0)
            {
                if (this.tag_is_closing)
                {
                    rejectTag();
                    return false;
                }
                sbyte group = tagGr;
                if (((group == 3) || (group == 8)))
                {
                    return true;
                }
                rejectTag();
                return false;
            }
            else
            {
                bool doit;
                int i = 0;
                // Opening tags of a group that counts as itself match any open tag of the same
                // group; other tags match only the same tag number.
                bool itself = ((EBookDTD.isHTMLGroupAsItself(tagGr) && (this.tag_is_closing == false)) ? true : false);
                // Walks down from the top while the new tag closes each group it passes. It stops
                // on a match or on the first group it does not close. For example, with open tags
                // [b, i, p] from the top and a closing p, i reaches 2 if both b and i are closed.
                do
                {
                    short topTag = openedTagFromTop(i);
                    sbyte topTagGr = EBookDTD.htmlTagGroup(topTag);
                    if (itself)
                    {
                        doit = (topTagGr == tagGr) ? true : false;
                    }
                    else
                    {
                        doit = (topTag == this.tag_name) ? true : false;
                    }
                    bool closes = EBookDTD.htmlGroupCloses(autoc, tagGr, topTagGr);
                    if (doit || !closes)
                    {
                        break;
                    }
                    i++;
                }
                while (i < ts);
                if (doit)
                {
                    // For a closing tag, the i tags above the match are queued for closing and the
                    // real closing tag follows later. For an autoclosing opening tag, i++ also
                    // closes the matched tag itself. In the example above, b and i are queued and
                    // the closing p comes third.
                    if (EBookDTD.isHTMLAutoclosingTag(this.tag_name) || this.tag_is_closing)
                    {
                        if (!this.tag_is_closing)
                        {
                            i++;
                        }
                        for (int j = 0; j < i; j++)
                        {
                            short t = openedTagFromTop(j);
                            this.generated_closing_tags.push(t);
                        }
                        return false;
                    }
                }
                // A closing tag with no matching open tag is dropped.
                if (this.tag_is_closing)
                {
                    rejectTag();
                    return false;
                }
                if (!EBookDTD.htmlOpeningAutorized(getStackTagGroup(), tagGr))
                {
                    // A table component the DTD refuses is reported as entity 8 only when that was
                    // requested and tables are enabled.
                    if (EBookDTD.isTagInsideTableComponent(this.tag_name) && this.raiseUnautorizedTableTag && this.tableEnabled)
                    {
                        this.tr_entity = 8;
                    }
                    rejectTag();
                    return false;
                }
                
                if (this.tag_name == 44)
                {
                    // A table inside any open table is dropped.
                    for (int idx = 0; idx < this.tagStack.Count; idx++)
                    {
                        if (this.tagStack.tagElementAt(idx) == 44)
                        {
                            rejectTag();
                            Log.log(Log.DEBUG, "reject tag table - nested");
                            return false;
                        }
                    }
                    
                    // When the book's header version is below 2, a table must carry attribute 60
                    // to be accepted.
                    if (this.onlyInlineTables == true)
                    {
                        bool hasInlineAttribute = false;
                        for (int idx = 0; idx < this.attributeStack.Count; idx++)
                        {
                            if (this.attributeStack.attributeNameAt(idx) == 60)
                            {
                                hasInlineAttribute = true;
                                break;
                            }
                        }
                        if (!hasInlineAttribute)
                        {
                            rejectTag();
                            Log.log(Log.DEBUG, "reject tag table - inline");
                            return false;
                        }
                    }
                }
                else if (EBookDTD.isTagTableComponent(this.tag_name))
                {
                    // Table components are always pushed, even if the lexer marked them
                    // self-closing.
                    this.tag_stack_neutral = false;
                }
                return true;
            }
        }

        /// <summary>
        /// Tells whether the book is HTML and caches the answer in the file header's text type.
        /// Type 0 is probed once: the type is set to 1, then parsed from position 0 with no style
        /// up to the first tag or the end. If that first tag is 1, the type becomes 2. Later calls
        /// just read the stored type.
        /// </summary>
        public static bool isHtml(EBook ebook)
        {
            if (ebook.fileHeader.getTextType() == 0)
            {
                ebook.fileHeader.setTextType(1);
                EBookParser parser = new HTMLEBookParser(ebook);
                parser.init(0, false, null);
                bool end = false;
                do
                {
                    int entity = parser.get_next_entity();
                    switch (entity)
                    {
                        // The end of the text, entity 1 or entity 5 ends the probe with the type
                        // left at 1.
                        case 0:
                            {
                                end = true;
                                break;
                            }
                        case 1:
                        case 5:
                            {
                                end = true;
                                break;
                            }
                        // Only the first returned tag decides; any tag other than 1 leaves the
                        // type at 1.
                        case 2:
                            {
                                bool[] isClosing = new bool[1];
                                bool[] stackNeutral = new bool[1];
                                short tag = parser.get_tag(isClosing, stackNeutral);
                                end = true;
                                if (tag == 1)
                                {
                                    ebook.fileHeader.setTextType(2);
                                }
                                break;
                            }
                    }
                }
                while (!end);
            }
            return ebook.fileHeader.getTextType() == 2;
        }

        public override void loadParserState(sbyte[] data)
        {
        }

	    /// <summary>
	    /// Innermost open tag on the stack.
	    /// </summary>
	    public short openedTagFromTop()
	    {
		    return this.tagStack.peekTag();
	    }

	    /// <summary>
	    /// Open tag at depth posFromTop, with 0 as the innermost.
	    /// </summary>
	    public short openedTagFromTop(int posFromTop)
	    {
		    return this.tagStack.peekTagAt(posFromTop);
	    }

        //     
        //  * parse_one_entity : gets one entity from the lexer depending on the state
        //     
        //  * @return the read entity : RET_Text or RET_Tag
        //      
        private int parse_one_entity()
        {
            int[] id = new int[1];
            int[] number = new int[1];

            int state = this.in_script;
            // After script content was returned, the next read begins in lexer state 2 as a
            // closing tag.
            if (this.in_script == 1)
            {
                /*case of the last CDATA "</script>"*/
                this.tag_is_closing = true;
                this.lexer.set_global_lex_state(2);
            }
            else if (this.in_script == 5)
            {
                /*case of the first CDATA : "<script attr='value'>"*/
                this.lexer.set_global_lex_state(1);
            }
            else
            {
                this.lexer.set_global_lex_state(this.lexer.start_state());
            }
            bool was_script = false;
            int lex;
            do
            {
                // The second argument of get_one_lex is 30 only when reading from the start state
                // with nothing pending; otherwise it is Int32.MaxValue.
                int state2 = (this.lexer.get_global_lex_state() == this.lexer.start_state()) && (state == 0) ? 30 : Int32.MaxValue;
                lex = this.lexer.get_one_lex(id, state2);
                short attrName;
                switch (lex)
                {
                    case 0:
                        {
                            if (this.lexer.interpret_lex(id[0], number))
                            {
                                // Any lexeme other than text (6) or an entity reference (16) ends
                                // a run of joined text.
                                if ((number[0] != 16) && (number[0] != 6))
                                {
                                    this.concatenate_text_to_return[0] = false;
                                    this.concatenate_count[0] = 0;
                                }
                                switch (number[0])
                                {
                                    case 13:
                                        {
                                            break;
                                        }
                                    case 14:
                                        {
                                            break;
                                        }
                                    case 15:
                                        {
                                            break;
                                        }
                                    case 17:
                                        {
                                            break;
                                        }
                                    case 1:
                                    case 9:
                                        {
                                            // End of a tag; lexeme 9 marks it self-closing, so it
                                            // is stack neutral. A skipped construct resets and
                                            // reading goes on. A real tag is returned, and an
                                            // opening tag 49 puts the next call into script mode.
                                            Log.log(Log.ERROR, state == 0, "ERROR, parse_one_entity : HTMLEBookParser : (state != WaitNothing)" + (!(state == 0)));
                                            this.tag_stack_neutral = number[0] == 9 ? true : false;
                                            if (!was_script)
                                            {
                                                if (this.tag_name == 49)
                                                {
                                                    this.in_script = this.tag_is_closing ? 0 : 5;
                                                }
                                                return 2;
                                            }
                                            this.tag_name = 0;
                                            state = 0;
                                            break;
                                        }
                                    // Starts a construct that is skipped up to its end lexeme.
                                    case 2:
                                    case 3:
                                        {
                                            Log.log(Log.ERROR, state != 0, "parse_one_entity : HTMLEBookParser (state != WaitNothing)");
                                            state = 1;
                                            this.lexer.set_global_lex_state(4);
                                            was_script = true;
                                            break;
                                        }
                                    // Start of a closing tag (4) or opening tag (5); the tag name
                                    // is expected next.
                                    case 4:
                                        {
                                            Log.log(Log.ERROR, state != 0, "ERROR, parse_one_entity : HTMLEBookParser :(state == WaitNothing)" + (state == 0));
                                            this.tag_is_closing = true;
                                            state = 1;
                                            was_script = false;
                                            break;
                                        }
                                    case 5:
                                        {
                                            Log.log(Log.ERROR, state != 0, "ERROR, parse_one_entity : HTMLEBookParser :(state == WaitNothing)" + (state == 0));
                                            this.tag_is_closing = false;
                                            state = 1;
                                            was_script = false;
                                            break;
                                        }
                                    case 6:
                                        {
                                            Log.log(Log.ERROR, state != 0, "ERROR, parse_one_entity : HTMLEBookParser (state == WaitNothing)" + (state == 0));
                                            // Text is appended to the previous text while the
                                            // concatenate flag is set.
                                            int entity = this.lexer.unify_lex_interpret_text(this.text_to_return, this.concatenate_text_to_return[0]);
                                            return handle_combining_chars(entity, this.concatenate_text_to_return, this.concatenate_count);
                                        }
                                    case 7:
                                    case 10:
                                        {
                                            Log.log(Log.ERROR, state == 0, "ERROR, parse_one_entity : HTMLEBookParser (state != WaitNothing)" + (!(state == 0)));
                                            // A value lexeme completes the pending attribute value
                                            // and goes back to waiting for a name. Anywhere else
                                            // it puts the lexer in state 4, and during a tag name
                                            // it also starts skipping the tag.
                                            switch (state)
                                            {
                                                case 1:
                                                    {
                                                        was_script = true;
                                                        this.lexer.set_global_lex_state(4);
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        completeAttributeValue(true, true);
                                                        state = 2;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        this.lexer.set_global_lex_state(4);
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case 8:
                                        {
                                            // An '=' is only expected after an attribute name;
                                            // anywhere else the tag is skipped.
                                            switch (state)
                                            {
                                                case 3:
                                                    {
                                                        state = 4;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        this.lexer.set_global_lex_state(4);
                                                        was_script = true;
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case 11:
                                        {
                                            Log.log(Log.ERROR, state == 0, "ERROR, parse_one_entity : HTMLEBookParser :(state != WaitNothing)" + (!(state == 0)));
                                            // A new name after an attribute that had no '=' closes
                                            // that attribute without a value and is then read as
                                            // the next attribute name.
                                            if (state == 3)
                                            {
                                                this.attributeStack.topComplete = true;
                                                state = 2;
                                            }
                                            switch (state)
                                            {
                                                case 1:
                                                    {
                                                        // Once script content has been read, only tag 49
                                                        // ends script mode. Any other tag name sends the
                                                        // lexer back to reading script content.
                                                        this.tag_name = this.lexer.identify_html_lex();
                                                        if (this.was_in_script == false || this.tag_name == 49)
                                                        {
                                                            this.was_in_script = false;
                                                            // Unknown tags become 0 and are skipped. Closing
                                                            // tags skip their attributes but are still returned
                                                            // at the tag end. Attributes are cleared only for a
                                                            // tag that will be kept.
                                                            if (!EBookDTD.isHTMLTag(this.tag_name))
                                                            {
                                                                this.tag_name = 0;
                                                            }
                                                            if (this.tag_is_closing || (this.tag_name == 0))
                                                            {
                                                                this.lexer.set_global_lex_state(4);
                                                                was_script = (this.tag_name == 0);
                                                            }
                                                            else
                                                            {
                                                                state = 2;
                                                            }
                                                            if (was_script == false)
                                                            {
                                                                emptyTagAttributes();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            in_script = 5;
                                                            this.lexer.set_global_lex_state(1);
                                                        }
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        // Known attributes are pushed and wait for '='. An
                                                        // unknown name switches the lexer to state 3.
                                                        attrName = this.lexer.identify_html_lex();
                                                        if (attrName != 0)
                                                        {
                                                            this.attributeStack.pushNewAttribute(attrName);
                                                            state = 3;
                                                        }
                                                        else
                                                        {
                                                            this.lexer.set_global_lex_state(3);
                                                        }
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        state = 2;
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    case 12:
                                        {
                                            Log.log(Log.ERROR, in_script != 5, ", parse_one_entity : HTMLEBookParser:(in_script != WaitScript)");

                                            //LEX__SCRIPT_CLOSE
                                            this.lexer.unify_lex_to(this.text_to_return, false, false);
                                            // The collected script text is cut with mid_of to
                                            // length minus 2 before it is returned as entity 7.
                                            // in_script becomes 1, so the closing tag is read on
                                            // the next call.
                                            text_to_return.mid_of(text_to_return, 0, text_to_return.length() - 2);
                                            this.tag_is_closing = true;
                                            state = 1;
                                            in_script = 1;
                                            was_in_script = true;
                                            return 7;
                                        }
                                    case 16:
                                        {
                                            Log.log(Log.DEBUG, "ID_TEXT_ENTITY");
                                            Log.log(Log.ERROR, state != 0, "HTMLEBookParser : ASSERT (state == WaitNothing);" + (state == 0));
                                            {
                                                int entity2 = this.lexer.unify_lex_interpret_entity(this.text_to_return, this.concatenate_text_to_return[0]);
                                                return handle_combining_chars(entity2, this.concatenate_text_to_return, this.concatenate_count);
                                            }
                                        }
                                    // A comment's closing lexeme is returned as entity 3.
                                    case 18:
                                        {
                                            //LEX__COMMENT_CLOSE
                                            return 3;
                                        }
                                    // CDATA start: the content is gathered until its closing
                                    // lexeme.
                                    case 83:
                                        {
                                            //LEX__CDATA
                                            Log.log(Log.ERROR, state != 0, "HTMLEBookParser : ASSERT (state == WaitNothing)");
                                            this.tag_is_closing = false;
                                            state = 6;
                                            was_script = false;
                                            break;
                                        }
                                    case 84:
                                        {
                                            //LEX__CDATA_CLOSE
                                            Log.log(Log.ERROR, state != 6, "HTMLEBookParser : ASSERT (state == WaitCDataValue)");
                                            this.tag_is_closing = true;
                                            this.lexer.unify_lex_to(this.text_to_return, false, false);

                                            // As with script text, the CDATA text is cut with
                                            // mid_of, here to length minus 3, before it is
                                            // returned as entity 6.
                                            text_to_return.mid_of(text_to_return, 0, text_to_return.length() - 3); 

                                            state = 0;
                                            return 6;
                                        }
                                    default:
                                        {
                                            break;
                                        }
                                }
                            }
                            break;
                        }
                    // Lexeme 1 abandons the current construct: it skips to the next tag end,
                    // leaves script mode and stops joining text.
                    case 1:
                        {
                            Log.log(Log.ERROR, state == 0, "ERROR ASSERT (state != WaitNothing);" + (!(state == 0)));
                            this.lexer.set_global_lex_state(4);
                            was_script = true;
                            this.in_script = 0;
                            this.concatenate_text_to_return[0] = false;
                            this.concatenate_count[0] = 0;
                            break;
                        }
                    // Lexemes 2 and 3 end parsing and report the end of the text.
                    case 2:
                    case 3:
                        {
                            return 0;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            while (lex != 2);
            return 0;
        }

        /// <summary>
        /// Drops the pending tag and its attributes. With tag_name at 0, get_next_entity parses
        /// afresh on the next call.
        /// </summary>
        public void rejectTag()
        {
            this.tag_name = 0;
            emptyTagAttributes();
        }

        public void retrieveCdatacontent(bool retrieveCdatacontent)
        {
            this._RetrieveCdatacontent = retrieveCdatacontent;
        }

        /// <summary>
        /// Serializes a resume point as four ints (size, position, tag count, next entities, which
        /// are always 0), then one byte per open tag, padded with zeros to a multiple of four. With
        /// a TagAndAttributeStack given, the tags come from completing its stacks and the caller's
        /// position is used. Otherwise no tags are written and the lexer position is used. For 5
        /// tags: 3 padding bytes, size 20, 24 bytes in all.
        /// </summary>
        public override sbyte[] saveParserState(TagAndAttributeStack currentTagAndAttributeStack, int position)
        {
            TagStack tgStack = new TagStack();
            int pos = this.getPosition();
            int unhonoredNextEntities = 0;  // Not supported

            if (currentTagAndAttributeStack != null)
            {
                StyleStack styleStack = new StyleStack();
                ActiveArea[] aa = new ActiveArea[1];
                currentTagAndAttributeStack.completeStacks(tgStack, styleStack, this.defaultStyle, aa);
                pos = position;
            }
            int numTags = tgStack.Count;

            // 4 minus the remainder is 4 when the count is already a multiple of four; that case
            // is turned into no padding.
            int numPadding = 4 - ((numTags + unhonoredNextEntities) % 4);
            if (numPadding >= 4)
            {
                numPadding = 0;
            }
            // size counts the bytes after the size int itself, so the array is size + 4 long.
            int size = 12 + numTags + unhonoredNextEntities + numPadding;

            MemoryStream boas = null;
            DataOutputStream os = null;

            try
            {
                boas = new MemoryStream(size + 4);
                os = new DataOutputStream(boas);

                os.writeInt(size);
                os.writeInt(pos);
                os.writeInt(numTags);
                os.writeInt(unhonoredNextEntities);

                for (int i = 0; i < numTags; i++)
                {
                    os.writeByte((sbyte)tgStack.tagElementAt(i));
                }

                for (int i = 0; i < numPadding; i++)
                {
                    os.writeByte(0);
                }
                sbyte[] s = (sbyte[])(Array)boas.ToArray();

                Log.log(Log.ERROR, s.Length != (size + 4), "wrong size");
                return s;
            }
            finally
            {
                // Closing the writer is expected to close the stream too; the stream is closed
                // directly only when the writer was never created.
                if (os != null)
                {
                    os.Close();
                }
                else if (boas != null)
                {
                    boas.Close();
                }
            }
        }

        public override void setReturnUnautorizedTableTag(bool force)
        {
            this.raiseUnautorizedTableTag = force;
        }

        /// <summary>
        /// Switches table-disabled mode directly. It is overridden again by the table tags that
        /// get_next_entity handles and by the next init.
        /// </summary>
        public override void setTableEnabled(bool enabled)
        {
            tableEnabled = enabled;
        }
    }
}
