/*
 * Holds the text and paragraph style in effect while parsing an e-book: current TextProperties,
 * paragraph alignment, title, blockquote indent, and bullet type and style. derive applies one
 * HTML tag by looking up the tag's row in the EBookCSS tables. It replaces TextProperties with new
 * instances built from the current ones, then reads alignment, margin, size and list attributes
 * from the AttributeStack. The copy constructors carry every field across, so derive can run on a
 * copy and only reassign that copy's fields.
 */
using com.amazon.system.drawing;
using com.selvano.common.log;

namespace com.selvano.common.parser.styles
{

    public class StyleDescriptor
    {
        /// <summary>
        /// Paragraph style values stored in _ParagraphStyle. ALIGNNOTSET means no alignment has
        /// been chosen, and POETRY shares the same field.
        /// </summary>
        public const short JUSTIFY = 4;
        public const short LEFT = 1;
        public const short RIGHT = 2;
        public const short CENTER = 3;
        public const short ALIGNNOTSET = 0;
        /// <summary>
        /// Bullet style codes: symbol bullets are 0 to 7, while numbered styles start at 100.
        /// </summary>
        public const short BS_Star = 0;
        public const short BS_Circle = 1;
        public const short BS_Spade = 2;
        public const short BS_Heart = 3;
        public const short BS_Diamond = 4;
        public const short BS_Club = 5;
        public const short BS_Square = 6;
        public const short BS_Disc = 7;
        public const short BS_Decimal = 100;
        public const short BS_UpperRoman = 102;
        public const short BS_LowerRoman = 101;
        public const short BS_LowerAlpha = 103;
        public const short BS_UpperAlpha = 104;
        public const short POETRY = 5;
        /// <summary>
        /// Bullet kinds, read from column 40 of the tag's table row.
        /// </summary>
        public const short BT_None = 0;
        public const short BT_Unordered = 1;
        public const short BT_Ordered = 2;
        /// <summary>
        /// Flag bits carried in integer attribute values; derive tests NEG_MASK and
        /// DEFAULTATTR_MASK on the size attribute.
        /// </summary>
        public const int NEG_MASK = unchecked((int)2147483648);
        public const int DIMUNIT_MASK = 805306368;
        public const int DEFAULTATTR_MASK = 1073741824;
        public const int PERCENT_VALUE = 536870912;
        public const int FONTHEIGHT_VALUE = 268435456;
        public static int linkColor { get; set; }
        public static bool linkUnderlined { get; set; }

        private const int LOG_LEVEL_DEBUG = 8;

        /// <summary>
        /// Action codes stored in a tag's table row. Column 0 picks the size action, columns 3 to 6
        /// the bold, italic, underline and strike-out actions, column 30 the baseline shift, and
        /// column 31 the font face.
        /// </summary>
        private const int NO_ACTION = 0;
        private const int MONOSPACE_ACTION = 2;
        private const int ACTIVATE_ACTION = 3;
        private const int DERIVE_ACTION = 4;
        private const int UNDERIVE_ACTION = 4;
        private const int HEIGHT_ACTION = 5;
        private const int SUPERSCRIPT_ACTION = 6;
        private const int SUBSCRIPT_ACTION = 7;

        /// <summary>
        /// Codes from column 22, which decides how alignment attributes are applied and whether
        /// derive continues to the list step.
        /// </summary>
        private const int NO_ALIGN_ACTION = 0;
        private const int ALIGN_ACTION = 1;
        private const int ALIGN_DEFAULT_LEFT_ACTION = 3;

        /// <summary>
        /// Attribute ids passed to AttributeStack.attributeIntValue; derive compares the align and
        /// size results against -1 as the absent value.
        /// </summary>
        private const int ATTR_ALIGN = 51;
        private const int ATTR_MARGIN_LEFT = 52;
        private const int ATTR_LIST_TYPE = 66;
        private const int ATTR_SIZE = 109;

        /// <summary>
        /// Alignment attribute values, mapped to the paragraph style constants above.
        /// </summary>
        private const int ALIGN_LEFT_VALUE = 17;
        private const int ALIGN_CENTER_VALUE = 18;
        private const int ALIGN_RIGHT_VALUE = 19;
        private const int ALIGN_JUSTIFY_VALUE = 20;
        private const int POETRY_VALUE = 22;
        private const int LIST_TYPE_CIRCLE = 46;

        /// <summary>
        /// Font of the starting properties. derive resets size and bold back to it and sizes the
        /// list indent from its height.
        /// </summary>
        private readonly Font _DefaultFont;
        private readonly FontFactory _FontFactory;
        private short _ParagraphStyle;
        /// <summary>
        /// Replaced rather than changed in place each time derive applies a property.
        /// </summary>
        public TextProperties _TextProperties;
        private string _Title;
        /// <summary>
        /// Added to by list rows in derive and overwritten by addBqIndent; getBQIndent limits what
        /// callers see.
        /// </summary>
        private int blockquoteIndent;
        private short bulletStyle;
        private short bulletType;

        /// <summary>
        /// Copies all fields. The TextProperties reference is shared, but derive assigns new
        /// instances rather than modifying it.
        /// </summary>
        public StyleDescriptor(StyleDescriptor toCopy)
        {
            _FontFactory = toCopy._FontFactory;
            _DefaultFont = toCopy._DefaultFont;
            _TextProperties = toCopy._TextProperties;
            _ParagraphStyle = toCopy._ParagraphStyle;
            _Title = toCopy._Title;
            blockquoteIndent = toCopy.blockquoteIndent;
            bulletType = toCopy.bulletType;
            bulletStyle = toCopy.bulletStyle;
        }

        /// <summary>
        /// Same as the copy constructor but with the given text properties; the default font still
        /// comes from the copied descriptor.
        /// </summary>
        public StyleDescriptor(StyleDescriptor toCopy, TextProperties textProperties)
        {
            _FontFactory = toCopy._FontFactory;
            _DefaultFont = toCopy._DefaultFont;
            _TextProperties = textProperties;
            _ParagraphStyle = toCopy._ParagraphStyle;
            _Title = toCopy._Title;
            blockquoteIndent = toCopy.blockquoteIndent;
            bulletType = toCopy.bulletType;
            bulletStyle = toCopy.bulletStyle;
        }

        /// <summary>
        /// Starts with no bullets, circle as the default bullet style, zero indent and no title.
        /// </summary>
        public StyleDescriptor(FontFactory fontFactory, TextProperties defaultTextProperties, short paragraphStyle)
        {
            _FontFactory = fontFactory;
            _DefaultFont = defaultTextProperties.getFont();
            _TextProperties = defaultTextProperties;
            _ParagraphStyle = paragraphStyle;
            blockquoteIndent = 0;
            bulletType = BT_None;
            bulletStyle = BS_Circle;
        }

        /// <summary>
        /// Replaces the indent rather than adding to it.
        /// </summary>
        public void addBqIndent(int bqIndentSize)
        {
            blockquoteIndent = bqIndentSize;
        }

        public void addLinkProperties()
        {
            _TextProperties.getFont();
        }

        public void addTitleProperty(string title)
        {
            _Title = title;
        }

        /// <summary>
        /// Applies a tag's table row in stages. First the size action runs. Only when the size
        /// action is HEIGHT_ACTION do the bold, italic, underline, strike-out, baseline-shift and
        /// font-face stages follow. The alignment column runs last and returns early for every code
        /// except ALIGN_ACTION, so only ALIGN_ACTION rows reach the list-indent step.
        /// </summary>
        public void derive(short tag, AttributeStack attributeStack)
        {
            int idx;
            // Tags outside tagToCSS, or mapped to -1, have no row and leave the descriptor
            // unchanged.
            if (tag < EBookCSS.tagToCSS.Length)
            {
                short tagPos = EBookCSS.tagToCSS[tag];
                idx = tagPos;
                if (tagPos == -1)
                    return;
            }
            else
                return;
            switch (EBookCSS.kg_HTMLBasicCSS[idx][0])
            {
                case DERIVE_ACTION:
                    // Resets the size to the default font's size and clears the paragraph
                    // alignment.
                    _TextProperties = new TextProperties(_TextProperties, _TextProperties.getFont().derive(_DefaultFont.getSize()));
                    _ParagraphStyle = ALIGNNOTSET;
                    break;

                case HEIGHT_ACTION:
                    // Column 2 picks how the size changes and column 25 gives the amount.
                    switch (EBookCSS.kg_HTMLBasicCSS[idx][2])
                    {
                        // Modes 1 and 2 step the size as many times as column 25 says, passing
                        // true to getDifferentSize for mode 1 and false for mode 2. Each step
                        // starts from the previous size but always uses the initial font.
                        case 1:
                        case 2:
                            int basedOnSizeCounter = EBookCSS.kg_HTMLBasicCSS[idx][25];
                            Font intialFont = _TextProperties.getFont();
                            int newSize = intialFont.getSize();
                            for (int i = 0; i < basedOnSizeCounter; i++)
                                newSize = FontTools.getDifferentSize(intialFont, newSize, EBookCSS.kg_HTMLBasicCSS[idx][2] == 1);
                            _TextProperties = new TextProperties(_TextProperties, intialFont.derive(newSize));
                            break;

                        case 3:
                            // Mode 3 treats column 25 as an offset from HTML size 3; for example,
                            // an offset of 2 requests HTML size 5.
                            const int basedOnHTMLSize = 3;
                            int deltaHTMLSize = EBookCSS.kg_HTMLBasicCSS[idx][25];
                            _TextProperties = new TextProperties(_TextProperties, FontTools.setHTMLFontSize(basedOnHTMLSize + deltaHTMLSize, _TextProperties.getFont(), _DefaultFont.getSize()));
                            break;

                        // Mode 4 returns to the default font's size.
                        case 4:
                            _TextProperties = new TextProperties(_TextProperties, _TextProperties.getFont().derive(_DefaultFont.getSize()));
                            break;
                    }
                    Log.log(LOG_LEVEL_DEBUG, "HEIGHT_ACTION_INDEX pb for tag :" + tag);
                    break;

                case NO_ACTION:
                    break;

                default:
                    Log.log(LOG_LEVEL_DEBUG, "FONT_ACTION_INDEX pb");
                    break;
            }

            if (EBookCSS.kg_HTMLBasicCSS[idx][0] == HEIGHT_ACTION)
            {
                switch (EBookCSS.kg_HTMLBasicCSS[idx][3])
                {
                    // ACTIVATE_ACTION sets bold when column 26 is positive and otherwise falls
                    // back to the default font's boldness; UNDERIVE_ACTION always falls back.
                    case ACTIVATE_ACTION:
                        if (EBookCSS.kg_HTMLBasicCSS[idx][26] > 0)
                        {
                            Font currentFont = _TextProperties.getFont();
                            _TextProperties = new TextProperties(_TextProperties, currentFont.derive(true, currentFont.isItalic(), currentFont.isUnderlined()));
                        }
                        else
                        {
                            Font currentFont2 = _TextProperties.getFont();
                            _TextProperties = new TextProperties(_TextProperties, currentFont2.derive(_DefaultFont.isBold(), currentFont2.isItalic(), currentFont2.isUnderlined()));
                        }
                        break;

                    case UNDERIVE_ACTION:
                        Font currentFont3 = _TextProperties.getFont();
                        _TextProperties = new TextProperties(_TextProperties, currentFont3.derive(_DefaultFont.isBold(), currentFont3.isItalic(), currentFont3.isUnderlined()));
                        break;

                    case NO_ACTION:
                        break;

                    default:
                        Log.log(LOG_LEVEL_DEBUG, "BOLD_ACTION_INDEX pb for tag :" + tag);
                        break;
                }

                // Italic uses column 4, with its flag in column 27. Unlike bold, the off value is
                // plain false rather than the default font's value.
                switch (EBookCSS.kg_HTMLBasicCSS[idx][4])
                {
                    case ACTIVATE_ACTION:
                        if (EBookCSS.kg_HTMLBasicCSS[idx][27] > 0)
                        {
                            Font currentFont5 = _TextProperties.getFont();
                            _TextProperties = new TextProperties(_TextProperties, currentFont5.derive(currentFont5.isBold(), true, currentFont5.isUnderlined()));
                        }
                        else
                        {
                            Font currentFont6 = _TextProperties.getFont();
                            _TextProperties = new TextProperties(_TextProperties, currentFont6.derive(currentFont6.isBold(), false, currentFont6.isUnderlined()));
                        }
                        break;

                    case UNDERIVE_ACTION:
                        Font currentFont7 = _TextProperties.getFont();
                        _TextProperties = new TextProperties(_TextProperties, currentFont7.derive(currentFont7.isBold(), false, currentFont7.isUnderlined()));
                        break;

                    case NO_ACTION:
                        break;

                    default:
                        Log.log(LOG_LEVEL_DEBUG, "ITALIC_ACTION_INDEX pb for tag :" + tag);
                        break;
                }

                // Underline uses column 5 and flag column 28 in the same way as italic.
                switch (EBookCSS.kg_HTMLBasicCSS[idx][5])
                {
                    case ACTIVATE_ACTION:
                        if (EBookCSS.kg_HTMLBasicCSS[idx][28] > 0)
                        {
                            Font currentFont9 = _TextProperties.getFont();
                            _TextProperties = new TextProperties(_TextProperties, currentFont9.derive(currentFont9.isBold(), currentFont9.isItalic(), true));
                        }
                        else
                        {
                            Font currentFont10 = _TextProperties.getFont();
                            _TextProperties = new TextProperties(_TextProperties, currentFont10.derive(currentFont10.isBold(), currentFont10.isItalic(), false));
                        }
                        break;

                    case UNDERIVE_ACTION:
                        Font currentFont11 = _TextProperties.getFont();
                        _TextProperties = new TextProperties(_TextProperties, currentFont11.derive(currentFont11.isBold(), currentFont11.isItalic(), false));
                        break;

                    case NO_ACTION:
                        break;

                    default:
                        Log.log(LOG_LEVEL_DEBUG, "UNDERLINE_ACTION_INDEX pb for tag :" + tag);
                        break;
                }

                // Strike-out uses column 6 and flag column 29. It is held in TextProperties, so
                // the current displacement is passed through unchanged.
                switch (EBookCSS.kg_HTMLBasicCSS[idx][6])
                {
                    case ACTIVATE_ACTION:
                        if (EBookCSS.kg_HTMLBasicCSS[idx][29] > 0)
                            _TextProperties = new TextProperties(_TextProperties, true, _TextProperties.getDisplacement());
                        else
                            _TextProperties = new TextProperties(_TextProperties, false, _TextProperties.getDisplacement());
                        break;

                    case UNDERIVE_ACTION:
                        _TextProperties = new TextProperties(_TextProperties, false, _TextProperties.getDisplacement());
                        break;

                    case NO_ACTION:
                        break;

                    default:
                        Log.log(LOG_LEVEL_DEBUG, "STRIKE_OUT_ACTION_INDEX pb for tag :" + tag);
                        break;
                }

                // Superscript raises the text by half the baseline position; subscript lowers it
                // by half of baseline minus descent. For example, baseline 20 and descent 4 give
                // +10 and -8.
                switch (EBookCSS.kg_HTMLBasicCSS[idx][30])
                {
                    case SUPERSCRIPT_ACTION:
                        int superscript = (_TextProperties.getFont().getBaselinePosition() >> 1);
                        _TextProperties = new TextProperties(_TextProperties, _TextProperties.isStriked(), superscript);
                        break;

                    case SUBSCRIPT_ACTION:
                        int subscript = -((_TextProperties.getFont().getBaselinePosition() - (_TextProperties.getFont().getDescent())) >> 1);
                        _TextProperties = new TextProperties(_TextProperties, _TextProperties.isStriked(), subscript);
                        break;

                    case NO_ACTION:
                        break;

                    default:
                        Log.log(LOG_LEVEL_DEBUG, "FONT_FACE_INDEX pb for tag :" + tag);
                        break;
                }

                switch (EBookCSS.kg_HTMLBasicCSS[idx][31])
                {
                    // Switches to the factory's monospaced family while keeping size, bold, italic
                    // and underline.
                    case MONOSPACE_ACTION:
                        Font currentFont = _TextProperties.getFont();
                        _TextProperties = new TextProperties(_TextProperties, _FontFactory.getFont(_FontFactory.getMonospacedFontFamilyName(), currentFont.getSize(), currentFont.isBold(),
                            currentFont.isItalic(), currentFont.isUnderlined()));
                        break;

                    case NO_ACTION:
                        break;

                    default:
                        Log.log(LOG_LEVEL_DEBUG, "FONT_FACE_INDEX pb for tag :" + tag);
                        break;
                }
            }

            // Column 22 decides how the element's attributes are applied.
            switch (EBookCSS.kg_HTMLBasicCSS[idx][22])
            {
                case NO_ALIGN_ACTION:
                    // A positive value is passed to the TextProperties constructor; zero or -1
                    // leaves the properties as they are.
                    int n = attributeStack.attributeIntValue(ATTR_MARGIN_LEFT);
                    if (n > 0)
                        _TextProperties = new TextProperties(_TextProperties, n);
                    int intValue = attributeStack.attributeIntValue(ATTR_SIZE);
                    if (intValue != -1)
                    {
                        // Must be read before the next line clears the flag bits. If NEG_MASK is
                        // set, both flag bits are set on the value; otherwise both are cleared,
                        // leaving the plain number.
                        var unitmask = ((intValue & DEFAULTATTR_MASK) != 0);
                        intValue = (intValue & NEG_MASK) != 0 ? intValue | DIMUNIT_MASK | DEFAULTATTR_MASK : intValue & ~(DEFAULTATTR_MASK | DIMUNIT_MASK);
                        // With the DEFAULTATTR flag, the value is an offset from HTML size 3:
                        // DEFAULTATTR_MASK plus 2 gives size 5. Without the flag, the value is
                        // used as an HTML size only when it lies between 1 and 7.
                        if (unitmask)
                            _TextProperties = new TextProperties(_TextProperties, FontTools.setHTMLFontSize(3 + intValue, _TextProperties.getFont(), _DefaultFont.getSize()));
                        else
                        {
                            if (intValue > 0 && intValue < 8)
                                _TextProperties = new TextProperties(_TextProperties, FontTools.setHTMLFontSize(intValue, _TextProperties.getFont(), _DefaultFont.getSize()));
                        }
                    }
                    // Returns here, so elements with this code never reach the list-indent step.
                    return;

                case ALIGN_ACTION:
                    int align = attributeStack.attributeIntValue(ATTR_ALIGN);
                    // An explicit align attribute wins. Otherwise column 39 supplies the row's
                    // default alignment if it has one; if not, the current style stays.
                    if (align != -1)
                    {
                        switch (align)
                        {
                            case ALIGN_LEFT_VALUE:
                                _ParagraphStyle = LEFT;
                                break;
                            case ALIGN_RIGHT_VALUE:
                                _ParagraphStyle = RIGHT;
                                break;
                            case ALIGN_CENTER_VALUE:
                                _ParagraphStyle = CENTER;
                                break;
                            case ALIGN_JUSTIFY_VALUE:
                                _ParagraphStyle = JUSTIFY;
                                break;
                            case POETRY_VALUE:
                                _ParagraphStyle = POETRY;
                                break;
                            default:
                                Log.log(LOG_LEVEL_DEBUG, "unknow");
                                break;
                        }
                    }
                    else
                        if (EBookCSS.kg_HTMLBasicCSS[idx][39] != ALIGNNOTSET)
                            _ParagraphStyle = EBookCSS.kg_HTMLBasicCSS[idx][39];
                    break;

                // Codes 3, 7 and 8 behave like ALIGN_ACTION but fall back to LEFT when neither the
                // attribute nor column 39 gives an alignment, and then return.
                case ALIGN_DEFAULT_LEFT_ACTION:
                case 7:
                case 8:
                    int alignRight = attributeStack.attributeIntValue(ATTR_ALIGN);
                    if (alignRight != -1)
                    {
                        switch (alignRight)
                        {
                            case ALIGN_LEFT_VALUE:
                                _ParagraphStyle = LEFT;
                                break;
                            case ALIGN_RIGHT_VALUE:
                                _ParagraphStyle = RIGHT;
                                break;
                            case ALIGN_CENTER_VALUE:
                                _ParagraphStyle = CENTER;
                                break;
                            case ALIGN_JUSTIFY_VALUE:
                                _ParagraphStyle = JUSTIFY;
                                break;
                            case POETRY_VALUE:
                                _ParagraphStyle = POETRY;
                                break;
                            default:
                                Log.log(LOG_LEVEL_DEBUG, "unknow");
                                break;
                        }
                    }
                    else
                        if (EBookCSS.kg_HTMLBasicCSS[idx][39] != ALIGNNOTSET)
                            _ParagraphStyle = EBookCSS.kg_HTMLBasicCSS[idx][39];
                        else
                            _ParagraphStyle = LEFT;
                    return;

                default:
                    return;
            }

            // Column 34 scales the indent: each unit adds twice the default font height. For
            // example, 1 with a height of 12 adds 24.
            if (EBookCSS.kg_HTMLBasicCSS[idx][34] > 0)
            {
                Font font = _DefaultFont;
                short bullettyle = EBookCSS.kg_HTMLBasicCSS[idx][41];
                // Unordered lists use the circle style when the list type attribute is
                // LIST_TYPE_CIRCLE and column 41's style otherwise. Ordered lists always use
                // BS_Decimal, and other kinds keep column 41.
                if (EBookCSS.kg_HTMLBasicCSS[idx][40] == BT_Unordered)
                {
                    int listType = attributeStack.attributeIntValue(ATTR_LIST_TYPE);
                    if (listType == LIST_TYPE_CIRCLE)
                        bullettyle = BS_Circle;
                    else
                        bullettyle = EBookCSS.kg_HTMLBasicCSS[idx][41];
                }
                else if (EBookCSS.kg_HTMLBasicCSS[idx][40] == BT_Ordered)
                    bullettyle = BS_Decimal;

                blockquoteIndent += EBookCSS.kg_HTMLBasicCSS[idx][34] * (font.getHeight() << 1);
                bulletType = EBookCSS.kg_HTMLBasicCSS[idx][40];
                bulletStyle = bullettyle;
            }
        }

        /// <summary>
        /// Caps the indent at half the available width. With width 300, an indent of 200 returns
        /// 150 and an indent of 100 returns 100.
        /// </summary>
        public int getBQIndent(int availableWidth)
        {
            if ((availableWidth >> 1) <= blockquoteIndent)
                return availableWidth >> 1;
            return blockquoteIndent;
        }

        public short getBulletStyle()
        {
            return bulletStyle;
        }

        public short getBulletType()
        {
            return bulletType;
        }

        /// <summary>
        /// Font of the current properties, reflecting every change derive has applied.
        /// </summary>
        public Font getFont()
        {
            return _TextProperties.getFont();
        }

        public short getParagraphStyle()
        {
            return _ParagraphStyle;
        }

        public TextProperties getTextProperties()
        {
            return _TextProperties;
        }

        public string getTitle()
        {
            return _Title;
        }

        /// <summary>
        /// In the default unchecked context, the cast keeps only the low 16 bits of the value.
        /// </summary>
        public void setParagraphStyle(int paragraphStyle)
        {
            _ParagraphStyle = (short)paragraphStyle;
        }
    }

}
