/*
 * Scans XML text held in a StringStream one tag at a time without building a tree. Each nextTag
 * call resumes at the saved position, finds the next opening tag, records its name, its raw
 * attribute text when attribute parsing is on, and its text value when its own close tag comes
 * before any other tag, then advances the position. A running nesting counter gives each tag's
 * level, jumpTo repeats nextTag until a name matches, and reset rewinds to the start. Values and
 * attribute values go through TernaryTree.html_entities_code when read.
 */
using com.selvano.common.parser;
using System;
namespace com.selvano.common.net
{
    public class XmlQuickReader
    {
        /// <summary>
        /// Raw text between the tag name and '&gt;', filled only while parseAttributes is true.
        /// </summary>
        private string _attributes;
        private bool _parseComments;
        private int _position;
        private int currentTagId;
        private int currentTagLevel;
        private string currentTagName;
        private string currentTagValue;
        private int lastBeginPosition;
        private bool parseAttributes;
        private int processingLevel;
        private readonly StringStream pXmlStringStream;
        public int size;
        private string skipped;
        public XmlQuickReader (StringStream pXml)
        {
            pXmlStringStream = pXml;
        }

        public XmlQuickReader (StringStream pXml, bool pParseAttributes)
        {
            pXmlStringStream = pXml;
            parseAttributes = pParseAttributes;
        }

        public string attributes ()
        {
            return _attributes;
        }

        /// <summary>
        /// Finds the first "name=", skips it and the opening quote, and ends at the next double
        /// quote, or at the next single quote only if no double quote follows. E.g. for a="x" b="y"
        /// and name b, the key is at 6, start is 9, end is 10, and the result is "y".
        /// </summary>
        public string getAttribute (string pName)
        {
            if (_attributes == null)
            {
                return null;
            }
            string key = pName + "=";
            int start = _attributes.IndexOf (key, StringComparison.Ordinal);
            if (start == -1)
            {
                return null;
            }
            start = start + key.Length + 1;
            int end = _attributes.IndexOf ("\"", start, StringComparison.Ordinal);
            if (end == -1)
            {
                end = _attributes.IndexOf ("'", start, StringComparison.Ordinal);
            }
            if (end == -1)
            {
                return null;
            }
            return TernaryTree.html_entities_code (_attributes.Substring (start, end - start));
        }

        public string getParsedXml ()
        {
            // Covers the text from where the last nextTag began scanning to the current position.
            return pXmlStringStream.substring (lastBeginPosition, _position);
        }

        public string getSkippedText ()
        {
            return skipped;
        }

        public int id ()
        {
            return currentTagId;
        }

        public bool jumpTo (string pTagName)
        {
            while (nextTag ())
            {
                if (currentTagName.Equals (pTagName))
                {
                    return true;
                }
            }
            return false;
        }

        public int level ()
        {
            return currentTagLevel;
        }

        public bool nextTag ()
        {
            // Per-tag state is cleared first, so after a false return the name and attributes are
            // null and the value is empty, though the id has still advanced.
            currentTagName = null;
            currentTagValue = "";
            _attributes = null;
            currentTagId++;
            size = 0;
            // Marks where this scan began, for the skipped text and for getParsedXml.
            lastBeginPosition = _position;
            for (int i = _position; pXmlStringStream.exist(i); i++)
            {
                if (pXmlStringStream.charAt (i) == '<')
                {
                    // The skipped text runs from the scan start up to this '<'.
                    skipped = pXmlStringStream.substring (lastBeginPosition, i);
                    // A close tag lowers the level and the scan jumps past its '>'; if no '>'
                    // remains, the position stays at this '<' and the call returns false.
                    if (pXmlStringStream.charAt (i + 1) == '/')
                    {
                        processingLevel--;
                        int closeTagEnd = pXmlStringStream.indexOf ('>', i);
                        if (closeTagEnd == -1)
                        {
                            _position = i;
                            return false;
                        }
                        i = closeTagEnd;
                    }
                    else if (pXmlStringStream.charAt (i + 1) != '!' || _parseComments)
                    {
                        // Tags starting with "<!" are passed over unless parseComments was called,
                        // and "<?" tags are always passed over, without changing the level.
                        if (pXmlStringStream.charAt (i + 1) != '?')
                        {
                            processingLevel++;
                            int nameEnd = i;
                            int j;
                            // The name ends at the first space, '>', newline, tab or '/' after the
                            // '<'.
                            for (j = i; pXmlStringStream.exist(j); j++)
                            {
                                if (pXmlStringStream.charAt (j) == ' ' || pXmlStringStream.charAt (j) == '>' ||
                                    pXmlStringStream.charAt (j) == '\n' || pXmlStringStream.charAt (j) == '\t' ||
                                    pXmlStringStream.charAt (j) == '/')
                                {
                                    nameEnd = j;
                                    break;
                                }
                            }
                            currentTagName = pXmlStringStream.substring (i + 1, nameEnd);
                            // When the name is not followed directly by '>', the scan runs on to
                            // the '>' and keeps the text in between as attributes.
                            if (pXmlStringStream.charAt (nameEnd) != '>')
                            {
                                int tagEnd = nameEnd;
                                for (int k = nameEnd; pXmlStringStream.exist(k); k++)
                                {
                                    if (pXmlStringStream.charAt (k) == '>')
                                    {
                                        tagEnd = k;
                                        break;
                                    }
                                }
                                if (parseAttributes && tagEnd > nameEnd)
                                {
                                    // For <a href="x"> the name ends at the space, so the
                                    // attributes are href="x".
                                    _attributes = pXmlStringStream.substring (nameEnd + 1, tagEnd);
                                }
                                nameEnd = tagEnd;
                            }
                            // nameEnd now sits on '>', so a '/' before it marks a self-closing
                            // tag: its level is the raised level, the value stays empty, and the
                            // level drops back at once.
                            if (pXmlStringStream.charAt (nameEnd - 1) == '/')
                            {
                                _position = pXmlStringStream.exist (nameEnd + 1) ? (nameEnd + 1) : nameEnd;
                                currentTagLevel = processingLevel;
                                processingLevel--;
                                return true;
                            }
                            // Looks for the next '<' after the open tag, skipping CDATA sections
                            // so that a '<' inside them does not end the search.
                            bool inCData = false;
                            bool hasCData = false;
                            for (int m = nameEnd; pXmlStringStream.exist(m); m++)
                            {
                                if (pXmlStringStream.startsWith ("<![CDATA[", m))
                                {
                                    inCData = true;
                                    hasCData = true;
                                }
                                if (inCData && pXmlStringStream.startsWith ("]]>", m))
                                {
                                    inCData = false;
                                    m += 3;
                                }
                                if (!inCData && pXmlStringStream.charAt (m) == '<')
                                {
                                    if (pXmlStringStream.charAt (pXmlStringStream.exist (m + 1) ? (m + 1) : m) == '/')
                                    {
                                        // A close tag with the same name follows, so the text
                                        // between them becomes the value.
                                        if (
                                            pXmlStringStream.substring (m + 2, m + 2 + currentTagName.Length).Equals (
                                                currentTagName))
                                        {
                                            // Empty content such as <a></a> leaves the value as
                                            // "".
                                            if (m - nameEnd > 1)
                                            {
                                                if (hasCData)
                                                {
                                                    // Drops the 9-char CDATA opener and the 3-char
                                                    // closer; the trim is exact when the section starts
                                                    // right after '>' and ends right before the close
                                                    // tag, e.g. <v><![CDATA[hi]]></v> gives "hi".
                                                    currentTagValue = pXmlStringStream.substring (nameEnd + 10, m - 3);
                                                }
                                                else
                                                {
                                                    currentTagValue = pXmlStringStream.substring (nameEnd + 1, m);
                                                }
                                            }
                                            int closeEnd = pXmlStringStream.indexOf ('>', m);
                                            // Moves past the close tag's '>', or to two chars
                                            // after its '<' when no '>' follows, and stays on the
                                            // last char if the '>' ends the text.
                                            _position = closeEnd == -1 ? m + 2 : pXmlStringStream.exist (closeEnd + 1) ? (closeEnd + 1) : closeEnd;
                                            currentTagLevel = processingLevel;
                                            processingLevel--;
                                            return true;
                                        }
                                        // A different close tag came first, e.g. <a>text</b>: the
                                        // tag is returned with an empty value, its level stays
                                        // raised, and the position sits just after the open tag so
                                        // the next call handles that close tag.
                                        currentTagLevel = processingLevel;
                                        _position = pXmlStringStream.exist (nameEnd + 1) ? (nameEnd + 1) : nameEnd;
                                        return true;
                                    }
                                    // A child tag came first: same as above, and the next call
                                    // reads the child.
                                    currentTagLevel = processingLevel;
                                    _position = pXmlStringStream.exist (nameEnd + 1) ? (nameEnd + 1) : nameEnd;
                                    return true;
                                }
                            }
                        }
                    }
                }
                // The position follows the scan, so a false return at the end leaves it on the
                // last char examined.
                _position = i;
            }
            return false;
        }

        public void parseComments ()
        {
            _parseComments = true;
        }

        public int position ()
        {
            return _position;
        }

        /// <summary>
        /// Clears the position, level, name, value and id, but keeps the attributes, the skipped
        /// text and the comment and attribute flags.
        /// </summary>
        public void reset ()
        {
            _position = 0;
            processingLevel = 0;
            currentTagName = null;
            currentTagValue = null;
            currentTagId = 0;
        }

        /// <summary>
        /// Takes effect from the next nextTag call; attributes already captured remain until then.
        /// </summary>
        public void stopParsingAttributes ()
        {
            parseAttributes = false;
        }

        public string tagName ()
        {
            return currentTagName;
        }

        public string value ()
        {
            return TernaryTree.html_entities_code (currentTagValue);
        }
    }
}
