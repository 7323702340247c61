/*
 * Creates SAX parser instances.
 */
namespace com.amazon.system.xml
{
	public interface SAXParserFactory
	{
		SAXParser newSAXParser();
	}
}
