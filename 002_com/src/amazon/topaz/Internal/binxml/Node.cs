/*
 * Acts as a handle on one node of a Tree, holding only the owner and a node ID. Every accessor
 * fetches the node's data from the tree again, so a Node stores no attributes, children or type of
 * its own. Attributes and children come back as new Attrib and Node handles over the same tree.
 */
using System.Collections.Generic;
using com.amazon.foundation.util.Internal;

namespace com.amazon.topaz.Internal.binxml
{
    public sealed class Node
    {
        private readonly int _nodeID;
        private readonly Tree _owner;

        internal Node(Tree owner, int nodeID)
        {
            _owner = owner;
            _nodeID = nodeID;
        }

        /// <summary>
        /// Makes the handle without checking HasAttrib, so an ID the node lacks still yields an
        /// Attrib.
        /// </summary>
        public Attrib @get(Dictionary.StringID id)
        {
            return new Attrib(_owner, _nodeID, id);
        }

        public ArrayList GetAttribs()
        {
            ArrayList list = new ArrayList();
            com.amazon.foundation.util.Iterator keys = getElement().attribs.keySet().iterator();
            while (keys.hasNext())
            {
                Dictionary.StringID id = (Dictionary.StringID)keys.next();
                list.@add(new Attrib(_owner, _nodeID, id));
            }
            return list;
        }

        public ArrayList getChildren()
        {
            ArrayList list = new ArrayList();
            NodeData element = getElement();
            for (int i = 0; i < element.children.Length; i++)
            {
                // Each call makes new Node objects, and Node does not override Equals, so compare
                // nodes by getID rather than by reference.
                list.@add(new Node(_owner, element.children[i]));
            }
            return list;
        }

        public Dictionary getDictionary()
        {
            return _owner.getDictionary();
        }

        private NodeData getElement()
        {
            return _owner.getElement(_nodeID);
        }

        public int getID()
        {
            return _nodeID;
        }

        public int getType()
        {
            return getElement().typeID;
        }

        public bool HasAttrib(Dictionary.StringID id)
        {
            return getElement().attribs.containsKey(id);
        }

        public int numChildren()
        {
            return getElement().children.Length;
        }
    }
}
