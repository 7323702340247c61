/*
 * Declares XML element attributes read by index, as name or value, or by qualified name.
 */
using System;

namespace com.amazon.system.xml
{
	public interface Attributes
	{
		int getLength();

		String getQName(int index);
		
		String getValue(int index);

		String getValue(String qName);
	}
}
