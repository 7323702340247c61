/*
 * Keeps a stack of a tag's attributes and turns an attribute's text into an int when asked. Each
 * entry holds a short name code and either text or a value that was already encoded. Lookups scan
 * from the top down, so the most recently pushed entry of a name wins. Decoding is chosen by the
 * name code: keyword lookups, colors, lengths with flag bits, signed numbers or plain integers.
 * The result is -1 when an entry is missing or its text does not decode.
 */
using System;
using com.amazon.winphone.util;

namespace com.selvano.common.parser
{
    public class AttributeStack : Stack<AttributeStack.TagAttribute>
    {
        /// <summary>
        /// Indexed by a keyword occurrence from 1 to 16, minus one, for color attributes whose text
        /// is not a '#' form.
        /// </summary>
        private static readonly int[] kgBasicHTMLColors = new int[] { 0x000000, 0xC0C0C0, 0x808080, 0xFFFFFF, 0x800000, 0xFF0000, 0x800080, 0xFF00FF, 0x008000, 0x00FF00, 0x808000, 0xFFFF00, 0x000080, 0x0000FF, 0x008080, 0x00FFFF };

        /// <summary>
        /// Cleared by both push methods.
        /// </summary>
        public bool topComplete = true;

        public int attributeIntValue(short attrName)
        {
            // Walks from the top of the stack down, so a name pushed twice yields the later entry.
            // A -1 result can mean either that no entry was found or that the text did not decode.
            for (int i = Count - 1; i >= 0; i--)
            {
                TagAttribute tag = base[i];
                if (tag.name == attrName)
                    return getEncodedAttributeValue(tag);
            }
            return -1;
        }

        public short attributeNameAt(int index)
        {
            TagAttribute tag = base[index];
            return tag.name;
        }

        /// <summary>
        /// Returns the raw text of the topmost entry with this name, or null when no entry matches.
        /// </summary>
        public String attributeStringValue(short attrName)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                TagAttribute tag = base[i];
                if (tag.name == attrName)
                    return tag.descriptor.ToString();
            }
            return null;
        }

        public AttributeStack cloneAttributeStack()
        {
            // Copies each entry from the bottom up, so the order matches. The copy's topComplete
            // keeps its initial value of true whatever the source holds.
            AttributeStack newas = new AttributeStack();

            for (int i = 0; i < Count; i++)
            {
                TagAttribute j = base[i];
                TagAttribute a2 = j.cloneTagAttribute();
                newas.addElement(a2);
            }
            return newas;
        }

        private static int getEncodedAttributeValue(TagAttribute attr)
        {
            // A decoded entry keeps its value in encodedValue and has no text, so its stored int
            // is returned as it is.
            if (attr.descriptor == null)
                return attr.encodedValue;

            // Single-element array that receives the keyword occurrence found by
            // TernaryTree.findHtmlKeyword.
            short[] occurrence = { -1 };
            attr.descriptor.stripBlanks(true, true);
            StrDescriptor value = new StrDescriptor(attr.descriptor);
            int r, g, b, rgb, seclen, length, len, converted, first;
            bool percent, px_or_pt, em, neg, pos, has_sign;
            int i;

            switch (attr.name)
            {
                case 51:
                case 66:
                    if (TernaryTree.findHtmlKeyword(value, occurrence))
                        return occurrence[0];
                    return -1;

                case 52:
                case 53:
                case 136:
                    // Tries the "#rgb" or "#rrggbb" forms first. Any other length or first
                    // character falls through to the keyword table below.
                    if (value.length() == 4 || value.length() == 7)
                    {
                        if (value.charAt(0) == '#')
                        {
                            if (value.length() == 4)
                            {
                                r = UnicodeWestern.charToHex(value.charAt(1));
                                g = UnicodeWestern.charToHex(value.charAt(2));
                                b = UnicodeWestern.charToHex(value.charAt(3));
                                if (r == -1 || g == -1 || b == -1)
                                    return -1;
                                // Each short-form digit fills both nibbles of its channel. For
                                // "#1F3": r=1 gives 0x110000, g=15 gives 0xFF00, b=3 gives 0x33,
                                // so the result is 0x11FF33.
                                rgb = (r << 20) | (r << 16)
                                    | (g << 12) | (g << 8)
                                    | (b << 4) | b;
                                return rgb;
                            }
                            else
                            {

                                r = UnicodeWestern.charToHex(value.charAt(1));
                                int cg = UnicodeWestern.charToHex(value.charAt(2));
                                g = UnicodeWestern.charToHex(value.charAt(3));
                                int rb =  UnicodeWestern.charToHex(value.charAt(4));
                                b = UnicodeWestern.charToHex(value.charAt(5));
                                int gb =  UnicodeWestern.charToHex(value.charAt(6));
                                if (r == -1 || cg == -1 || g == -1 || rb == -1 || b == -1 || gb == -1)
                                    return -1;
                                // The six digits are packed in order, one per nibble, so "#12AB34"
                                // gives 0x12AB34. An invalid digit returns -1.
                                rgb = (r << 20) | (cg << 16)
                                    | (g << 12) | (rb << 8)
                                    | (b << 4) | gb;
                                return rgb;
                            }
                        }
                    }

                    if (!TernaryTree.findHtmlKeyword(value, occurrence))
                        return -1;
                    // Occurrences outside 1 to 16 would index outside kgBasicHTMLColors, so they
                    // are rejected.
                    if (occurrence[0] < 1 || occurrence[0] > 16)
                        return -1;
                    i = occurrence[0] - 1;
                    return kgBasicHTMLColors[i];

                case 54:
                case 55:
                case 124:
                case 125:
                case 126:
                case 127:
                    length = value.length();
                    percent = length != 0 && value.charAt(length - 1) == '%';
                    px_or_pt = length >= 2 && char.ToLowerInvariant(value.charAt(length - 2)) == 'p'
                        && (char.ToLowerInvariant(value.charAt(length - 1)) == 't'
                            || char.ToLowerInvariant(value.charAt(length - 1)) == 'x');
                    em = length >= 2 && char.ToLowerInvariant(value.charAt(length - 2)) == 'e'
                        && char.ToLowerInvariant(value.charAt(length - 1)) == 'm';
                    neg = length > 0 && (char.ToLowerInvariant(value.charAt(0))) == '-';
                    pos = length > 0 && (char.ToLowerInvariant(value.charAt(0))) == '+';
                    // len counts the characters left once the suffix is taken off: one character
                    // for '%', two for px, pt or em. px and pt only strip their suffix and add no
                    // flag.
                    if (percent)
                        len = length - 1;
                    else if (px_or_pt || em)
                        len = length - 2;
                    else
                        len = length;
                    // seclen skips a leading sign. For "-5px": length 4, len 2, then 1 after the
                    // sign, leaving "5".
                    if (neg || pos)
                    {
                        seclen = 1;
                        len--;
                    }
                    else
                        seclen = 0;
                    value.addToStart(seclen);
                    value.setLength(len);
                    value.stripBlanks(false, true);
                    converted = value.toInteger(0);
                    if (neg)
                    {
                        converted = -converted;
                        // Clearing bits 28 to 30 stops a negative number from carrying the
                        // percent, em or signed flags. For -5: 0xFFFFFFFB becomes 0x8FFFFFFB.
                        converted &= ~0x70000000;
                    }
                    // Percent returns at once with bit 29 set, so it is never combined with the em
                    // flag in bit 28.
                    if (percent)
                        return converted | 0x20000000;
                    if (em)
                        converted |= 0x10000000;
                    return converted;

                case 109:
                case 113:
                    // Unlike the length case, an empty value returns -1 here. A toInteger result
                    // of -1 is also treated as failure.
                    length = value.length();
                    if (length == 0)
                        return -1;
                    has_sign = false;
                    first = 0;
                    if (value.charAt(0) == '+' || value.charAt(0) == '-')
                    {
                        has_sign = true;
                        first++;
                    }
                    converted = value.toInteger(first);
                    if (converted == -1)
                        return -1;
                    // Unsigned text is returned plain. Signed text gets bit 30: if the digits read
                    // as 3, "+3" gives 0x40000003 and "-3" gives 0xCFFFFFFD.
                    if (!has_sign)
                        return converted;
                    if (value.charAt(0) == '-')
                        converted = -converted;
                    converted &= ~0x70000000;
                    return converted | 0x40000000;

                case 37:
                case 58:
                case 61:
                case 62:
                case 63:
                case 89:
                case 90:
                case 105:
                case 110:
                case 128:
                case 129:
                case 130:
                case 131:
                case 135:
                    // These codes decode straight through toInteger with no flags and no suffix
                    // handling.
                    return value.toInteger(0);

                case 59:
                    // Empty text, or text starting with 'X', '+' or '-', yields -1 instead of a
                    // number.
                    if (value.length() != 0 && value.charAt(0) != 'X' && value.charAt(0) != '+' && value.charAt(0) != '-')
                        return value.toInteger(0);

                    return -1;

                // Keyword occurrences 23 to 26 map to 0 to 3. For code 123, occurrences 24 and 26
                // are rejected with -1.
                case 91:
                case 123:
                    if (TernaryTree.findHtmlKeyword(value, occurrence))
                    {
                        switch (occurrence[0])
                        {
                            case 23:
                                return 0;
                            case 24:
                                if (attr.name != 123)
                                    return 1;
                                return -1;

                            case 25:
                                return 2;

                            case 26:
                                if (attr.name != 123)
                                    return 3;
                                return -1;
                        }
                    }
                    return -1;

                default:
                    return -1;
            }
        }

        // method: peekAttributeName

        public short peekAttributeName()
        {
            return peek().name;
        }

        // method: peekAttributeValue

        public StrDescriptor peekAttributeValue()
        {
            return peek().descriptor;
        }

        // method: peekEncodedAttributeValue

        public int peekEncodedAttributeValue()
        {
            return getEncodedAttributeValue(peek());
        }

        // method: pushNewAttribute

        public void pushNewAttribute(short attributeName)
        {
            // Marks the new top entry as not complete. The new entry starts with empty text, to be
            // filled by the caller through peekAttributeValue.
            topComplete = false;
            push(new TagAttribute(attributeName));
        }

        // method: pushNewDecodedAttribute

        public void pushNewDecodedAttribute(short attributeName, int encodedValue)
        {
            topComplete = false;
            push(new TagAttribute(attributeName, encodedValue));
        }

        /// <summary>
        /// Pairs a name code with either a text descriptor or an encoded int. An encodedValue of -1
        /// marks the text form.
        /// </summary>
        public class TagAttribute
        {
            internal StrDescriptor descriptor;
            internal int encodedValue;
            internal short name;

            public TagAttribute(short attributeName)
                : this(attributeName, -1)
            {
            }

            public TagAttribute(short attributeName, int encodedValue)
            {
                this.encodedValue = -1;
                name = attributeName;
                this.encodedValue = encodedValue;
                // Only the -1 case allocates a descriptor. Any other value leaves descriptor null,
                // which is what getEncodedAttributeValue checks to return the stored int.
                if (encodedValue == -1)
                {
                    descriptor = new StrDescriptor();
                    return;
                }
                descriptor = null;
            }

            public TagAttribute cloneTagAttribute()
            {
                TagAttribute t = new TagAttribute(name, encodedValue);
                // The constructor already allocated an empty descriptor when encodedValue is -1,
                // so the text is appended into that fresh copy rather than shared with the source.
                if (descriptor != null)
                    t.descriptor.concat(descriptor);
                return t;
            }
        }
    }
}
