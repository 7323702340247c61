/*
 * Implements a doubly linked list over Node objects, with head and tail references and a node
 * count kept in step by every add and remove. Index lookups walk from whichever end is nearer. The
 * list iterator keeps a cursor node and a position. It moves across insertions and removals by
 * following the links of the node it was last on. This works because removing a node unlinks its
 * neighbours from it but leaves its own next and prev links in place.
 */
using System;
using System.Collections.Generic;
namespace com.amazon.foundation.util.Internal
{
	public class LinkedList : AbstractList
	{
		internal class LinkedListIterator : ListIterator, Iterator
		{
			/// <summary>
			/// True after next() or add(), false after previous(). A change of direction returns
			/// the same node again: for [A,B,C], next() gives A then B, previous() gives B, and
			/// next() gives B.
			/// </summary>
			bool lastMoveWasForward;
			/// <summary>
			/// Set by add() and remove(). It blocks a further remove() or set() until next() or
			/// previous() is called, and it makes the next move step off the cursor node.
			/// </summary>
			bool listModifiedAfterNextOrPrevious;
			LinkedList outer_LinkedList;
			/// <summary>
			/// Index of the element the next call to next() returns; previousIndex() is one less.
			/// </summary>
			int position;
			/// <summary>
			/// Node last returned or inserted; null until the first next() or add().
			/// </summary>
			LinkedList.Node returned;
			public LinkedListIterator(LinkedList list)
			{
				this.outer_LinkedList = list;
				this.returned = null;
				this.listModifiedAfterNextOrPrevious = false;
				this.lastMoveWasForward = true;
				this.position = 0;
			}
			public virtual void add(object o)
			{
				this.listModifiedAfterNextOrPrevious = true;
				this.outer_LinkedList.add(this.position, o);
				// Still null only at position 0, so the inserted element is the head.
				if (this.returned == null)
				{
					this.returned = this.outer_LinkedList.listHead;
				}
				else
				{
					this.returned = this.outer_LinkedList.getNode(this.position);
				}
				this.lastMoveWasForward = true;
				this.position++;
			}
			public virtual bool hasNext()
			{
				return this.position < this.outer_LinkedList.size();
			}
			public virtual bool hasPrevious()
			{
				return this.position - 1 >= 0 && this.outer_LinkedList.size() > 0;
			}
			public virtual object next()
			{
				if (this.position >= this.outer_LinkedList.size())
				{
					throw new NoSuchElementException();
				}
				if (this.returned == null)
				{
					this.returned = this.outer_LinkedList.listHead;
				}
				else
				{
					LinkedList.Node node = this.returned;
					if (this.lastMoveWasForward || this.listModifiedAfterNextOrPrevious)
					{
						this.returned = this.returned.next;
					}
					// Detaches the node left behind after a removal so it keeps no links into
					// the list.
					if (this.listModifiedAfterNextOrPrevious && this.isDetached(node))
					{
						node.next = null;
						node.prev = null;
					}
				}
				this.lastMoveWasForward = true;
				this.position++;
				if (this.listModifiedAfterNextOrPrevious)
				{
					this.listModifiedAfterNextOrPrevious = false;
				}
				return this.returned.data;
			}
			public virtual int nextIndex()
			{
				return this.position;
			}
			public virtual object previous()
			{
				if (this.position - 1 < 0 || this.outer_LinkedList.isEmpty())
				{
					throw new NoSuchElementException();
				}
				LinkedList.Node node = this.returned;
				// After a removal, returned is the detached node, so the cursor steps back through
				// its retained prev link. For [A,B,C] after next, next and remove (dropping B),
				// previous() goes from B to A and returns A.
				if (!this.lastMoveWasForward || (this.listModifiedAfterNextOrPrevious && this.isDetached(node)))
				{
					this.returned = this.returned.prev;
				}
				this.lastMoveWasForward = false;
				if (this.listModifiedAfterNextOrPrevious && this.isDetached(node))
				{
					node.next = null;
					node.prev = null;
				}
				this.position--;
				if (this.listModifiedAfterNextOrPrevious)
				{
					this.listModifiedAfterNextOrPrevious = false;
				}
				return this.returned.data;
			}
			public virtual int previousIndex()
			{
				return this.position - 1;
			}
			private bool isDetached(LinkedList.Node n)
			{
				// A node counts as detached when the neighbour before it, or the head if it has
				// none, no longer points to it.
				return n.prev == null ? this.outer_LinkedList.listHead != n : n.prev.next != n;
			}
			public virtual void remove()
			{
				if (this.returned == null || this.listModifiedAfterNextOrPrevious)
				{
					throw new IllegalStateException();
				}
				this.listModifiedAfterNextOrPrevious = true;
				this.outer_LinkedList.remove(this.returned);
				// A backward move left position on the removed element's index, which the
				// following element now takes.
				if (this.lastMoveWasForward)
				{
					this.position--;
				}
			}
			public virtual void set(object o)
			{
				if (this.returned == null || this.listModifiedAfterNextOrPrevious)
				{
					throw new IllegalStateException();
				}
				this.returned.data = o;
			}
		}
		internal class Node
		{
			public object data;
			public LinkedList.Node next;
			public LinkedList.Node prev;
			public Node()
			{
				this.prev = null;
				this.next = null;
				this.data = null;
			}
			public Node(object data) : this()
			{
				this.data = data;
			}
		}
		internal LinkedList.Node listHead;
		LinkedList.Node listTail;
		private int Size;
		public LinkedList()
		{
			this.listHead = null;
			this.listTail = null;
			this.Size = 0;
		}
		/// <summary>
		/// Copies the collection by appending each element in its iterator's order.
		/// </summary>
		public LinkedList(Collection c) : this()
		{
			Iterator iterator = c.iterator();
			while (iterator.hasNext())
			{
				this.add(iterator.next());
			}
		}
		public override bool add(object o)
		{
			if (this.listTail == null)
			{
				this.listTail = new LinkedList.Node(o);
				this.listHead = this.listTail;
			}
			else
			{
				LinkedList.Node oldTail = this.listTail;
				this.listTail = new LinkedList.Node(o);
				oldTail.next = this.listTail;
				this.listTail.prev = oldTail;
			}
			this.Size++;
			return true;
		}
		public override void add(int index, object o)
		{
			if (index < 0 || index > this.Size)
			{
				throw new IndexOutOfRangeException();
			}
			// Appending at the end goes through add(o). Otherwise the new node is linked in before
			// the node now at index.
			if (index == this.size())
			{
				this.add(o);
				return;
			}
			LinkedList.Node node = this.getNode(index);
			LinkedList.Node prev = node.prev;
			node.prev = new LinkedList.Node(o);
			node.prev.next = node;
			node.prev.prev = prev;
			if (prev != null)
			{
				prev.next = node.prev;
			}
			if (this.listHead == node)
			{
				this.listHead = node.prev;
			}
			this.Size++;
		}
		public void addFirst(object o)
		{
			this.add(0, o);
		}
		public void addLast(object o)
		{
			this.add(o);
		}
		public override void clear()
		{
			this.listHead = null;
			this.listTail = null;
			this.Size = 0;
		}
		public override object get(int index)
		{
			return this.getNode(index).data;
		}
		public object getFirst()
		{
			if (this.isEmpty())
			{
				throw new NoSuchElementException();
			}
			return this.get(0);
		}
		public object getLast()
		{
			if (this.isEmpty())
			{
				throw new NoSuchElementException();
			}
			return this.get(this.Size - 1);
		}
		private LinkedList.Node getNode(int index)
		{
			if (index < 0 || index >= this.Size)
			{
				throw new IndexOutOfRangeException();
			}
			LinkedList.Node node;
			// Starts from the nearer end: with Size 5, index 2 takes two steps from the head and
			// index 3 one step from the tail.
			if (index <= this.Size / 2)
			{
				node = this.listHead;
				for (int i = 0; i < index; i++)
				{
					node = node.next;
				}
				return node;
			}
			node = this.listTail;
			for (int i = this.Size - 1; i > index; i--)
			{
				node = node.prev;
			}
			return node;
		}
		public override Iterator iterator()
		{
			return this.listIterator();
		}
		public override int lastIndexOf(object o)
		{
			LinkedList.Node node = this.listTail;
			for (int index = this.Size - 1; node != null; node = node.prev)
			{
				// Null matches only null, and other values compare with Equals. The search runs
				// from the tail, so the highest matching index is found.
				if (o == null && node.data == null)
				{
					return index;
				}
				if (o != null && o.Equals(node.data))
				{
					return index;
				}
				index--;
			}
			return -1;
		}
		public override ListIterator listIterator()
		{
			return new LinkedList.LinkedListIterator(this);
		}
		/// <summary>
		/// Unlinks n from its neighbours without clearing n's own links, which the iterator follows
		/// to move off a removed node.
		/// </summary>
		internal void remove(LinkedList.Node n)
		{
			if (n.prev == null)
			{
				this.listHead = n.next;
			}
			else
			{
				n.prev.next = n.next;
			}
			if (n.next == null)
			{
				this.listTail = n.prev;
			}
			else
			{
				n.next.prev = n.prev;
			}
			this.Size--;
		}
		public override object remove(int index)
		{
			if (index < 0 || index >= this.Size)
			{
				throw new IndexOutOfRangeException();
			}
			LinkedList.Node node = this.getNode(index);
			object data = node.data;
			this.remove(node);
			return data;
		}
		public override bool remove(object o)
		{
			for (LinkedList.Node node = this.listHead; node != null; node = node.next)
			{
				// Removes only the first match, counting from the head.
				if ((o == null && node.data == null) || (o != null && o.Equals(node.data)))
				{
					this.remove(node);
					return true;
				}
			}
			return false;
		}
		public object removeFirst()
		{
			if (this.isEmpty())
			{
				throw new NoSuchElementException();
			}
			return this.remove(0);
		}
		public object removeLast()
		{
			if (this.isEmpty())
			{
				throw new NoSuchElementException();
			}
			return this.remove(this.Size - 1);
		}
		public override object set(int index, object o)
		{
			if (index < 0 || index >= this.Size)
			{
				throw new IndexOutOfRangeException();
			}
			LinkedList.Node node = this.getNode(index);
			object data = node.data;
			node.data = o;
			return data;
		}
		public override int size()
		{
			return this.Size;
		}
	}
}
