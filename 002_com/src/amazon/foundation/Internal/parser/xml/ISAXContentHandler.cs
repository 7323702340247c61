namespace com.amazon.foundation.Internal.parser.xml
{
    /// <summary>
    /// Receives the content of a parsed XML document.
    /// </summary>
    public interface ISAXContentHandler
    {
        /// <summary>
        /// Each handler step returns a bool.
        /// </summary>
        bool characters(string text);

        /// <summary>
        /// The error flag tells whether parsing ended in failure.
        /// </summary>
        bool endDocument(bool error);

        bool endElement(string name);

        bool startDocument();

        /// <summary>
        /// Receives the element name and its attributes.
        /// </summary>
        bool startElement(string name, SAXAttributes attributes);
    }
}
