#region

using com.selvano.common.parser.styles;
using com.selvano.common.util;

#endregion

namespace com.selvano.common.parser
{
    /// <summary>
    /// Abstract base for markup parsers; the shared lexer field is what setPosition moves, so
    /// subclasses must assign it before that is called.
    /// </summary>
    public abstract class EBookParser
    {
        /// <summary>
        /// Entity kind codes, distinct values from 0 to 8; callers compare the result of
        /// get_cur_entity and get_next_entity against these, so changing a value changes every
        /// comparison.
        /// </summary>
        public const int AskAgain = 4;
        public const int Blank = 3;
        public const int BreakText = 5;
        public const int CDataContent = 6;
        public const int Javascript = 7;
        public const int None = 0;
        public const int TableNotAuthorizedTag = 8;
        public const int Tag = 2;
        public const int Text = 1;
        /// <summary>
        /// The same codes under the names the reader's views use.
        /// </summary>
        public const int TOKEN_OK = None;
        public const int TOKEN_TEXT = Text;
        public const int TOKEN_TAG = Tag;
        public const int TOKEN_PGBREAK = Blank;
        public const int TOKEN_UNKNOWN = AskAgain;
        protected internal EBookLexer lexer;

        public abstract void addTableToFlattenID(int ID);

        public abstract int get_cur_entity();

        public abstract int get_next_entity();

        /// <summary>
        ///     Get the next tag in the document.
        /// </summary>
        /// <param name="isClosing">
        ///     Will return if tag is an opening tag or a closing tag.
        /// </param>
        /// <param name="stackNeutral">
        ///     Will return if tag is stack-neutral, i.e. closing & opening tags that are paired into one.
        /// </param>
        public abstract short get_tag(bool[] isClosing, bool[] stackNeutral);

        /// <summary>
        ///     Gets the next text entity in the document.
        /// </summary>
        public abstract StrDescriptor get_text();

        public abstract AttributeStack getAttributeStack();

        public abstract StyleDescriptor getCurrentStyle();

        /// <summary>
        /// Moves only the lexer, leaving any tag or style stacks held by the subclass unchanged;
        /// use init to rebuild that state for a new offset.
        /// </summary>
        public void setPosition(int position)
        {
            // Throws if lexer has not been assigned yet.
            lexer.set_position(position);
        }

        public abstract int getPosition();

        public abstract bool hasMoreEntityAtCurrentPosition();

        /// <summary>Initializes the parser to begin at a specified offset in the document.</summary>
        /// <returns>True if a tag was successfully found at the specified offset.</returns>
        public abstract bool init(int pos, bool recover, StyleDescriptor defaultStyle);

        /// <summary>
        ///     Initializes the parser to begin at a specified offset in the document with the specified tag and style stacks.
        /// </summary>
        /// <param name="pos">Position in the currently loaded document at which to begin parsing.</param>
        /// <param name="neutralizeStackPosition">The position in the tag stack that should be neutralized.</param>
        /// <param name="defaultStyle">The current style (ie. the top of the style stack).</param>
        /// <param name="newTagStack">The tag stack for the position.</param>
        /// <param name="newStyleStack">The style stack for the position.</param>
        public abstract void init(int pos, int neutralizeStackPosition, StyleDescriptor defaultStyle,
            TagStack newTagStack, StyleStack newStyleStack);

        /// <summary>
        /// Takes the byte form produced by saveParserState, so both overrides must agree on the
        /// layout.
        /// </summary>
        public abstract void loadParserState(sbyte[] data);

        /// <summary>
        /// The position is stored alongside the stack so a later load can resume at the same
        /// offset.
        /// </summary>
        public abstract sbyte[] saveParserState(TagAndAttributeStack s, int position);

        public abstract void setReturnUnautorizedTableTag(bool enabled);

        public abstract void setTableEnabled(bool enabled);
    }
}
