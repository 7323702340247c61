using System.IO;
using System.Xml;

namespace com.amazon.system.xml.Internal
{
	/// <summary>
	/// Reads the stream with an XmlReader and reports each element start (with its attributes) and
	/// end to the handler; an empty element gets both. Text, comments and processing instructions
	/// are skipped, since the handler takes no other events. Malformed XML throws XmlException.
	/// </summary>
	public class XmlSAXParser : SAXParser
	{
		public void parse(Stream stream, DefaultHandler handler)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(stream, settings))
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						string uri = reader.NamespaceURI;
						string localName = reader.LocalName;
						string qName = reader.Name;
						bool empty = reader.IsEmptyElement;
						XmlAttributes attributes = new XmlAttributes();
						while (reader.MoveToNextAttribute())
						{
							attributes.add(reader.Name, reader.Value);
						}
						handler.startElement(uri, localName, qName, attributes);
						if (empty)
						{
							handler.endElement(uri, localName, qName);
						}
					}
					else if (reader.NodeType == XmlNodeType.EndElement)
					{
						handler.endElement(reader.NamespaceURI, reader.LocalName, reader.Name);
					}
				}
			}
		}
	}
}
