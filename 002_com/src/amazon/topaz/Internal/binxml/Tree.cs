using com.amazon.foundation.util;
using com.amazon.foundation.util.Internal;
using com.selvano.common.log;
using com.amazon.winphone.util;


namespace com.amazon.topaz.Internal.binxml
{
    /// <summary>
    /// Class Tree represents a parse tree composed of nodes, and where each node is comprised
    /// of child nodes and/or fielded data.  Each node has a node type.  This class
    /// manages the list of the flat serialized node data, and presents an indexed API users
    /// of the tree are expected to use to navigate to a given node.
    /// </summary>
    public sealed class Tree
    {
        /// <summary>
        /// The dictionary model providing access to the digested bytecode global definition.
        /// </summary>
        private readonly Dictionary dict;

        /// <summary>
        /// The list of serialization-ready substrees comprising this tree.
        /// </summary>
        private List elements;

        /// <summary>
        /// The root.node.
        /// </summary>
        private readonly int rootID;

        /// <summary>
        /// Initializes a new instance of the Tree class.  This tree model provides a cursor-style
        /// object model for allowing class Node instances to be created lazily as needed while walking
        /// the tree.
        /// </summary>
        /// <param name="dict">The hydrated bytecode globals definition dictionary to use.</param>
        /// <param name="ins">The input stream to serialize the tree from.</param>
        public Tree(Dictionary dict, Deserializer ins)
        {
            this.dict = dict;
            elements = new ArrayList();
            // The list is filled during deserialize and only then wrapped read-only, so addNode
            // must never run after construction.
            rootID = deserialize(ins);
            elements = Collections.unmodifiableList(elements);
        }

        /// <summary>
        /// Adds the node to the end of the tree's list and returns a cursor (class Node) pointing
        /// at it.
        /// </summary>
        /// <param name="typeID">
        /// The type of the node to construct.  This is usually translated as the symbol
        /// type of the node.
        /// </param>
        private Node addNode(Dictionary.StringID typeID)
        {
            NodeData subtree = new NodeData(typeID);
            elements.add(subtree);
            return new Node(this, elements.size() - 1);
        }

        /// <summary>
        /// Deserializes the given input stream into this class tree instance.
        /// </summary>
        /// <param name="ins">Input stream to deserialize from.</param>
        /// <returns>The root node id of the deserialized tree.</returns>
        private int deserialize(Deserializer ins)
        {
            elements.clear();
            // The stream must start with the sentinel for 'r' before the node count.
            ins.skipSentinel((int)'r');
            int size = ins.readInt();
            // Nodes are read in serialized order, so a row index here is the node's id.
            for (int row = 0; row < size; row++)
            {
                NodeData node = new NodeData(ins);
                elements.add(node);
            }
            int rootID = ins.readInt();
            // An out-of-range root id is replaced by a new empty node appended at the end, so
            // root() always points at a real element; a negative id is not checked.
            if (rootID >= elements.size())
            {
                //Protect against downstream errors if there was corruption
                rootID = addNode(dict.NODETYPE_EMPTY).getID();
            }
            return rootID;
        }

        /// <summary>
        /// Gets the dictionary model that defines this tree.  Allows subsequent
        /// code to be able to parse any custom binary xml extensions.
        /// </summary>
        internal Dictionary getDictionary()
        {
            return dict;
        }

        /// <summary>
        /// Returns the serialized node data for the node indicated by the row parameter.
        /// The row is an index into the flat list representing the tree, which is the same
        /// order in which the tree was serialized.
        /// </summary>
        /// <param name="row">The number of the node to return.</param>
        /// <returns>The serialized node data (class NodeData) at the given position in the tree.</returns>
        internal NodeData getElement(int row)
        {
            return (NodeData) elements.get(row);
        }

        /// <summary>
        /// Returns a cursor pointing to the node having the specified id.  Behavior
        /// is undefined if there is no node with the given id.  Not meant to be called from outside the library.
        /// Use root() and the API on class Node to find other nodes in the tree.
        /// </summary>
        /// <param name="id">The id of the node to find.</param>
        /// <returns>A cursor pointing to the node indicated by id.</returns>
        public Node getNode(int id)
        {
            // No bounds check; an id outside 0 to size() - 1 only fails when the node's data is
            // fetched.
            return new Node(this, id);
        }

        /// <summary>
        /// Gets a cursor pointing to the root node of this tree.  This object can be used to navigate
        /// other nodes in the tree via the API defined on class Node, which is mainly to find specific
        /// child nodes.
        /// </summary>
        /// <returns>A cursor pointing to the root node of this tree.</returns>
        public Node root()
        {
            return new Node(this, rootID);
        }

        /// <summary>
        /// Returns the number of node elements serialized into this tree.
        /// </summary>
        public int size()
        {
            return elements.size();
        }
    }
}
