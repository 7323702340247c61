using System.Collections.Generic;
using System.Text;

namespace com.amazon.foundation.Internal.parser.xml
{
	/// <summary>
	/// One element of an XML describer tree. The tree is set up before parsing: each node gets the
	/// element name it stands for, mappings that receive its text content, its tag name and its
	/// attribute values, and callbacks for the start of the element, the end of its attributes and
	/// its end. SAXDescriberHandler then walks the tree along the parsed elements.
	/// </summary>
	public class SAXDescriberNode
	{
		/// <summary>
		/// The moments of an element at which a tag callback runs; the values are the indexes
		/// that setTagCallback takes.
		/// </summary>
		public enum TagCallbackType
		{
			START_TAG_CALLBACK = 0,
			ATTRIBUTES_PROCESSED_CALLBACK = 1,
			END_TAG_CALLBACK = 2
		}

		private readonly Dictionary<string, IStringValueMapping> attributeMappings = new Dictionary<string, IStringValueMapping>();
		private readonly List<SAXDescriberNode> children = new List<SAXDescriberNode>();
		/// <summary>
		/// Text collected since the element started; null when none came. Only kept when there is
		/// a content mapping to give it to.
		/// </summary>
		private StringBuilder content;
		private IStringValueMapping contentMapping;
		private string name;
		private readonly SAXDescriberNode parent;
		private readonly ICallback[] tagCallbacks = new ICallback[3];
		private IStringValueMapping tagNameMapping;

		public SAXDescriberNode() : this(null)
		{
		}

		private SAXDescriberNode(SAXDescriberNode parent)
		{
			this.parent = parent;
		}

		public void AddContentValue(string text)
		{
			if (contentMapping == null)
			{
				return;
			}
			if (content == null)
			{
				content = new StringBuilder();
			}
			content.Append(text);
		}

		/// <summary>
		/// The later mapping for a name replaces the earlier one.
		/// </summary>
		public bool addAttributeMapping(string attributeName, IStringValueMapping mapping)
		{
			if (attributeName == null || mapping == null)
			{
				return false;
			}
			attributeMappings[attributeName] = mapping;
			return true;
		}

		public void callTagCallback(int type)
		{
			if (type >= 0 && type < tagCallbacks.Length && tagCallbacks[type] != null)
			{
				tagCallbacks[type].execute();
			}
		}

		/// <summary>
		/// Gives the element name to the tag name mapping, if there is one.
		/// </summary>
		public void callTagNameMapping()
		{
			if (tagNameMapping != null)
			{
				tagNameMapping.setValue(name);
			}
		}

		/// <summary>
		/// The first child with that element name, or null.
		/// </summary>
		public SAXDescriberNode getChild(string childName)
		{
			foreach (SAXDescriberNode child in children)
			{
				if (childName.Equals(child.name))
				{
					return child;
				}
			}
			return null;
		}

		public string getName()
		{
			return name;
		}

		/// <summary>
		/// Adds a child with no name and no mappings yet.
		/// </summary>
		public SAXDescriberNode getNewChild()
		{
			SAXDescriberNode child = new SAXDescriberNode(this);
			children.Add(child);
			return child;
		}

		public SAXDescriberNode getParent()
		{
			return parent;
		}

		/// <summary>
		/// Hands the text collected for this element to the content mapping, at the end of the
		/// element. An element without text leaves the mapping untouched.
		/// </summary>
		public void releaseContentValue()
		{
			if (content != null)
			{
				string value = content.ToString();
				content = null;
				contentMapping.setValue(value);
			}
		}

		public void setAttributeValue(string attributeName, string value)
		{
			IStringValueMapping mapping;
			if (attributeMappings.TryGetValue(attributeName, out mapping))
			{
				mapping.setValue(value);
			}
		}

		public bool setContentMapping(IStringValueMapping mapping)
		{
			if (mapping == null)
			{
				return false;
			}
			contentMapping = mapping;
			return true;
		}

		/// <summary>
		/// A node may be renamed; a null name is refused.
		/// </summary>
		public bool setName(string newName)
		{
			if (newName == null)
			{
				return false;
			}
			name = newName;
			return true;
		}

		/// <summary>
		/// type is a TagCallbackType value; an unknown type or a null callback is refused.
		/// </summary>
		public bool setTagCallback(int type, ICallback callback)
		{
			if (type < 0 || type >= tagCallbacks.Length || callback == null)
			{
				return false;
			}
			tagCallbacks[type] = callback;
			return true;
		}

		public bool setTagNameMapping(IStringValueMapping mapping)
		{
			if (mapping == null)
			{
				return false;
			}
			tagNameMapping = mapping;
			return true;
		}
	}
}
