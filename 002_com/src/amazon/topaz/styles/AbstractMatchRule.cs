using System.Text;
using TopazStrings = com.amazon.topaz.Internal.TopazStrings;
using com.amazon.foundation.util;

namespace com.amazon.topaz.styles
{
    public abstract class AbstractMatchRule
    {
        internal AbstractMatchRule()
        {
        }

        protected internal abstract Map getEntries();

        /// <summary>
        /// Equality and hash code depend only on the entries, so rules and builders with the same
        /// pairs compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is AbstractMatchRule))
            {
                return false;
            }
            AbstractMatchRule rule = (AbstractMatchRule)obj;
            return getEntries().Equals(rule.getEntries());
        }

        public string get(string key)
        {
            return (string)getEntries().get(key);
        }

        public override int GetHashCode()
        {
            return getEntries().GetHashCode();
        }

        /// <summary>
        /// Returns one of the keys in given rule that isn't set in this instance.
        /// </summary>
        public string getKey(AbstractMatchRule rule)
        {
            Iterator iterator = rule.getEntries().keySet().iterator();

            while (iterator.hasNext())
            {
                string key = (string)iterator.next();

                if ((string)getEntries().get(key) == null)
                {
                    return key;
                }
            }
            return TopazStrings.EMPTY;
        }

        public Set keySet()
        {
            return getEntries().keySet();
        }

        /// <summary>
        /// Check whether or not two MatchRules match up. In all cases where there are
        /// multiple entries, a match rule will only match if all non-empty string values of all keys
        /// match.
        /// </summary>
        /// <returns>
        /// True if given rule matches this MatchRule. False otherwise.
        /// </returns>
        public bool match(AbstractMatchRule rule)
        {
            Map entries = getEntries();
            Map entries2 = rule.getEntries();

            Iterator iterator = entries.keySet().iterator();

            while (iterator.hasNext())
            {
                string key = (string)iterator.next();

                // For a given key, if val is empty, we say that they match and move on.
                string val = (string)entries.get(key);
                if (val.Length == 0)
                {
                    continue;
                }

                // Otherwise, check that the given rule has a matching val. If not, we're done.
                string val2 = (string)entries2.get(key);
                if (val2 == null || (!val2.Equals(val)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a String representation of the keys/val pairs of the entries, suitable
        /// for development and debugging purposes which should not be dependent on.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            Map entries = getEntries();
            Iterator iterator = entries.keySet().iterator();

            while (iterator.hasNext())
            {
                string key = (string)iterator.next();

                string val = (string)entries.get(key);

                sb.Append(key);
                sb.Append("=\"");
                sb.Append(val);
                sb.Append("\"");

                if (iterator.hasNext())
                {
                    sb.Append(" ");
                }
            }
            return sb.ToString();
        }
    }
}
