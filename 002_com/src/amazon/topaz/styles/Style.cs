using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;

namespace com.amazon.topaz.styles
{
	/// <summary>
	/// Immutable set of style attributes, each a name with a string value. Styles are made with a
	/// Builder, which can start from another style and lay further styles over it.
	/// </summary>
	public sealed class Style : AbstractStyle
	{
		public static readonly Style EMPTY = new Style(new TreeMap(BinaryTree.getStringComparator()));

		private readonly Map attribs;

		private Style(TreeMap attribs)
		{
			this.attribs = new UnmodifiableMap(attribs);
		}

		protected internal override Map getAttribs()
		{
			return attribs;
		}

		/// <summary>
		/// Mutable attribute set. build() copies it, so the builder can be changed and built
		/// again.
		/// </summary>
		public sealed class Builder : AbstractStyle
		{
			private readonly TreeMap attribs = new TreeMap(BinaryTree.getStringComparator());

			public Builder()
			{
			}

			public Builder(AbstractStyle other)
			{
				Apply(other);
			}

			/// <summary>
			/// Copies every attribute of the other style; its values replace those set here.
			/// </summary>
			public void Apply(AbstractStyle other)
			{
				attribs.putAll(other.getAttribs());
			}

			public Style build()
			{
				TreeMap copy = new TreeMap(BinaryTree.getStringComparator());
				copy.putAll(attribs);
				return new Style(copy);
			}

			protected internal override Map getAttribs()
			{
				return attribs;
			}

			public void SetAttr(string attribute, string value)
			{
				attribs.put(attribute, value);
			}
		}
	}
}
