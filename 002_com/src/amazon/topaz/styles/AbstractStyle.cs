using com.amazon.foundation.util;
using com.amazon.topaz.Internal;
using System;
using System.Text;

namespace com.amazon.topaz.styles
{
	
	/// <summary>
	/// Equality and hash code come from the attribute map, so two styles with equal maps are equal.
	/// </summary>
	public abstract class AbstractStyle
	{
		protected internal abstract Map getAttribs();
		
		internal AbstractStyle()
		{
		}
		
		public  override bool Equals(object obj)
		{
			if (!(obj is AbstractStyle))
			{
				return false;
			}
			
			AbstractStyle other = (AbstractStyle) obj;
			return getAttribs().Equals(other.getAttribs());
		}
		
		/// <returns> the value associated with the key.  If the key has no value, an empty string is returned. </returns>
		public  object get(object key)
		{
			// A missing key comes back as the empty string, never as null. hasAttribute depends on
			// this.
			string value = (string) getAttribs().get(key);
			if (value == null)
			{
				return TopazStrings.EMPTY;
			}
			else
			{
				return value;
			}
		}
		
		public  override int GetHashCode()
		{
			return getAttribs().GetHashCode();
		}
		
		/// <returns> true if this style has an attribute 'attr=' </returns>
		public  bool hasAttribute(string attr)
		{
			// An attribute that is present but set to an empty value counts as absent.
			return getAttribs().containsKey(attr) && !TopazStrings.EMPTY.Equals(get(attr));
		}
		
		/// <returns> true if this style has an attribute 'attr="value"' </returns>
		public  bool hasAttribute(string attr, string value)
		{
			// Throws if value is null.
			return getAttribs().containsKey(attr) && value.Equals(get(attr));
		}
		
		public  override string ToString()
		{
			StringBuilder buf = new StringBuilder();
			Map attribs = getAttribs();
			Iterator iter = attribs.keySet().iterator();
			while (iter.hasNext())
			{
				string key = (string) iter.next();
				string value = (string) attribs.get(key);
				buf.Append("\t\t<rule attr=\"");
				buf.Append(key);
				buf.Append("\" value=\"");
				buf.Append(value);
				buf.Append("\"/>\n");
			}
			
			return buf.ToString();
		}
	}
}
