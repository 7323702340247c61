/*
 * Models a tree of style sheets in which each node has a match rule, a style and children keyed by
 * an AddSpec of rule key and value; subclasses supply all three. findInternal walks down one
 * branch to the node whose rule equals a test rule, while getStyle gathers styles from every
 * reachable node whose rule matches, visiting breadth-first from this node. getRuleKeys and
 * ToString both walk the whole tree.
 */
using System;
using System.Text;
using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.amazon.topaz.styles;

namespace com.amazon.topaz.styles
{
    public abstract class AbstractStyleSheet
    {
        internal AbstractStyleSheet()
        {
        }

        /// <summary>
        /// Depth-first: each child's spec key is added, then that child's subtree, so keys from
        /// every level end up in one set.
        /// </summary>
        private void addChildRuleKeys(Set set, AbstractStyleSheet styleSheet)
        {
            Map children = styleSheet.getChildren();
            Iterator iterator = children.keySet().iterator();
            while (iterator.hasNext())
            {
                AddSpec addSpec = (AddSpec)iterator.next();
                AbstractStyleSheet sheet = (AbstractStyleSheet)children.get(addSpec);

                set.add(addSpec.getKey());

                addChildRuleKeys(set, sheet);
            }
        }

        protected internal virtual AbstractStyleSheet findChild(AddSpec spec)
        {
            return (AbstractStyleSheet)this.getChildren().get(spec);
        }

        protected internal AbstractStyleSheet findInternal(AbstractMatchRule test)
        {
            // An equal rule ends the search here. Otherwise the rule names the key that tells
            // children apart, and the child whose spec holds the test's value for that key is
            // searched next; with no such child the result is null.
            if (this.getRule().Equals(test))
            {
                return this;
            }
            string key = this.getRule().getKey(test);
            string str2 = (string)test.get(key);
            AddSpec child = new AddSpec(key, str2);
            AbstractStyleSheet sheet = this.findChild(child);
            if (sheet == null)
            {
                return null;
            }
            return sheet.findInternal(test);
        }

        public Set getRuleKeys()
        {
            HashSet set = new HashSet();
            // This node's own rule keys come first, then every descendant's spec keys.
            set.addAll(this.getRule().keySet());
            this.addChildRuleKeys(set, this);
            return set;
        }

        public Style getStyle(AbstractMatchRule rule)
        {
            Style.Builder builder = new Style.Builder();
            LinkedList list = new LinkedList();
            // This node's style is applied without checking its rule. Children join the queue only
            // when their rule matches, so a non-matching child hides its whole subtree, and styles
            // are applied level by level, parents before children.
            list.add(this);
            while (!list.isEmpty())
            {
                AbstractStyleSheet sheet = (AbstractStyleSheet)list.removeFirst();
                builder.Apply(sheet.getStyle());
                Iterator iterator = sheet.getChildren().values().iterator();
                while (iterator.hasNext())
                {
                    AbstractStyleSheet sheet2 = (AbstractStyleSheet)iterator.next();
                    if (sheet2.getRule().match(rule))
                    {
                        list.add(sheet2);
                    }
                }
            }
            return builder.build();
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // A node with no attributes prints no style element, but its children are still
            // printed.
            if (this.getStyle().getAttribs().size() > 0)
            {
                builder.Append("\t<style ");
                builder.Append(this.getRule().ToString());
                builder.Append(">\n");
                builder.Append(this.getStyle().ToString());
                builder.Append("\t</style>\n");
            }
            Map children = this.getChildren();
            Iterator iterator = children.keySet().iterator();
            while (iterator.hasNext())
            {
                AddSpec spec = (AddSpec)iterator.next();
                builder.Append(((AbstractStyleSheet)children.get(spec)).ToString());
                builder.Append("\n");
            }
            return builder.ToString();
        }

        protected internal abstract Map getChildren();
        protected internal abstract AbstractMatchRule getRule();
        protected internal abstract AbstractStyle getStyle();
    }
}
