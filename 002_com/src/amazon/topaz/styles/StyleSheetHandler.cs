using com.amazon.system.xml;
using com.amazon.topaz.exception;
using com.amazon.topaz.Internal;

namespace com.amazon.topaz.styles
{
	/// <summary>
	/// Builds a style sheet from its XML form, the same tree the binary stylesheet node holds:
	/// <code>&lt;stylesheet&gt;&lt;style _tag='page' type='x'&gt;&lt;rule attr='display' value='block'/&gt;&lt;/style&gt;&lt;/stylesheet&gt;</code>.
	/// The attributes of a style element form its match rule, and each rule element inside it
	/// sets one style attribute for that rule. Any other element throws InvalidNodeTypeException.
	/// </summary>
	public sealed class StyleSheetHandler : DefaultHandler
	{
		private StyleSheet.Builder current;
		private readonly StyleSheet.Builder root;

		public StyleSheetHandler(StyleSheet.Builder builder)
		{
			root = builder;
		}

		public void endElement(string uri, string localName, string qName)
		{
			if (TopazStrings.NODETYPE_STYLE.Equals(elementName(localName, qName)))
			{
				current = null;
			}
		}

		public void startElement(string uri, string localName, string qName, Attributes attributes)
		{
			string name = elementName(localName, qName);
			if (TopazStrings.NODETYPE_STYLE.Equals(name))
			{
				MatchRule.Builder ruleBuilder = new MatchRule.Builder();
				for (int i = 0; i < attributes.getLength(); i++)
				{
					ruleBuilder.put(attributes.getQName(i), attributes.getValue(i));
				}
				current = root.find(ruleBuilder.build());
			}
			else if (TopazStrings.NODETYPE_RULE.Equals(name) && current != null)
			{
				current.setRule(valueOf(attributes, TopazStrings.NODEATTRIB_ATTR), valueOf(attributes, TopazStrings.NODEATTRIB_VALUE));
			}
			else if (!TopazStrings.NODETYPE_STYLESHEET.Equals(name))
			{
				throw new InvalidNodeTypeException(name);
			}
		}

		private static string elementName(string localName, string qName)
		{
			return string.IsNullOrEmpty(qName) ? localName : qName;
		}

		/// <summary>
		/// A missing attribute reads as the empty string, as it does on binary nodes.
		/// </summary>
		private static string valueOf(Attributes attributes, string name)
		{
			string value = attributes.getValue(name);
			return value == null ? TopazStrings.EMPTY : value;
		}
	}
}
