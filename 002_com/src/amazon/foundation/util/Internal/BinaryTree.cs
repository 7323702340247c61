/*
 * Keeps distinct non-null values in an unbalanced binary search tree, ordered by an optional
 * Comparator or by DefaultCompare. add, contains and remove all start from findNearestNode, which
 * descends by the sign of each comparison, and Size is updated alongside them. Each node has a
 * parent link. The iterator uses these links to step through values in ascending order without a
 * stack, and remove uses them to move an in-order neighbour into a removed node's place. dump lays
 * the nodes out in a heap-indexed array to build centred text for each level.
 */
using System;
using System.Text;
namespace com.amazon.foundation.util.Internal
{
    public class BinaryTree
        : AbstractCollection
    {
        /// <summary>
        /// Orders two boxed int, double or float values of the same type. A mixed pair, such as an
        /// int and a double, or any other type throws InvalidCastException. Equals is reference
        /// identity, so two instances never compare equal.
        /// </summary>
        public sealed class NumericComparator
            : Comparator
        {
            public int compare(object o1, object o2)
            {
                if (o1 is int && o2 is int)
                {
                    if ((int) o1 == (int) o2)
                    {
                        return 0;
                    }
                    if ((int) o1 < (int) o2)
                    {
                        return -1;
                    }
                    return 1;
                }
                if (o1 is double && o2 is double)
                {
                    if ((double) o1 == (double) o2)
                    {
                        return 0;
                    }
                    if ((double) o1 < (double) o2)
                    {
                        return -1;
                    }
                    return 1;
                }
                if (!(o1 is float) || !(o2 is float))
                {
                    throw new InvalidCastException();
                }
                if ((float) o1 == (float) o2)
                {
                    return 0;
                }
                if ((float) o1 < (float) o2)
                {
                    return -1;
                }
                return 1;
            }

            public override bool Equals(object obj)
            {
                return this == obj;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Orders strings by ordinal char code, so "B" (66) sorts before "a" (97). Non-string
        /// arguments throw InvalidCastException.
        /// </summary>
        public sealed class StringComparator
            : Comparator
        {
            public int compare(object o1, object o2)
            {
                if (!(o1 is string) || !(o2 is string))
                {
                    throw new InvalidCastException();
                }
                return string.CompareOrdinal((string) o1, (string) o2);
            }

            public override bool Equals(object obj)
            {
                return this == obj;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Each node keeps a parent link next to its child links. setChild and unlinkFromParent
        /// keep both ends of every link in step, and isConsistent checks this.
        /// </summary>
        internal class TreeNode
        {
            /// <summary>
            /// Any negative direction means left and any positive direction means right, so
            /// comparison results can be passed in directly. Zero is rejected.
            /// </summary>
            private const int DIRECTION_LEFT = -1;
            private const int DIRECTION_RIGHT = 1;
            public readonly object data;
            public TreeNode left;
            public TreeNode parent;
            public TreeNode right;

            public TreeNode(object data)
            {
                if (data == null)
                {
                    throw new NullReferenceException();
                }
                left = null;
                right = null;
                parent = null;
                this.data = data;
            }

            /// <summary>
            /// Follows children in one direction until there are none. The last node reached is the
            /// smallest or largest in this subtree, and it may be this node itself.
            /// </summary>
            public TreeNode findExtreme(int direction)
            {
                if (direction == 0)
                {
                    throw new ArgumentException();
                }
                var extreme = this;
                TreeNode child = this;
                do
                {
                    extreme = child;
                    child = extreme.getChild(direction);
                } while (child != null);
                return extreme;
            }

            public TreeNode findLargest()
            {
                return findExtreme(DIRECTION_RIGHT);
            }

            public TreeNode findSmallest()
            {
                return findExtreme(DIRECTION_LEFT);
            }

            public TreeNode getChild(int direction)
            {
                if (direction == 0)
                {
                    throw new ArgumentException();
                }
                if (direction < 0)
                {
                    return left;
                }
                return right;
            }

            internal bool isConsistent()
            {
                if ((parent != null) && (parent.left != this) && (parent.right != this))
                {
                    return false;
                }
                if ((left != null) && (left.parent != this))
                {
                    return false;
                }
                if ((right != null) && (right.parent != this))
                {
                    return false;
                }
                return true;
            }

            public void replaceChild(TreeNode child, TreeNode replacement)
            {
                if (child == null)
                {
                    throw new NullReferenceException();
                }
                int direction;
                if (child == left)
                {
                    direction = DIRECTION_LEFT;
                }
                else
                {
                    if (child != right)
                    {
                        throw new ArgumentException();
                    }
                    direction = DIRECTION_RIGHT;
                }
                setChild(direction, replacement);
            }

            /// <summary>
            /// The order of steps matters. newChild is first cut from its old parent, which also
            /// empties this slot if it already held newChild. The slot's current occupant is then
            /// cut loose with a null parent, and only after that is the slot overwritten.
            /// </summary>
            public void setChild(int direction, TreeNode newChild)
            {
                if (direction == 0)
                {
                    throw new ArgumentException();
                }
                if (newChild != null)
                {
                    newChild.unlinkFromParent();
                    newChild.parent = this;
                }
                var oldChild = getChild(direction);
                if (oldChild != null)
                {
                    oldChild.unlinkFromParent();
                }
                if (direction < 0)
                {
                    left = newChild;
                    return;
                }
                right = newChild;
            }

            public void setLeft(TreeNode newLeftChild)
            {
                setChild(DIRECTION_LEFT, newLeftChild);
            }

            public void setRight(TreeNode newRightChild)
            {
                setChild(DIRECTION_RIGHT, newRightChild);
            }

            /// <summary>
            /// Clears the parent's pointer to this node as well as this node's parent link. If the
            /// parent does not point back here, IllegalStateException is thrown.
            /// </summary>
            private void unlinkFromParent()
            {
                if (parent != null)
                {
                    if (parent.left == this)
                    {
                        parent.left = null;
                    }
                    else
                    {
                        if (parent.right != this)
                        {
                            throw new IllegalStateException();
                        }
                        parent.right = null;
                    }
                    parent = null;
                }
            }
        }
        /// <summary>
        /// Walks the tree in ascending order using parent links. nextNode is the node whose value
        /// the next call returns, and it is null once the walk is done.
        /// </summary>
        internal class BinaryTreeIterator
            : Iterator
        {
            internal TreeNode nextNode;
            private BinaryTree outer_BinaryTree;

            public BinaryTreeIterator(BinaryTree tree)
            {
                outer_BinaryTree = tree;
                nextNode = outer_BinaryTree.root;
                if (nextNode != null)
                {
                    nextNode = nextNode.findSmallest();
                }
            }

            public virtual bool hasNext()
            {
                return nextNode != null;
            }

            internal bool isConsistent()
            {
                if ((nextNode != null) && !nextNode.isConsistent())
                {
                    return false;
                }
                return true;
            }

            public virtual object next()
            {
                if (!hasNext())
                {
                    throw new NoSuchElementException();
                }
                var data = nextNode.data;
                if (nextNode.right != null)
                {
                    nextNode = nextNode.right.findSmallest();
                    return data;
                }
                var child = nextNode;
                nextNode = nextNode.parent;
                // With no right subtree, the walk climbs while it is coming up from a right child.
                // The first ancestor reached from its left side is the successor. After the
                // largest value, every step comes from a right child, so nextNode ends up null.
                while (nextNode != null && nextNode.right == child)
                {
                    child = nextNode;
                    nextNode = nextNode.parent;
                }
                return data;
            }
        }

        private const int DUMP_NODE_FIELD_SIZE = 2;

        private static readonly NumericComparator numericCompare = new NumericComparator();
        /// <summary>
        /// Seeded from the clock in milliseconds. Only remove uses it, to choose which subtree
        /// supplies the replacement node.
        /// </summary>
        private static readonly Random rand = new Random((int) (DateTime.Now.Ticks/10000L));
        private static readonly StringComparator stringCompare = new StringComparator();
        internal TreeNode root;
        /// <summary>
        /// Null means values are ordered by DefaultCompare.
        /// </summary>
        private Comparator keyComparator;

        public BinaryTree()
        {
            root = null;
            keyComparator = null;
            Size = 0;
        }

        public BinaryTree(Collection c)
            : this()
        {
            // When copying another BinaryTree, its comparator is taken over before any values are
            // added, so the new tree orders them the same way.
            if (c is BinaryTree)
            {
                keyComparator = ((BinaryTree)c).keyComparator;
            }
            addAll(c);
        }

        public BinaryTree(Comparator compare)
            : this()
        {
            keyComparator = compare;
        }

        public BinaryTree(Collection c, Comparator compare)
            : this(compare)
        {
            addAll(c);
        }

        private int Size { get; set; }

        /// <summary>
        /// A value that compares equal to a stored one is refused with false, and Size does not
        /// change. Otherwise the value becomes a child of the node where the search stopped, on the
        /// side given by the comparison's sign; that slot is empty because the search ended there.
        /// A null value throws, either in the TreeNode constructor or in the comparison.
        /// </summary>
        public override bool add(object o)
        {
            if (root == null)
            {
                root = new TreeNode(o);
                Size++;
                return true;
            }
            var nearest = findNearestNode(o);
            var comparison = compareValues(o, nearest.data);
            if (comparison == 0)
            {
                return false;
            }
            nearest.setChild(comparison, new TreeNode(o));
            Size++;
            return true;
        }

        /// <summary>
        /// Places nodes heap-style from index 1, with the children of index i at 2i and 2i + 1. The
        /// length 2^depth + 1 covers the deepest level. For example, depth 3 gives width 4 and 9
        /// slots, of which indices 1 to 7 are used.
        /// </summary>
        private TreeNode[] buildBTreeArray()
        {
            var nodes = new TreeNode[(getMaximumWidth()*2) + 1];
            buildBTreeArrayHelper(root, nodes, 1);
            return nodes;
        }

        private static void buildBTreeArrayHelper(TreeNode node, TreeNode[] nodes, int index)
        {
            if (node != null)
            {
                nodes[index] = node;
                buildBTreeArrayHelper(node.left, nodes, index*2);
                buildBTreeArrayHelper(node.right, nodes, (index*2) + 1);
            }
        }

        public override void clear()
        {
            root = null;
            Size = 0;
        }

        public Comparator comparator()
        {
            return keyComparator;
        }

        private int compareValues(object o1, object o2)
        {
            if (keyComparator == null)
            {
                return DefaultCompare(o1, o2);
            }
            return keyComparator.compare(o1, o2);
        }

        public override bool contains(object o)
        {
            if (root == null)
            {
                return false;
            }
            var nearest = findNearestNode(o);
            return compareValues(o, nearest.data) == 0;
        }

        /// <summary>
        /// Tries each case in order. Two value types go to the numeric comparator, so they must be
        /// int, double or float of the same type. Next come two Comparable objects, then two
        /// strings in ordinal order. Any other pair throws UnsupportedOperationException, and a
        /// null argument throws at GetType.
        /// </summary>
        public static int DefaultCompare(object o1, object o2)
        {
            if (((o1.GetType().IsValueType) && (o2.GetType().IsValueType)))
            {
                return numericCompare.compare(o1, o2);
            }
            if (((o1 is Comparable) && (o2 is Comparable)))
            {
                return ((Comparable) o1).compareTo((Comparable) o2);
            }
            if (((!(o1 is string)) || (!(o2 is string))))
            {
                throw new UnsupportedOperationException("Can't compare unknown object type");
            }
            return stringCompare.compare(o1, o2);
        }

        /// <summary>
        /// Builds one text line per level, starting at the bottom with no indent and no gap. Each
        /// level up adds (field + gap) / 2 to the indent and uses a gap of field + 2 × gap. With a
        /// field of 2, the gaps run 0, 2, 6 and the indents run 0, 1, 3.
        /// </summary>
        internal void dump()
        {
            var nodes = buildBTreeArray();
            var depth = getDepth();
            if (depth > 0)
            {
                var lines = new string[depth];
                var gap = 0;
                var indent = 0;
                for (var level = depth - 1; level >= 0; level--)
                {
                    var line = new StringBuilder();
                    // Level n holds up to 2^n slots, starting at array index 2^n.
                    var firstIndex = pow(2, level);
                    var width = firstIndex;
                    dumpSpace(line, indent);
                    for (var position = 0; position < width; position++)
                    {
                        dump(line, nodes[firstIndex + position]);
                        dumpSpace(line, gap);
                    }
                    line.Append("\n");
                    lines[level] = line.ToString();
                    indent += (DUMP_NODE_FIELD_SIZE + gap)/2;
                    gap = DUMP_NODE_FIELD_SIZE + (2*gap);
                }
            }
        }

        /// <summary>
        /// Centres the label in a DUMP_NODE_FIELD_SIZE field, putting any odd space on the right;
        /// for example, "7" gets 0 spaces before and 1 after. A longer label gets no padding and
        /// widens the field. An empty slot prints as blanks.
        /// </summary>
        private static void dump(StringBuilder sb, TreeNode node)
        {
            if (node != null)
            {
                var label = node.data.ToString();
                var pad = (DUMP_NODE_FIELD_SIZE - label.Length)/2;
                dumpSpace(sb, pad);
                sb.Append(label);
                pad = (DUMP_NODE_FIELD_SIZE - label.Length) - pad;
                dumpSpace(sb, pad);
                return;
            }
            dumpSpace(sb, DUMP_NODE_FIELD_SIZE);
        }

        private static void dumpSpace(StringBuilder sb, int numSpaces)
        {
            for (var i = 0; i < numSpaces; i++)
            {
                sb.Append(" ");
            }
        }

        /// <summary>
        /// Trees are equal when their comparators are equal or both null, their sizes match and
        /// their values are pairwise Equals in ascending order. Tree shape does not matter.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }
            if (obj == null)
            {
                return false;
            }
            if (!(obj is BinaryTree))
            {
                return false;
            }
            var other = (BinaryTree) obj;
            if (keyComparator == null)
            {
                if (other.keyComparator != null)
                {
                    return false;
                }
            }
            else if (!keyComparator.Equals(other.keyComparator))
            {
                return false;
            }
            if (Size != other.Size)
            {
                return false;
            }
            var otherIterator = other.iterator();
            var ownIterator = iterator();
            while (ownIterator.hasNext() && otherIterator.hasNext())
            {
                if (!ownIterator.next().Equals(otherIterator.next()))
                {
                    return false;
                }
            }
            return false == ownIterator.hasNext() && false == otherIterator.hasNext();
        }

        /// <summary>
        /// Returns the node holding an equal value, or else the last node visited, whose child slot
        /// on the value's side is empty; that is where the value would be inserted. It returns null
        /// only for an empty tree.
        /// </summary>
        private TreeNode findNearestNode(object o)
        {
            if (root == null)
            {
                return null;
            }
            var next = root;
            TreeNode node;
            do
            {
                node = next;
                var comparison = compareValues(o, node.data);
                if (comparison == 0)
                {
                    return node;
                }
                next = node.getChild(comparison);
            } while (next != null);
            return node;
        }

        /// <summary>
        /// Gives the node's in-order neighbour from one side. For direction &gt; 0 this is the
        /// smallest value in the right subtree, and for direction &lt; 0 the largest in the left
        /// subtree. It is null when that subtree is empty, and the result never has a child toward
        /// -direction.
        /// </summary>
        private static TreeNode findReplacement(TreeNode node, int direction)
        {
            var child = node.getChild(direction);
            TreeNode replacement = null;
            if (child != null)
            {
                replacement = child.findExtreme(-direction);
            }
            return replacement;
        }

        private int getDepth()
        {
            return getDepth(root);
        }

        /// <summary>
        /// Counts the nodes on the longest path down from the root: 0 for an empty tree and 1 for a
        /// single node.
        /// </summary>
        private int getDepth(TreeNode node)
        {
            if (node == null)
            {
                return 0;
            }
            var leftDepth = getDepth(node.left);
            var rightDepth = getDepth(node.right);
            return Math.Max(leftDepth, rightDepth) + 1;
        }

        public object getFirst()
        {
            if (root == null)
            {
                return null;
            }
            return root.findSmallest().data;
        }

        /// <summary>
        /// The hash uses only the comparator, the smallest key and the size. It matches Equals,
        /// because equal trees share a comparator, size and in-order sequence, whatever their
        /// shape.
        /// </summary>
        public override int GetHashCode()
        {
            // With prime 31 (0x1f), an empty tree with no comparator hashes to 31 × (31 × 31) =
            // 29791.
            var prime = 0x1f;
            var hash = 1;
            hash = (prime*hash) + ((keyComparator == null) ? 0 : keyComparator.GetHashCode());
            hash = (prime*hash) + ((root == null) ? 0 : root.findSmallest().data.GetHashCode());
            return (prime*hash) + Size;
        }

        public object getLast()
        {
            if (root == null)
            {
                return null;
            }
            return root.findLargest().data;
        }

        /// <summary>
        /// Computes 2^(depth - 1), the number of slots on the deepest level; depth 0 or 1 gives 1.
        /// getDepth walks the whole tree again at every loop test.
        /// </summary>
        private int getMaximumWidth()
        {
            var width = 1;
            for (var level = 1; level < getDepth(); level++)
            {
                width *= 2;
            }
            return width;
        }

        public static Comparator getNumericComparator()
        {
            return numericCompare;
        }

        public static Comparator getStringComparator()
        {
            return stringCompare;
        }

        /// <summary>
        /// Keeps walking after a failure, so the links around every node the iterator visits get
        /// checked.
        /// </summary>
        internal bool isConsistent()
        {
            var consistent = true;
            var treeIterator = (BinaryTreeIterator) iterator();
            consistent &= treeIterator.isConsistent();
            while (treeIterator.hasNext())
            {
                treeIterator.next();
                consistent &= treeIterator.isConsistent();
            }
            return consistent;
        }

        public override Iterator iterator()
        {
            return new BinaryTreeIterator(this);
        }

        /// <summary>
        /// Raises by repeated multiplication; an exponent of 0 or less gives 1.
        /// </summary>
        private static int pow(int basenum, int exp)
        {
            var result = 1;
            for (var i = 1; i <= exp; i++)
            {
                result *= basenum;
            }
            return result;
        }

        /// <summary>
        /// Puts an in-order neighbour in the removed node's place. For example, in 5(3, 8(7, -)),
        /// removing 5 with a positive direction picks 7. Then 7's right child (none) takes 7's slot
        /// under 8, 7 takes the children 3 and 8, and 7 becomes the root.
        /// </summary>
        private void remove(TreeNode node)
        {
            int direction;
            // Draws until the value is nonzero, because direction 0 makes getChild throw.
            // Random.Next never returns a negative value, so the right subtree is tried first.
            do
            {
                direction = rand.Next();
            } while (direction == 0);
            var replacement = findReplacement(node, direction);
            // If that side has no subtree, the other side is tried. If both are empty the node is
            // a leaf and is cut off with a null replacement.
            if (replacement == null)
            {
                direction = -direction;
                replacement = findReplacement(node, direction);
            }
            if (replacement != null)
            {
                // The replacement is first spliced out of its own slot, with its only possible
                // child moving into that slot. This also clears its parent link, so it can become
                // the root. It then takes over the node's children, and setChild detaches them
                // from the node.
                replacement.parent.replaceChild(replacement, replacement.getChild(direction));
                replacement.setLeft(node.left);
                replacement.setRight(node.right);
            }
            if (node.parent != null)
            {
                node.parent.replaceChild(node, replacement);
                return;
            }
            root = replacement;
        }

        public override bool remove(object o)
        {
            if (root == null)
            {
                return false;
            }
            var node = findNearestNode(o);
            if (compareValues(o, node.data) != 0)
            {
                return false;
            }
            remove(node);
            Size--;
            return true;
        }

        public override int size()
        {
            return Size;
        }
    }
}
