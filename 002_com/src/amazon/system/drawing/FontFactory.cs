/*
 * Builds fonts by family, size and three style flags, and reports the available families, the
 * default family and size, and a monospaced family.
 */
using System;

namespace com.amazon.system.drawing
{
	public interface FontFactory
	{
		String[] getAvailableFamilyNames();
		
		String getDefaultFamilyName();

		int getDefaultFontSize();
		
		Font getFont(String familyName, int size, bool bold, bool italic, bool underlined);
		
		String getMonospacedFontFamilyName();
	}
}
