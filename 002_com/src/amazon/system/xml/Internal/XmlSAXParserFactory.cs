namespace com.amazon.system.xml.Internal
{
	/// <summary>
	/// Creates parsers over System.Xml.
	/// </summary>
	public class XmlSAXParserFactory : SAXParserFactory
	{
		public SAXParser newSAXParser()
		{
			return new XmlSAXParser();
		}
	}
}
