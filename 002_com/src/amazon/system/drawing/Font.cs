/*
 * Declares a font's metrics and variants: charsWidth measures length characters of ch from offset,
 * the two derive overloads make a resized or restyled font, and getters report baseline, descent,
 * height, whitespace width, size, family, style flags and the available sizes.
 */
using System;

namespace com.amazon.system.drawing
{
	public interface Font
	{
		int charsWidth(char[] ch, int offset, int length);

		Font derive(int size);
		
		Font derive(bool bold, bool italic, bool underlined);

		int[] getAvailableSizes();

		int getBaselinePosition();

		int getDescent();

		String getFamilyName();
		
		int getHeight();
		
		int getSize();
		
		int getWhitespaceWidth();
		
		bool isBold();
		
		bool isItalic();
		
		bool isUnderlined();
	}
}
