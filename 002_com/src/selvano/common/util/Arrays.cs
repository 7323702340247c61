/*
 * Converts between sbyte and char arrays keeping the low 8 bits, and stably sorts Comparable
 * arrays or object arrays with a Comparator. Each sort clones the input as a source and writes the
 * result into the caller's array. It uses a top-down merge sort whose recursion swaps the roles of
 * the two arrays.
 */
using System;
namespace com.selvano.common.util
{
    public static class Arrays
    {
        /// <summary>
        /// A range shorter than this is insertion sorted in place rather than split further.
        /// </summary>
        private const int INSERTIONSORT_THRESHOLD = 7;

        /// <summary>
        /// Null gives null, and an empty array gives a new empty array. Each byte maps to a char
        /// from 0 to 255, so -1 becomes 0xFF.
        /// </summary>
        public static char[] byteToChar(sbyte[] a)
        {
            var chars = new char[0];
            if (a == null)
            {
                return null;
            }
            if (a.Length > 0)
            {
                chars = new char[a.Length];
                for (var i = 0; i < chars.Length; i++)
                {
                    chars[i] = (char) (0xff & a[i]);
                }
            }
            return chars;
        }

        /// <summary>
        /// Keeps only each char's low 8 bits: "A" (0x41) becomes 65, 0x0141 also becomes 65, and
        /// 0xFF becomes -1.
        /// </summary>
        public static sbyte[] charToByte(char[] a)
        {
            var bytes = new sbyte[0];
            if (a == null)
            {
                return null;
            }
            if (a.Length > 0)
            {
                bytes = new sbyte[a.Length];
                for (var i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (sbyte) (0xff & a[i]);
                }
            }
            return bytes;
        }

        /// <summary>
        /// Sorts [low, high) of dest, reading src at indices shifted by off; sort passes 0. Both
        /// halves are first sorted into src with the arrays' roles swapped, so src and dest must
        /// start with the same contents. For example, with 10 elements, each half of 5 is under the
        /// threshold and is insertion sorted within src, and then the halves are merged into dest.
        /// </summary>
        private static void mergeSort(
            Comparable[] src,
                         Comparable[] dest,
                         int low,
                         int high,
                         int off)
        {
            int i;
            int length = high - low;
            if (length < INSERTIONSORT_THRESHOLD)
            {
                for (i = low; i < high; i++)
                {
                    for (var j = i; (j > low) && (dest[j - 1].compareTo(dest[j]) > 0); j--)
                    {
                        swap(dest, j, j - 1);
                    }
                }
                return;
            }
            var destLow = low;
            var destHigh = high;
            low += off;
            high += off;
            var mid = (low + high) >> 1;
            mergeSort(dest, src, low, mid, -off);
            mergeSort(dest, src, mid, high, -off);
            // If the left half's last element is not greater than the right half's first, the
            // halves are already in order and are copied across without merging.
            if (src[mid - 1].compareTo(src[mid]) <= 0)
            {
                Array.Copy(src, low, dest, destLow, length);
                return;
            }
            var left = low;
            var right = mid;
            for (i = destLow; i < destHigh; i++)
            {
                // On a tie the left element is taken, which keeps equal elements in their original
                // order. The left side is also taken once the right side is used up.
                if ((right >= high) || ((left < mid) && (src[left].compareTo(src[right]) <= 0)))
                {
                    dest[i] = src[left++];
                }
                else
                {
                    dest[i] = src[right++];
                }
            }
        }

        /// <summary>
        /// Uses the same algorithm, with the Comparator deciding the order instead of compareTo.
        /// </summary>
        private static void mergeSort(object[] src, object[] dest, int low, int high, int off, Comparator comparator)
        {
            int length = high - low;
            if (length < INSERTIONSORT_THRESHOLD)
            {
                int i;
                for (i = low; i < high; i++)
                {
                    for (var j = i;
                         (j > low) && (comparator.compare(dest[j - 1], dest[j]) > 0);
                         j--)
                    {
                        swap(dest, j, j - 1);
                    }
                }
                return;
            }
            var destLow = low;
            var destHigh = high;
            low += off;
            high += off;
            var mid = (low + high) >> 1;
            mergeSort(dest, src, low, mid, -off, comparator);
            mergeSort(dest, src, mid, high, -off, comparator);
            if (comparator.compare(src[mid - 1], src[mid]) <= 0)
            {
                Array.Copy(src, low, dest, destLow, length);
                return;
            }
            var destIndex = destLow;
            var left = low;
            var right = mid;
            for (; destIndex < destHigh; destIndex++)
            {
                if ((right >= high) || ((left < mid) && (comparator.compare(src[left], src[right]) <= 0)))
                {
                    dest[destIndex] = src[left++];
                }
                else
                {
                    dest[destIndex] = src[right++];
                }
            }
        }

        /// <summary>
        /// The copy acts as the source and a as the destination, so a ends up sorted in place.
        /// </summary>
        public static void sort(Comparable[] a)
        {
            var src = new Comparable[a.Length];
            Array.Copy(a, 0, src, 0, a.Length);
            mergeSort(src, a, 0, a.Length, 0);
        }

        public static void sort(object[] a, Comparator c)
        {
            var src = (object[]) a.Clone();
            mergeSort(src, a, 0, a.Length, 0, c);
        }

        private static void swap(object[] x, int a, int b)
        {
            var temp = x[a];
            x[a] = x[b];
            x[b] = temp;
        }
    }
}
