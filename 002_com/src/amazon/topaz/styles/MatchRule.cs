using com.amazon.foundation.util;

namespace com.amazon.topaz.styles
{
    /// <summary>
    /// <para/>
    /// A MatchRule, or "selector", is a CSSish construct used to match style attributes. In our
    /// case entries are currently just name pairs. For example, the selector for our body style is
    /// the following:
    /// <pre class="code">
    ///   {type=body}
    /// </pre>
    /// <para/>
    /// This means that the body style defines style attributes with the type name set to body.
    /// In all cases where there are
    /// multiple entries, a match rule will only match if all non-empty string values of all keys
    /// match. If a style defines an entry with an empty value, that entry is a wild card for that
    /// style and it matches everything that has any value for the given key.
    /// <para/>
    /// This object is immutable and can be created following a Builder-like pattern using Builder.
    /// </summary>
    public sealed class MatchRule : AbstractMatchRule
    {
        /// <summary>Default, empty match rule.</summary>
        public static readonly MatchRule EMPTY = new MatchRule();

        private const long serialVersionUID = 1L;

        private readonly Map entries;

        /// <summary>Constructor used for EMPTY.</summary>
        private MatchRule()
        {
            // Keys are ordered by the string comparator, so equality, hashing and ToString do not
            // depend on insertion order.
            entries = new UnmodifiableMap(new com.amazon.foundation.util.Internal.TreeMap(com.amazon.foundation.util.Internal.BinaryTree.getStringComparator()));
        }

        /// <summary>Constructor used by Builder.</summary>
        private MatchRule(Builder builder)
        {
            // Create an unmodifiable copy since the builder may create another match rule.
            entries = new UnmodifiableMap(builder.entries);
        }

        protected internal override Map getEntries()
        {
            return entries;
        }

        /// <summary>
        /// A Builder-style subclass that can be used to create a MatchRule. The internals of the
        /// MatchRule and its Builder are hidden. The Builder implementation is independent from any
        /// other classes. Thus, one may use this without being dependent on other classes.
        /// </summary>
        public sealed class Builder : AbstractMatchRule
        {
            public com.amazon.foundation.util.Internal.TreeMap entries;

            /// <summary>
            /// Creates a Builder for a MatchRule.
            /// </summary>
            public Builder()
            {
                entries = new com.amazon.foundation.util.Internal.TreeMap(com.amazon.foundation.util.Internal.BinaryTree.getStringComparator());
            }

            /// <summary>
            /// Creates a Builder for a MatchRule initialized with the values of the given match rule.
            /// </summary>
            public Builder(AbstractMatchRule other)
                : this()
            {
                entries.putAll(other.getEntries());
            }

            /// <summary>
            /// A Builder is single-use: build hands its map to the rule and clears it, and any
            /// later put or build throws IllegalStateException.
            /// </summary>
            public MatchRule build()
            {
                if (entries == null)
                {
                    throw new com.amazon.foundation.util.Internal.IllegalStateException();
                }

                MatchRule rule = new MatchRule(this);
                entries = null;
                return rule;
            }

            protected internal override Map getEntries()
            {
                return entries;
            }

            /// <summary>
            /// Sets the given key to the specified value. More precisely, this method maps the
            /// specified key to the specified value in the underlying tree map. For our purposes, the
            /// key is the name of the entry and the val is the value the that entry should match.
            /// </summary>
            public void put(string key, string value)
            {
                if (entries == null)
                {
                    throw new com.amazon.foundation.util.Internal.IllegalStateException();
                }

                entries.put(key, value);
            }
        }
    }
}
