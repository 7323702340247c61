using com.amazon.foundation.util;

namespace com.amazon.topaz.styles
{
	/// <summary>
	/// The match-rule entry, a key with its value, that a child style sheet adds to its parent's
	/// rule. Specs order by key, then by value.
	/// </summary>
	public sealed class AddSpec : Comparable
	{
		private readonly string key;
		private readonly string value;

		public AddSpec(string key, string value)
		{
			this.key = key;
			this.value = value;
		}

		public int compareTo(object o)
		{
			AddSpec that = (AddSpec)o;
			int result = string.CompareOrdinal(key, that.key);
			if (result != 0)
			{
				return result;
			}
			return string.CompareOrdinal(value, that.value);
		}

		public override bool Equals(object obj)
		{
			return obj is AddSpec && compareTo(obj) == 0;
		}

		public override int GetHashCode()
		{
			return (key == null ? 0 : key.GetHashCode()) * 31 + (value == null ? 0 : value.GetHashCode());
		}

		public string getKey()
		{
			return key;
		}

		public string getValue()
		{
			return value;
		}

		public override string ToString()
		{
			return key + "=\"" + value + "\"";
		}
	}
}
