/*
 * Builds a SAXDescriberNode tree from SAX events, with currentNode marking the element being
 * parsed. startDocument must come first because it points currentNode at rootNode; before it and
 * after endDocument, every event returns false. A start tag reuses a child with that name or asks
 * for a new one, then runs the start callback, the name mapping, the attribute setting and the
 * attributes-processed callback. An end tag releases the gathered text, runs the end callback and
 * steps back to the parent.
 */
using System.Collections.Generic;
namespace com.amazon.foundation.Internal.parser.xml
{
    public class SAXDescriberHandler
        : ISAXContentHandler
    {
        private SAXDescriberNode currentNode;
        private SAXDescriberNode rootNode = new SAXDescriberNode();

        public bool characters(string text)
        {
            if (currentNode == null)
            {
                return false;
            }
            // Only whitespace is allowed outside every element; any other text at the root fails
            // the parse.
            if (currentNode == rootNode)
            {
                if (text.Trim().Length > 0)
                {
                    return false;
                }
            }
            else
            {
                currentNode.AddContentValue(text);
            }
            return true;
        }

        public bool endDocument(bool error)
        {
            // Elements left unclosed keep currentNode below the root, which turns the result into
            // a failure even when the parser reported no error.
            if (currentNode != rootNode)
            {
                error = true;
            }
            currentNode = null;
            return !error;
        }

        public bool endElement(string name)
        {
            if (currentNode == null)
            {
                return false;
            }
            // The end tag must name the element that is open; on a mismatch the parse fails and
            // currentNode does not move up.
            if (false == name.Equals(currentNode.getName()))
            {
                return false;
            }
            currentNode.releaseContentValue();
            currentNode.callTagCallback((int) SAXDescriberNode.TagCallbackType.END_TAG_CALLBACK);
            currentNode = currentNode.getParent();
            return true;
        }

        public SAXDescriberNode getRootNode()
        {
            return rootNode;
        }

        public bool startDocument()
        {
            currentNode = rootNode;
            return true;
        }

        public bool startElement(string name, SAXAttributes attributes)
        {
            if (currentNode == null)
            {
                return false;
            }
            SAXDescriberNode child = currentNode.getChild(name);
            if (child == null)
            {
                child = currentNode.getNewChild();
                if (child != null)
                {
                    child.setName(name);
                }
            }
            currentNode = child;
            // getNewChild can return null. The parse then fails here, and currentNode is left
            // null, so every later event fails too.
            if (currentNode == null)
            {
                return false;
            }
            currentNode.callTagCallback((int) SAXDescriberNode.TagCallbackType.START_TAG_CALLBACK);
            currentNode.callTagNameMapping();
            for (var i = 0; i < attributes.get_length(); i++)
            {
                currentNode.setAttributeValue(attributes.get_name(i), attributes.get_value(i));
            }
            currentNode.callTagCallback((int) SAXDescriberNode.TagCallbackType.ATTRIBUTES_PROCESSED_CALLBACK);
            return true;
        }
    }
    public class SAXAttributes
    {
        private List<string> lex_parts;

        public SAXAttributes(List<string> lex_parts)
        {
            this.lex_parts = lex_parts;
        }

        /// <summary>
        /// Entry 0 is skipped and the remaining entries alternate name, value. For example, 5
        /// entries give (5 - 1) &gt;&gt; 1 = 2 attributes, with names at 1 and 3 and values at 2
        /// and 4.
        /// </summary>
        public int get_length()
        {
            return (lex_parts.Count - 1) >> 1;
        }

        public string get_name(int index)
        {
            return lex_parts[(index << 1) + 1].ToString();
        }

        public string get_value(int index)
        {
            return lex_parts[(index << 1) + 2].ToString();
        }
    }
}
