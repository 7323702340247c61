using System.Collections.Generic;

namespace com.amazon.system.xml.Internal
{
	/// <summary>
	/// The attributes of one element in document order. A name or index that is not there gives null.
	/// </summary>
	public class XmlAttributes : Attributes
	{
		private readonly List<string> names = new List<string>();
		private readonly List<string> values = new List<string>();

		public void add(string qName, string value)
		{
			names.Add(qName);
			values.Add(value);
		}

		public int getLength()
		{
			return names.Count;
		}

		public string getQName(int index)
		{
			return index >= 0 && index < names.Count ? names[index] : null;
		}

		public string getValue(int index)
		{
			return index >= 0 && index < values.Count ? values[index] : null;
		}

		public string getValue(string qName)
		{
			return getValue(names.IndexOf(qName));
		}
	}
}
