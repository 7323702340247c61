using System;
using System.Collections.Generic;

namespace com.amazon.winphone.util
{
    /// <summary>
    /// A simple LIFO structure.
    /// </summary>
    public class Stack<T> : List<T>
    {
        /// <summary>
        /// Adds an item to the stack.
        /// </summary>
        public void addElement(T item)
        {
            // Pushes without returning anything; same effect as push.
            Add(item);
        }

        /// <summary>
        /// Test whether this Stack is empty.
        /// </summary>
        public Boolean empty()
        {
            return (Count == 0);
        }

        /// <summary>
        /// Takes a peek at the next element.
        /// </summary>
        public T peek()
        {
            // Throws InvalidOperationException on an empty stack instead of returning a default
            // value.
            throwIfEmpty();
            return (this[Count - 1]);
        }


        /// <summary>
        /// Pops the next element.
        /// </summary>
        public T pop()
        {
            throwIfEmpty();
            T popped = this[Count - 1];
            // The top of the stack is the end of the list, so removing it never shifts other
            // elements.
            RemoveAt(Count - 1);
            return popped;
        }


        /// <summary>
        /// Pushes an element onto the stack.
        /// </summary>
        public T push(T item)
        {
            Add(item);
            return item;
        }

        /// <summary>
        /// Searches this stack, returns its position.
        /// </summary>
        public int search(T item)
        {
            // Compares by Equals, not by reference. The result is 1-based from the top: the top
            // element gives 1, and a missing item gives -1.
            for (int i = Count - 1; i >= 0; --i)
            {
                if (EqualityComparer<T>.Default.Equals(this[i], item))
                {
                    return (Count - i);
                }
            }
            return (-1);
        }

        /// <summary>
        /// Returns the size of this stack.
        /// </summary>
        public int size()
        {
            return (Count);
        }

        /// <summary>
        /// Throws an error if the stack is empty.
        /// Here for compatibility.
        /// </summary>
        private void throwIfEmpty()
        {
            if (empty())
            {
                throw new InvalidOperationException();
            }
        }
    }
}
