using System;
namespace com.selvano.common.util
{
    /// <summary>
    /// Stable merge sort in which each call switches the roles of the source and destination
    /// arrays, plus conversion helpers between bytes and chars.
    /// </summary>
    public static class Arrays
    {
        private const int INSERTIONSORT_THRESHOLD = 7;

        /// <summary>
        /// Each signed byte maps to 0–255, so -1 becomes the character U+00FF. A null input gives
        /// null and an empty input gives an empty array.
        /// </summary>
        public static char[] byteToChar(sbyte[] a)
        {
            var ch1 = new char[0];
            if (a == null)
            {
                return null;
            }
            if (a.Length > 0)
            {
                ch1 = new char[a.Length];
                for (var num1 = 0; num1 < ch1.Length; num1++)
                {
                    ch1[num1] = (char) (0xff & a[num1]);
                }
            }
            return ch1;
        }

        /// <summary>
        /// Keeps only the low 8 bits of each char, so characters above U+00FF lose data.
        /// </summary>
        public static sbyte[] charToByte(char[] a)
        {
            var numArray1 = new sbyte[0];
            if (a == null)
            {
                return null;
            }
            if (a.Length > 0)
            {
                numArray1 = new sbyte[a.Length];
                for (var num1 = 0; num1 < numArray1.Length; num1++)
                {
                    numArray1[num1] = (sbyte) (0xff & a[num1]);
                }
            }
            return numArray1;
        }

        private static void mergeSort(
            Comparable[] src,
                         Comparable[] dest,
                         int low,
                         int high,
                         int off)
        {
            int num2;
            int num1 = high - low;
            // Runs shorter than 7 use insertion sort in place in dest; the strict comparison with
            // > keeps equal elements in their original order.
            if (num1 < 7)
            {
                for (num2 = low; num2 < high; num2++)
                {
                    for (var num3 = num2; (num3 > low) && (dest[num3 - 1].compareTo(dest[num3]) > 0); num3--)
                    {
                        swap(dest, num3, num3 - 1);
                    }
                }
                return;
            }
            // off maps dest indexes into src; it is always 0 from the public sort calls, and the
            // sign flips at each level.
            var num4 = low;
            var num5 = high;
            low += off;
            high += off;
            var num6 = (low + high) >> 1;
            mergeSort(dest, src, low, num6, -off);
            mergeSort(dest, src, num6, high, -off);
            // When the two halves are already in order, one copy takes the place of the merge.
            if (src[num6 - 1].compareTo(src[num6]) <= 0)
            {
                Array.Copy(src, low, dest, num4, num1);
                return;
            }
            var num7 = low;
            var num8 = num6;
            for (num2 = num4; num2 < num5; num2++)
            {
                // Taking from the left half on ties keeps the sort stable.
                if ((num8 >= high) || ((num7 < num6) && (src[num7].compareTo(src[num8]) <= 0)))
                {
                    dest[num2] = src[num7++];
                }
                else
                {
                    dest[num2] = src[num8++];
                }
            }
        }

        private static void mergeSort(object[] src, object[] dest, int low, int high, int off, Comparator comparator)
        {
            int num1 = high - low;
            if (num1 < 7)
            {
                int num2;
                for (num2 = low; num2 < high; num2++)
                {
                    for (var num3 = num2;
                         (num3 > low) && (comparator.compare(dest[num3 - 1], dest[num3]) > 0);
                         num3--)
                    {
                        swap(dest, num3, num3 - 1);
                    }
                }
                return;
            }
            var num11 = low;
            var num5 = high;
            low += off;
            high += off;
            var num4 = (low + high) >> 1;
            mergeSort(dest, src, low, num4, -off, comparator);
            mergeSort(dest, src, num4, high, -off, comparator);
            if (comparator.compare(src[num4 - 1], src[num4]) <= 0)
            {
                Array.Copy(src, low, dest, num11, num1);
                return;
            }
            var num9 = num11;
            var num7 = low;
            var num8 = num4;
            for (; num9 < num5; num9++)
            {
                if ((num8 >= high) || ((num7 < num4) && (comparator.compare(src[num7], src[num8]) <= 0)))
                {
                    dest[num9] = src[num7++];
                }
                else
                {
                    dest[num9] = src[num8++];
                }
            }
        }

        /// <summary>
        /// src starts as a copy of a because both arrays hold data during the recursion; the result
        /// ends up in a.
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
            var num1 = x[a];
            x[a] = x[b];
            x[b] = num1;
        }
    }
}
