/*
 * Resolved reflow settings for a container. Each value comes from the container's style when the
 * attribute is present, and otherwise from the parent. The parameterless constructor gives the
 * root values. The fields are fixed after construction. GetAlignment, GetHang and GetIndent adjust
 * stored values for each use. IsCompatible compares all eleven fields and logs the first that
 * differs. Tracking derives a spacing amount from the line space.
 */
namespace com.amazon.topaz.Internal.layout {
    internal sealed class ReflowStyles {
        private readonly int align;
        public readonly int blExpand;
        public readonly int blSpace;
        public readonly bool cascade;
        private readonly int hang;
        private readonly int indent;
        public readonly bool isMultiLineLink;
        public readonly bool preserveLineBreaks;
        public readonly bool preserveWhitespace;
        public readonly int spaceAfter;
        private readonly int trackingPct;
        /// <summary>
        /// Root values: left alignment, no indent, hang or line spacing, cascade on, tracking 50
        /// percent, spaceAfter 1, and whitespace and line breaks not preserved.
        /// </summary>
        internal ReflowStyles() {
            align = 0;
            indent = 0;
            hang = 0;
            blSpace = 0;
            blExpand = 0;
            cascade = true;
            trackingPct = 50;
            preserveWhitespace = false;
            preserveLineBreaks = false;
            spaceAfter = 1;
            isMultiLineLink = false;
        }
        /// <summary>
        /// The parent must be non-null, because every setting is inherited from it when the style
        /// does not set it.
        /// </summary>
        internal ReflowStyles(com.amazon.topaz.Internal.book.Container what, com.amazon.topaz.styles.Style style, CommonStyles common, ReflowStyles parent) {
            // Once a container is underlined, this flag stays true for all of its descendants.
            isMultiLineLink = parent.isMultiLineLink || what.isUnderlined();
            // A continue value of cascade sets true and ignore sets false; any other value, or
            // none, inherits the parent's setting.
            if (style.hasAttribute(TopazStrings.STYLEATTRIB_CONTINUE, TopazStrings.STYLE_CONTINUE_CASCADE)) {
                cascade = true;
            } else if (style.hasAttribute(TopazStrings.STYLEATTRIB_CONTINUE, TopazStrings.STYLE_CONTINUE_IGNORE)) {
                cascade = false;
            } else {
                cascade = parent.cascade;
            }
            if (style.hasAttribute(TopazStrings.STYLEATTRIB_LINESPACE)) {
                // Line space passes the parent's value into StyleHelpers.parseMetric. The other
                // metrics are parsed by common.parseMetric without any parent value.
                blSpace = StyleHelpers.parseMetric((string)style.@get(TopazStrings.STYLEATTRIB_LINESPACE), parent.blSpace);
            } else {
                blSpace = parent.blSpace;
            }
            if (style.hasAttribute(TopazStrings.STYLEATTRIB_LINEEXPAND)) {
                blExpand = common.parseMetric((string)style.@get(TopazStrings.STYLEATTRIB_LINEEXPAND));
            } else {
                blExpand = parent.blExpand;
            }
            if (style.hasAttribute(TopazStrings.STYLEATTRIB_TRACKING)) {
                trackingPct = common.parseMetric((string)style.@get(TopazStrings.STYLEATTRIB_TRACKING));
            } else {
                trackingPct = parent.trackingPct;
            }
            if (style.hasAttribute(TopazStrings.STYLEATTRIB_INDENT)) {
                indent = common.parseMetric((string)style.@get(TopazStrings.STYLEATTRIB_INDENT));
            } else {
                indent = parent.indent;
            }
            if (style.hasAttribute(TopazStrings.STYLEATTRIB_HANG)) {
                hang = common.parseMetric((string)style.@get(TopazStrings.STYLEATTRIB_HANG));
            } else {
                hang = parent.hang;
            }
            // The stored codes match the Alignment constants: left 0, right 1, center 2, justify
            // 3. An unrecognised value inherits the parent's alignment.
            if (style.hasAttribute(TopazStrings.STYLEATTRIB_ALIGN, TopazStrings.STYLE_ALIGN_LEFT)) {
                align = 0;
            } else if (style.hasAttribute(TopazStrings.STYLEATTRIB_ALIGN, TopazStrings.STYLE_ALIGN_RIGHT)) {
                align = 1;
            } else if (style.hasAttribute(TopazStrings.STYLEATTRIB_ALIGN, TopazStrings.STYLE_ALIGN_CENTER)) {
                align = 2;
            } else if (style.hasAttribute(TopazStrings.STYLEATTRIB_ALIGN, TopazStrings.STYLE_ALIGN_JUSTIFY)) {
                align = 3;
            } else {
                align = parent.align;
            }
            // The raw attribute string goes to StringToBool with the parent's flag as the fallback
            // argument.
            preserveWhitespace = StyleHelpers.StringToBool((string)style.@get(TopazStrings.STYLEATTRIB_PRESERVEWHITESPACE), parent.preserveWhitespace);
            preserveLineBreaks = StyleHelpers.StringToBool((string)style.@get(TopazStrings.STYLEATTRIB_PRESERVELINEBREAKS), parent.preserveLineBreaks);
            // Returns early because the readonly spaceAfter field has already been assigned on
            // this path.
            if (style.hasAttribute(TopazStrings.STYLEATTRIB_SPACEAFTER)) {
                spaceAfter = common.parseMetric((string)style.@get(TopazStrings.STYLEATTRIB_SPACEAFTER));
                return;
            }
            spaceAfter = parent.spaceAfter;
        }
        /// <summary>
        /// Justify is turned into left when justification is not allowed: align 3 with allowJustify
        /// false gives 0. Other alignments pass through unchanged.
        /// </summary>
        internal int GetAlignment(bool allowJustify) {
            if (!allowJustify && align == 3) {
                return 0;
            }
            return align;
        }
        /// <summary>
        /// Limits the hang to the available width, taken as at least 0. Hang 40 with width 25 gives
        /// 25; width -10 gives 0. A negative hang is returned as it is.
        /// </summary>
        internal int GetHang(int widthAvailable) {
            return System.Math.Min(hang, System.Math.Max(0, widthAvailable));
        }
        /// <summary>
        /// Same clamping as GetHang, applied to the indent.
        /// </summary>
        internal int GetIndent(int widthAvailable) {
            return System.Math.Min(indent, System.Math.Max(0, widthAvailable));
        }
        public bool IsCompatible(ReflowStyles other) {
            if (align != other.align) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Alignment mismatch.");
                return false;
            }
            if (indent != other.indent) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Indent mismatch.");
                return false;
            }
            if (hang != other.hang) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Hanging indent mismatch.");
                return false;
            }
            if (blSpace != other.blSpace) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Line spacing mismatch.");
                return false;
            }
            if (blExpand != other.blExpand) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Line spacing expansion threshold mismatch.");
                return false;
            }
            if (cascade != other.cascade) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Cascade mismatch.");
                return false;
            }
            if (trackingPct != other.trackingPct) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Tracking percentage mismatch.");
                return false;
            }
            if (preserveWhitespace != other.preserveWhitespace) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Preserve whitespace mismatch.");
                return false;
            }
            if (preserveLineBreaks != other.preserveLineBreaks) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Preserve linebreaks mismatch.");
                return false;
            }
            if (spaceAfter != other.spaceAfter) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Space after mismatch.");
                return false;
            }
            if (isMultiLineLink != other.isMultiLineLink) {
                com.selvano.common.log.Log.log(com.selvano.common.log.Log.DEBUG, "TOPAZ STYLE COMPATIBILITY: Multiline link mismatch.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Integer percentage of the line space, truncated: blSpace 30 at the default 50 percent
        /// gives 15, and blSpace 25 gives 12.
        /// </summary>
        public int Tracking() {
            return blSpace * trackingPct / 100;
        }
        public class Alignment {
            public const int A_CENTER = 2;
            public const int A_JUSTIFY = 3;
            public const int A_LEFT = 0;
            public const int A_RIGHT = 1;
        }
    }
}
