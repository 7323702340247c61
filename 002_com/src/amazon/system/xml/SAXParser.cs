/*
 * Parses an XML stream, reporting elements to a handler.
 */
namespace com.amazon.system.xml
{
	public interface SAXParser
	{
        void parse(System.IO.Stream stream, DefaultHandler handler);
	}
}
