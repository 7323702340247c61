/*
 * Receives element start and end callbacks with namespace URI, local and qualified names; start
 * also carries the attributes.
 */
using System;

namespace com.amazon.system.xml
{
	public interface DefaultHandler
	{
		void endElement(String uri, String localName, String qName);
		
		void startElement(String uri, String localName, String qName, Attributes attributes);
	}
}
