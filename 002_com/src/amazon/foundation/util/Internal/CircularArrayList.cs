/*
 * Growable list stored in a ring buffer, where arrayBufferStart is the slot of element 0 and
 * arrayBufferEnd the slot after the last element, wrapping around the array, and every free slot
 * holds the private DUMMY marker. All changes to length go through listInsert, which takes a
 * negative count for deletion. It grows into a new unwrapped array when room runs out, and
 * otherwise shifts the elements before the index when the index lies in the first half and the
 * elements after it otherwise. It shifts them with listMove, which copies and then resets the
 * vacated slots to DUMMY.
 */
using System;

namespace com.amazon.foundation.util.Internal
{
public class CircularArrayList:AbstractList
    {
        private const int DEFAULT_SIZE = 25;

        private Object[] array;
        /// <summary>
        /// Array slot one past the last element; equal to arrayBufferStart when the list is empty.
        /// </summary>
        private int arrayBufferEnd;
        private int arrayBufferStart;

        public CircularArrayList():this(DEFAULT_SIZE)
        {
        }

        /// <summary>
        /// Elements of c are appended one at a time through add; since one slot always stays free,
        /// a non-empty c outgrows this exact capacity and forces one growth.
        /// </summary>
        public CircularArrayList(Collection c):this(c.size())
        {
            addAll(c);
        }

	    public CircularArrayList(int initialCapacity)
	    {
		    if (initialCapacity < 0)
                throw new System.ArgumentException();

            array = new Object[initialCapacity];
            // Fresh slots are set to DUMMY so the free-slot rule holds from the start.
            arrayFill(array, DUMMY, 0, array.Length);
            arrayBufferEnd = 0;
            arrayBufferStart = 0;
        }

        public override void add(int index, Object o)
        {
            listInsert(index, 1);
            listSet(index, o);
        }

        public override bool addAll(int index, Collection c)
        {
            int amount = c.size();
            listInsert(index, amount);
            listSetMultiple(index, c);
            return amount > 0;
        }

        private static void arrayFill(Object[] array, Object value_ren, int start, int length)
        {
            // Rejects a negative start or length and a range running past the array end; a zero
            // length writes nothing.
            if (start < 0 || length < 0 || (array.Length - start < length))
                throw new System.ArgumentException();
            for (int first = start + length, i = start; i < first; i++)
            {
                array[i] = value_ren;
            }
        }

        private Object[] arrayNew(int minimumSize)
        {
		    if (minimumSize < 0)
                throw new System.ArgumentException();
            // Called only when more room is needed; the length doubles from the current one, or
            // from DEFAULT_SIZE for an empty array, until it reaches minimumSize, e.g. 25 slots
            // needing 27 give 50.
            if (minimumSize <= array.Length)
                throw new IllegalStateException();
            int newSize = array.Length;
            if (newSize == 0)
            {
                newSize = DEFAULT_SIZE;
            }
            while (newSize < minimumSize)
            {
                newSize <<= 1;
            }
            return new Object[newSize];
        }

        private int arrayToList(int arrayIndex)
        {
            // The bound admits array.Length itself; a slot at or after the start maps directly and
            // one before it wraps, e.g. 8 slots with start 6 and end 1 give size 1 + (8 - 6) = 3.
            if (arrayIndex < 0 || arrayIndex > array.Length)
                throw new System.IndexOutOfRangeException();
            if (arrayIndex >= arrayBufferStart)
            {
                return arrayIndex - arrayBufferStart;
            }
            else
            {
                return arrayIndex + (array.Length - arrayBufferStart);
            }
        }

        public override void clear()
        {
            // Keeps the current capacity; only the positions and slot contents are reset.
            arrayBufferStart = 0;
            arrayBufferEnd = arrayBufferStart;
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = DUMMY;
            }
        }

        public override Object get(int index)
        {
            if (index < 0 || index > size() - 1)
                throw new System.IndexOutOfRangeException();
            return listGet(index);
        }

        /// <summary>
        /// Checks the storage rule: list positions 0 to size - 1 hold no DUMMY, and every position
        /// from size up to the last array slot holds DUMMY.
        /// </summary>
        internal bool isConsistent()
        {
            int logicalSize = size();
            for (int i = 0; i < logicalSize; i++)
            {
                if (listGet(i) == DUMMY)
                {
                    return false;
                }
            }
            for (int i2 = maxListIndex(), first = logicalSize; i2 >= first; i2--)
            {
                if (listGet(i2) != DUMMY)
                {
                    return false;
                }
            }
            return true;
        }

        private void listClear(int start, int length)
        {
            if (length < 0)
                throw new System.ArgumentException();
            if (start < minListIndex() || (maxListIndex() + 1 - start < length))
                throw new System.IndexOutOfRangeException();

            // The range may wrap past the array end, so it is cleared in two pieces, up to the end
            // of the array and then from slot 0; the second piece is empty when nothing wraps.
            int arrayStart = listToArray(start);
            int firstPieceLength = System.Math.Min(length, array.Length - arrayStart);
            arrayFill(array, DUMMY, arrayStart, firstPieceLength);
            arrayFill(array, DUMMY, 0, length - firstPieceLength);
        }

        private void listCopy(int from, int to, int length)
        {
            // Works like a memmove on list positions: copying toward lower positions runs forward
            // and toward higher positions runs backward, so overlapping source slots are read
            // before they are overwritten.
            int start = to < from ? 0 : length - 1;
            int last = to < from ? length : -1;
            int delta = to < from ? 1 : -1;
            for (int i = start; i != last; i += delta)
            {
                array[listToArray(to + i)] = array[listToArray(from + i)];
            }
        }

        private void listCopyToArray(int listStartIndex, int length, Object[] destArray, int destArrayStartIndex)
        {
            if (destArray == null)
                throw new System.NullReferenceException();
            if (length < 0)
                throw new System.ArgumentException();
            if (listStartIndex < 0 || (size() - listStartIndex < length) ||
                    destArrayStartIndex < 0 ||
                    ((destArray.Length - destArrayStartIndex) < length))
                throw new System.IndexOutOfRangeException();

            if (length == 0)
            {
                return;
            }
            // Same two-piece split as listClear, since the source run may wrap around the end of
            // the array.
            int startArray = listToArray(listStartIndex);
            int firstPieceLength = System.Math.Min(length, array.Length - startArray);
            int secondPieceLength = length - firstPieceLength;

            System.Array.Copy(array, startArray, destArray, destArrayStartIndex,
                    firstPieceLength);

            System.Array.Copy(array, 0, destArray, destArrayStartIndex
                    + firstPieceLength, secondPieceLength);
        }

        private void listDelete(int index, int length)
        {
            if (index < 0 || (size() - index < length))
                throw new System.IndexOutOfRangeException();
            // Deletion is an insertion of a negative count, which closes the gap instead of
            // opening one.
            listInsert(index, -length);
        }

        private Object listGet(int listIndex)
        {
            if (listIndex < minListIndex() || listIndex > maxListIndex())
                throw new System.IndexOutOfRangeException();
            return array[listToArray(listIndex)];
        }

        private void listInsert(int index, int numToInsert)
        {
            int size = this.size();
            if (index < 0 || index > size || (int.MaxValue - index < numToInsert))
                throw new System.IndexOutOfRangeException();

            int listMidpoint = size >> 1;

            // One slot always stays free because equal start and end mean an empty list, so growth
            // happens once size + numToInsert would exceed array.Length - 1, e.g. 24 elements in
            // 25 slots grow on the next insert; a negative count never grows.
            if ((maxListIndex() - size < numToInsert))
            {
                // The new array holds the first index elements, a DUMMY gap of numToInsert, the
                // remaining elements, then DUMMY padding, all unwrapped, which is why the start
                // resets to 0.
                Object[] newArray = arrayNew(size + numToInsert + 1);
                listCopyToArray(0, index, newArray, 0);
                arrayFill(newArray, DUMMY, index, numToInsert);
                listCopyToArray(index, size - index, newArray, index
                        + numToInsert);
                arrayFill(newArray, DUMMY, size + numToInsert, newArray.Length - size
                        - numToInsert);
                array = newArray;
                arrayBufferStart = 0;
                arrayBufferEnd = size + numToInsert;
                return;
            }

            if (index < listMidpoint)
            {
                // Moves the first index elements numToInsert positions toward the front into the
                // free slots before element 0, then makes position -numToInsert the new start;
                // e.g. inserting one at index 0 moves nothing and starts one slot earlier, while a
                // deletion moves the prefix forward over the removed run.
                listMove(0, -numToInsert, index);
                arrayBufferStart = listToArray(-numToInsert);
            }
            else
            {
                if (numToInsert < 0)
                {
                    // For a deletion the tail begins after the removed run and moves back over it;
                    // e.g. deleting one at index 5 of 10 moves positions 6 to 9 onto 5 to 8.
                    index += -numToInsert;
                }
                listMove(index, index + numToInsert, size - index);
                arrayBufferEnd = listToArray(size + numToInsert);
            }
        }

        private void listMove(int from, int to, int length)
        {
            if (length < 0)
                throw new System.ArgumentException();
            if (from < 0 || (size() - from < length) || (to < minListIndex())
                    || (maxListIndex() + 1 - to < length))
                throw new System.IndexOutOfRangeException();

            if (from == to)
            {
                return;
            }

            listCopy(from, to, length);

            int toEnd = to + length;
            int fromEnd = from + length;
            // The part of the source run not covered by the destination is reset to DUMMY; e.g.
            // moving 3 elements from 0 to -1 fills -1 to 1 and clears position 2.
            int clearStart = from < to ? from : toEnd;
            int clearEnd = from < to ? to : fromEnd;
            int clearLength = clearEnd - clearStart;
            listClear(clearStart, clearLength);
        }

        private void listSet(int listIndex, Object o)
        {
            // Index size is accepted as well; callers open room with listInsert first, so the
            // written slot lies inside the list.
            if (listIndex < 0 || listIndex > size())
                throw new System.IndexOutOfRangeException();
            array[listToArray(listIndex)] = o;
        }

        private void listSetMultiple(int index, Collection c)
        {
            int amount = c.size();
            // The target run must already exist, which addAll ensures by calling listInsert first.
            if (index < 0 || (size() - index < amount))
                throw new System.IndexOutOfRangeException();
            int i = index;
            Iterator it = c.iterator();
            while (it.hasNext())
            {
                listSet(i, it.next());
                i++;
            }
        }

        private int listToArray(int listIndex)
        {
            // List positions run from minListIndex, a negative number counting the free slots
            // before element 0, up to array.Length - 1, so adding arrayBufferStart wraps at most
            // once in either direction.
            if (listIndex < minListIndex() || listIndex > maxListIndex())
                throw new System.IndexOutOfRangeException();
            int arrayIndex = arrayBufferStart + listIndex;
            if (arrayIndex >= array.Length)
            {
                return arrayIndex - array.Length;
            }
            else if (arrayIndex < 0)
            {
                arrayIndex += array.Length;
            }
            return arrayIndex;
        }

        private int maxListIndex()
        {
            return array.Length - 1;
        }

        private int minListIndex()
        {
            // Negative positions reach free slots by stepping back from element 0; e.g. 25 slots
            // holding 10 elements allow positions down to -15.
            int minListIndex = array.Length - size();
            return -minListIndex;
        }

        public override Object remove(int index)
        {
            // get checks the index and captures the element before it is deleted.
            Object result = get(index);
            listDelete(index, 1);
            return result;
        }

        public override Object set(int index, Object o)
        {
            if (index < 0 || index > size() - 1)
                throw new System.IndexOutOfRangeException();
            Object result = listGet(index);
            listSet(index, o);
            return result;
        }

        public override int size()
        {
            // Size is the distance from start to end along the ring.
            return arrayToList(arrayBufferEnd);
        }

        /// <summary>
        /// Private marker for free slots, so no caller can store this exact object as an element.
        /// </summary>
        private static readonly Object DUMMY = new Object();
    }
}
