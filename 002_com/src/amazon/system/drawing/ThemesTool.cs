/*
 * Keeps a fixed table of color themes, each a row of four integers, and maps between a theme index
 * and its colors. getTheme returns a row by index, and getThemeIDFromColors does the reverse
 * lookup by comparing all four values of each row.
 */
namespace com.amazon.system.drawing {
    public class ThemesTool{
        /// <summary>
        /// Row order matches the THEME_ constants. Going by the parameter names of
        /// getThemeIDFromColors, the columns are text, link, background and highlight color.
        /// getTheme hands out these row arrays themselves, so callers must not write to them.
        /// </summary>
        private static int[][] themes = new int[][] {
                                                            /*
                                                            * Theme default
                                                            */
                                                            new int[]{0, 255, 16777215, 16776960},
                                                            /*
                                                            * Theme inverted
                                                            */
                                                            new int[]{16777215, 16776960, 0, 255},
                                                            /*
                                                            * Theme high contrast
                                                            */
                                                            new int[]{16776960, 16711680, 0, 11141120},
                                                            /*
                                                            * Theme blue
                                                            */
                                                            new int[]{255, 16711680, 9764863, 16749716},
                                                            /*
                                                            * Theme green
                                                            */
                                                            new int[]{16777215, 16776960, 5614080, 32000},
                                                            /*
                                                            * Theme beach
                                                            */
                                                            new int[]{255, 11141247, 15859604, 65535}
                                                        };

        /// <summary>
        /// Must match the row count of themes; the lookups themselves use themes.Length and not
        /// this constant.
        /// </summary>
        public const int NB_THEMES = 6;

        public const int THEME_BEACH = 5;
        public const int THEME_BLUE = 3;
        public const int THEME_DEFAULT = 0;
        public const int THEME_GREEN = 4;
        public const int THEME_HIGH_CONTRAST = 2;
        public const int THEME_INVERTED = 1;

        public static int[] getTheme(int themeID) {
            // There is no range check: an ID outside 0 to 5 throws IndexOutOfRangeException.
            return themes[themeID];
        }

        /// <summary>
        /// Returns the first row whose four values all match, or -1 when none matches. For example,
        /// the four values of the inverted row give 1.
        /// </summary>
        public static  int getThemeIDFromColors(int textColor, int linkColor, int bgColor, int highlightColor) {
            for (int i= 0; i< themes.Length; i++) {
                if ((textColor == themes[i][0]) && (linkColor == themes[i][1]) && (bgColor == themes[i][2]) && (highlightColor == themes[i][3])) {
                    return i;
                }
            }
            return -1;
        }

    }
}
