/*
 * Holds the attributes used to draw a run of text: font, strike flag, text and background colours,
 * vertical displacement and language id. All fields are readonly. A variation comes from a
 * constructor that copies another instance and replaces the font, the text colour, or the strike
 * flag and displacement together. The displacement moves the reported baseline and descent in
 * opposite directions and leaves the height as the font gives it.
 */
using com.amazon.system.drawing;
using com.selvano.common.log;

namespace com.selvano.common.parser
{
    public class TextProperties
    {
        /// <summary>
        /// Paragraph alignments a default style is made with (StyleDescriptor.LEFT and JUSTIFY).
        /// </summary>
        public const short ALIGNMENT_LEFT = 1;
        public const short ALIGNMENT_DOUBLE = 4;

        private readonly int bgTextColor;
        private readonly Font font;
        /// <summary>
        /// Added to the font's baseline position and subtracted from its descent.
        /// </summary>
        private readonly int fontYDisplacement;
        private readonly int languageID;
        private readonly bool pStriked;
        private readonly int textColor;

        /// <summary>
        /// Copies every field of toCopy.
        /// </summary>
        public TextProperties(TextProperties toCopy)
        {
            this.font = toCopy.font;
            this.pStriked = toCopy.pStriked;
            this.textColor = toCopy.textColor;
            this.bgTextColor = toCopy.bgTextColor;
            this.fontYDisplacement = toCopy.fontYDisplacement;
            this.languageID = toCopy.languageID;
        }

        /// <summary>
        /// The constructors that take a font log an error for a null font but still store it;
        /// getBaselinePosition, getDescent and getHeight dereference it.
        /// </summary>
        public TextProperties(TextProperties toCopy, Font font)
        {
            this.font = font;
            Log.log(Log.ERROR, font == null, "must not be");
            this.pStriked = toCopy.pStriked;
            this.textColor = toCopy.textColor;
            this.bgTextColor = toCopy.bgTextColor;
            this.fontYDisplacement = toCopy.fontYDisplacement;
            this.languageID = toCopy.languageID;
        }

        public TextProperties(TextProperties toCopy, int textColor)
        {
            this.font = toCopy.font;
            this.pStriked = toCopy.pStriked;
            this.textColor = textColor;
            this.bgTextColor = toCopy.bgTextColor;
            this.fontYDisplacement = toCopy.fontYDisplacement;
            this.languageID = toCopy.languageID;
        }

        /// <summary>
        /// Replaces both the strike flag and the displacement; the new displacement is not added to
        /// the one in toCopy.
        /// </summary>
        public TextProperties(TextProperties toCopy, bool striked, int yDisplacement)
        {
            this.font = toCopy.font;
            this.pStriked = striked;
            this.textColor = toCopy.textColor;
            this.bgTextColor = toCopy.bgTextColor;
            this.fontYDisplacement = yDisplacement;
            this.languageID = toCopy.languageID;
        }

        public TextProperties(Font font, bool striked, int textColor, int bgTextColor, int displacement, int languageID)
        {
            this.font = font;
            Log.log(Log.ERROR, font == null, "must not be");
            this.pStriked = striked;
            this.textColor = textColor;
            this.bgTextColor = bgTextColor;
            this.fontYDisplacement = displacement;
            this.languageID = languageID;
        }

        /// <summary>
        /// Example: font baseline 12 with displacement 3 gives 15, and font descent 4 gives
        /// getDescent 1, so baseline plus descent stays 16, the same as with no displacement.
        /// </summary>
        public int getBaselinePosition()
        {
            return (font.getBaselinePosition() + fontYDisplacement);
        }

        public int getBGTextColor()
        {
            return bgTextColor;
        }

        public int getDescent()
        {
            return (font.getDescent() - fontYDisplacement);
        }

        public int getDisplacement()
        {
            return fontYDisplacement;
        }

        public Font getFont()
        {
            return font;
        }

        /// <summary>
        /// Not affected by the displacement.
        /// </summary>
        public int getHeight()
        {
            return font.getHeight();
        }

        public int getLanguageID()
        {
            return languageID;
        }

        public int getTextColor()
        {
            return textColor;
        }

        public bool isStriked()
        {
            return pStriked;
        }
    }
}
