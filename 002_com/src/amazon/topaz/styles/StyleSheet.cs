/*
 * A read-only tree of style sheets in which each node pairs a match rule with a style and maps
 * AddSpec keys to child sheets. Builder is the mutable form used to assemble such a tree. Rules
 * enter a builder from binary XML nodes, from a SAX-parsed stream, or from another sheet. Lookups
 * by match rule go through findInternal in the base class, and the builder's findChild override
 * creates any child that is missing. build() turns the builder tree into StyleSheet objects
 * recursively and then marks the builder invalid.
 */
using System;

namespace com.amazon.topaz.styles
{
	using Map = com.amazon.foundation.util.Map;
	using Iterator = com.amazon.foundation.util.Iterator;
	using UnmodifiableMap = com.amazon.foundation.util.UnmodifiableMap;
	using Internal = com.amazon.foundation.util.Internal;
	using Dictionary = com.amazon.topaz.Internal.binxml.Dictionary;
	using Attrib = com.amazon.topaz.Internal.binxml.Attrib;
	using Node = com.amazon.topaz.Internal.binxml.Node;
	using InvalidNodeTypeException = com.amazon.topaz.exception.InvalidNodeTypeException;
	using StyleSheetParseException = com.amazon.topaz.exception.StyleSheetParseException;
	public sealed class StyleSheet : AbstractStyleSheet
	{
		private readonly Map children;
		private readonly MatchRule rule;
		private readonly Style style;
		/// <summary>
		/// A shared sheet with the empty rule, the empty style and no children.
		/// </summary>
		public static readonly StyleSheet EMPTY = new StyleSheet();

		public sealed class Builder : AbstractStyleSheet
		{
			internal Internal.TreeMap childBuilders;
			internal MatchRule.Builder ruleBuilder;
			internal Style.Builder styleBuilder;
			private bool valid;


			public Builder()
			{
				ruleBuilder = new MatchRule.Builder();
				styleBuilder = new Style.Builder();
				childBuilders = new Internal.TreeMap();
				valid = true;
			}

			public Builder(AbstractMatchRule rule)
			{
				ruleBuilder = new MatchRule.Builder(rule);
				styleBuilder = new Style.Builder();
				childBuilders = new Internal.TreeMap();
				valid = true;
			}

			/// <summary>
			/// Each child sheet of other gets its own builder, built recursively and stored under
			/// the same AddSpec key. The casts require other's children to be StyleSheet instances.
			/// </summary>
			public Builder(AbstractStyleSheet other)
			{

				ruleBuilder = new MatchRule.Builder(other.getRule());
				styleBuilder = new Style.Builder(other.getStyle());
				childBuilders = new Internal.TreeMap();


				Map children = other.getChildren();

				Iterator it = children.keySet().iterator();
				while (it.hasNext())
				{
					AddSpec key = (AddSpec)it.next();
					StyleSheet child = (StyleSheet)children.get(key);
					Builder builder = new StyleSheet.Builder(child);
					childBuilders.put(key, builder);
				}

				valid = true;
			}


			public Builder(System.IO.Stream input, com.amazon.system.xml.SAXParserFactory factory) : this()
			{
				AddRules(input, factory);
			}


			/// <summary>
			/// Stylesheet nodes are walked recursively, so nested sheets all merge into this one
			/// builder. Style nodes are parsed, and any other node type throws.
			/// </summary>
			public void addRules(Node node)
			{
				if (!valid)
				{
					throw new Internal.IllegalStateException();
				}

				Dictionary dict = node.getDictionary();
				int type = node.getType();

				if (dict.NODETYPE_STYLESHEET.intValue() == type)
				{
					Iterator it = node.getChildren().iterator();
					while (it.hasNext())
					{
						Node child = (Node)it.next();
						this.addRules(child);
					}
				}
				else if (dict.NODETYPE_STYLE.intValue() == type)
				{
					this.Parse(node);
				}
				else
				{
					throw new InvalidNodeTypeException(dict.get(type));
				}
			}

			/// <summary>
			/// Applies other's style onto the builder node found for other's rule, then merges each
			/// child the same way, down the tree. The cast requires those children to be built
			/// StyleSheet instances.
			/// </summary>
			public void addRules(AbstractStyleSheet other)
			{
				if (!valid)
				{
					throw new Internal.IllegalStateException();
				}

				// Apply the input stylesheet style attributes to
				// the style attributes of the stylesheet tree
				// node that matches the rule of the input stylesheet
				// tree
				StyleSheet.Builder builder = (StyleSheet.Builder)this.findInternal(other.getRule());
				builder.styleBuilder.Apply(other.getStyle());

				// Now apply the child style attributes of the input stylesheet
				// tree to the child style tree nodes of the stylesheet tree

				Iterator it = other.getChildren().values().iterator();
				while (it.hasNext())
				{
					StyleSheet child = (StyleSheet)it.next();
					this.addRules((AbstractStyleSheet)child);
				}
			}

			public void AddRules(System.IO.Stream input, com.amazon.system.xml.SAXParserFactory parserFactory)
			{
				if (!valid)
				{
					throw new Internal.IllegalStateException();
				}

				try
				{
					com.amazon.system.xml.SAXParser parser = parserFactory.newSAXParser();
					StyleSheetHandler handler = new StyleSheetHandler(this);
					parser.parse(input, handler);
				}
				catch (Exception ex)
				{
					throw new StyleSheetParseException("Parse Fail", ex);
				}
			}

			public StyleSheet build()
			{
				if (!valid)
				{
					throw new Internal.IllegalStateException();
				}

				// The StyleSheet constructor builds every child builder, consuming the whole
				// subtree. After that, the methods that check valid throw IllegalStateException.
				StyleSheet stylesheet = new StyleSheet(this);

				//invalidate this builder now that we've destructively read it
				ruleBuilder = null;
				styleBuilder = null;
				childBuilders = null;
				valid = false;

				return stylesheet;
			}

			public StyleSheet.Builder find(AbstractMatchRule test)
			{
				if (!valid)
				{
					throw new Internal.IllegalStateException();
				}

				return (StyleSheet.Builder)findInternal(test);
			}

			protected internal override AbstractStyleSheet findChild(AddSpec spec)
			{
				if (!valid)
				{
					throw new Internal.IllegalStateException();
				}

				// A missing child is created on demand: its rule is this node's rule plus the
				// spec's key and value. It is stored, so the next lookup returns the same builder.
				AbstractStyleSheet res = base.findChild(spec);

				if (res == null)
				{
					MatchRule.Builder builder = new MatchRule.Builder(getRule());
					builder.put(spec.getKey(), spec.getValue());
					res = new StyleSheet.Builder(builder);
					this.childBuilders.put(spec, res);
				}

				return res;
			}

			protected internal override Map getChildren()
			{
				return childBuilders;
			}

			protected internal override AbstractMatchRule getRule()
			{
				return ruleBuilder;
			}

			protected internal override AbstractStyle getStyle()
			{
				return styleBuilder;
			}

			public void Parse(Node node)
			{
				if (!valid)
				{
					throw new Internal.IllegalStateException();
				}
				Dictionary dict = node.getDictionary();
				if (dict.NODETYPE_STYLE.intValue() != node.getType())
				{
					throw new InvalidNodeTypeException(dict.get(node.getType()));
				}

				// Parse and process the match rule

				MatchRule.Builder ruleBuilder = new MatchRule.Builder();
				Iterator attribs = node.GetAttribs().iterator();
				while (attribs.hasNext())
				{
					Attrib attrib = (Attrib)attribs.next();
					ruleBuilder.put(dict.get(attrib.Key()), attrib.ToString());
				}
				MatchRule rule = ruleBuilder.build();
				Builder current = this.find(rule);

				// Process the style rules
				Iterator children = node.getChildren().iterator();
				while (children.hasNext())
				{
					Node child = (Node)children.next();
					if (dict.NODETYPE_RULE.intValue() != child.getType())
					{
						throw new InvalidNodeTypeException(dict.get(child.getType()));
					}
					current.setRule(child.get(dict.NODEATTRIB_ATTR).ToString(), child.get(dict.NODEATTRIB_VALUE).ToString());
				}
			}

			public void setRule(string attribute, string value)
			{
				if (!valid)
				{
					throw new Internal.IllegalStateException();
				}
				styleBuilder.SetAttr(attribute, value);
			}
		}



		private StyleSheet() : base()
		{
			rule = MatchRule.EMPTY;
			style = com.amazon.topaz.styles.Style.EMPTY;
			// Even the empty sheet's children map is wrapped read-only.
			children = new UnmodifiableMap(new Internal.TreeMap());

		}

		private StyleSheet(Builder builder)
		{
			rule = builder.ruleBuilder.build();
			style = builder.styleBuilder.build();
			Internal.TreeMap newChildren = new Internal.TreeMap();
			Iterator it = builder.childBuilders.keySet().iterator();

			while (it.hasNext())
			{
				AddSpec spec = (AddSpec)it.next();
				// Each child builder is built, and so invalidated, as it is copied into the new
				// map.
				newChildren.put(spec, ((StyleSheet.Builder)builder.childBuilders.get(spec)).build());
			}

			children = new UnmodifiableMap(newChildren);
		}


		public StyleSheet find(MatchRule test)
		{
			return (StyleSheet)findInternal(test);
		}

		protected internal override Map getChildren()
		{
			return children;
		}

		protected internal override AbstractMatchRule getRule()
		{
			return rule;
		}

		protected internal override AbstractStyle getStyle()
		{
			return style;
		}
	}
}
