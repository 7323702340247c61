/*
 * Steps through the sizes a font offers and the family names a font factory offers. Size lookups
 * find a position with searchIndexOfSize, then move and clamp the index; getNextFontName finds the
 * current family with searchIndexOfName and moves one name forward, wrapping at the end. When
 * there are no sizes or no names, the current size, font or name comes back unchanged.
 */
namespace com.amazon.system.drawing {
    public static class FontTools {
        public static int getDifferentSize(Font currentFont, int currentSize, bool isBigger) {
            int[] sizes = currentFont.getAvailableSizes();
            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, sizes.Length == 0, "but why ??");
            if (sizes.Length == 0) {
                return currentFont.getSize();
            } else {
                // Example: sizes {8, 10, 12, 14} with currentSize 11 give index 2, so bigger
                // returns 14 and smaller returns 10. A size above every entry gives index 4:
                // bigger clamps to 3 and smaller lands on 3, so both return 14.
                int index = FontTools.searchIndexOfSize(sizes, currentSize);
                int newIndex = isBigger?index + 1:index - 1;
                if (newIndex < 0) {
                    newIndex = 0;
                }

                if (newIndex >= sizes.Length) {
                    newIndex = sizes.Length - 1;
                }

                return sizes[newIndex];
            }
        }

        public static string getNextFontName(Font currentFont, FontFactory fontFactory) {
            string[] names = fontFactory.getAvailableFamilyNames();
            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, names.Length == 0, "but why ??");
            if (names.Length == 0) {
                return currentFont.getFamilyName();
            } else {
                // A name that is not found yields the array length, so adding one wraps to the
                // first name. For {A, B, C} with current C, the result is A.
                int index = FontTools.searchIndexOfName(names, currentFont.getFamilyName()) + 1;
                if (index >= names.Length) {
                    index = 0;
                }

                return names[index];
            }
        }

        /// <summary>
        /// Trims both sides before comparing, and returns the array length when nothing matches.
        /// </summary>
        internal static int searchIndexOfName(string[] array, string element) {
            int index = 0;
            int length = array.Length;
            while (index < length && !array[index].Trim().Equals(element.Trim())) {
                index++;
            }

            return index;
        }

        /// <summary>
        /// Returns the first index whose size is not below element, or the length if every size is
        /// smaller. On an ascending list, that is the insertion point.
        /// </summary>
        internal static int searchIndexOfSize(int[] array, int element) {
            int index = 0;
            int length = array.Length;
            while (index < length && array[index] < element) {
                index++;
            }

            return index;
        }

        public static Font setHTMLFontSize(int relativeHtmlSize, Font currentFont, int defaultSize) {
            int[] sizes = currentFont.getAvailableSizes();
            com.selvano.common.log.Log.log(com.selvano.common.log.Log.ERROR, sizes.Length == 0, "but why ??");
            if (sizes.Length == 0) {
                return currentFont;
            } else {
                // Size 3 keeps the default size's position, and each step up or down moves one
                // available size. With {8, 10, 12, 14, 18} and default 12: size 5 gives index 4
                // (18), size 1 gives 0 (8), and size 7 clamps to 18.
                int index = FontTools.searchIndexOfSize(sizes, defaultSize) + (relativeHtmlSize - 3);
                if (index < 0) {
                    index = 0;
                }

                if (index >= sizes.Length) {
                    index = sizes.Length - 1;
                }

                return currentFont.derive(sizes[index]);
            }
        }
    }
}
