/*
 * Checks whether a cover image can be used: a null image, or one with a height or width that is
 * not positive, is invalid.
 */
using com.amazon.foundation.Internal.parser.xml;
using com.amazon.kcp.application;
using com.amazon.kcp.library.models;
using com.amazon.kcp.library.models.Internal;
using com.amazon.kcp.store;
using com.amazon.kcp.reader.models.Internal;
using com.amazon.kcp.library;
using com.amazon.kcp.reader.models;
using com.amazon.system.drawing;
using com.amazon.foundation.Internal;
using com.amazon.kcp.store.models.Internal;
using com.amazon.kcp.store.models;

namespace com.amazon.kcp.application.Internal {
    public class CoverImageUtils {
        public static bool isCoverValid(Image cover) {
            if (cover == null) {
                return false;
            }
            // Both sides must be above zero, so a 0×100 image fails.
            return cover.getHeight() > 0 && cover.getWidth() > 0;
        }
    }
}
